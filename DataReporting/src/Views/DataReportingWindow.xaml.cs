/*
 * Main reporting window that hands its view model delegates for opening modal dialogs owned by
 * this window. Each delegate turns the dialog's result into a value the view model receives, using
 * null or an unconfirmed result for a cancelled dialog. On load it remembers the theme applied
 * through the shared ThemeManager and applies the view model's theme instead. On close it cleans
 * up the view model and restores the remembered theme. Keyboard shortcuts send save, delete, undo
 * and redo to the active editor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAcquisition.Services.Licensing;
using DataAcquisition.Services.Themes;
using DataReporting.Models;
using DataReporting.Services;
using DataReporting.ViewModels;
using DataReporting.Views.Dialogs;

namespace DataReporting.Views
{
    public partial class DataReportingWindow : Window
    {
        private readonly DataReportingViewModel _viewModel;
        private readonly IDataReportingSettingsService _settingsService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Theme that was active before this window applied its own, restored in OnClosed.
        /// </summary>
        private string _savedDaTheme; 

        public DataReportingWindow(
            DataReportingViewModel viewModel,
            IDataReportingSettingsService settingsService = null,
            ILicenseService licenseService = null)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // Without an injected settings service a default one is created; the license service
            // may stay null and is passed on as is.
            _settingsService = settingsService ?? new DataReportingSettingsService();
            _licenseService = licenseService;

            InitializeComponent();
            DataContext = viewModel;

            Loaded  += OnLoaded;
            Closed  += OnClosed;

            // ── Wire all VM callbacks to real UI dialogs ──────────────────────

            viewModel.ShowSettingsDialog = () =>
            {
                var settingsVm = new DataReportingSettingsViewModel(_settingsService, _licenseService);
                settingsVm.SettingsSaved += (s, e) =>
                {
                    // Reload from the settings service after a save, so theme and language come
                    // from what was stored. The language goes first: the theme setter saves it.
                    var reloaded = _settingsService.Load();
                    viewModel.CurrentLanguage  = reloaded.Language;
                    viewModel.SelectedTheme    = reloaded.Theme;
                };
                settingsVm.LicenseChanged += (s, e) =>
                    _viewModel.RefreshLicenseState();

                // ShowSettings blocks until the dialog closes, and license state is then refreshed
                // again whether or not LicenseChanged fired.
                DataReportingSettingsWindow.ShowSettings(settingsVm, this);
                _viewModel.RefreshLicenseState();
            };

            viewModel.ShowNewReportDialog = () =>
            {
                var projects = viewModel.GetProjects();
                var dlg = new DataReporting.Views.Dialogs.NewReportDialog(
                    viewModel.TemplateService, projects, null)
                { Owner = this };
                bool? result = dlg.ShowDialog();
                // A false or null dialog result yields only Confirmed = false, with every other
                // field left unset.
                if (result != true)
                    return new NewReportParams { Confirmed = false };

                // Null dialog values become empty strings and the language defaults to "EN"; the
                // project id and project name pass through unchanged and may be null.
                return new NewReportParams
                {
                    Confirmed   = true,
                    TemplateId  = dlg.SelectedTemplateId ?? string.Empty,
                    Title       = dlg.ReportTitle        ?? string.Empty,
                    Reference   = dlg.ReportReference    ?? string.Empty,
                    Language    = dlg.SelectedLanguage   ?? "EN",
                    IncludeToc  = dlg.IncludeToc,
                    ProjectId   = dlg.SelectedProjectId,
                    ProjectName = dlg.SelectedProjectName,
                    Metadata    = new ReportMetadata
                    {
                        ClientName  = dlg.ClientName   ?? string.Empty,
                        Engineer    = dlg.EngineerName ?? string.Empty,
                        CompanyName = dlg.CompanyName  ?? string.Empty,
                        ProjectName = dlg.SelectedProjectName,
                    }
                };
            };

            viewModel.ShowNewProjectDialog = (currentName) =>
            {
                var dlg = new DataReporting.Views.Dialogs.NewProjectDialog(currentName, false)
                    { Owner = this };
                bool? result = dlg.ShowDialog();
                // Returns the entered name, or null when the dialog is not confirmed.
                return result == true ? dlg.ProjectName : null;
            };

            viewModel.ShowRenameProjectDialog = (currentName) =>
            {
                var dlg = new DataReporting.Views.Dialogs.NewProjectDialog(
                    currentName, isRename: true)
                    { Owner = this };
                bool? result = dlg.ShowDialog();
                return result == true ? dlg.ProjectName : null;
            };

            viewModel.ShowProjectSettingsDialog = (project) =>
            {
                var dlg = new DataReporting.Views.Dialogs.ProjectSettingsDialog(project)
                    { Owner = this };
                bool? result = dlg.ShowDialog();
                if (result != true) return null;
                // The passed project is edited in place only after confirmation and then returned;
                // null means the dialog was cancelled and the project is untouched.
                project.Name           = dlg.ProjectName;
                project.CompanyLogoPath = dlg.CompanyLogoPath;
                project.ClientLogoPath  = dlg.ClientLogoPath;
                project.HideCompanyLogo = dlg.HideCompanyLogo;
                project.HideClientLogo  = dlg.HideClientLogo;
                return project;
            };

            viewModel.ShowPrintPreviewDialog = (doc) =>
            {
                // The preview dialog receives this window as a constructor argument rather than
                // through Owner, and its result is ignored.
                var dlg = new DataReporting.Views.Dialogs.PrintPreviewDialog(doc, this);
                dlg.ShowDialog();
            };

            viewModel.ShowSaveAsTemplateDialog = (suggestedName) =>
            {
                var dlg = new DataReporting.Views.Dialogs.SaveAsTemplateDialog(suggestedName)
                    { Owner = this };
                bool? result = dlg.ShowDialog();
                // Packs name, description and category into a three-item tuple, or returns null
                // when cancelled.
                return result == true
                    ? Tuple.Create(dlg.TemplateName, dlg.TemplateDescription, dlg.TemplateCategory)
                    : null;
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Falls back to "Dark" when the theme manager reports no current theme name.
            _savedDaTheme = ThemeManager.Instance.CurrentThemeName ?? "Dark";

            // Applies the report's own theme, defaulting to "Light" when the view model has none.
            ThemeManager.Instance.ApplyTheme(_viewModel.SelectedTheme ?? "Light");
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Cleanup runs before the theme is restored; with an empty saved name the theme stays
            // as this window set it.
            _viewModel.Cleanup();
            if (!string.IsNullOrEmpty(_savedDaTheme))
                ThemeManager.Instance.ApplyTheme(_savedDaTheme);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the title bar toggles between maximized and normal, and a single
            // press starts dragging the window.
            if (e.ClickCount == 2)
                WindowState = WindowState == WindowState.Maximized
                    ? WindowState.Normal : WindowState.Maximized;
            else
                DragMove();
        }

        /// <summary>
        /// Only closes this window, which runs OnClosed, whereas CloseButton_Click shuts down the
        /// whole application.
        /// </summary>
        private void BtnBackToAppSelection_Click(object sender, RoutedEventArgs e)
            => Close();

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SettingsCommand.CanExecute(null))
                _viewModel.SettingsCommand.Execute(null);
        }

        private void BtnRevisionHistory_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.ActiveEditor != null)
                new RevisionHistoryDialog(_viewModel.ActiveEditor) { Owner = this }.ShowDialog();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
            => WindowState = WindowState.Minimized;

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
            => WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal : WindowState.Maximized;

        private void CloseButton_Click(object sender, RoutedEventArgs e)
            => Application.Current.Shutdown();

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            var vm = DataContext as DataReportingViewModel;
            // Shortcuts act only while a document is open; otherwise every key passes through
            // unhandled.
            if (vm == null || !vm.HasActiveDocument) return;

            // Ctrl+S needs exactly Control with no other modifier, and the key is marked handled
            // even when saving cannot run.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (vm.ActiveEditor.SaveCommand.CanExecute(null))
                    vm.ActiveEditor.SaveCommand.Execute(null);
                e.Handled = true;
                return;
            }

            // Delete acts only while a block is selected, passing that block as the command
            // parameter.
            if (e.Key == Key.Delete && vm.ActiveEditor.SelectedBlock != null)
            {
                vm.ActiveEditor.DeleteBlockCommand.Execute(vm.ActiveEditor.SelectedBlock);
                e.Handled = true;
                return;
            }

            // Undo needs Control held and Shift released, while other modifiers such as Alt are
            // allowed. Ctrl+Shift+Z fails the Shift test here and falls through to the redo
            // branch.
            if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                               && (Keyboard.Modifiers & ModifierKeys.Shift) == 0
                               && vm.ActiveEditor != null && vm.ActiveEditor.CanUndo)
            {
                vm.ActiveEditor.UndoCommand.Execute(null);
                e.Handled = true;
                return;
            }

            if ((e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                || (e.Key == Key.Z && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift))
                                 == (ModifierKeys.Control | ModifierKeys.Shift)))
            {
                // Ctrl+Y or Ctrl+Shift+Z means redo; when nothing can be redone the method still
                // returns but leaves the key unhandled.
                if (vm.ActiveEditor != null && vm.ActiveEditor.CanRedo)
                {
                    vm.ActiveEditor.RedoCommand.Execute(null);
                    e.Handled = true;
                }
                return;
            }
        }
    }
}
