using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace DataAcquisition.Services.Localization
{
    /// <summary>
    /// Service for managing application localization and language switching.
    /// </summary>
    public interface ILocalizationService : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a localized string by key.
        /// </summary>
        /// <param name="key">The string key (e.g., "common.ok")</param>
        /// <returns>The localized string</returns>
        string this[string key] { get; }

        /// <summary>
        /// Gets the available cultures in the application.
        /// </summary>
        Dictionary<string, CultureInfo> AvailableCultures { get; }

        /// <summary>
        /// Gets the currently active culture.
        /// </summary>
        CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Switches the application language.
        /// </summary>
        /// <param name="cultureName">Culture name (e.g., "en-US", "es-ES", "zh-CN")</param>
        void SwitchLanguage(string cultureName);

        /// <summary>
        /// Sets the language without restarting.
        /// </summary>
        /// <param name="language">Language code</param>
        void SetLanguage(string language);
    }
}
