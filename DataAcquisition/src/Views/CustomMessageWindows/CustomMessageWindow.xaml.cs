using System.Linq;
using System.Windows;

namespace DataAcquisition.Views.CustomMessageWindows
{
    /// <summary>
    /// A message box with a title, a message, an icon and an OK button. Callers set no Owner, so it
    /// centres itself on the active window.
    /// </summary>
    public partial class CustomMessageWindow : Window
    {
        private MessageBoxImage _iconType;

        public CustomMessageWindow()
        {
            InitializeComponent();
            CenterOnActiveWindow(this);
        }

        public string Message
        {
            get => MessageText.Text;
            set => MessageText.Text = value;
        }

        public MessageBoxImage IconType
        {
            get => _iconType;
            set
            {
                _iconType = value;
                IconText.Text = value switch
                {
                    MessageBoxImage.Error => "⛔",
                    MessageBoxImage.Warning => "⚠",
                    MessageBoxImage.Information => "ℹ",
                    MessageBoxImage.Question => "?",
                    _ => ""
                };
                IconText.Visibility = IconText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes the application's active window the owner of the dialog and centres the dialog on
        /// it; without one the dialog centres on the screen.
        /// </summary>
        internal static void CenterOnActiveWindow(Window dialog)
        {
            Window? active = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (active == null)
                return;
            dialog.Owner = active;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
