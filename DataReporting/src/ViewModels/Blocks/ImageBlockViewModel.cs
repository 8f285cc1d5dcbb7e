using System.IO;
using System.Windows.Media.Imaging;
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for an image block in the report.
    /// Exposes the image model and a cached BitmapImage for display.
    /// </summary>
    public class ImageBlockViewModel : BlockViewModel
    {
        /// <summary>
        /// The figure number lives only on this view-model and is not written to the ImageBlock.
        /// </summary>
        private string _figureNumber;
        private BitmapImage _imageSource;
        private bool _imageSourceLoaded;

        private ImageBlock ImageModel => (ImageBlock)Model;

        public ImageBlockViewModel(ImageBlock model)
        {
            Model = model;
        }

        public override string DisplayTitle => Caption;

        public string ChannelName => ImageModel.ChannelName;
        /// <summary>
        /// Fixed pattern, for example 2024-03-05 14:07:09, independent of culture.
        /// </summary>
        public string AcquisitionTimeDisplay => ImageModel.AcquisitionTime.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// A zero or negative rate shows a dash; otherwise one decimal place, for example 2000
        /// gives "2000.0 Hz".
        /// </summary>
        public string SampleRateDisplay => ImageModel.SampleRate > 0 ? $"{ImageModel.SampleRate:F1} Hz" : "—";

        /// <summary>
        /// Caption displayed below the image in the report.
        /// </summary>
        public string Caption
        {
            get => ImageModel.Caption;
            set
            {
                if (ImageModel.Caption == value) return;
                ImageModel.Caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        /// <summary>
        /// Display width of the image as a percentage of the page content area (50 / 75 / 100).
        /// </summary>
        public double WidthPercent
        {
            get => ImageModel.WidthPercent;
            set
            {
                if (ImageModel.WidthPercent == value) return;
                ImageModel.WidthPercent = value;
                OnPropertyChanged(nameof(WidthPercent));
                OnPropertyChanged(nameof(WidthPercentIndex));
            }
        }

        /// <summary>
        /// Index into the size-dropdown: 0 = 50 %, 1 = 75 %, 2 = 100 %.
        /// Use this as the ComboBox SelectedIndex binding source.
        /// </summary>
        public int WidthPercentIndex
        {
            // Values are bucketed, so stored widths between sizes still select an entry: 60 gives
            // index 1, 80 gives index 2, and 0 gives index 0.
            get => ImageModel.WidthPercent <= 50 ? 0 : ImageModel.WidthPercent <= 75 ? 1 : 2;
            set
            {
                // Any index other than 0 or 1, including -1 when nothing is selected, stores 100.
                switch (value)
                {
                    case 0:  WidthPercent = 50;  break;
                    case 1:  WidthPercent = 75;  break;
                    default: WidthPercent = 100; break;
                }
            }
        }

        /// <summary>
        /// Figure number of the image.
        /// </summary>
        public string FigureNumber
        {
            get => _figureNumber;
            set => SetProperty(ref _figureNumber, value);
        }

        /// <summary>
        /// Lazily decoded BitmapImage from the stored image bytes.
        /// Returns null if ImageData is empty.
        /// </summary>
        public BitmapImage ImageSource
        {
            get
            {
                // The separate loaded flag caches a null result too, so empty data is checked only
                // once. Later changes to ImageData are not picked up.
                if (_imageSourceLoaded) return _imageSource;
                _imageSourceLoaded = true;

                if (ImageModel.ImageData == null || ImageModel.ImageData.Length == 0)
                {
                    _imageSource = null;
                    return null;
                }

                var ms = new MemoryStream(ImageModel.ImageData);
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = ms;
                // OnLoad decodes the whole image during EndInit, so the bitmap no longer needs to
                // read from the stream afterwards.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                _imageSource = bmp;
                return _imageSource;
            }
        }
    }
}
