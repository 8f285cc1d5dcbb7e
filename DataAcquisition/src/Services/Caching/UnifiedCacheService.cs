using System;
using System.IO;
using System.Text.Json;
using DataAcquisition.Helpers;

namespace DataAcquisition.Services.Caching
{
    /// <summary>
    /// Reads the settings from %APPDATA%\DataAcquisition\appsettings.json; no file, or one that does not
    /// parse, gives the defaults (no projects, no current project).
    /// </summary>
    public class UnifiedCacheService : IUnifiedCacheService
    {
        public static string SettingsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DataAcquisition", "appsettings.json");

        public AppSettings GetAppSettings()
        {
            try
            {
                if (File.Exists(SettingsPath))
                    return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("UnifiedCache", ex, "GetAppSettings");
            }
            return new AppSettings();
        }
    }
}
