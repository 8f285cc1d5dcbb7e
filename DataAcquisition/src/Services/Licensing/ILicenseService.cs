using System.Collections.Generic;

namespace DataAcquisition.Services.Licensing
{
    /// <summary>
    /// Service interface for license management.
    /// Handles license validation, import, removal, and feature checking.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Gets the currently loaded license information (Setup).
        /// Returns null if no license is loaded.
        /// </summary>
        LicenseInfo CurrentLicense { get; }

        /// <summary>
        /// Gets the currently loaded license information for Ana (Analysis).
        /// </summary>
        LicenseInfo CurrentLicenseAna { get; }

        /// <summary>
        /// Gets the currently loaded license information for Rep (Report).
        /// </summary>
        LicenseInfo CurrentLicenseRep { get; }

        /// <summary>
        /// Checks if any license is loaded and valid (Active or Trial).
        /// </summary>
        bool IsLicensed { get; }

        /// <summary>
        /// Checks if current license is a trial license.
        /// </summary>
        bool IsTrial { get; }

        /// <summary>
        /// Checks if current license is expired.
        /// </summary>
        bool IsExpired { get; }

        /// <summary>
        /// Checks if at least one license works with FULL features available.
        /// Returns false only if NO licenses are enabled.
        /// </summary>
        bool CanUseFullFeatures { get; }

        /// <summary>
        /// Checks if Setup license is active (enables Run+Save+Samples buttons).
        /// </summary>
        bool CanStartAcquisition { get; }

        /// <summary>
        /// Gets the reason why acquisition is blocked (if any).
        /// </summary>
        string AcquisitionBlockedReason { get; }

        /// <summary>
        /// Checks if a specific application is enabled by its license.
        /// </summary>
        /// <param name="appId">Application ID (Setup, Ana, or Rep)</param>
        /// <returns>True if the app is licensed and valid</returns>
        bool IsApplicationEnabled(string appId);

        /// <summary>
        /// Loads and validates the license from the license file.
        /// </summary>
        /// <returns>License validation result</returns>
        LicenseValidationResult LoadAndValidateLicense();

        /// <summary>
        /// Imports a license file (user selects file via file dialog).
        /// </summary>
        /// <param name="sourceFilePath">Path to the license file to import</param>
        /// <returns>License validation result</returns>
        LicenseValidationResult ImportLicenseFile(string sourceFilePath);

        /// <summary>
        /// Removes the license (deletes license file).
        /// </summary>
        /// <returns>Result indicating success or failure</returns>
        LicenseValidationResult RemoveLicense();

        /// <summary>
        /// Removes the Ana license (Analysis app).
        /// </summary>
        /// <returns>Result indicating success or failure</returns>
        LicenseValidationResult RemoveLicenseAna();

        /// <summary>
        /// Removes the Rep license (Report app).
        /// </summary>
        /// <returns>Result indicating success or failure</returns>
        LicenseValidationResult RemoveLicenseRep();

        /// <summary>
        /// Checks in with the license server if online validation is enabled.
        /// Runs asynchronously in background.
        /// </summary>
        void CheckInWithServerInBackground();

        /// <summary>
        /// Checks if a specific feature is enabled in the current license.
        /// </summary>
        /// <param name="featureName">Feature name to check</param>
        /// <returns>True if feature is enabled</returns>
        bool IsFeatureEnabled(string featureName);

        /// <summary>
        /// Gets all enabled features from the current license.
        /// </summary>
        /// <returns>List of enabled feature identifiers</returns>
        List<string> GetEnabledFeatures();

        /// <summary>
        /// Gets the reason why a feature is not available (for user-facing messages).
        /// </summary>
        /// <param name="featureName">Feature identifier to check</param>
        /// <returns>User-friendly explanation why feature is unavailable, or empty string if available</returns>
        string GetFeatureBlockedReason(string featureName);

        /// <summary>
        /// Gets human-readable name for a feature identifier.
        /// </summary>
        /// <param name="featureId">Feature identifier (e.g., "trends_analysis")</param>
        /// <returns>Display name (e.g., "Trends Analysis")</returns>
        string GetFeatureDisplayName(string featureId);

        /// <summary>
        /// Gets the current machine ID for license binding.
        /// </summary>
        /// <returns>Unique machine identifier</returns>
        string GetCurrentMachineId();
    }

    /// <summary>
    /// Current license status enumeration.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>No license loaded - invalid</summary>
        Invalid,

        /// <summary>Trial license - limited features or time</summary>
        Trial,

        /// <summary>Active paid license - all applicable features</summary>
        Active,

        /// <summary>License has expired</summary>
        Expired
    }
}
