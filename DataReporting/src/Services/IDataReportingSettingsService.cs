namespace DataReporting.Services
{
    /// <summary>
    /// Persists and restores <see cref="DataReportingSettings"/> across sessions.
    /// </summary>
    public interface IDataReportingSettingsService
    {
        /// <summary>Returns the currently stored settings (defaults if none saved).</summary>
        DataReportingSettings Load();

        /// <summary>Persists <paramref name="settings"/> to durable storage.</summary>
        void Save(DataReportingSettings settings);
    }
}
