/*
 * Gates features behind the license service and tells the user when one is blocked. Every check
 * goes through IsFeatureAvailable to ILicenseService.IsFeatureEnabled. CheckAndNotify adds a
 * dialog on refusal, taking the label and reason from the service, and ExecuteIfAllowed runs an
 * action only after that check passes. The Can* properties are silent shortcuts for fixed feature
 * ids and never show a dialog.
 */
using System;
using DataAcquisition.Services.Dialogs;

namespace DataAcquisition.Services.Licensing
{
    public class LicenseGuard
    {
        private readonly ILicenseService _licenseService;
        private readonly IDialogService _dialogService;

        public LicenseGuard(ILicenseService licenseService, IDialogService dialogService)
        {
            // Both dependencies are required; a null argument fails here rather than at the first
            // check.
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public bool IsFeatureAvailable(string featureName)
        {
            return _licenseService.IsFeatureEnabled(featureName);
        }

        public bool CanUse(string featureName)
        {
            return IsFeatureAvailable(featureName);
        }

        public bool CheckAndNotify(string featureName, string friendlyName = null)
        {
            if (IsFeatureAvailable(featureName))
                return true;

            // A label supplied by the caller takes precedence over the service's name for the id.
            var displayName = friendlyName ?? _licenseService.GetFeatureDisplayName(featureName);
            // The reason may be null; ShowBlockedMessage substitutes a generic sentence in that
            // case.
            var reason = _licenseService.GetFeatureBlockedReason(featureName);
            ShowBlockedMessage(displayName, reason);
            return false;
        }

        public bool ExecuteIfAllowed(string featureName, Action action, string friendlyName = null)
        {
            if (!CheckAndNotify(featureName, friendlyName))
                return false;

            // A null action is skipped, but the method still returns true because the license
            // check passed.
            action?.Invoke();
            return true;
        }

        /// <summary>
        /// Despite its parameter name, featureName receives the resolved display name from
        /// CheckAndNotify.
        /// </summary>
        private void ShowBlockedMessage(string featureName, string reason)
        {
            var message = $"The feature \"{featureName}\" is not available.\n\n{reason ?? "This feature requires a valid license."}\n\nGo to: Configuration → License & Activation";
            _dialogService.ShowInfo(message, "Feature Not Available");
        }

        /// <summary>
        /// This asks the service directly instead of checking a feature id, so it follows whatever
        /// rule the service applies for starting acquisition.
        /// </summary>
        public bool CanStartAcquisition => _licenseService.CanStartAcquisition;
        /// <summary>
        /// Only the CSV export id is checked; Excel export has its own property below.
        /// </summary>
        public bool CanExport => IsFeatureAvailable(LicenseConstants.FEATURE_EXPORT_CSV);
        public bool CanExportExcel => IsFeatureAvailable(LicenseConstants.FEATURE_EXPORT_EXCEL);
        public bool CanCreateProject => IsFeatureAvailable(LicenseConstants.FEATURE_PROJECT_SETUP);
        public bool CanUseTriggers => IsFeatureAvailable(LicenseConstants.FEATURE_TRIGGER_SETUP);
        public bool CanUseShaftVibrations => IsFeatureAvailable(LicenseConstants.FEATURE_SHAFT_VIBRATIONS);
        public bool CanUseChannelMonitoring => IsFeatureAvailable(LicenseConstants.FEATURE_CHANNEL_MONITORING);
        public bool CanUseOrbitChart => IsFeatureAvailable(LicenseConstants.FEATURE_CHART_ORBIT);
        public bool CanUseFFTChart => IsFeatureAvailable(LicenseConstants.FEATURE_CHART_FFT);
        public bool CanUseTIFWaveform => IsFeatureAvailable(LicenseConstants.FEATURE_CHART_TIF_WAVEFORM);
        public bool CanUseRunnerUnbalance => IsFeatureAvailable(LicenseConstants.FEATURE_CHART_RUNNER_UNBALANCE);
        public bool CanUsePowerMeter => IsFeatureAvailable(LicenseConstants.FEATURE_DISPLAY_POWER_METER);
        public bool CanUseFunctionGenerator => IsFeatureAvailable(LicenseConstants.FEATURE_FUNCTION_GENERATOR);
        public bool CanUseWattsOnMarkII => IsFeatureAvailable(LicenseConstants.FEATURE_WATTSON_MARK_II);
        public bool CanUseSnapshot => IsFeatureAvailable(LicenseConstants.FEATURE_TOOL_SNAPSHOT);
        public bool CanOpenTDMS => IsFeatureAvailable(LicenseConstants.FEATURE_TOOL_OPEN_TDMS);
    }
}
