/*
 * Backs a settings dialog for the analysis application. It loads a settings model from the
 * injected service into bindable properties and lets the view edit them. On Save it builds a new
 * model, persists it, applies theme and language at once, then raises SettingsSaved and calls
 * CloseAction. A snapshot of the last loaded or saved model lets Cancel restore the properties
 * before closing. Separately, a license flag drives five lock properties, and the update state
 * runs either a silent check started by the constructor or a user-triggered check that can launch
 * an external updater.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using DataAcquisition.Services.Update;
using DataAcquisition.ViewModels;

namespace DataAnalysis.ViewModels
{
    public class DataAnalysisSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Settings store: Load is called once from the constructor and Save on each Save command;
        /// the constructor rejects a null service.
        /// </summary>
        private readonly DataAnalysis.Services.IDataAnalysisSettingsService _service;
        /// <summary>
        /// Model last loaded or saved; Cancel reapplies it so edits made since then are dropped. It
        /// is null only until LoadSettings runs inside the constructor.
        /// </summary>
        private DataAnalysis.Services.DataAnalysisSettings? _snapshot;

        /// <summary>
        /// Raised only after the model is persisted and theme and language were attempted, and
        /// before CloseAction runs.
        /// </summary>
        public event EventHandler? SettingsSaved;

        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand BrowseFolderCommand { get; private set; }
        public ICommand BrowseExportFolderCommand { get; private set; }
        public ICommand CheckForUpdatesCommand { get; private set; }
        /// <summary>
        /// Set by the view; Save and Cancel call it as their last step and simply skip it when it
        /// is null.
        /// </summary>
        public Action? CloseAction { get; set; }

        #region License Properties

        /// <summary>
        /// One flag behind all five lock properties; it starts false, so nothing reports locked
        /// until SetLicenseStatus(false) is called.
        /// </summary>
        private bool _isNotLicensed;
        public bool IsDisplayLocked => _isNotLicensed;
        public bool IsPlaybackLocked => _isNotLicensed;
        public bool IsFilesLocked => _isNotLicensed;
        public bool IsAppearanceLocked => _isNotLicensed;
        public bool IsAboutLocked => _isNotLicensed;

        /// <summary>
        /// Call after license check: SetLicenseStatus(licensed)
        /// </summary>
        public void SetLicenseStatus(bool isLicensed)
        {
            // The flag is inverted, so SetLicenseStatus(false) makes every lock property true. The
            // lock properties are computed, so each needs an explicit change notification to
            // refresh bindings.
            _isNotLicensed = !isLicensed;
            OnPropertyChanged(nameof(IsDisplayLocked));
            OnPropertyChanged(nameof(IsPlaybackLocked));
            OnPropertyChanged(nameof(IsFilesLocked));
            OnPropertyChanged(nameof(IsAppearanceLocked));
            OnPropertyChanged(nameof(IsAboutLocked));
        }

        /// <summary>
        /// Both read assembly attributes on every get, e.g. a file version of 1.2.3 yields "1.2.3"
        /// and "Version 1.2.3".
        /// </summary>
        public string CurrentVersion => GetCurrentVersion();
        public string AppVersion => "Version " + GetCurrentVersion();

        #endregion

        #region Update State

        /// <summary>
        /// Set when a check finds a newer remote version; together with _pendingUpdate it switches
        /// the update command from checking to launching the updater.
        /// </summary>
        private bool _updateAvailable;
        /// <summary>
        /// Info for the newer version found by the last successful check; its Version string is
        /// handed to the updater.
        /// </summary>
        private DataAcquisition.Services.Update.UpdateInfo? _pendingUpdate;

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            private set => SetProperty(ref _updateAvailable, value);
        }

        /// <summary>
        /// Starts as "Ready" in green and changes only through SetUpdateStatus.
        /// </summary>
        private string _updateStatusText = "Ready";
        public string UpdateStatusText
        {
            get => _updateStatusText;
            private set => SetProperty(ref _updateStatusText, value);
        }

        private Brush _updateStatusColor = GreenBrush;
        public Brush UpdateStatusColor
        {
            get => _updateStatusColor;
            private set => SetProperty(ref _updateStatusColor, value);
        }

        /// <summary>
        /// Keeps text and colour in step; every status change in this class goes through here.
        /// </summary>
        private void SetUpdateStatus(string text, Brush color)
        {
            UpdateStatusText = text;
            UpdateStatusColor = color;
        }

        /// <summary>
        /// Shared by all instances: green for up to date and the initial state, gray while
        /// checking, orange when an update is available, red on failure.
        /// </summary>
        private static readonly Brush GreenBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80));
        private static readonly Brush GrayBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(150, 150, 150));
        private static readonly Brush OrangeBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 152, 0));
        private static readonly Brush RedBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 67, 54));

        #endregion

        #region Available options

        /// <summary>
        /// The first entry is the fallback ApplyFromModel uses when the stored code matches none;
        /// only Code is written back to the model.
        /// </summary>
        public List<LanguageItem> AvailableLanguages { get; } = new List<LanguageItem>
        {
            new() { Code = "en-US", DisplayName = "English" },
            new() { Code = "fr-FR", DisplayName = "Français" },
            new() { Code = "es-ES", DisplayName = "Español" },
            new() { Code = "de-DE", DisplayName = "Deutsch" },
        };

        /// <summary>
        /// Theme names accepted from the stored model; any other value, null included, falls back
        /// to "Light".
        /// </summary>
        public List<string> AvailableThemes { get; } = new List<string>
        {
            "Light", "Dark", "Blue"
        };

        #endregion

        public DataAnalysisSettingsViewModel(DataAnalysis.Services.IDataAnalysisSettingsService settingsService)
        {
            _service = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

            SaveCommand           = new RelayCommand(ExecuteSave);
            CancelCommand         = new RelayCommand(ExecuteCancel);
            BrowseFolderCommand   = new RelayCommand(ExecuteBrowseFolder);
            BrowseExportFolderCommand = new RelayCommand(ExecuteBrowseExportFolder);
            CheckForUpdatesCommand = new RelayCommand(ExecuteCheckForUpdates);

            // Commands exist before settings load; LoadSettings fills the properties and the
            // snapshot Cancel relies on. The update check is not awaited, so the constructor
            // returns first and results arrive later through UpdateAvailable and the status
            // properties.
            LoadSettings();
            CheckForUpdatesSilentAsync();
        }

        #region Properties

        private int _lineThickness;
        public int LineThickness
        {
            get => _lineThickness;
            set => SetProperty(ref _lineThickness, value);
        }

        private bool _showLegend;
        public bool ShowLegend
        {
            get => _showLegend;
            set => SetProperty(ref _showLegend, value);
        }

        private bool _showMajorGridLines;
        public bool ShowMajorGridLines
        {
            get => _showMajorGridLines;
            set => SetProperty(ref _showMajorGridLines, value);
        }

        private bool _showMinorGridLines;
        public bool ShowMinorGridLines
        {
            get => _showMinorGridLines;
            set => SetProperty(ref _showMinorGridLines, value);
        }

        private double _defaultPlaybackSpeed;
        public double DefaultPlaybackSpeed
        {
            get => _defaultPlaybackSpeed;
            set => SetProperty(ref _defaultPlaybackSpeed, value);
        }

        private bool _loopPlayback;
        public bool LoopPlayback
        {
            get => _loopPlayback;
            set => SetProperty(ref _loopPlayback, value);
        }

        private bool _autoPlayOnOpen;
        public bool AutoPlayOnOpen
        {
            get => _autoPlayOnOpen;
            set => SetProperty(ref _autoPlayOnOpen, value);
        }

        private string? _defaultTdmsFolder;
        public string? DefaultTdmsFolder
        {
            get => _defaultTdmsFolder;
            set => SetProperty(ref _defaultTdmsFolder, value);
        }

        private int _maxRecentFiles;
        public int MaxRecentFiles
        {
            get => _maxRecentFiles;
            // Clamped to 3..20 on every set, including when loading, e.g. a stored 0 shows as 3
            // and 50 as 20; BuildModel reads the property, so the clamped value is what gets
            // saved.
            set => SetProperty(ref _maxRecentFiles, value < 3 ? 3 : value > 20 ? 20 : value);
        }

        private bool _autoLoadLastFile;
        public bool AutoLoadLastFile
        {
            get => _autoLoadLastFile;
            set => SetProperty(ref _autoLoadLastFile, value);
        }

        private string _exportFolder;
        /// <summary>
        /// The model's value may be null; BuildModel stores a null folder as an empty string.
        /// </summary>
        public string? ExportFolder
        {
            get => _exportFolder;
            set => SetProperty(ref _exportFolder, value);
        }

        private string _csvSeparator;
        /// <summary>
        /// A null separator is saved as ";".
        /// </summary>
        public string? CsvSeparator
        {
            get => _csvSeparator;
            set => SetProperty(ref _csvSeparator, value);
        }

        private LanguageItem _selectedLanguage;

        private string _selectedTheme;
        public LanguageItem? SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value);
        }

        public string? SelectedTheme
        {
            get => _selectedTheme;
            set => SetProperty(ref _selectedTheme, value);
        }

        #endregion

        #region Logic

        private void LoadSettings()
        {
            // The loaded object becomes the snapshot and is also applied to the properties.
            _snapshot = _service.Load();
            ApplyFromModel(_snapshot);
        }

        /// <summary>
        /// Assigns through the property setters, so bindings get change notifications and the
        /// MaxRecentFiles clamp applies.
        /// </summary>
        private void ApplyFromModel(DataAnalysis.Services.DataAnalysisSettings s)
        {
            LineThickness           = s.LineThickness;
            ShowLegend              = s.ShowLegend;
            ShowMajorGridLines      = s.ShowMajorGridLines;
            ShowMinorGridLines      = s.ShowMinorGridLines;
            DefaultPlaybackSpeed    = s.DefaultPlaybackSpeed;
            LoopPlayback            = s.LoopPlayback;
            AutoPlayOnOpen          = s.AutoPlayOnOpen;
            DefaultTdmsFolder       = s.DefaultTdmsFolder;
            MaxRecentFiles          = s.MaxRecentFiles;
            AutoLoadLastFile        = s.AutoLoadLastFile;
            ExportFolder            = s.ExportFolder;
            CsvSeparator            = s.CsvSeparator;

            // A null language means "en-US"; an unknown code such as "it-IT" matches no entry and
            // falls back to the first one, English.
            string lang = s.Language ?? "en-US";
            SelectedLanguage = AvailableLanguages.Find(l => l.Code == lang) ?? AvailableLanguages[0];
            SelectedTheme    = AvailableThemes.Contains(s.Theme) ? s.Theme : "Light";
        }

        /// <summary>
        /// Inverse of ApplyFromModel, replacing nulls with defaults: empty folders, ";" separator,
        /// "en-US" and "Light".
        /// </summary>
        private DataAnalysis.Services.DataAnalysisSettings BuildModel() => new()
        {
            LineThickness        = LineThickness,
            ShowLegend           = ShowLegend,
            ShowMajorGridLines   = ShowMajorGridLines,
            ShowMinorGridLines   = ShowMinorGridLines,
            DefaultPlaybackSpeed = DefaultPlaybackSpeed,
            LoopPlayback         = LoopPlayback,
            AutoPlayOnOpen       = AutoPlayOnOpen,
            DefaultTdmsFolder    = DefaultTdmsFolder ?? string.Empty,
            MaxRecentFiles       = MaxRecentFiles,
            AutoLoadLastFile     = AutoLoadLastFile,
            ExportFolder         = ExportFolder ?? string.Empty,
            CsvSeparator         = CsvSeparator ?? ";",
            Language             = SelectedLanguage?.Code ?? "en-US",
            Theme                = SelectedTheme ?? "Light"
        };

        #region Version

        /// <summary>
        /// Prefers a non-blank AssemblyFileVersion, then the assembly name version, then "0.0.0".
        /// The update checks parse this with System.Version, so a string it cannot parse throws
        /// there and lands in their catch blocks.
        /// </summary>
        private static string GetCurrentVersion()
        {
            Assembly asm = typeof(DataAnalysisSettingsViewModel).Assembly;
            AssemblyFileVersionAttribute? fileVersion = asm.GetCustomAttribute<AssemblyFileVersionAttribute>();
            if (fileVersion != null && !string.IsNullOrWhiteSpace(fileVersion.Version))
                return fileVersion.Version;
            return asm.GetName().Version?.ToString() ?? "0.0.0";
        }
        #endregion

        #region Save / Cancel

        private void ExecuteSave()
        {
            // Built from the current properties, persisted, then kept as the snapshot so a later
            // Cancel restores the saved values; if Save throws, the snapshot, theme, language and
            // event are all skipped.
            DataAnalysis.Services.DataAnalysisSettings model = BuildModel();
            _service.Save(model);
            _snapshot = model;

            // Apply theme immediately without restart
            try { DataAcquisition.Services.Themes.ThemeManager.Instance.ApplyTheme(model.Theme ?? "Light"); }
            catch { /* ignore if themes not loaded */ }

            // Apply language immediately without restart
            try { DataAcquisition.Services.Localization.LocalizationService.Instance.SetLanguage(model.Language ?? "en-US"); }
            catch { /* ignore if locales not loaded */ }

            // Subscribers see the settings only after they are persisted.
            SettingsSaved?.Invoke(this, EventArgs.Empty);
            CloseAction?.Invoke();
        }

        private void ExecuteCancel()
        {
            // Runs every snapshot value back through the setters, undoing edits made since the
            // last load or save; update state is left as it is.
            ApplyFromModel(_snapshot!);
            CloseAction?.Invoke();
        }

        #endregion

        #region Folder browser

        /// <summary>
        /// The dialog opens at the current folder; a cancelled dialog leaves the property
        /// unchanged, and the using declaration disposes it when the method ends.
        /// </summary>
        private void ExecuteBrowseFolder()
        {
            using FolderBrowserDialog dlg = new()
            {
                Description = DataAcquisition.Services.Localization.LocalizationService.Instance["DaBrowseTdmsFolderDescription"],
                SelectedPath = DefaultTdmsFolder,
                ShowNewFolderButton = true
            };
            if (dlg.ShowDialog() == DialogResult.OK)
                DefaultTdmsFolder = dlg.SelectedPath;
        }

        /// <summary>
        /// Same flow as the data folder browser, applied to ExportFolder.
        /// </summary>
        private void ExecuteBrowseExportFolder()
        {
            using FolderBrowserDialog dlg = new()
            {
                Description = DataAcquisition.Services.Localization.LocalizationService.Instance["DaBrowseExportFolderDescription"],
                SelectedPath = ExportFolder,
                ShowNewFolderButton = true,
            };
            if (dlg.ShowDialog() == DialogResult.OK)
                ExportFolder = dlg.SelectedPath;
        }

        #endregion

        #region Update logic

        /// <summary>
        /// Changes state only when the remote version is newer; otherwise the status stays "Ready".
        /// Every exception, including a version string that cannot be parsed, is swallowed, and as
        /// an async void method it never delays the constructor.
        /// </summary>
        private async void CheckForUpdatesSilentAsync()
        {
            try
            {
                UpdateService svc = new();
                UpdateInfo info = await svc.GetLatestVersionAsync("https://updates.example", default, app: "DataAnalysis");
                // Both strings are parsed by System.Version, which compares component by
                // component, e.g. 1.10.0 is greater than 1.9.5.
                Version remote = new(info.Version);
                Version current = new(GetCurrentVersion());
                if (remote > current)
                {
                    _pendingUpdate = info;
                    UpdateAvailable = true;
                    SetUpdateStatus(
                        string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateAvailable"], info.Version),
                        OrangeBrush);
                }
            }
            catch
            {
                // Silent — don't bother the user on open
            }
        }

        /// <summary>
        /// Works in two phases: once an update is found and still pending, a click launches the
        /// updater without checking again.
        /// </summary>
        private async void ExecuteCheckForUpdates()
        {
            // If update already found and pending, launch updater
            if (UpdateAvailable && _pendingUpdate != null)
            {
                LaunchUpdater("https://updates.example", _pendingUpdate.Version);
                return;
            }

            // The gray checking status is set before the await, so the view shows progress while
            // the request runs.
            SetUpdateStatus(
                DataAcquisition.Services.Localization.LocalizationService.Instance["DaCheckingForUpdates"],
                GrayBrush);

            try
            {
                UpdateService svc = new();
                UpdateInfo info = await svc.GetLatestVersionAsync("https://updates.example", default, app: "DataAnalysis");
                Version remote = new(info.Version);
                Version current = new(GetCurrentVersion());

                if (remote > current)
                {
                    _pendingUpdate = info;
                    UpdateAvailable = true;

                    // Ask user: launch updater now?
                    SetUpdateStatus(
                        string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateAvailable"], info.Version),
                        OrangeBrush);

                    // Modal confirmation; only an explicit true launches the updater. Otherwise
                    // the update stays pending, so the next click of the command launches it
                    // directly.
                    bool? confirm = new DataAcquisition.Views.CustomMessageWindows.CustomConfirmWindow(
                        DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateAvailableTitle"],
                        string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateAvailableMessage"],
                            info.Version)).ShowDialog();

                    if (confirm == true)
                        LaunchUpdater("https://updates.example", info.Version);
                }
                else
                {
                    // Clears any pending update so the next click runs a fresh check.
                    UpdateAvailable = false;
                    _pendingUpdate = null;
                    SetUpdateStatus(
                        string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpToDate"], GetCurrentVersion()),
                        GreenBrush);

                    new DataAcquisition.Views.CustomMessageWindows.CustomMessageWindow
                    {
                        Title = DataAcquisition.Services.Localization.LocalizationService.Instance["DaNoUpdateTitle"],
                        Message = string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaNoUpdateMessage"], GetCurrentVersion()),
                        IconType = MessageBoxImage.Information
                    }.ShowDialog();
                }
            }
            catch (HttpRequestException)
            {
                // Network failures reaching the update server get their own warning; resetting
                // UpdateAvailable makes the next click check again.
                UpdateAvailable = false;
                SetUpdateStatus(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateServerUnreachable"], RedBrush);

                new DataAcquisition.Views.CustomMessageWindows.CustomMessageWindow
                {
                    Title = DataAcquisition.Services.Localization.LocalizationService.Instance["DaConnectionErrorTitle"],
                    Message = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateServerUnreachable"],
                    IconType = MessageBoxImage.Warning
                }.ShowDialog();
            }
            catch (Exception)
            {
                // Any other failure, such as an unparseable version string, shows a red status and
                // an error dialog.
                UpdateAvailable = false;
                SetUpdateStatus(DataAcquisition.Services.Localization.LocalizationService.Instance["DaCheckFailedStatus"], RedBrush);

                new DataAcquisition.Views.CustomMessageWindows.CustomMessageWindow
                {
                    Title = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdaterLaunchErrorTitle"],
                    Message = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdateServerUnreachable"],
                    IconType = MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Expects the updater executable next to the application; when it is missing a warning is
        /// shown and nothing is started.
        /// </summary>
        private void LaunchUpdater(string serverUrl, string targetVersion)
        {
            try
            {
                string updaterPath = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, "SolriVikUpdater.exe");

                if (!System.IO.File.Exists(updaterPath))
                {
                    new DataAcquisition.Views.CustomMessageWindows.CustomMessageWindow
                    {
                        Title = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdaterNotFoundTitle"],
                        Message = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdaterNotFoundMessage"],
                        IconType = MessageBoxImage.Warning
                    }.ShowDialog();
                    return;
                }

                // Server and version are quoted so values with spaces stay single arguments, e.g.
                // version 2.1.0 becomes --version "2.1.0".
                string argument = $"--server \"{serverUrl}\" --version \"{targetVersion}\" --app DataAnalysis";

                // Started through the shell; this method does not wait for the updater and does
                // not close the running application.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = updaterPath,
                    Arguments = argument,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // Any failure while building the path or starting the process is shown with the
                // exception's message.
                new DataAcquisition.Views.CustomMessageWindows.CustomMessageWindow
                {
                    Title = DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdaterLaunchErrorTitle"],
                    Message = string.Format(DataAcquisition.Services.Localization.LocalizationService.Instance["DaUpdaterLaunchErrorMessage"], ex.Message),
                    IconType = MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        #endregion

        #endregion
    }
}
