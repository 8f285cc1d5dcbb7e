using System.Windows.Controls;

namespace DataReporting.Views.Blocks
{
    /// <summary>
    /// Editor of an image block: the picture, its caption and its width.
    /// </summary>
    public partial class ImageBlockView : UserControl
    {
        public ImageBlockView()
        {
            InitializeComponent();
        }
    }
}
