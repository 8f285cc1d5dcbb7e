namespace DataAnalysis.Services
{
    /// <summary>
    /// Load never throws and always returns an instance; Save throws on null.
    /// </summary>
    public interface IDataAnalysisSettingsService
    {
        DataAnalysisSettings Load();
        void Save(DataAnalysisSettings settings);
    }
}
