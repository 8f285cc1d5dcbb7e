using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataAcquisition.Services;

namespace DataAcquisition.Views.CustomMessageWindows
{
    /// <summary>
    /// Asks where sent content goes: one of the reports and one of its sections (none appends it at
    /// the end), or a new report created through the service.
    /// </summary>
    public partial class SendToReportSectionDialog : Window
    {
        private readonly ISendToReportService _service;

        public SendToReportSectionDialog(IList<ReportDocumentInfo> documents, ISendToReportService service)
        {
            InitializeComponent();
            _service = service;

            var projects = new List<ReportProjectInfo> { new ReportProjectInfo { Name = "(No project)" } };
            projects.AddRange(service.GetProjects());
            string currentProjectId = service.GetCurrentProjectId();
            ProjectCombo.ItemsSource = projects;
            ProjectCombo.SelectedItem = projects.FirstOrDefault(p => p.Id == currentProjectId) ?? projects[0];

            IList<ReportTemplateInfo> templates = service.GetTemplates();
            TemplateCombo.ItemsSource = templates;
            TemplateCombo.SelectedItem = templates.FirstOrDefault();

            ShowDocuments(documents, null);
        }

        /// <summary>The chosen report's id, set when the user sends.</summary>
        public string? SelectedDocumentId { get; private set; }

        /// <summary>The chosen section's id, or null to append at the end of the report.</summary>
        public string? SelectedSectionId { get; private set; }

        /// <summary>
        /// Lists the reports and selects the one with the given id, else the open one, else the first.
        /// </summary>
        private void ShowDocuments(IList<ReportDocumentInfo> documents, string? selectId)
        {
            DocumentCombo.ItemsSource = documents;
            DocumentCombo.SelectedItem = documents.FirstOrDefault(d => d.Id == selectId)
                ?? documents.FirstOrDefault(d => d.IsActive)
                ?? documents.FirstOrDefault();
        }

        private void DocumentCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sections = new List<ReportSectionInfo> { new ReportSectionInfo { Title = "(End of report)" } };
            if (DocumentCombo.SelectedItem is ReportDocumentInfo document)
                sections.AddRange(document.Sections);
            SectionCombo.ItemsSource = sections;
            SectionCombo.SelectedIndex = 0;
            SendButton.IsEnabled = DocumentCombo.SelectedItem != null;
        }

        private void NewTitleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CreateButton.IsEnabled = !string.IsNullOrWhiteSpace(NewTitleBox.Text);
        }

        /// <summary>
        /// Creates the report, then reloads the list from the service and selects the new report.
        /// </summary>
        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            string projectId = (ProjectCombo.SelectedItem as ReportProjectInfo)?.Id ?? "";
            string templateId = (TemplateCombo.SelectedItem as ReportTemplateInfo)?.Id ?? "";
            string newId = _service.CreateReport(NewTitleBox.Text, projectId, templateId);

            bool created = !string.IsNullOrEmpty(newId);
            CreateFailedText.Visibility = created ? Visibility.Collapsed : Visibility.Visible;
            if (!created)
                return;

            NewTitleBox.Clear();
            ShowDocuments(_service.GetDocuments(), newId);
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedDocumentId = (DocumentCombo.SelectedItem as ReportDocumentInfo)?.Id;
            string? sectionId = (SectionCombo.SelectedItem as ReportSectionInfo)?.Id;
            SelectedSectionId = string.IsNullOrEmpty(sectionId) ? null : sectionId;
            DialogResult = true;
        }
    }
}
