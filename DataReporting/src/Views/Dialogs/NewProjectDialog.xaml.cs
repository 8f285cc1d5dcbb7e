/*
 * Collects one non-blank project name in a modal window, for both creating and renaming. The
 * constructor seeds and selects the text box, and each text change enables OK only while the box
 * holds non-whitespace text. OK stores the trimmed text in ProjectName and closes with a true
 * DialogResult. Escape and the close button close with false, and ProjectName stays null unless OK
 * was taken.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataReporting.Views.Dialogs
{
    /// <summary>
    /// Modal dialog for creating a new project or renaming an existing one.
    /// </summary>
    public partial class NewProjectDialog : Window
    {
        public string ProjectName { get; private set; }

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        /// <param name="currentName">Pre-populated name (for rename mode).</param>
        /// <param name="isRename">If true, title and button labels say "Rename".</param>
        public NewProjectDialog(string currentName = "", bool isRename = false)
        {
            InitializeComponent();
            // A null currentName is treated as empty, so the box never holds null.
            TxtName.Text = currentName ?? string.Empty;
            TxtName.Focus();
            TxtName.SelectAll();

            if (isRename)
            {
                TitleText.Text = "Rename Project";
                BtnOk.Content = "Rename";
            }

            // Setting Text to an empty string raises no TextChanged, so this call sets the
            // starting OK state; with the default empty name, OK starts disabled.
            UpdateOk();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ProjectName = TxtName.Text.Trim();
            DialogResult = true;
            Close();
        }

        private void TxtName_TextChanged(object sender, TextChangedEventArgs e) => UpdateOk();

        private void TxtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Return submits only while OK is enabled, so Enter cannot bypass the blank-name
            // check; the handlers are called with null arguments because neither reads them.
            if (e.Key == Key.Return && BtnOk.IsEnabled)
                BtnOk_Click(null, null);
            else if (e.Key == Key.Escape)
                CloseButton_Click(null, null);
        }

        private void UpdateOk()
        {
            // The null checks let this run before the named controls exist, such as from a
            // TextChanged raised while the XAML is still loading.
            if (BtnOk != null)
                BtnOk.IsEnabled = !string.IsNullOrWhiteSpace(TxtName?.Text);
        }
    }
}
