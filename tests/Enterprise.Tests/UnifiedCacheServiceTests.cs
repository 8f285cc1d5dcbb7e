/*
 * Checks that the cache service reads project names and the current project from its settings
 * file.
 */
using System.IO;
using DataAcquisition.Services.Caching;
using Xunit;

namespace Enterprise.Tests
{
    public class UnifiedCacheServiceTests
    {
        [Fact]
        public void GetAppSettings_ReadsProjectsFromTheSettingsFile_AndNoneWithoutIt()
        {
            var cache = new UnifiedCacheService();
            Directory.CreateDirectory(Path.GetDirectoryName(UnifiedCacheService.SettingsPath)!);
            File.Delete(UnifiedCacheService.SettingsPath);
            // With no file there are no projects and no current project.
            Assert.Empty(cache.GetAppSettings().GetProjectNames());
            Assert.Null(cache.GetAppSettings().CurrentProjectName);

            File.WriteAllText(UnifiedCacheService.SettingsPath,
                "{\"ProjectNames\":[\"Turbine A\",\"Pump 7\"],\"CurrentProjectName\":\"Pump 7\"}");
            try
            {
                // The same cache instance sees the file written after its first read, so settings
                // are read again here rather than kept from before.
                var settings = cache.GetAppSettings();
                Assert.Equal(new[] { "Turbine A", "Pump 7" }, settings.GetProjectNames());
                Assert.Equal("Pump 7", settings.CurrentProjectName);
            }
            finally
            {
                File.Delete(UnifiedCacheService.SettingsPath);
            }
        }
    }
}
