/*
 * Collects a name, description and category for saving the current report as a reusable template.
 * The name box is seeded with the suggested name, selected and focused. Each text change enables
 * Save only when the name holds non-whitespace text. Save copies the trimmed values into the three
 * properties and closes with a true DialogResult. The close button closes with false and leaves
 * them null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataReporting.Views.Dialogs
{
    /// <summary>
    /// Dialog for saving the current report as a reusable template.
    /// </summary>
    public partial class SaveAsTemplateDialog : Window
    {
        public string TemplateName { get; private set; }
        public string TemplateDescription { get; private set; }
        public string TemplateCategory { get; private set; }

        public SaveAsTemplateDialog(string suggestedName = "")
        {
            InitializeComponent();
            // An empty suggestion raises no TextChanged, so Save keeps the enabled state the XAML
            // gives it until the user types.
            TxtName.Text = suggestedName;
            TxtName.SelectAll();
            TxtName.Focus();
        }

        // ── Title bar ─────────────────────────────────────────────

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // ── Name validation ───────────────────────────────────────

        private void TxtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check lets this run while the XAML is still loading, before BtnSave exists.
            if (BtnSave != null)
                BtnSave.IsEnabled = !string.IsNullOrWhiteSpace(TxtName.Text);
        }

        // ── Save ──────────────────────────────────────────────────

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Name and description are stored trimmed.
            TemplateName = TxtName.Text.Trim();
            TemplateDescription = TxtDescription.Text.Trim();
            // The category is the selected item's string content; with no selection, or content
            // that is not a string, it falls back to "Custom", which BuildTemplateCard in the
            // report dialog maps to its own icon.
            TemplateCategory = (CboCategory.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content as string ?? "Custom";

            DialogResult = true;
            Close();
        }
    }
}
