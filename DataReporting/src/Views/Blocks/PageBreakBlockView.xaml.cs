using System.Windows.Controls;

namespace DataReporting.Views.Blocks
{
    /// <summary>
    /// Marker of a page break block; it has nothing to edit.
    /// </summary>
    public partial class PageBreakBlockView : UserControl
    {
        public PageBreakBlockView()
        {
            InitializeComponent();
        }
    }
}
