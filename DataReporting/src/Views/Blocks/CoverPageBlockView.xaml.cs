using System.Windows.Controls;

namespace DataReporting.Views.Blocks
{
    /// <summary>
    /// Editor of a cover page block.
    /// </summary>
    public partial class CoverPageBlockView : UserControl
    {
        public CoverPageBlockView()
        {
            InitializeComponent();
        }
    }
}
