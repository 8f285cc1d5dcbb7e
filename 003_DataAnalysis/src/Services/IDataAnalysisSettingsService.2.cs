namespace DataAnalysis.Services
{
    /// <summary>
    /// Load returns stored analysis settings; Save persists them.
    /// </summary>
    public interface IDataAnalysisSettingsService
    {
        DataAnalysisSettings Load();
        void Save(DataAnalysisSettings settings);
    }
}
