/*
 * Tests the licence service against its on-disk state: a fixed folder under LocalApplicationData
 * that holds one file per product slot plus a trial-start file. Each test starts from that folder
 * emptied by Reset, which runs both in the constructor and in Dispose. Dispose also puts the
 * static CurrentProductId back to the acquisition product, because the import theory changes it.
 * The tests cover a fresh trial, an expired trial, refused imports and removing an absent licence.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DataAcquisition.Services.Licensing;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The licence folder is shared by every LicenseService, so these tests live in one class (run
    /// one after another) and start each from an empty folder: no licence files, no trial start.
    /// </summary>
    public class LicenseServiceTests : IDisposable
    {
        /// <summary>
        /// On Unix, LocalApplicationData follows XDG_DATA_HOME, which TestEnvironment's module
        /// initializer points at a temp folder before this field is first read.
        /// </summary>
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalnoLin");

        private static readonly string[] Slots =
        {
            LicenseConstants.LICENSE_FILENAME, LicenseConstants.LICENSE_FILENAME_ANA, LicenseConstants.LICENSE_FILENAME_REP
        };

        public LicenseServiceTests() => Reset();

        public void Dispose()
        {
            Reset();
            LicenseService.CurrentProductId = LicenseConstants.PRODUCT_DATA_ACQUISITION;
        }

        private static void Reset()
        {
            // File.Delete ignores a missing file but throws if the folder itself is missing, so
            // the folder is created first.
            Directory.CreateDirectory(Folder);
            foreach (var name in Slots.Append(LicenseService.TRIAL_START_FILENAME))
                File.Delete(Path.Combine(Folder, name));
        }

        private static bool AnySlotFile() => Slots.Any(s => File.Exists(Path.Combine(Folder, s)));

        [Fact]
        public void NoLicenceFile_RunsTheTrial()
        {
            var service = new LicenseService();

            Assert.True(service.IsTrial);
            Assert.Equal(LicenseStatus.Trial, service.CurrentLicense.Status);
            Assert.Equal(LicenseConstants.TRIAL_DAYS, service.CurrentLicense.DaysRemaining);
            Assert.True(service.IsFeatureEnabled("DataAnalysis"));
            Assert.True(service.IsFeatureEnabled("dataanalysis"));
            Assert.False(service.IsFeatureEnabled("AppSettings"));
            Assert.True(File.Exists(Path.Combine(Folder, LicenseService.TRIAL_START_FILENAME)));
        }

        [Fact]
        public void TrialStartedLongerAgoThanTrialDays_IsExpired()
        {
            // Writes the trial start one day beyond the trial length, in round-trip format, so the
            // service sees a trial that has already run out.
            File.WriteAllText(Path.Combine(Folder, LicenseService.TRIAL_START_FILENAME),
                DateTime.Now.AddDays(-LicenseConstants.TRIAL_DAYS - 1).ToString("o"));

            var service = new LicenseService();

            Assert.True(service.IsExpired);
            Assert.Equal(LicenseStatus.Expired, service.CurrentLicense.Status);
            Assert.False(service.IsFeatureEnabled("DataAnalysis"));
            Assert.Empty(service.GetEnabledFeatures());
            Assert.False(service.LoadAndValidateLicense().IsValid);
        }

        [Theory]
        [InlineData("madeUpSignature", LicenseConstants.PRODUCT_DATA_ANALYSIS)]
        [InlineData("notXml", LicenseConstants.PRODUCT_DATA_REPORTING)]
        [InlineData("missing", LicenseConstants.PRODUCT_DATA_ACQUISITION)]
        public void ImportOfABadFile_IsRefused_AndNothingLandsInAnySlot(string kind, string productId)
        {
            string path = Path.Combine(TestEnvironment.NewFolder("import"), "license.lic");
            // This licence is bound to this machine and carries every feature, so the arbitrary
            // signature bytes are the only thing wrong with it; the "missing" case writes nothing
            // and leaves the path absent.
            if (kind == "madeUpSignature")
            {
                var licence = new LicenseInfo
                {
                    LicenseId = "L-1", MachineId = MachineIdGenerator.Generate(), ProductId = productId,
                    LicensedTo = "Test", IssueDate = DateTime.Now, ExpirationDate = DateTime.Now.AddYears(1),
                    EnabledFeatures = LicenseConstants.ALL_FEATURES.Select(f => f.Id).ToList(),
                    Signature = Convert.ToBase64String(Enumerable.Range(0, 256).Select(i => (byte)i).ToArray())
                };
                using (var stream = File.Create(path))
                    new XmlSerializer(typeof(LicenseInfo)).Serialize(stream, licence);
            }
            else if (kind == "notXml")
            {
                File.WriteAllText(path, "not a licence");
            }
            // Set before the service is built; AnySlotFile checks every slot, so the assertion
            // holds whichever slot this product uses.
            LicenseService.CurrentProductId = productId;
            var service = new LicenseService();

            var result = service.ImportLicenseFile(path);

            Assert.False(result.IsValid);
            Assert.False(string.IsNullOrWhiteSpace(result.Message));
            Assert.False(AnySlotFile());
            // A refused import leaves the service in the trial it started with.
            Assert.True(service.IsTrial);
            Assert.False(service.IsFeatureEnabled("AppSettings"));
        }

        [Fact]
        public void RemoveLicenseAna_WithNoFile_KeepsTheTrial()
        {
            var service = new LicenseService();

            // With no file to remove, the call still reports success with a message.
            var result = service.RemoveLicenseAna();

            Assert.True(result.IsValid);
            Assert.False(string.IsNullOrWhiteSpace(result.Message));
            Assert.True(service.IsTrial);
            Assert.True(service.IsFeatureEnabled("DataAnalysis"));
        }
    }
}
