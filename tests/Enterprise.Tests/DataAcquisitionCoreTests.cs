/*
 * Runs the acquisition core against real side effects: the SQLite user database in the roaming
 * application-data folder, file logging into a fresh test folder, the function-type lookup, and
 * the values that LicenseInfo derives from its status, name, features and expiry. The database
 * test writes to a per-user location that outlives the run, so it creates its own uniquely named
 * table instead of assuming an empty database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataAcquisition.Constants;
using DataAcquisition.Helpers;
using DataAcquisition.Services.Database;
using DataAcquisition.Services.Licensing;
using Xunit;

namespace Enterprise.Tests
{
    public class DataAcquisitionCoreTests
    {
        [Fact]
        public void DatabaseHelper_CreatesUserDatabase_AndRunsParameterisedQueries()
        {
            // Construction alone is expected to create users.db and both the Users and
            // UserSettings tables; nothing else is called before the checks.
            var db = new DatabaseHelper();

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DataAcquisition", "users.db");
            Assert.True(File.Exists(path));
            // SQLite hands COUNT(*) back as a 64-bit integer, so the expected value is 1L; a boxed
            // int 1 would not equal the returned long.
            Assert.Equal(1L, db.ExecuteScalar(
                "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@n", new SQLiteParameter("@n", "Users")));
            Assert.Equal(1L, db.ExecuteScalar(
                "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@n", new SQLiteParameter("@n", "UserSettings")));

            // Format "N" gives 32 hex digits with no hyphens, and the leading T makes the name
            // start with a letter, so every run gets a table that cannot clash with one left by an
            // earlier run.
            string table = "T" + Guid.NewGuid().ToString("N");
            // Table names cannot be bound as parameters, so the name is interpolated while the
            // value below goes through @name.
            db.ExecuteNonQuery($"CREATE TABLE {table} (Name TEXT)");
            // A value with an apostrophe would break a query built by string concatenation, so
            // reading it back unchanged shows that the parameter is bound.
            db.ExecuteNonQuery($"INSERT INTO {table} (Name) VALUES (@name)", new SQLiteParameter("@name", "O'Brien"));
            Assert.Equal("O'Brien", db.ExecuteScalar($"SELECT Name FROM {table}"));
        }

        [Fact]
        public void FileLogging_WritesErrorWithCategory_ToTheDaysFile()
        {
            string folder = TestEnvironment.NewFolder("logs");
            DebugHelper.InitializeFileLogging(folder);
            DebugHelper.Log(DebugLevel.Error, "UnitTestCategory", "disk full on channel 3");
            // The file is read only after shutdown, so the test relies on ShutdownFileLogging to
            // leave the logged line on disk.
            DebugHelper.ShutdownFileLogging();

            // The name carries today's date as eight digits, year then month then day, so a run
            // that crosses midnight looks for a different file than the one written.
            string file = Path.Combine(folder, $"DataAcquisition_{DateTime.Today:yyyyMMdd}.log");
            string text = File.ReadAllText(file);
            Assert.Contains("disk full on channel 3", text);
            Assert.Contains("[UnitTestCategory]", text);
        }

        [Fact]
        public void FunctionTypes_GetKey_FindsKnownName_AndNullForUnknown()
        {
            // RMS maps to key 4, and an unknown name gives null rather than throwing.
            Assert.Equal(4, ApplicationConstants.FunctionTypes.GetKey(ApplicationConstants.FunctionTypes.RMS));
            Assert.Null(ApplicationConstants.FunctionTypes.GetKey("Median"));
        }

        /// <summary>
        /// Enables the first featureCount feature Ids of ALL_FEATURES; Take stops at the array's
        /// end, so a larger count just enables them all.
        /// </summary>
        private static LicenseInfo Licence(LicenseStatus status, int featureCount, string name = "")
        {
            return new LicenseInfo
            {
                Status = status,
                LicenseName = name,
                EnabledFeatures = LicenseConstants.ALL_FEATURES.Take(featureCount).Select(f => f.Id).ToList()
            };
        }

        [Fact]
        public void LicenseInfo_EditionName_FollowsStatusNameAndFeatureShare()
        {
            int all = LicenseConstants.ALL_FEATURES.Length;
            // A non-active status decides the edition before anything else: Trial with a name and
            // every feature still reads "Trial Edition". For Active, a non-empty name wins even
            // with one feature.
            Assert.Equal("Trial Edition", Licence(LicenseStatus.Trial, all, "Named").EditionName);
            Assert.Equal("Expired", Licence(LicenseStatus.Expired, all).EditionName);
            Assert.Equal("Invalid", Licence(LicenseStatus.Invalid, all).EditionName);
            Assert.Equal("Named", Licence(LicenseStatus.Active, 1, "Named").EditionName);
            Assert.Equal("Full License", Licence(LicenseStatus.Active, all).EditionName);
            // (all * 60 + 99) / 100 is 60% of the count rounded up: with 10 features it is (600 +
            // 99) / 100 = 6, and with 7 it is 519 / 100 = 5. Reaching that share gives
            // Professional; the same formula with 30 gives Standard.
            Assert.Equal("Professional License", Licence(LicenseStatus.Active, (all * 60 + 99) / 100).EditionName);
            Assert.Equal("Standard License", Licence(LicenseStatus.Active, (all * 30 + 99) / 100).EditionName);
            Assert.Equal("Basic License", Licence(LicenseStatus.Active, 1).EditionName);
            Assert.Equal("No Features", Licence(LicenseStatus.Active, 0).EditionName);
        }

        [Fact]
        public void LicenseInfo_HasFeature_IgnoresCase_AndDaysRemainingRoundsUpAndClamps()
        {
            // HasFeature ignores case, and an empty name matches nothing.
            var licence = new LicenseInfo { EnabledFeatures = new List<string> { "DataAnalysis" } };
            Assert.True(licence.HasFeature("dataanalysis"));
            Assert.False(licence.HasFeature("DataReporting"));
            Assert.False(licence.HasFeature(""));

            // DaysRemaining rounds part days up (0.2 gives 1, 2.5 gives 3) and stops at 0 once
            // expired. The fractions keep clear of whole days, so the moments between the two
            // DateTime.Now reads cannot change the result.
            licence.ExpirationDate = DateTime.Now.AddDays(0.2);
            Assert.Equal(1, licence.DaysRemaining);
            licence.ExpirationDate = DateTime.Now.AddDays(2.5);
            Assert.Equal(3, licence.DaysRemaining);
            licence.ExpirationDate = DateTime.Now.AddHours(-3);
            Assert.Equal(0, licence.DaysRemaining);
        }
    }
}
