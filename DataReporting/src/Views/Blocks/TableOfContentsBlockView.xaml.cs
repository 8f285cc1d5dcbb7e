using System.Windows.Controls;

namespace DataReporting.Views.Blocks
{
    /// <summary>
    /// Editor of a table of contents block: its title.
    /// </summary>
    public partial class TableOfContentsBlockView : UserControl
    {
        public TableOfContentsBlockView()
        {
            InitializeComponent();
        }
    }
}
