namespace DataAcquisition.Services.Caching
{
    /// <summary>
    /// Gives the DataAcquisition settings, read afresh on every call so later changes are seen.
    /// </summary>
    public interface IUnifiedCacheService
    {
        AppSettings GetAppSettings();
    }
}
