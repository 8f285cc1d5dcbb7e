/*
 * Backs a license settings screen for the data analysis product: it reads the current license from
 * an injected license service, exposes its status, edition, holder, expiry and per-feature
 * availability as bindable properties, and runs the user's license actions as commands. Every
 * action (file import, server registration, removal, refresh) changes the service's stored license
 * first and then calls LoadLicenseInfo, so the UI is always rebuilt from the service rather than
 * patched directly. After an import or registration succeeds, the DataAnalysis feature flag is
 * checked again, and a license for another product is removed and the previous state reloaded. The
 * StatusMessage and StatusColor pair reports the outcome of the last action, and the LicenseMsg
 * class supplies the localized text for the two messages that depend on the product.
 */
using DataAcquisition.Helpers;
using DataAcquisition.Services.Licensing;
using DataAcquisition.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using DataAcquisition.Views.CustomMessageWindows;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// ViewModel for Data Analysis License Settings
    /// </summary>
    public class LicenseSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of all license data. The constructor rejects null, so every method can call it
        /// without checking.
        /// </summary>
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Raised at the end of each successful LoadLicenseInfo so other views can refresh.
        /// Subscribers attached after construction miss the first load, because the constructor
        /// already runs it.
        /// </summary>
        public event EventHandler LicenseStatusChanged;

        #region Properties

        // Fields
        private string _licenseStatus = "Trial";
        /// <summary>
        /// These initial values hold only until the constructor's LoadLicenseInfo call replaces
        /// them, either with license data or with the trial defaults.
        /// </summary>
        private string _licenseEdition = "Trial Edition";
        private string _licensedTo = "Not registered";
        private string _licenseId = "";
        /// <summary>
        /// Evaluated once at construction. DaysRemaining and ExpirationText still read the current
        /// time on every get.
        /// </summary>
        private DateTime _expirationDate = DateTime.Now.AddDays(14);
        private string _machineId = "";

        // Status
        public string LicenseStatus
        {
            // The status string drives the badge, the button-enable flags and the Invalid/Expired
            // logic, so its exact spelling ("Active", "Expired", "Invalid") matters.
            get { return _licenseStatus; }
            set
            {
                // SetProperty's return value gates the notifications, so the dependent bindings
                // re-read only when the status string actually changes.
                if (SetProperty(ref _licenseStatus, value))
                {
                    // These six properties have no backing field and are computed from
                    // LicenseStatus, so they must be notified by hand whenever it changes.
                    OnPropertyChanged(nameof(CanRemoveLicense));
                    OnPropertyChanged(nameof(CanRegisterLicense));
                    OnPropertyChanged(nameof(StatusBadgeBackground));
                    OnPropertyChanged(nameof(StatusBadgeForeground));
                    OnPropertyChanged(nameof(StatusBadgeBorder));
                    OnPropertyChanged(nameof(StatusBadgeText));
                }
            }
        }

        // Edition
        public string LicenseEdition
        {
            get { return _licenseEdition; }
            set { SetProperty(ref _licenseEdition, value); }
        }

        // Licensed To
        public string LicensedTo
        {
            get { return _licensedTo; }
            set { SetProperty(ref _licensedTo, value); }
        }

        // License ID
        public string LicenseId
        {
            get { return _licenseId; }
            set { SetProperty(ref _licenseId, value); }
        }

        // Expiration Date
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                // DaysRemaining and ExpirationText derive from this date, so they are notified
                // together with it.
                if (SetProperty(ref _expirationDate, value))
                {
                    OnPropertyChanged(nameof(DaysRemaining));
                    OnPropertyChanged(nameof(ExpirationText));
                }
            }
        }

        // Days Remaining (calculated)
        public int DaysRemaining
        {
            get
            {
                // TimeSpan.Days truncates toward zero. An expiry 3 days and 20 hours away gives 3,
                // and one 10 hours away gives 0.
                var days = (ExpirationDate - DateTime.Now).Days;
                // A date in the past gives a negative span, which is clamped to 0, so the UI never
                // shows negative days.
                return days > 0 ? days : 0;
            }
        }

        // Expiration Text
        public string ExpirationText
        {
            // For an expiry on 2030-01-05, five full days from now, this reads "2030-01-05 (5
            // day(s) remaining)". The value shifts with the clock but updates only when a change
            // notification is raised.
            get { return string.Format("{0:yyyy-MM-dd} ({1} day(s) remaining)", ExpirationDate, DaysRemaining); }
        }

        // Machine ID
        public string MachineId
        {
            get { return _machineId; }
            set { SetProperty(ref _machineId, value); }
        }

        // Status badge display
        public string StatusBadgeText
        {
            get
            {
                // Any status other than the three named cases, including "Trial" or an
                // unrecognized status name from the service, falls through to the trial badge.
                switch (LicenseStatus)
                {
                    case "Active": return "✓ ACTIVE";
                    case "Expired": return "⚠ EXPIRED";
                    case "Invalid": return "✗ INVALID";
                    default: return "◷ TRIAL";
                }
            }
        }

        /// <summary>
        /// A new brush is allocated on every read. The case labels must match those in
        /// StatusBadgeText so that text and colours agree.
        /// </summary>
        public Brush StatusBadgeBackground
        {
            get
            {
                switch (LicenseStatus)
                {
                    case "Active": return new SolidColorBrush(Color.FromRgb(232, 245, 233));
                    case "Expired": return new SolidColorBrush(Color.FromRgb(255, 243, 224));
                    case "Invalid": return new SolidColorBrush(Color.FromRgb(255, 235, 238));
                    default: return new SolidColorBrush(Color.FromRgb(227, 242, 253)); // Blue trial
                }
            }
        }

        /// <summary>
        /// Foreground colour for the badge text, keyed on the same status strings as the background
        /// and border.
        /// </summary>
        public Brush StatusBadgeForeground
        {
            get
            {
                switch (LicenseStatus)
                {
                    case "Active": return new SolidColorBrush(Color.FromRgb(46, 125, 50));
                    case "Expired": return new SolidColorBrush(Color.FromRgb(230, 81, 0));
                    case "Invalid": return new SolidColorBrush(Color.FromRgb(198, 40, 40));
                    default: return new SolidColorBrush(Color.FromRgb(21, 101, 192));
                }
            }
        }

        /// <summary>
        /// Border colour, keyed on the same status strings. Its default branch also covers Trial
        /// and any status that is not recognized.
        /// </summary>
        public Brush StatusBadgeBorder
        {
            get
            {
                switch (LicenseStatus)
                {
                    case "Active": return new SolidColorBrush(Color.FromRgb(76, 175, 80));
                    case "Expired": return new SolidColorBrush(Color.FromRgb(255, 152, 0));
                    case "Invalid": return new SolidColorBrush(Color.FromRgb(244, 67, 54));
                    default: return new SolidColorBrush(Color.FromRgb(33, 150, 243));
                }
            }
        }

        // Features
        public ObservableCollection<AnalysisFeatureItem> Features { get; private set; }

        // Status Message
        private string _statusMessage = "Ready";
        /// <summary>
        /// Message for the last action's outcome. It is written only through SetStatus, so it
        /// always changes together with StatusColor.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        // Status Color
        private Brush _statusColor = Brushes.Gray;
        /// <summary>
        /// Colour paired with StatusMessage. It starts gray to match the initial "Ready" text.
        /// </summary>
        public Brush StatusColor
        {
            get { return _statusColor; }
            set { SetProperty(ref _statusColor, value); }
        }

        // Can Remove License
        public bool CanRemoveLicense
        {
            // An Invalid license or a trial cannot be removed. An Expired one can, so the user can
            // clear it before importing a replacement.
            get { return LicenseStatus == "Active" || LicenseStatus == "Expired"; } // Even to remove expired licenses
        }

        // Can Register License
        public bool CanRegisterLicense
        {
            // True for Trial, Expired and Invalid, so a new license can be registered over
            // anything except an active one.
            get { return LicenseStatus != "Active"; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each of these commands is assigned once in the constructor and never replaced, so
        /// bindings to them stay valid for the whole life of the view model.
        /// </summary>
        public ICommand ImportLicenseCommand { get; private set; }
        public ICommand RegisterLicenseCommand { get; private set; }
        public ICommand RemoveLicenseCommand { get; private set; }
        public ICommand CopyMachineIdCommand { get; private set; }
        public ICommand ContactSupportCommand { get; private set; }
        public ICommand RefreshLicenseCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Commands are built before LoadLicenseInfo runs, so they exist even when the initial load
        /// fails and falls into its error branch.
        /// </summary>
        public LicenseSettingsViewModel(ILicenseService licenseService)
        {
            // Failing here stops an instance from existing without a service, which every method
            // depends on.
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

            // Features is created before LoadLicenseInfo, which calls LoadFeatures and clears and
            // fills this collection.
            Features = new ObservableCollection<AnalysisFeatureItem>();

            // Initialize commands
            ImportLicenseCommand = new RelayCommand(ExecuteImportLicense);
            RegisterLicenseCommand = new RelayCommand(ExecuteRegisterLicense);
            // Only removal has an enable condition. The other commands are always executable and
            // handle an inapplicable state inside the method.
            RemoveLicenseCommand = new RelayCommand(ExecuteRemoveLicense, CanExecuteRemoveLicense);
            CopyMachineIdCommand = new RelayCommand(ExecuteCopyMachineId);
            ContactSupportCommand = new RelayCommand(ExecuteContactSupport);
            RefreshLicenseCommand = new RelayCommand(ExecuteRefreshLicense);

            // Load initial data
            LoadLicenseInfo();

            DebugHelper.Log(DebugLevel.Info, "LicenseSettingsVM[Analysis]", "LicenseSettingsViewModel initialized", ".ctor", 254);
        }

        #endregion

        #region SERVER ENDPOINT

        /// <summary>
        /// Base address for the server license lookup. ExecuteRegisterLicense trims any trailing
        /// slash before adding the API path.
        /// </summary>
        private const string APP_UPDATE_URL = "https://license-update.example";

        #endregion

        #region Methods

        /// <summary>
        /// Public so that callers can force a refresh as well. It runs during construction and
        /// after every import, registration, removal and refresh.
        /// </summary>
        public void LoadLicenseInfo()
        {
            try
            {
                // The machine ID is read on every load, and ExecuteRegisterLicense and
                // ExecuteContactSupport use whatever this call stored.
                MachineId = _licenseService.GetCurrentMachineId();
                bool hasFeature = _licenseService.IsFeatureEnabled("DataAnalysis");
                // A license specific to this product takes priority; the general license is used
                // only when that is null.
                var licenseInfo = _licenseService.CurrentLicenseAna ?? _licenseService.CurrentLicense;

                if (licenseInfo != null)
                {
                    // A license that exists but does not enable the DataAnalysis feature is shown
                    // as Invalid whatever its own status. Otherwise the enum name is used, e.g.
                    // Active or Expired.
                    LicenseStatus = hasFeature ? licenseInfo.Status.ToString() : "Invalid";
                    LicenseEdition = licenseInfo.EditionName;
                    LicensedTo = licenseInfo.LicensedTo;
                    LicenseId = licenseInfo.LicenseId;
                    ExpirationDate = licenseInfo.ExpirationDate;
                }
                else
                {
                    // No license at all: the view shows trial defaults with a 15-day expiry
                    // counted from this load.
                    LicenseStatus = "Trial";
                    LicenseEdition = "Trial Edition";
                    LicensedTo = "Not registered";
                    LicenseId = "TRIAL";
                    ExpirationDate = DateTime.Now.AddDays(15);
                }

                // Features are rebuilt from the service on each load, so their enabled flags
                // follow the license just read.
                LoadFeatures();
                // Raised explicitly because the ExpirationDate setter notifies these only on a
                // change, and the remaining days must be recomputed against the current time even
                // when the date is the same.
                OnPropertyChanged(nameof(DaysRemaining));
                OnPropertyChanged(nameof(ExpirationText));
                SetStatus("License information loaded", Brushes.Green);
                // Not raised when loading fails, so listeners only hear about loads that
                // completed.
                LicenseStatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // A failure part-way through can leave some properties updated and others stale.
                // The status line is the only sign of it in the UI.
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "LoadLicenseInfo");
                SetStatus("Error loading license", Brushes.Red);
            }
        }

        /// <summary>
        /// Import flow: pick a file, give it to the service, then confirm that the result actually
        /// enables DataAnalysis before announcing success.
        /// </summary>
        private void ExecuteImportLicense()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Title = "Import License File",
                    Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*",
                    CheckFileExists = true
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (dialog.ShowDialog() != true)
                {
                    SetStatus("Import cancelled", Brushes.Gray);
                    return;
                }

                string filePath = dialog.FileName;
                SetStatus("Importing license...", Brushes.Blue);

                var result = _licenseService.ImportLicenseFile(filePath);

                // A license that is valid but for the wrong product is still accepted by the
                // service, so IsValid alone does not mean this product is licensed.
                if (result.IsValid)
                {
                    // Check if this is a DataAnalysis license
                    LoadLicenseInfo(); // Reload to check

                    // Checked after the reload so the answer reflects the license just imported.
                    if (_licenseService.IsFeatureEnabled("DataAnalysis"))
                    {
                        SetStatus("✓ License imported successfully!", Brushes.Green);

                        CustomMessageWindow successWindow = new CustomMessageWindow();
                        successWindow.Title = "Activation Successful";
                        // These values come from properties that LoadLicenseInfo just refreshed,
                        // so the dialog shows the imported license's data.
                        successWindow.Message = $"License activated successfully!\n\n" +
                                              $"Edition: {LicenseEdition}\n" +
                                              $"Client: {LicensedTo}\n" +
                                              $"Valid until: {ExpirationDate:yyyy-MM-dd}\n" +
                                              $"Days remaining: {DaysRemaining}";
                        successWindow.IconType = MessageBoxImage.Information;
                        successWindow.ShowDialog();
                    }
                    else
                    {
                        // License is for a different product (e.g. DataAcquisition)
                        // Revert the import to not pollute the user's config with wrong product info
                        _licenseService.RemoveLicenseAna();
                        // The stored license is reloaded after removal, and the view is then
                        // rebuilt, so the UI matches the reverted state instead of the rejected
                        // import.
                        _licenseService.LoadAndValidateLicense();
                        LoadLicenseInfo();
                        // The culture is read once and passed to both message lookups so the title
                        // and body use the same language.
                        string lang1 = GetCurrentLangCode();
                        SetStatus("✗ " + LicenseMsg.WrongProduct_Title(lang1), Brushes.Red);
                        var window = new CustomMessageWindow();
                        window.Title = LicenseMsg.WrongProduct_Title(lang1);
                        window.Message = LicenseMsg.WrongProduct_Body(lang1);
                        window.IconType = MessageBoxImage.Warning;
                        window.ShowDialog();
                    }
                }
                else
                {
                    // The service's own message is shown unchanged, so the wording of the failure
                    // reason comes from the licensing layer.
                    SetStatus("✗ Import failed", Brushes.Red);

                    CustomMessageWindow errorWindow = new CustomMessageWindow();
                    errorWindow.Title = "Activation Failed";
                    errorWindow.Message = result.Message;
                    errorWindow.IconType = MessageBoxImage.Error;
                    errorWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the service or the reload ends here. The method
                // never rethrows.
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteImportLicense");
                SetStatus("✗ Import error", Brushes.Red);

                CustomMessageWindow errorWindow = new CustomMessageWindow();
                errorWindow.Title = "Error";
                errorWindow.Message = "Unable to import license:\n" + ex.Message;
                errorWindow.IconType = MessageBoxImage.Error;
                errorWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Async void, because it is a command handler. Every await is inside the outer try, so
        /// network and file errors land in the catch instead of escaping unobserved.
        /// </summary>
        private async void ExecuteRegisterLicense()
        {
            try
            {
                SetStatus("Fetching license from server...", Brushes.Blue);

                // Query server for license using Machine ID (plus product=DataAnalysis to filter by product)
                string machineId = MachineId; 
                // The machine ID is escaped as a path segment: a trailing slash on the base is
                // dropped, then "/api/license/" and the escaped ID are appended, so an ID of "AB
                // 12" becomes "AB%2012". The product query filters the lookup to this product.
                string licenseUrl = APP_UPDATE_URL.TrimEnd('/') + "/api/license/" + Uri.EscapeDataString(machineId) 
                                  + "?product=" + Uri.EscapeDataString("DataAnalysis");

                using (var client = new HttpClient())
                {
                    // A lookup that does not answer within 20 seconds is cancelled with an
                    // exception, which the outer catch reports as a registration error.
                    client.Timeout = TimeSpan.FromSeconds(20);
                    using (var response = await client.GetAsync(licenseUrl))
                    {
                        // 404 is handled as the expected "no license for this machine" case, with
                        // a localized warning, before the generic success check.
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            string lang = GetCurrentLangCode();
                            SetStatus("⚠ " + LicenseMsg.NoServerLicense_Title(lang), Brushes.Orange);
                            var window = new CustomMessageWindow();
                            window.Title = LicenseMsg.NoServerLicense_Title(lang);
                            window.Message = LicenseMsg.NoServerLicense_Body(lang);
                            window.IconType = MessageBoxImage.Warning;
                            window.ShowDialog();
                            return;
                        }
                        // Any other non-success status throws here and is reported through the
                        // outer catch with the exception message.
                        response.EnsureSuccessStatusCode();
                        var bytes = await response.Content.ReadAsByteArrayAsync();

                        // Temp file for import
                        string tmp = System.IO.Path.Combine(
                            System.IO.Path.GetTempPath(), "daq_license_" + System.Guid.NewGuid().ToString("N") + ".lic");
                        // The service imports only from a file path, so the downloaded bytes are
                        // written to a uniquely named temp file (a GUID in "N" format, 32 hex
                        // digits) to avoid collisions.
                        try
                        {
                            System.IO.File.WriteAllBytes(tmp, bytes);
                            var result = _licenseService.ImportLicenseFile(tmp);

                            // Same validation as a file import: a successful import must still be
                            // checked for the DataAnalysis feature after reloading.
                            if (result.IsValid)
                            {
                                LoadLicenseInfo();
                                if (_licenseService.IsFeatureEnabled("DataAnalysis"))
                                {
                                    SetStatus("✓ License registered successfully!", Brushes.Green);
                                    var w = new CustomMessageWindow
                                    {
                                        Title = "Registration Successful",
                                        Message = $"License registered successfully!\n\n" +
                                                  $"Edition: {LicenseEdition}\n" +
                                                  $"Client: {LicensedTo}\n" +
                                                  $"Valid until: {ExpirationDate:yyyy-MM-dd}\n" +
                                                  $"Days remaining: {DaysRemaining}",
                                        IconType = MessageBoxImage.Information
                                    };
                                    w.ShowDialog();
                                }
                                else
                                {
                                    // Wrong product — revert
                                    _licenseService.RemoveLicenseAna();
                                    // The revert has the same order as in the import flow: remove
                                    // the product license, reload the stored license, then rebuild
                                    // the view.
                                    _licenseService.LoadAndValidateLicense();
                                    LoadLicenseInfo();
                                    string lang2 = GetCurrentLangCode();
                                    SetStatus("✗ " + LicenseMsg.WrongProduct_Title(lang2), Brushes.Red);
                                    var w = new CustomMessageWindow
                                    {
                                        Title = LicenseMsg.WrongProduct_Title(lang2),
                                        Message = LicenseMsg.WrongProduct_Body(lang2),
                                        IconType = MessageBoxImage.Error
                                    };
                                    w.ShowDialog();
                                }
                            }
                            else
                            {
                                // The server returned a file, but the service rejected it; its
                                // reason is shown unchanged.
                                SetStatus("✗ Registration failed", Brushes.Red);
                                var w = new CustomMessageWindow
                                {
                                    Title = "Registration Failed",
                                    Message = result.Message,
                                    IconType = MessageBoxImage.Error
                                };
                                w.ShowDialog();
                            }
                        }
                        finally
                        {
                            // Runs on every path, including failures. Errors while deleting are
                            // swallowed so they cannot hide the outcome already reported.
                            try { if (System.IO.File.Exists(tmp)) System.IO.File.Delete(tmp); } catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers network failures, timeouts, non-404 HTTP errors and temp-file write
                // errors.
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteRegisterLicense");
                SetStatus("✗ Registration error", Brushes.Red);

                var w = new CustomMessageWindow
                {
                    Title = "Error",
                    Message = "Unable to register license:\n" + ex.Message,
                    IconType = MessageBoxImage.Error
                };
                w.ShowDialog();
            }
        }

        /// <summary>
        /// Delegates to CanRemoveLicense, so the command is enabled only for Active or Expired
        /// status.
        /// </summary>
        private bool CanExecuteRemoveLicense()
        {
            return CanRemoveLicense;
        }

        private void ExecuteRemoveLicense()
        {
            try
            {
                // Removal asks for confirmation because the view then drops to trial mode until a
                // license is imported again.
                CustomConfirmWindow confirmation = new CustomConfirmWindow(
                    "Remove License",
                    "Are you sure you want to remove this license?\n\n" +
                    "The application will return to trial mode.\n" +
                    "You can re-import the license later.");

                if (confirmation.ShowDialog() != true)
                {
                    return;
                }

                // The product-specific license is removed first, then the stored license is
                // reloaded, so the view rebuilt after it shows what remains, which is the general
                // license if one exists or else the trial defaults.
                _licenseService.RemoveLicenseAna();
                _licenseService.LoadAndValidateLicense();
                LoadLicenseInfo();

                // Set after LoadLicenseInfo so its own "loaded" message does not overwrite this
                // one.
                SetStatus("✓ License removed", Brushes.Green);

                var removeWindow = new CustomMessageWindow();
                removeWindow.Title = "License Removed";
                removeWindow.Message = "License has been removed.\nThe application is now in trial mode.";
                removeWindow.IconType = MessageBoxImage.Information;
                removeWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteRemoveLicense");
                SetStatus("✗ Error", Brushes.Red);

                CustomMessageWindow errorWindow = new CustomMessageWindow();
                errorWindow.Title = "Error";
                errorWindow.Message = "Unable to remove license:\n" + ex.Message;
                errorWindow.IconType = MessageBoxImage.Error;
                errorWindow.ShowDialog();
            }
        }

        /// <summary>
        /// The clipboard can fail, for example when another process holds it, and the catch turns
        /// that into a status message instead of an unhandled error.
        /// </summary>
        private void ExecuteCopyMachineId()
        {
            try
            {
                Clipboard.SetText(MachineId);
                SetStatus("✓ Machine ID copied to clipboard", Brushes.Green);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteCopyMachineId");
                SetStatus("✗ Copy error", Brushes.Red);
            }
        }

        private void ExecuteContactSupport()
        {
            try
            {
                // Subject and body are percent-encoded so spaces, line breaks and brackets survive
                // inside the mailto URI.
                string subject = Uri.EscapeDataString("License Request - " + Environment.MachineName);
                string body = Uri.EscapeDataString(
                    $"Hello,\n\n" +
                    $"I would like to obtain a license for the application.\n\n" +
                    $"Information:\n" +
                    $"- Machine ID: {MachineId}\n" +
                    $"- Machine Name: {Environment.MachineName}\n" +
                    $"- Desired Edition: [Basic/Professional/Enterprise]\n\n" +
                    $"Best regards"
                );

                string mailto = $"mailto:support@vendor.example?subject={subject}&body={body}";

                // UseShellExecute hands the mailto URI to the system's registered mail handler.
                // Without it, the URI would be treated as an executable path.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = mailto,
                    UseShellExecute = true
                });

                SetStatus("Email client opened", Brushes.Blue);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteContactSupport");

                // Fallback when no mail handler opens: the same identifying details are put on the
                // clipboard so the user can send them another way.
                string support = $"Machine ID: {MachineId}\nName: {Environment.MachineName}";

                // This inner try exists because the clipboard itself can fail here. If it does,
                // only the status line reports the error.
                try
                {
                    Clipboard.SetText(support);
                    SetStatus("Information copied (email unavailable)", Brushes.Orange);

                    CustomMessageWindow msgWindow = new CustomMessageWindow();
                    msgWindow.Title = "Contact Support";
                    msgWindow.Message = "Unable to open email client.\n\nInformation has been copied to clipboard:\n\n" + support;
                    msgWindow.IconType = MessageBoxImage.Information;
                    msgWindow.ShowDialog();
                }
                catch
                {
                    SetStatus("✗ Error", Brushes.Red);
                }
            }
        }

        /// <summary>
        /// Refreshes license information by reloading from disk.
        /// </summary>
        private void ExecuteRefreshLicense()
        {
            try
            {
                // The status is set to "Refreshing..." first, but LoadLicenseInfo later overwrites
                // it with its own message and the lines below overwrite that in turn.
                SetStatus("Refreshing...", Brushes.Blue);

                // Force reload license from disk
                var result = _licenseService.LoadAndValidateLicense();

                // Reload UI
                LoadLicenseInfo();

                // The final message reflects the result of validating the stored license, even
                // though LoadLicenseInfo has already shown a trial or Invalid state where it
                // applies.
                if (result.IsValid)
                {
                    SetStatus("✓ License refreshed", Brushes.Green);
                }
                else
                {
                    SetStatus("⚠ " + result.Message, Brushes.Orange);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("LicenseSettingsVM[Analysis]", ex, "ExecuteRefreshLicense");
                SetStatus("✗ Refresh error", Brushes.Red);
            }
        }

        /// <summary>
        /// Rebuilds the feature list in place, so bindings to the Features collection keep the same
        /// instance.
        /// </summary>
        private void LoadFeatures()
        {
            Features.Clear();

            // The product-level flag is read once and gates every item.
            bool hasDataAnalysis = _licenseService.IsFeatureEnabled("DataAnalysis");

            // Get all DataAnalysis features from LicenseConstants
            foreach (var feature in LicenseConstants.DATAANALYSIS_FEATURES)
            {
                // Short-circuit: without DataAnalysis every feature is shown as disabled and the
                // individual feature IDs are not queried at all.
                bool enabled = hasDataAnalysis && _licenseService.IsFeatureEnabled(feature.Id);
                // One item per entry in the constants list, in the order given there.
                Features.Add(new AnalysisFeatureItem(feature.DisplayName, enabled, feature.Category));
            }
        }

        /// <summary>
        /// The only writer of the status pair, which keeps message and colour in step.
        /// </summary>
        private void SetStatus(string message, Brush color)
        {
            StatusMessage = message;
            StatusColor = color;
        }

        private string GetCurrentLangCode()
        {
            // Returns the full culture name, e.g. "fr-FR", which LicenseMsg matches exactly. A
            // null culture or any exception from the service falls back to "en-US".
            try { return DataAcquisition.Services.Localization.LocalizationService.Instance.CurrentCulture?.Name ?? "en-US"; }
            catch { return "en-US"; }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Features is emptied before the base cleanup runs, so the view no longer shows the
        /// features once the view model is released.
        /// </summary>
        public override void Cleanup()
        {
            Features.Clear();
            base.Cleanup();
        }

        #endregion
    }

    /// <summary>
    /// Feature item representation for DataAnalysis
    /// </summary>
    public class AnalysisFeatureItem
    {
        /// <summary>
        /// All three values are set only by the constructor, so an item never changes after
        /// creation. LoadFeatures replaces items instead of updating them.
        /// </summary>
        public string Name { get; private set; }
        public bool IsEnabled { get; private set; }
        public string Category { get; private set; }

        /// <summary>
        /// The category defaults to an empty string when not given.
        /// </summary>
        public AnalysisFeatureItem(string name, bool isEnabled, string category = "")
        {
            Name = name;
            IsEnabled = isEnabled;
            Category = category;
        }
    }

    /// <summary>
    /// Localized messages for Data Analysis license activation.
    /// </summary>
    internal static class LicenseMsg
    {
        /// <summary>
        /// The match is exact and case-sensitive on the full culture name, so "fr-CA" or "fr" falls
        /// back to English.
        /// </summary>
        public static string WrongProduct_Title(string lang)
        {
            switch (lang)
            {
                case "fr-FR": return "Licence incompatible";
                case "es-ES": return "Licencia incompatible";
                case "de-DE": return "Inkompatible Lizenz";
                default:      return "License Does Not Match";
            }
        }

        /// <summary>
        /// Body text for a license that validated but does not enable DataAnalysis. Both the import
        /// flow and the registration flow show it after reverting.
        /// </summary>
        public static string WrongProduct_Body(string lang)
        {
            switch (lang)
            {
                case "fr-FR":
                    return "Cette licence appartient à un autre produit et ne peut pas être utilisée avec Data Analysis.\n\n"
                         + "La licence n'a pas été appliquée. L'application reste en mode d'essai.\n\n"
                         + "Contactez votre fournisseur pour obtenir une licence incluant Data Analysis.";
                case "es-ES":
                    return "Esta licencia pertenece a otro producto y no se puede usar con Data Analysis.\n\n"
                         + "La licencia no se aplicó. La aplicación permanece en modo de prueba.\n\n"
                         + "Contacte a su proveedor para obtener una licencia que incluya Data Analysis.";
                case "de-DE":
                    return "Diese Lizenz gehört zu einem anderen Produkt und kann nicht mit Data Analysis verwendet werden.\n\n"
                         + "Die Lizenz wurde nicht angewendet. Die Anwendung bleibt im Testmodus.\n\n"
                         + "Wenden Sie sich an Ihren Lieferanten, um eine Lizenz zu erhalten, die Data Analysis enthält.";
                default:
                    return "This license belongs to a different product and cannot be used with Data Analysis.\n\n"
                         + "The license was not applied. The application remains in trial mode.\n\n"
                         + "Please contact your supplier to obtain a license that includes Data Analysis.";
            }
        }

        /// <summary>
        /// Title for the server answering 404 to the machine-ID lookup. It uses the same culture
        /// matching as the other messages.
        /// </summary>
        public static string NoServerLicense_Title(string lang)
        {
            switch (lang)
            {
                case "fr-FR": return "Aucune licence sur le serveur";
                case "es-ES": return "Sin licencia en el servidor";
                case "de-DE": return "Keine Lizenz auf dem Server";
                default:      return "No License Available on Server";
            }
        }

        /// <summary>
        /// Body text for the 404 case. It points the user to contact support or import a file by
        /// hand, the two other ways to license this view.
        /// </summary>
        public static string NoServerLicense_Body(string lang)
        {
            switch (lang)
            {
                case "fr-FR":
                    return "Aucune licence Data Analysis n'a été trouvée sur le serveur pour cet identifiant machine.\n\n"
                         + "Veuillez contacter le support ou importer manuellement un fichier de licence.";
                case "es-ES":
                    return "No se encontró ninguna licencia de Data Analysis en el servidor para este ID de máquina.\n\n"
                         + "Contacte al soporte o importe un archivo de licencia manualmente.";
                case "de-DE":
                    return "Für diese Maschinen-ID wurde keine Data Analysis-Lizenz auf dem Server gefunden.\n\n"
                         + "Bitte wenden Sie sich an den Support oder importieren Sie manuell eine Lizenzdatei.";
                default:
                    return "No Data Analysis license was found on the server for this machine ID.\n\n"
                         + "Please contact support or import a license file manually.";
            }
        }
    }
}
