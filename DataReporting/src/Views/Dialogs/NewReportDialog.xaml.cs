/*
 * Gathers a report title, reference, optional project, metadata, language and template choice,
 * then asks ITemplateService to build the ReportDocument that callers read from CreatedDocument.
 * The constructor fills the project combo and the template cards for the starting language.
 * Switching language rebuilds the cards and clears the chosen template, and an empty
 * SelectedTemplateId leads to a blank report. Template cards are Borders whose Tag carries the
 * template id, read back when a card is clicked. Custom templates get an overlaid delete button
 * that removes the template through the service and rebuilds the cards. A service error keeps the
 * dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataReporting.Models;
using DataReporting.Services;

#nullable enable

namespace DataReporting.Views.Dialogs
{
    /// <summary>
    /// Dialog for creating a new report. Supports blank start or project/template selection.
    /// </summary>
    public partial class NewReportDialog : Window
    {
        private readonly ITemplateService _templateService;
        /// <summary>
        /// Never null after construction; the constructor replaces a null argument with an empty
        /// list.
        /// </summary>
        private List<ProjectInfo> _projects;

        public string ReportTitle { get; private set; }
        public string ReportReference { get; private set; }
        public string? SelectedProjectId { get; private set; }
        public string? SelectedProjectName { get; private set; }
        public string ClientName { get; private set; }
        public string EngineerName { get; private set; }
        public string CompanyName { get; private set; }
        /// <summary>
        /// Empty means no template, so CreateButton_Click builds a blank report.
        /// </summary>
        public string SelectedTemplateId { get; private set; } = string.Empty;
        /// <summary>
        /// Starts as EN, so the constructor's RebuildTemplateCards asks the service for EN
        /// templates until a language radio changes it.
        /// </summary>
        public string SelectedLanguage { get; private set; } = "EN";
        /// <summary>
        /// Read live from the checkbox rather than captured on Create, so it is false when the box
        /// is unchecked, indeterminate or not yet created.
        /// </summary>
        public bool IncludeToc => ChkIncludeToc?.IsChecked == true;
        /// <summary>
        /// Set only by a successful Create.
        /// </summary>
        public ReportDocument? CreatedDocument { get; private set; }

        public NewReportDialog(ITemplateService templateService,
                               List<ProjectInfo>? projects = null,
                               string? preselectedProjectId = null)
        {
            // _templateService is needed by the card-building code, so a null service is rejected
            // at once.
            _templateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
            _projects = projects ?? new List<ProjectInfo>();
            InitializeComponent();

            // The default reference is "REP-" plus the local year, a hyphen, then the two-digit
            // month and day joined together.
            TxtReference.Text = "REP-" + DateTime.Now.ToString("yyyy-MMdd");
            // Defaults the engineer field to the operating system user name.
            TxtEngineer.Text = Environment.UserName;

            // Order matters: the project combo and template cards must exist before
            // UpdateCreateButton sets the starting state of Create.
            PopulateProjectCombo(preselectedProjectId);
            RebuildTemplateCards();
            UpdateCreateButton();
        }

        private void PopulateProjectCombo(string? preselectedId)
        {
            CboProject.Items.Clear();
            // First item: no project
            CboProject.Items.Add(new ProjectComboItem { Id = null, Label = "(No project — standalone)" });
            // Combo index 0 is the standalone entry, so project i sits at index i + 1; for example
            // a preselected id matching _projects[2] gives index 3. A null or unmatched id leaves
            // 0, and if several projects share the id the last one wins.
            int selectedIndex = 0;
            for (int i = 0; i < _projects.Count; i++)
            {
                var p = _projects[i];
                CboProject.Items.Add(new ProjectComboItem { Id = p.Id, Label = p.Name });
                if (p.Id == preselectedId) selectedIndex = i + 1;
            }
            // A changed selection raises SelectionChanged; with CboProject_SelectionChanged
            // attached, this is how the preselected project reaches SelectedProjectId and
            // SelectedProjectName.
            CboProject.SelectedIndex = selectedIndex;
        }

        private void CboProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selected item, both properties become null.
            var item = CboProject.SelectedItem as ProjectComboItem;
            SelectedProjectId = item?.Id;
            // The standalone entry's label is not a project name, so it gives null.
            SelectedProjectName = item?.Id == null ? null : item.Label;
        }

        // ── Title bar ─────────────────────────────────────────────

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // ── Create ────────────────────────────────────────────────

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // A whitespace-only title trims to empty, so the dialog refocuses the title box and
            // stays open.
            var title = TxtTitle.Text.Trim();
            if (string.IsNullOrEmpty(title))
            {
                TxtTitle.Focus();
                return;
            }

            // The public result properties hold trimmed text and are filled only once the title
            // has passed the check.
            ReportTitle = title;
            ReportReference = TxtReference.Text.Trim();
            ClientName = TxtClient.Text.Trim();
            EngineerName = TxtEngineer.Text.Trim();
            CompanyName = TxtCompany.Text.Trim();

            // SelectedProjectName is null for the standalone entry, so the metadata then carries
            // no project name.
            var metadata = new ReportMetadata
            {
                ClientName = ClientName,
                ProjectName = SelectedProjectName,
                Engineer = EngineerName,
                CompanyName = CompanyName
            };

            try
            {
                // An empty id gives a blank document; otherwise the chosen template is used, in
                // both cases with the selected language.
                if (string.IsNullOrEmpty(SelectedTemplateId))
                    CreatedDocument = _templateService.CreateBlank(metadata, SelectedLanguage);
                else
                    CreatedDocument = _templateService.CreateFromTemplate(SelectedTemplateId, metadata, SelectedLanguage);

                // The dialog's title, reference and engineer are assigned after creation, so they
                // replace whatever the template or blank builder put there.
                CreatedDocument.Title = ReportTitle;
                CreatedDocument.Reference = ReportReference;
                CreatedDocument.Author = EngineerName;
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and the dialog stays open with DialogResult
                // unset, so Create can be tried again.
                MessageBox.Show($"Error creating report: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached only after CreatedDocument has been built and stamped.
            DialogResult = true;
            Close();
        }

        // ── Title text changed ────────────────────────────────────

        private void TxtTitle_TextChanged(object sender, TextChangedEventArgs e) => UpdateCreateButton();

        private void UpdateCreateButton()
        {
            // Same guard as the constructor path: the button may not exist yet when TextChanged
            // first fires.
            if (BtnCreate != null)
                BtnCreate.IsEnabled = !string.IsNullOrWhiteSpace(TxtTitle?.Text);
        }

        // ── Template selection ────────────────────────────────────

        private void TemplateCard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks from anything other than a Border are ignored.
            if (!(sender is Border card)) return;

            // A null or non-string Tag gives an empty id, which selects a blank report.
            SelectedTemplateId = card.Tag as string ?? string.Empty;

            // Highlight selected card
            var defaultBrush = Application.Current.TryFindResource("CardBackgroundBrush") as SolidColorBrush
                               ?? new SolidColorBrush(Color.FromRgb(30, 30, 30));
            var borderDefault = new SolidColorBrush(Color.FromRgb(196, 204, 224));
            var highlightBg = Application.Current.TryFindResource("PrimaryLightBrush") as SolidColorBrush
                               ?? new SolidColorBrush(Color.FromRgb(42, 58, 106));
            var highlightBorder = Application.Current.TryFindResource("PrimaryColorBrush") as SolidColorBrush
                                   ?? new SolidColorBrush(Color.FromRgb(106, 143, 255));

            // Every Border in the panel, the blank card included, is reset before the clicked card
            // is highlighted, so only one card looks selected at a time.
            foreach (var child in TemplatesPanel.Children)
            {
                if (child is Border b)
                {
                    b.BorderBrush = borderDefault;
                    b.BorderThickness = new Thickness(1);
                    b.Background = defaultBrush;
                }
            }

            card.BorderBrush = highlightBorder;
            card.BorderThickness = new Thickness(2);
            card.Background = highlightBg;
        }

        /// <summary>
        /// A language change rebuilds the cards, which also drops the current template choice.
        /// </summary>
        private void RadioEN_Checked(object sender, RoutedEventArgs e)
        {
            SelectedLanguage = "EN";
            RebuildTemplateCards();
        }

        private void RadioFR_Checked(object sender, RoutedEventArgs e)
        {
            SelectedLanguage = "FR";
            RebuildTemplateCards();
        }

        private void RebuildTemplateCards()
        {
            // Clearing the id here matches the cards being reset to unselected, so an id from the
            // previous language never reaches CreateFromTemplate.
            SelectedTemplateId = string.Empty;

            // Remove all dynamically added cards (keep the BlankCard at index 0)
            while (TemplatesPanel.Children.Count > 1)
                TemplatesPanel.Children.RemoveAt(1);

            // Reset blank card highlight
            ResetCardHighlight(BlankCard);

            // Cards are appended in the order the service returns them, after the blank card.
            var templates = _templateService.GetByLanguage(SelectedLanguage);

            foreach (var template in templates)
            {
                var card = BuildTemplateCard(template);
                TemplatesPanel.Children.Add(card);
            }
        }

        private Border BuildTemplateCard(ReportTemplate template)
        {
            // Only custom templates get a delete button.
            bool isCustom = _templateService.IsCustomTemplate(template.Id);

            // A category outside these cases, null included, gets the default icon.
            string icon = template.Category switch
            {
                "Engineering" => "🔧",
                "Quality" => "✓",
                "Client" => "📋",
                "Hydroelectric" => "💧",
                "Custom" => "⭐",
                _ => "📄"
            };

            var iconTxt = new System.Windows.Controls.TextBlock
            {
                Text = icon,
                FontSize = 26,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var nameTxt = new System.Windows.Controls.TextBlock
            {
                Text = template.Name,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = Application.Current.TryFindResource("TextSecondaryBrush") as SolidColorBrush
                                         ?? new SolidColorBrush(Color.FromRgb(160, 160, 160)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(6, 4, 6, 0)
            };

            // Only the Quality category tints its icon.
            if (template.Category == "Quality")
                iconTxt.Foreground = Application.Current.TryFindResource("SuccessBrush") as SolidColorBrush
                                     ?? new SolidColorBrush(Color.FromRgb(76, 175, 80));

            var cardContent = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            cardContent.Children.Add(iconTxt);
            cardContent.Children.Add(nameTxt);

            var defaultBg = Application.Current.TryFindResource("CardBackgroundBrush") as SolidColorBrush
                            ?? new SolidColorBrush(Color.FromRgb(30, 30, 30));
            // The same fixed border colour is used by ResetCardHighlight and the click handler, so
            // a reset card matches a newly built one.
            var defaultBdr = new SolidColorBrush(Color.FromRgb(196, 204, 224));

            // Container grid so we can overlay a delete button for custom templates
            var cardGrid = new Grid();
            // The content is added first so the delete button, added later to the same Grid cell,
            // is drawn on top of it.
            cardGrid.Children.Add(cardContent);

            if (isCustom)
            {
                // The id is held in a local for the delete handler below.
                var templateId = template.Id;
                var deleteBtn = new Button
                {
                    Content = "×",
                    FontSize = 13,
                    Width = 20,
                    Height = 20,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 4, 4, 0),
                    Cursor = Cursors.Hand,
                    Background = new SolidColorBrush(Color.FromArgb(180, 198, 40, 40)),
                    Foreground = Brushes.White,
                    BorderThickness = new Thickness(0),
                    ToolTip = "Delete this custom template"
                };
                deleteBtn.Click += (s, e) =>
                {
                    e.Handled = true; // prevent card selection on delete
                    // On Yes the template is deleted and all cards are rebuilt, which also clears
                    // SelectedTemplateId and any highlight, even if another card was selected.
                    var result = MessageBox.Show(
                        $"Delete template \"{template.Name}\"?",
                        "Confirm Delete",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        _templateService.DeleteCustomTemplate(templateId);
                        RebuildTemplateCards();
                    }
                };
                cardGrid.Children.Add(deleteBtn);
            }

            // Tag carries the template id that TemplateCard_MouseLeftButtonDown reads back, and
            // the tooltip shows the description.
            var card = new Border
            {
                Tag = template.Id,
                Width = 130,
                Height = 110,
                Margin = new Thickness(6),
                Background = defaultBg,
                BorderBrush = defaultBdr,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Cursor = Cursors.Hand,
                Child = cardGrid,
                ToolTip = template.Description
            };

            // Generated cards share the click handler with the blank card's selection logic.
            card.MouseLeftButtonDown += TemplateCard_MouseLeftButtonDown;
            return card;
        }

        /// <summary>
        /// Resets to the same brushes and thickness a new card gets; a null card is ignored.
        /// </summary>
        private static void ResetCardHighlight(Border card)
        {
            if (card == null) return;
            card.BorderBrush = new SolidColorBrush(Color.FromRgb(196, 204, 224));
            card.BorderThickness = new Thickness(1);
            card.Background = Application.Current.TryFindResource("CardBackgroundBrush") as SolidColorBrush
                              ?? new SolidColorBrush(Color.FromRgb(30, 30, 30));
        }

        /// <summary>Helper class for project combo box items.</summary>
        private class ProjectComboItem
        {
            public string? Id { get; set; }
            public string? Label { get; set; }
            /// <summary>
            /// The combo displays this text; a null label shows as empty.
            /// </summary>
            public override string ToString() => Label ?? string.Empty;
        }
    }
}
