using System.Windows;

namespace DataAcquisition.Views.CustomMessageWindows
{
    /// <summary>
    /// A Yes/No question; ShowDialog returns true only when the user answers Yes.
    /// </summary>
    public partial class CustomConfirmWindow : Window
    {
        public CustomConfirmWindow(string title, string message)
        {
            InitializeComponent();
            Title = title;
            MessageText.Text = message;
            CustomMessageWindow.CenterOnActiveWindow(this);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
