namespace DataAnalysis.Services
{
    /// <summary>
    /// Load returns the stored analysis settings, never throws and always returns an instance; Save persists them and throws on null.
    /// </summary>
    public interface IDataAnalysisSettingsService
    {
        DataAnalysisSettings Load();
        void Save(DataAnalysisSettings settings);
    }
}
