using System.Windows.Controls;

namespace DataReporting.Views.Blocks
{
    /// <summary>
    /// Editor of a section header block: title and level.
    /// </summary>
    public partial class SectionHeaderBlockView : UserControl
    {
        public SectionHeaderBlockView()
        {
            InitializeComponent();
        }
    }
}
