/*
 * Backs a settings window for the reporting module, covering saved preferences, license details
 * and update checks. Saved settings are loaded through the settings service into bindable
 * properties, and a copy is kept so Cancel can restore it. Save builds a new model from those
 * properties, stores it, applies the theme, raises SettingsSaved and closes the window. The
 * license section reads the optional license service into a status string. That string drives the
 * badge brushes and whether removal is allowed, and every import, registration, refresh or removal
 * reloads the license and then calls LoadLicenseInfo. Update checks run once silently on
 * construction and again on demand; a newer version found by either is kept so the external
 * updater can be launched later without asking the server again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataReporting.Services;
using DataReporting.Views;
using DataAcquisition.Services.Licensing;
using DataAcquisition.Services.Localization;
using DataAcquisition.Services.Themes;
using DataAcquisition.Services.Update;
using DataAcquisition.ViewModels;
using DataAcquisition.Views.CustomMessageWindows;

namespace DataReporting.ViewModels
{
    public class DataReportingSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Required collaborator; the constructor throws ArgumentNullException when it is null, so
        /// every later Load and Save call can assume it exists.
        /// </summary>
        private readonly IDataReportingSettingsService _service;
        /// <summary>
        /// Optional collaborator. When it is null, LoadLicenseInfo fills in trial defaults, import
        /// and registration show an unavailable message, and removal returns without doing
        /// anything.
        /// </summary>
        private readonly ILicenseService? _licenseService;
        /// <summary>
        /// Last settings model that was loaded or saved. ExecuteCancel re-applies it, so edits made
        /// since the window opened or since the last save are thrown away. It is first assigned in
        /// LoadSettings during construction.
        /// </summary>
        private DataReportingSettings _snapshot;

        /// <summary>
        /// Raised only from ExecuteSave, after the model is stored and the theme applied, and
        /// before CloseAction runs.
        /// </summary>
        public event EventHandler? SettingsSaved;
        /// <summary>
        /// Raised only after a successful file import or server registration; refresh and removal
        /// reload the license without raising it.
        /// </summary>
        public event EventHandler? LicenseChanged;

        // ------------------------------------------------------------------
        // Status-colour brushes
        // ------------------------------------------------------------------
        private static readonly Brush GreenBrush = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
        private static readonly Brush GrayBrush = new SolidColorBrush(Color.FromRgb(0x96, 0x96, 0x96));
        private static readonly Brush RedBrush = new SolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36));

        // ------------------------------------------------------------------
        // Window / action
        // ------------------------------------------------------------------

        public Action? CloseAction { get; set; }

        // ------------------------------------------------------------------
        // Choice lists
        // ------------------------------------------------------------------

        public List<string> AvailableThemes { get; }
        /// <summary>
        /// Stored languages and themes that are not in these lists are replaced by defaults in
        /// ApplyFromModel. The match is case-sensitive, so a stored "fr" is replaced by "EN".
        /// </summary>
        public List<string> AvailableLanguages { get; }

        // ------------------------------------------------------------------
        // Backing fields
        // ------------------------------------------------------------------

        private string? _selectedTheme;
        private string? _selectedLanguage;
        private string? _exportFolder;
        private string? _companyName;
        private string? _companyLogoPath;
        private bool _showCompanyLogo;
        private string? _clientLogoPath;
        private bool _showClientLogo;
        private string? _watermarkText;
        /// <summary>
        /// Holds a status name such as "Active", "Expired", "Invalid" or "Trial". It is written
        /// through the LicenseStatus setter so the badge properties and the remove command's
        /// enabled state follow it.
        /// </summary>
        private string? _licenseStatus;

        // License fields
        private bool _isLicensed;
        private string _machineId;
        private string _licenseEdition;
        private string _licensedTo;
        /// <summary>
        /// Has no property of its own; ExpirationText reads it, and LoadLicenseInfo raises the
        /// change for ExpirationText after writing it.
        /// </summary>
        private DateTime _expirationDate;

        // Update fields
        private UpdateInfo? _pendingUpdate;
        private bool _updateAvailable;
        private string? _updateStatusText;
        private Brush? _updateStatusColor;

        private string? _licenseStatusText;
        private Brush? _licenseStatusColor;

        /// <summary>
        /// Parsed with System.Version in both update checks. A file version that is not in dotted
        /// numeric form makes the check throw, and the catch blocks then handle it.
        /// </summary>
        public string AppVersion { get; }
        /// <summary>
        /// Computed once in the constructor from the first license query; later imports,
        /// registrations or removals do not change it.
        /// </summary>
        public string LicenseState { get; }
        /// <summary>
        /// Looked up in the localization service on every read rather than stored.
        /// </summary>
        public string CheckForUpdatesLabel => LocalizationService.Instance["DaCheckUpdatesButton"];
        public string InstallUpdateLabel => LocalizationService.Instance["DaInstallUpdateButton"];

        // License properties
        public bool IsLicensed
        {
            get => _isLicensed;
            private set
            {
                // IsNotLicensed is derived from this value, so its change is announced here as
                // well.
                if (SetProperty(ref _isLicensed, value))
                    OnPropertyChanged(nameof(IsNotLicensed));
            }
        }
        public bool IsNotLicensed => !IsLicensed;
        /// <summary>
        /// Fixed at construction as a subfolder of the roaming application-data folder and never
        /// reassigned.
        /// </summary>
        public string ReportsFolder { get; }
        /// <summary>
        /// Rebuilt by LoadFeatures on every license reload. Clearing and refilling it, instead of
        /// replacing it, keeps existing bindings attached to the same instance.
        /// </summary>
        public ObservableCollection<DrFeatureItem> Features { get; }

        // ------------------------------------------------------------------
        // Commands
        // ------------------------------------------------------------------

        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand BrowseExportFolderCommand { get; }
        public RelayCommand ImportLogoCommand { get; }
        public RelayCommand ClearLogoCommand { get; }
        public RelayCommand ImportClientLogoCommand { get; }
        public RelayCommand ClearClientLogoCommand { get; }
        public RelayCommand CheckForUpdatesCommand { get; }
        public RelayCommand RefreshLicenseCommand { get; }
        public RelayCommand CopyMachineIdCommand { get; }
        public RelayCommand ImportLicenseCommand { get; }
        public RelayCommand RegisterLicenseCommand { get; }
        public RelayCommand RemoveLicenseCommand { get; }

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------

        public DataReportingSettingsViewModel(IDataReportingSettingsService service, DataAcquisition.Services.Licensing.ILicenseService? licenseService = null)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _licenseService = licenseService;

            AvailableThemes = new List<string>
            {
                "Light", "Dark", "Blue"
            };
            AvailableLanguages = new List<string> { "EN", "FR" };

            Features = new ObservableCollection<DrFeatureItem>();

            // Default values
            _showCompanyLogo = true;
            _showClientLogo = true;
            // The status default is written to the field, not the property, because the property
            // setter calls RemoveLicenseCommand, which does not exist yet at this point.
            _licenseStatus = "Trial";
            _machineId = "";
            _licenseEdition = "Trial Edition";
            _licensedTo = "Not registered";
            // Placeholder expiry fourteen days from now. LoadLicenseInfo overwrites it in every
            // path that reaches its assignment.
            _expirationDate = DateTime.Now.AddDays(14);
            _updateStatusText = "Ready";
            _updateStatusColor = GreenBrush;
            _licenseStatusText = "Ready";
            _licenseStatusColor = GreenBrush;

            // Initialize commands
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
            BrowseExportFolderCommand = new RelayCommand(ExecuteBrowseExportFolder);
            ImportLogoCommand = new RelayCommand(ExecuteImportLogo);
            ClearLogoCommand = new RelayCommand(ExecuteClearLogo);
            ImportClientLogoCommand = new RelayCommand(ExecuteImportClientLogo);
            ClearClientLogoCommand = new RelayCommand(ExecuteClearClientLogo);
            CheckForUpdatesCommand = new RelayCommand(ExecuteCheckForUpdates);
            RefreshLicenseCommand = new RelayCommand(ExecuteRefreshLicense);
            CopyMachineIdCommand = new RelayCommand(ExecuteCopyMachineId);
            ImportLicenseCommand = new RelayCommand(ExecuteImportLicense);
            RegisterLicenseCommand = new RelayCommand(ExecuteRegisterLicense);
            // Its enabled state follows CanRemoveLicense. The LicenseStatus setter calls
            // RaiseCanExecuteChanged so the button updates when the status changes.
            RemoveLicenseCommand = new RelayCommand(ExecuteRemoveLicense, CanExecuteRemoveLicense);

            // First license query. LicenseState is derived from this value and never updated,
            // while LoadLicenseInfo sets IsLicensed again right after.
            IsLicensed = _licenseService?.IsFeatureEnabled("DataReporting") ?? false;
            LicenseState = IsLicensed ? "Active" : "Not licensed";
            // Fallback order is the file version attribute, then the assembly version, then a
            // fixed literal.
            AppVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";

            ReportsFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SolriVik", "Reports");

            // Load settings
            LoadSettings();
            LoadLicenseInfo();

            // Auto-check for updates on page load
            CheckForUpdatesSilentAsync();
        }

        // ------------------------------------------------------------------
        // Properties
        // ------------------------------------------------------------------

        public string? SelectedTheme
        {
            get => _selectedTheme;
            set => SetProperty(ref _selectedTheme, value);
        }

        public string? SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value);
        }

        public string? ExportFolder
        {
            get => _exportFolder;
            set => SetProperty(ref _exportFolder, value);
        }

        public string? CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        public string? CompanyLogoPath
        {
            get => _companyLogoPath;
            set
            {
                // HasLogo and LogoImageSource both derive from the path, so both are re-announced
                // whenever the path actually changes.
                if (SetProperty(ref _companyLogoPath, value))
                {
                    OnPropertyChanged(nameof(HasLogo));
                    OnPropertyChanged(nameof(LogoImageSource));
                }
            }
        }

        public bool ShowCompanyLogo
        {
            get => _showCompanyLogo;
            set => SetProperty(ref _showCompanyLogo, value);
        }

        /// <summary>
        /// Checks the file on every read. If the copied logo is deleted, the logo disappears even
        /// though the stored path is unchanged.
        /// </summary>
        public bool HasLogo => !string.IsNullOrEmpty(_companyLogoPath) && File.Exists(_companyLogoPath);

        public ImageSource? LogoImageSource
        {
            get
            {
                // Returns null when there is no file and also when decoding fails, for example for
                // a file picked under the all-files filter that is not an image.
                if (!HasLogo) return null;
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(_companyLogoPath!, UriKind.Absolute);
                    // OnLoad reads the whole image and releases the file, so a later import can
                    // overwrite the logo copy while it is displayed; the image cache is skipped so
                    // the overwritten copy is read again.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmap.EndInit();
                    return bitmap;
                }
                catch
                {
                    return null;
                }
            }
        }

        // Client Logo
        public string? ClientLogoPath
        {
            get => _clientLogoPath;
            set
            {
                // Mirrors the company logo: the derived flag and the image are re-announced only
                // when the path value really changes.
                if (SetProperty(ref _clientLogoPath, value))
                {
                    OnPropertyChanged(nameof(HasClientLogo));
                    OnPropertyChanged(nameof(ClientLogoImageSource));
                }
            }
        }

        public bool ShowClientLogo
        {
            get => _showClientLogo;
            set => SetProperty(ref _showClientLogo, value);
        }

        /// <summary>
        /// Same rule as HasLogo: the path must be non-empty and the file must exist at the moment
        /// of reading.
        /// </summary>
        public bool HasClientLogo => !string.IsNullOrEmpty(_clientLogoPath) && File.Exists(_clientLogoPath);

        public ImageSource? ClientLogoImageSource
        {
            get
            {
                // Returns null for a missing file or any load failure. The cache settings below
                // are the same as for the company logo, so re-importing over the same path shows
                // the new image.
                if (!HasClientLogo) return null;
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(_clientLogoPath!, UriKind.Absolute);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmap.EndInit();
                    return bitmap;
                }
                catch
                {
                    return null;
                }
            }
        }

        public string? WatermarkText
        {
            get => _watermarkText;
            set => SetProperty(ref _watermarkText, value);
        }

        // License properties
        public string? LicenseStatus
        {
            get => _licenseStatus;
            private set
            {
                // The badge properties and CanRemoveLicense are computed from _licenseStatus with
                // no backing fields of their own, so each is re-announced here when the status
                // actually changes.
                if (SetProperty(ref _licenseStatus, value))
                {
                    OnPropertyChanged(nameof(StatusBadgeText));
                    OnPropertyChanged(nameof(StatusBadgeBackground));
                    OnPropertyChanged(nameof(StatusBadgeForeground));
                    OnPropertyChanged(nameof(StatusBadgeBorder));
                    OnPropertyChanged(nameof(CanRemoveLicense));
                    RemoveLicenseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string MachineId
        {
            get => _machineId;
            private set => SetProperty(ref _machineId, value);
        }

        public string LicenseEdition
        {
            get => _licenseEdition;
            private set => SetProperty(ref _licenseEdition, value);
        }

        public string LicensedTo
        {
            get => _licensedTo;
            private set => SetProperty(ref _licensedTo, value);
        }

        public string ExpirationText
        {
            get
            {
                // Whole days are counted by truncation, and a date in the past clamps to zero. For
                // example, 2.7 days ahead gives 2, and 3 days ago gives 0. The date is formatted
                // as year-month-day.
                var daysLeft = (_expirationDate - DateTime.Now).TotalDays;
                var days = (int)(daysLeft > 0 ? daysLeft : 0);
                return $"{_expirationDate:yyyy-MM-dd} ({days} day(s) remaining)";
            }
        }

        /// <summary>
        /// Only a license that is present and was not marked invalid can be removed. Trial, Invalid
        /// and any other status name leave the remove command disabled.
        /// </summary>
        public bool CanRemoveLicense => _licenseStatus == "Active" || _licenseStatus == "Expired";

        public string StatusBadgeText
        {
            get
            {
                // Any status without its own case, including "Trial" and enum names other than the
                // three listed, falls through to the trial badge. The three brush properties below
                // use the same mapping.
                return _licenseStatus switch
                {
                    "Active" => "✓ ACTIVE",
                    "Expired" => "⚠ EXPIRED",
                    "Invalid" => "✗ INVALID",
                    _ => "◷ TRIAL"
                };
            }
        }

        public Brush StatusBadgeBackground
        {
            get
            {
                // Each read creates a new brush, so an equal status still yields a new object
                // every time.
                return _licenseStatus switch
                {
                    "Active" => new SolidColorBrush(Color.FromRgb(232, 245, 233)),
                    "Expired" => new SolidColorBrush(Color.FromRgb(255, 243, 224)),
                    "Invalid" => new SolidColorBrush(Color.FromRgb(255, 235, 238)),
                    _ => new SolidColorBrush(Color.FromRgb(227, 242, 253))
                };
            }
        }

        public Brush StatusBadgeForeground
        {
            get
            {
                return _licenseStatus switch
                {
                    "Active" => new SolidColorBrush(Color.FromRgb(46, 125, 50)),
                    "Expired" => new SolidColorBrush(Color.FromRgb(230, 81, 0)),
                    "Invalid" => new SolidColorBrush(Color.FromRgb(198, 40, 40)),
                    _ => new SolidColorBrush(Color.FromRgb(21, 101, 192))
                };
            }
        }

        public Brush StatusBadgeBorder
        {
            get
            {
                return _licenseStatus switch
                {
                    "Active" => new SolidColorBrush(Color.FromRgb(76, 175, 80)),
                    "Expired" => new SolidColorBrush(Color.FromRgb(255, 152, 0)),
                    "Invalid" => new SolidColorBrush(Color.FromRgb(244, 67, 54)),
                    _ => new SolidColorBrush(Color.FromRgb(33, 150, 243))
                };
            }
        }

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            private set => SetProperty(ref _updateAvailable, value);
        }

        public string? UpdateStatusText
        {
            get => _updateStatusText;
            private set => SetProperty(ref _updateStatusText, value);
        }

        public Brush? UpdateStatusColor
        {
            get => _updateStatusColor;
            private set => SetProperty(ref _updateStatusColor, value);
        }

        /// <summary>
        /// Sets text and colour together so the two never describe different outcomes.
        /// </summary>
        private void SetUpdateStatus(string text, Brush color)
        {
            UpdateStatusText = text;
            UpdateStatusColor = color;
        }

        public string? LicenseStatusText
        {
            get => _licenseStatusText;
            private set => SetProperty(ref _licenseStatusText, value);
        }

        public Brush? LicenseStatusColor
        {
            get => _licenseStatusColor;
            private set => SetProperty(ref _licenseStatusColor, value);
        }

        private void SetLicenseStatus(string text, Brush color)
        {
            LicenseStatusText = text;
            LicenseStatusColor = color;
        }

        // ------------------------------------------------------------------
        // Private helpers
        // ------------------------------------------------------------------

        private void LoadSettings()
        {
            // The loaded model is kept as the Cancel snapshot before its values are pushed into
            // the bindable properties.
            _snapshot = _service.Load();
            ApplyFromModel(_snapshot);
        }

        private void ApplyFromModel(DataReportingSettings s)
        {
            // A stored theme outside the list is replaced. For example, "dark" or an empty value
            // becomes "Dark", while "Blue" is kept.
            SelectedTheme = AvailableThemes.Contains(s.Theme) ? s.Theme : "Dark";
            SelectedLanguage = AvailableLanguages.Contains(s.Language) ? s.Language : "EN";
            // Null paths and names become empty strings so bindings never receive null. Only the
            // watermark gets a non-empty default.
            ExportFolder = s.ExportFolder ?? string.Empty;
            CompanyName = s.CompanyName ?? string.Empty;
            // Going through the property setters raises the derived logo notifications, so logos
            // update on both load and Cancel.
            CompanyLogoPath = s.CompanyLogoPath ?? string.Empty;
            ShowCompanyLogo = s.ShowCompanyLogo;
            ClientLogoPath = s.ClientLogoPath ?? string.Empty;
            ShowClientLogo = s.ShowClientLogo;
            WatermarkText = s.WatermarkText ?? "DRAFT";
        }

        /// <summary>
        /// Uses the same defaults as ApplyFromModel, so a save followed by a reload gives back the
        /// same values.
        /// </summary>
        private DataReportingSettings BuildModel() => new DataReportingSettings
        {
            Theme = SelectedTheme ?? "Dark",
            Language = SelectedLanguage ?? "EN",
            ExportFolder = ExportFolder ?? string.Empty,
            CompanyName = CompanyName ?? string.Empty,
            CompanyLogoPath = CompanyLogoPath ?? string.Empty,
            ShowCompanyLogo = ShowCompanyLogo,
            ClientLogoPath = ClientLogoPath ?? string.Empty,
            ShowClientLogo = ShowClientLogo,
            WatermarkText = WatermarkText ?? "DRAFT"
        };

        private void LoadLicenseInfo()
        {
            // Every failure is swallowed. Properties set before an exception keep their new
            // values, and the properties and features after it keep their old ones.
            try
            {
                if (_licenseService == null)
                {
                    IsLicensed = false;
                    // Without a license service, the machine ID comes from the local generator
                    // instead.
                    MachineId = MachineIdGenerator.Generate();
                    LicenseEdition = "Trial Edition";
                    LicensedTo = "Not registered";
                    _expirationDate = DateTime.Now.AddDays(14);
                    LicenseStatus = "Trial";
                }
                else
                {
                    MachineId = _licenseService.GetCurrentMachineId() ?? "";

                    var appEnabled = _licenseService.IsFeatureEnabled("DataReporting");
                    IsLicensed = appEnabled;

                    // Prefer the reporting license; fall back to CurrentLicense
                    var lic = _licenseService.CurrentLicenseRep ?? _licenseService.CurrentLicense;

                    // A license whose status is Invalid is handled the same as having no license
                    // at all.
                    if (lic != null && lic.Status != DataAcquisition.Services.Licensing.LicenseStatus.Invalid)
                    {
                        // The license name is preferred over the edition name. For example, a
                        // license with no name but an edition "Pro" shows "Pro", and one with
                        // neither shows "Unknown".
                        LicenseEdition = lic.LicenseName ?? lic.EditionName ?? "Unknown";
                        LicensedTo = lic.LicensedTo ?? "Unknown";
                        _expirationDate = lic.ExpirationDate;
                        // The status comes from the enum name only when the reporting feature is
                        // enabled. An Active license that does not enable the feature is shown as
                        // "Invalid" and cannot be removed.
                        LicenseStatus = appEnabled ? lic.Status.ToString() : "Invalid";
                    }
                    else
                    {
                        LicenseEdition = "No License";
                        LicensedTo = "Not registered";
                        // With no usable license the expiry is set to now, so ExpirationText shows
                        // today with zero days remaining.
                        _expirationDate = DateTime.Now;
                        LicenseStatus = "Invalid";
                    }
                }

                // ExpirationText is computed, so its change has to be announced by hand after
                // _expirationDate is written.
                OnPropertyChanged(nameof(ExpirationText));
                LoadFeatures();
            }
            catch
            {
            }
        }

        private void LoadFeatures()
        {
            Features.Clear();
            // All eight entries share one flag: either the whole feature list shows as enabled, or
            // none of it does. With no license service, every entry is disabled.
            var drEnabled = _licenseService?.IsFeatureEnabled("DataReporting") ?? false;
            Features.Add(new DrFeatureItem("Report Authoring", drEnabled));
            Features.Add(new DrFeatureItem("PDF Export", drEnabled));
            Features.Add(new DrFeatureItem("DOCX Export", drEnabled));
            Features.Add(new DrFeatureItem("Print Preview", drEnabled));
            Features.Add(new DrFeatureItem("Email Export", drEnabled));
            Features.Add(new DrFeatureItem("Template Engine", drEnabled));
            Features.Add(new DrFeatureItem("Revision History", drEnabled));
            Features.Add(new DrFeatureItem("Digital Signature", drEnabled));
        }

        // ------------------------------------------------------------------
        // Command handlers
        // ------------------------------------------------------------------

        private void ExecuteSave()
        {
            // The model is stored before anything else. If Save throws, the snapshot stays
            // unchanged and the theme, the event and the close are all skipped.
            var model = BuildModel();
            _service.Save(model);
            // Updating the snapshot makes a later Cancel fall back to these saved values instead
            // of the values loaded at startup.
            _snapshot = model;

            try
            {
                // A theme that fails to apply is ignored, so the save still completes and the
                // window still closes.
                ThemeManager.Instance.ApplyTheme(model.Theme ?? "Light");
            }
            catch { }

            SettingsSaved?.Invoke(this, EventArgs.Empty);
            CloseAction?.Invoke();
        }

        private void ExecuteCancel()
        {
            // Pushes the snapshot back through the setters, so every edit since the last load or
            // save is undone before the window closes.
            ApplyFromModel(_snapshot);
            CloseAction?.Invoke();
        }

        private void ExecuteBrowseExportFolder()
        {
            // Opens at the current export folder. If the dialog is dismissed, ExportFolder is left
            // as it was.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select default export folder for PDF and DOCX files",
                SelectedPath = ExportFolder,
                ShowNewFolderButton = true
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportFolder = dialog.SelectedPath;
            }
        }

        private void ExecuteImportLogo()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Company Logo",
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() == true)
            {
                // The selected image is copied into a per-user logos folder, and the copy's path
                // is what gets stored, not the original path.
                var logosFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DataAcquisition", "Logos");

                try
                {
                    // A failure here is ignored. The File.Copy below then fails too, and its catch
                    // leaves the previous logo path in place.
                    Directory.CreateDirectory(logosFolder);
                }
                catch { }

                var ext = Path.GetExtension(dialog.FileName);
                // The original extension is kept on a fixed base name. For example,
                // "C:\img\logo.PNG" becomes "company_logo.PNG". Importing a JPG later writes a
                // separate file, and the path moves to that new file.
                var destPath = Path.Combine(logosFolder, "company_logo" + ext);

                try
                {
                    // Overwrite is allowed, so importing again with the same extension replaces
                    // the earlier copy in place.
                    File.Copy(dialog.FileName, destPath, true);
                    CompanyLogoPath = destPath;
                    // An overwritten copy keeps its path, which raises no change, so the image is
                    // announced again.
                    OnPropertyChanged(nameof(LogoImageSource));
                }
                catch { }
            }
        }

        private void ExecuteClearLogo()
        {
            // Only the stored path is cleared; the copied file stays in the logos folder.
            CompanyLogoPath = string.Empty;
        }

        private void ExecuteImportClientLogo()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Client Logo",
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog() == true)
            {
                var logosFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DataAcquisition", "Logos");

                try
                {
                    Directory.CreateDirectory(logosFolder);
                }
                catch { }

                var ext = Path.GetExtension(dialog.FileName);
                // Same naming rule as the company logo, with its own base name, so the two logos
                // never overwrite each other.
                var destPath = Path.Combine(logosFolder, "client_logo" + ext);

                try
                {
                    File.Copy(dialog.FileName, destPath, true);
                    ClientLogoPath = destPath;
                    // A re-import that keeps the same extension produces the same path, so no
                    // change is raised; the image is announced explicitly so the new file gets
                    // loaded.
                    OnPropertyChanged(nameof(ClientLogoImageSource));
                }
                catch { }
            }
        }

        private void ExecuteClearClientLogo()
        {
            // Clears only the stored path and leaves the copied file on disk.
            ClientLogoPath = string.Empty;
        }

        /// <summary>
        /// Background check on page load — stores result but does not show a dialog.
        /// </summary>
        private async void CheckForUpdatesSilentAsync()
        {
            try
            {
                var updateService = new UpdateService();
                var latest = await updateService.GetLatestVersionAsync("https://update-server.example", default, "DataReporting");
                // Both strings go through System.Version. A malformed value throws, and the catch
                // below swallows it.
                var current = new Version(AppVersion);
                var available = new Version(latest.Version);

                // The comparison is numeric per component, so 1.2.10 counts as newer than 1.2.9. A
                // missing component counts as lower, so 1.2 is older than 1.2.0. When nothing is
                // newer, the status text is left untouched.
                if (available > current)
                {
                    _pendingUpdate = latest;
                    UpdateAvailable = true;
                    SetUpdateStatus($"Data Reporting {latest.Version} available",
                                    new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)));
                }
            }
            catch
            {
                // Silent — no update or server unreachable
            }
        }

        /// <summary>
        /// Installs the pending update if one is known; otherwise checks the server for one.
        /// </summary>
        private async void ExecuteCheckForUpdates()
        {
            // A version found earlier is installed straight away. No confirmation is asked here
            // and the server is not queried again.
            if (UpdateAvailable && _pendingUpdate != null)
            {
                LaunchUpdater(_pendingUpdate.Version);
                return;
            }

            // The grey interim status stays visible until one of the branches below replaces it.
            SetUpdateStatus("Checking for updates…", GrayBrush);
            try
            {
                var updateService = new UpdateService();
                var latest = await updateService.GetLatestVersionAsync("https://update-server.example", default, "DataReporting");
                var current = new Version(AppVersion);
                var available = new Version(latest.Version);

                // Same numeric comparison as the silent check. The version is recorded as pending
                // before the confirmation, so declining still leaves the install path available on
                // the next press.
                if (available > current)
                {
                    _pendingUpdate = latest;
                    UpdateAvailable = true;
                    SetUpdateStatus($"Data Reporting {latest.Version} available",
                                    new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)));

                    var confirm = new CustomConfirmWindow("Update Available",
                        $"Data Reporting {latest.Version} is available. Install now?");
                    // Only a confirmed dialog launches the updater. Declining leaves
                    // UpdateAvailable true and the pending version stored.
                    if (confirm.ShowDialog() == true)
                        LaunchUpdater(latest.Version);
                }
                else
                {
                    // Clears any pending version so a later press queries the server again instead
                    // of installing.
                    UpdateAvailable = false;
                    _pendingUpdate = null;
                    SetUpdateStatus($"Data Reporting {AppVersion} is up to date.", GreenBrush);

                    new CustomMessageWindow
                    {
                        Title = "No Update Available",
                        Message = $"Data Reporting {AppVersion} is the latest version.",
                        IconType = System.Windows.MessageBoxImage.Information
                    }.ShowDialog();
                }
            }
            catch (HttpRequestException)
            {
                // Network failures from the request land here; every other failure, including a
                // version string that cannot be parsed, goes to the general handler below.
                UpdateAvailable = false;
                SetUpdateStatus("Update server unreachable.", RedBrush);
                new CustomMessageWindow
                {
                    Title = "Connection Error",
                    Message = "Could not reach the update server. Check your network connection.",
                    IconType = System.Windows.MessageBoxImage.Warning
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateAvailable = false;
                SetUpdateStatus("Update check failed.", RedBrush);
                new CustomMessageWindow
                {
                    Title = "Update Error",
                    Message = $"An error occurred while checking for updates:\n{ex.Message}",
                    IconType = System.Windows.MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Starts the updater executable found in the application's base directory, passing the
        /// server, the target version and the module name. It returns right after starting the
        /// process and does not wait for it.
        /// </summary>
        private void LaunchUpdater(string targetVersion)
        {
            try
            {
                var updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolriVikUpdater.exe");
                // A missing updater is reported and nothing is started. Any other failure is
                // reported by the catch below.
                if (!File.Exists(updaterPath))
                {
                    new CustomMessageWindow
                    {
                        Title = "Updater Not Found",
                        Message = "SolriVikUpdater.exe was not found in the application folder.",
                        IconType = System.Windows.MessageBoxImage.Warning
                    }.ShowDialog();
                    return;
                }

                const string serverUrl = "https://update-server.example";
                // The server and version are wrapped in quotes so values containing spaces stay
                // single arguments. For example, version 2.1.0 becomes --version "2.1.0".
                var updaterArgs = $"--server \"{serverUrl}\" --version \"{targetVersion}\" --app DataReporting";

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(updaterPath, updaterArgs)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                new CustomMessageWindow
                {
                    Title = "Updater Error",
                    Message = $"Could not launch the updater:\n{ex.Message}",
                    IconType = System.Windows.MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Refreshes and validates the current license.
        /// </summary>
        private void ExecuteRefreshLicense()
        {
            try
            {
                // The service revalidates first, and LoadLicenseInfo then copies the result into
                // the properties. LoadLicenseInfo swallows its own errors, so the error status
                // appears only when LoadAndValidateLicense throws. Without a service, the trial
                // defaults are reloaded and the refresh is still reported as successful.
                SetLicenseStatus("Refreshing license…", GrayBrush);
                _licenseService?.LoadAndValidateLicense();
                LoadLicenseInfo();
                SetLicenseStatus("License refreshed.", GreenBrush);
            }
            catch
            {
                SetLicenseStatus("Refresh error.", RedBrush);
            }
        }

        private void ExecuteCopyMachineId()
        {
            try
            {
                // The Windows Forms clipboard rejects an empty string. An empty machine ID
                // therefore throws, the exception is swallowed, and no status is shown.
                System.Windows.Forms.Clipboard.SetText(MachineId);
                SetLicenseStatus("✓ Machine ID copied to clipboard", GreenBrush);
            }
            catch { }
        }

        private void ExecuteImportLicense()
        {
            // Import needs the service to parse and store the file, so without it the user only
            // sees a warning.
            if (_licenseService == null)
            {
                new CustomMessageWindow
                {
                    Title = "License Service Unavailable",
                    Message = "No license service is available. Please restart Data Reporting from the main SolriVik application.",
                    IconType = System.Windows.MessageBoxImage.Warning
                }.ShowDialog();
                return;
            }

            using var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Import Data Reporting License",
                Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*",
                FilterIndex = 1
            };

            // A cancelled dialog leaves everything unchanged.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            // The service validates and stores the file. Its result supplies both the success flag
            // and the message shown to the user.
            var result = _licenseService.ImportLicenseFile(dialog.FileName);

            if (result.IsValid)
            {
                // The license is reloaded before the properties are refreshed, so the new edition
                // and status are already visible when the success message appears.
                _licenseService.LoadAndValidateLicense();
                LoadLicenseInfo();

                new CustomMessageWindow
                {
                    Title = "License Imported",
                    Message = result.Message,
                    IconType = System.Windows.MessageBoxImage.Information
                }.ShowDialog();

                LicenseChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                new CustomMessageWindow
                {
                    Title = "Import Failed",
                    Message = result.Message,
                    IconType = System.Windows.MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        private async void ExecuteRegisterLicense()
        {
            if (_licenseService == null)
            {
                new CustomMessageWindow
                {
                    Title = "License Service Unavailable",
                    Message = "No license service is available. Please restart Data Reporting from the main SolriVik application.",
                    IconType = System.Windows.MessageBoxImage.Warning
                }.ShowDialog();
                return;
            }

            // The status is shown before the request starts and is replaced by the outcome of
            // whichever branch runs.
            SetLicenseStatus("Fetching license from server...", GrayBrush);
            string? tempPath = null;
            try
            {
                var machineId = MachineId;
                var baseUrl = "https://update-server.example".TrimEnd('/');
                // Both the machine ID and the product name are URL-escaped. For example, a machine
                // ID "AB 12" is sent as "AB%2012".
                var url = $"{baseUrl}/api/license/{Uri.EscapeDataString(machineId)}?product={Uri.EscapeDataString("DataReporting")}";

                byte[] fileBytes;
                // A request that runs past twenty seconds is cancelled. HttpClient reports that as
                // a cancellation rather than an HttpRequestException, so it reaches the general
                // error handler.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                using (var response = await client.GetAsync(url))
                {
                    // Not-found is handled before EnsureSuccessStatusCode. Any other error status
                    // throws HttpRequestException and is reported as an unreachable server.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        SetLicenseStatus("No license available on server", RedBrush);

                        new CustomMessageWindow
                        {
                            Title = "No License Available",
                            Message = "No Data Reporting license was found on the server for this machine.\n\n" +
                                      "Please contact support or import a license file manually.",
                            IconType = System.Windows.MessageBoxImage.Warning
                        }.ShowDialog();
                        return;
                    }
                    response.EnsureSuccessStatusCode();
                    fileBytes = await response.Content.ReadAsByteArrayAsync();
                }

                // A unique name keeps concurrent or repeated registrations from sharing one file.
                // The finally block deletes the file on every path after this point.
                tempPath = Path.Combine(Path.GetTempPath(), "rep_license_" + Guid.NewGuid().ToString("N") + ".lic");
                File.WriteAllBytes(tempPath, fileBytes);

                // The downloaded bytes go through the same import routine as a license file chosen
                // by the user.
                var result = _licenseService.ImportLicenseFile(tempPath);

                if (result.IsValid)
                {
                    _licenseService.LoadAndValidateLicense();
                    LoadLicenseInfo();

                    // A valid license that does not enable this module is removed again and the
                    // license reloaded, so a downloaded file for another product is not kept. The
                    // user gets the same message as for a not-found response.
                    if (!_licenseService.IsApplicationEnabled("DataReporting"))
                    {
                        _licenseService.RemoveLicenseRep();
                        _licenseService.LoadAndValidateLicense();
                        LoadLicenseInfo();
                        SetLicenseStatus("No Data Reporting license available on server", RedBrush);
                        new CustomMessageWindow
                        {
                            Title = "No License Available",
                            Message = "No Data Reporting license was found on the server for this machine.\n\n" +
                                      "Please contact support or import a license file manually.",
                            IconType = System.Windows.MessageBoxImage.Warning
                        }.ShowDialog();
                        return;
                    }

                    // Edition, client and expiry in the message below come from the properties
                    // LoadLicenseInfo just refreshed.
                    SetLicenseStatus("✓ License registered successfully!", GreenBrush);

                    new CustomMessageWindow
                    {
                        Title = "Registration Successful",
                        Message = $"License registered successfully!\n\n" +
                                  $"Edition: {LicenseEdition}\n" +
                                  $"Client: {LicensedTo}\n" +
                                  $"Valid until: {ExpirationText}",
                        IconType = System.Windows.MessageBoxImage.Information
                    }.ShowDialog();

                    // Raised only on this fully successful path, after the user has seen the
                    // confirmation.
                    LicenseChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    SetLicenseStatus("✗ Registration failed", RedBrush);

                    new CustomMessageWindow
                    {
                        Title = "Registration Failed",
                        Message = result.Message,
                        IconType = System.Windows.MessageBoxImage.Error
                    }.ShowDialog();
                }
            }
            catch (HttpRequestException)
            {
                // Covers both connection failures and error statuses other than not-found, because
                // EnsureSuccessStatusCode throws this exception type.
                SetLicenseStatus("✗ Server unreachable", RedBrush);

                new CustomMessageWindow
                {
                    Title = "Connection Error",
                    Message = "Unable to reach the license server.\n\n" +
                              "Please check your internet connection and try again.",
                    IconType = System.Windows.MessageBoxImage.Warning
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                SetLicenseStatus("✗ Registration error", RedBrush);

                new CustomMessageWindow
                {
                    Title = "Error",
                    Message = $"An error occurred during registration:\n{ex.Message}",
                    IconType = System.Windows.MessageBoxImage.Error
                }.ShowDialog();
            }
            finally
            {
                // Cleanup runs on success, on failure and on the early returns. Any error while
                // deleting is ignored.
                try { if (tempPath != null && File.Exists(tempPath)) File.Delete(tempPath); }
                catch { }
            }
        }

        /// <summary>
        /// With no license service the status stays "Trial", so this returns false and removal is
        /// never offered.
        /// </summary>
        private bool CanExecuteRemoveLicense() => CanRemoveLicense;

        private void ExecuteRemoveLicense()
        {
            // In practice unreachable while the command is disabled, because a missing service
            // leaves the status at "Trial".
            if (_licenseService == null)
                return;

            var confirm = new CustomConfirmWindow(
                "Remove License",
                "Are you sure you want to remove the Data Reporting license?\n\n" +
                "You can re-import it later from the License tab.");

            if (confirm.ShowDialog() != true)
                return;

            try
            {
                // Only the reporting license file in the per-user local application-data folder is
                // deleted. A missing file is skipped.
                var repDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ZalnoLin");
                var repPath = Path.Combine(repDir, "license_rep.lic");
                if (File.Exists(repPath))
                    File.Delete(repPath);
            }
            catch { /* ignore - reload will handle invalid state */ }

            // The reload runs even when deletion failed, so the displayed status matches whatever
            // license the service still finds. LicenseChanged is not raised here.
            _licenseService.LoadAndValidateLicense();
            LoadLicenseInfo();

            new CustomMessageWindow
            {
                Title = "License Removed",
                Message = "The Data Reporting license has been removed.",
                IconType = System.Windows.MessageBoxImage.Information
            }.ShowDialog();
        }
    }
}
