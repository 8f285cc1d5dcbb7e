/*
 * Keeps three licence slots in memory, one per product file, and answers feature and acquisition
 * questions from them. Every change, whether a manual import, a server check-in or a removal,
 * writes or deletes a file and then calls LoadAndValidateLicense, which rebuilds all three slots
 * from disk under one lock. A file counts only after Check passes it in order: signature, then
 * machine ID, then expiry. When no slot holds a usable licence, a generated trial takes the Setup
 * slot, timed from a start moment kept in a small text file. The query properties re-test
 * usability on every read, so their answers follow the clock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using DataAcquisition.Constants;
using DataAcquisition.Helpers;

namespace DataAcquisition.Services.Licensing
{
    /// <summary>
    /// Reads, validates, imports and removes the three licence files (Setup, Analysis, Reporting) in
    /// %LOCALAPPDATA%\ZalnoLin, and runs the trial when none of them is valid.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Category label passed to every log call in this class.
        /// </summary>
        private const string CATEGORY = "LicenseService";

        /// <summary>
        /// Name of the file in the licence folder that keeps the first start, as ISO 8601 text
        /// (written once as DateTime.Now.ToString("o")); the trial runs TRIAL_DAYS from that moment.
        /// </summary>
        public const string TRIAL_START_FILENAME = "trial_start.txt";

        /// <summary>
        /// Static, so it is created once and shared by every instance; ReadLicenseFile only
        /// deserializes with it.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(LicenseInfo));

        /// <summary>
        /// Guards the slot fields and the file work in the licence folder; C# locks are re-entrant,
        /// so Import and Remove can call LoadAndValidateLicense while already holding it.
        /// </summary>
        private readonly object _sync = new object();
        private readonly string _licenseFolder;
        /// <summary>
        /// Setup slot: after a load it holds the trial when no slot is usable, otherwise the Setup
        /// file's licence, which may be null, Expired or Invalid.
        /// </summary>
        private LicenseInfo? _currentLicense;
        /// <summary>
        /// Analysis and Reporting slots: null when the file is missing or unreadable, otherwise the
        /// parsed licence with the Status Check gave it; the trial never goes here.
        /// </summary>
        private LicenseInfo? _currentLicenseAna;
        private LicenseInfo? _currentLicenseRep;

        /// <summary>
        /// The product whose slot an import fills; each module sets it before it resolves its views.
        /// </summary>
        public static string CurrentProductId { get; set; } = LicenseConstants.PRODUCT_DATA_ACQUISITION;

        /// <summary>
        /// Loading here fills the slots before the first query; registered as a singleton, this
        /// runs once, when the service is first resolved.
        /// </summary>
        public LicenseService()
        {
            // A per-user folder under local application data; it holds the three slot files and
            // the trial start file.
            _licenseFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalnoLin");
            LoadAndValidateLicense();
        }

        public LicenseInfo? CurrentLicense => _currentLicense;
        public LicenseInfo? CurrentLicenseAna => _currentLicenseAna;
        public LicenseInfo? CurrentLicenseRep => _currentLicenseRep;

        /// <summary>
        /// One usable slot is enough, so a valid Reporting file alone makes the program licensed.
        /// </summary>
        public bool IsLicensed => Licenses().Any(IsUsable);
        /// <summary>
        /// Only the generated trial carries Status Trial, since Check returns Active, Expired or
        /// Invalid.
        /// </summary>
        public bool IsTrial => _currentLicense?.Status == LicenseStatus.Trial;

        /// <summary>
        /// Follows the clock: a licence or trial that passes its date while running reads as expired.
        /// </summary>
        public bool IsExpired => _currentLicense != null && _currentLicense.Status != LicenseStatus.Invalid
                                 && _currentLicense.IsExpired;

        /// <summary>
        /// The same test as IsLicensed; it does not look at any feature.
        /// </summary>
        public bool CanUseFullFeatures => IsLicensed;

        /// <summary>
        /// The Setup slot's licence (or the trial standing in it) is Active or Trial and not past its date.
        /// </summary>
        public bool CanStartAcquisition => IsUsable(_currentLicense);

        /// <summary>
        /// Empty text means acquisition may start; otherwise a message for the user, chosen between
        /// the expired and the missing case.
        /// </summary>
        public string AcquisitionBlockedReason
        {
            get
            {
                if (CanStartAcquisition)
                    return "";
                // The slot may hold the Setup file's expired licence or an expired trial, so the
                // date shown is that of whichever sits there.
                if (IsExpired)
                    return $"Your license expired on {_currentLicense?.ExpirationDate:yyyy-MM-dd}. Import a valid Data Acquisition license to start an acquisition.";
                return "A valid Data Acquisition license is required to start an acquisition.";
            }
        }

        /// <summary>
        /// An application ID is looked up as a feature name in the usable licences.
        /// </summary>
        public bool IsApplicationEnabled(string appId) => IsFeatureEnabled(appId);

        /// <summary>
        /// True when a licence in any slot is Active or Trial, not past its date at this moment, and
        /// holds the feature (case-insensitive).
        /// </summary>
        public bool IsFeatureEnabled(string featureName) =>
            Licenses().Any(l => IsUsable(l) && l.HasFeature(featureName));

        /// <summary>
        /// Union of the features of the usable slots in the order Setup, Analysis, Reporting; names
        /// differing only in case collapse to the first spelling met, and a null feature list
        /// counts as empty.
        /// </summary>
        public List<string> GetEnabledFeatures() =>
            Licenses().Where(IsUsable).SelectMany(l => l!.EnabledFeatures ?? new List<string>())
                      .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>
        /// Returns "" when the feature is available; otherwise explains why, testing three cases in
        /// order.
        /// </summary>
        public string GetFeatureBlockedReason(string featureName)
        {
            if (IsFeatureEnabled(featureName))
                return "";
            string name = GetFeatureDisplayName(featureName);
            // Some licence is usable, so the feature is simply absent from every usable one.
            if (IsLicensed)
                return $"{name} is not included in your current license.";
            // No licence is usable here; IsExpired looks only at the Setup slot, so an expired
            // Analysis or Reporting file ends in the general message below.
            if (IsExpired)
                return $"Your license expired on {_currentLicense?.ExpirationDate:yyyy-MM-dd}. Import a valid license to use {name}.";
            return $"A valid license is required to use {name}.";
        }

        public string GetFeatureDisplayName(string featureId) => LicenseConstants.GetDisplayName(featureId);

        /// <summary>
        /// The ID licences are bound to; Check compares it with ordinal, case-sensitive equality.
        /// </summary>
        public string GetCurrentMachineId() => MachineIdGenerator.Generate();

        /// <summary>
        /// Re-reads every slot from disk. With no valid licence in any slot, CurrentLicense becomes
        /// the trial (Trial, or Expired past TRIAL_DAYS from the first start).
        /// </summary>
        public LicenseValidationResult LoadAndValidateLicense()
        {
            // Serializes reloads with Import, Remove and other loads, so two passes cannot
            // interleave their writes to the slots.
            lock (_sync)
            {
                // Read, or created on the first run, on every load even when a licence is valid,
                // so the trial clock counts from the first ever load rather than from when a
                // licence lapses.
                DateTime trialStart = ReadOrKeepTrialStart();
                var setup = LoadSlot(LicenseConstants.LICENSE_FILENAME);
                var ana = LoadSlot(LicenseConstants.LICENSE_FILENAME_ANA);
                var rep = LoadSlot(LicenseConstants.LICENSE_FILENAME_REP);
                // Any single usable slot suppresses the trial.
                bool anyValid = IsUsable(setup) || IsUsable(ana) || IsUsable(rep);
                var trial = anyValid ? null : CreateTrial(trialStart);

                // A trial replaces the Setup licence: with only an expired Setup file on disk,
                // CurrentLicense becomes the trial and the expired file is no longer exposed.
                _currentLicense = trial ?? setup;
                _currentLicenseAna = ana;
                _currentLicenseRep = rep;

                if (trial == null)
                    return Result(true, "A valid license is installed.");
                // A running trial still reports IsValid true, with its days left.
                if (trial.Status == LicenseStatus.Trial)
                    return Result(true, $"Trial version: {trial.DaysRemaining} day(s) remaining.");
                // Past its days the trial still fills the Setup slot, with Status Expired and no
                // features, and IsValid is false.
                return Result(false, $"The trial period ended on {trial.ExpirationDate:yyyy-MM-dd}. Please import a license.");
            }
        }

        /// <summary>
        /// CurrentProductId is read at call time and picks the slot the file is copied into.
        /// </summary>
        public LicenseValidationResult ImportLicenseFile(string sourceFilePath) =>
            Import(sourceFilePath, CurrentProductId);

        /// <summary>
        /// Each removal targets one fixed slot file, whatever CurrentProductId is.
        /// </summary>
        public LicenseValidationResult RemoveLicense() => Remove(LicenseConstants.LICENSE_FILENAME, "Data Acquisition");
        public LicenseValidationResult RemoveLicenseAna() => Remove(LicenseConstants.LICENSE_FILENAME_ANA, "Data Analysis");
        public LicenseValidationResult RemoveLicenseRep() => Remove(LicenseConstants.LICENSE_FILENAME_REP, "Data Reporting");

        /// <summary>
        /// Asks the licence server for this machine's licence of the current product on a
        /// background task and imports what comes back through the usual validation. Failures are
        /// only logged.
        /// </summary>
        public void CheckInWithServerInBackground()
        {
            // Read before the task starts, so a module that changes CurrentProductId afterwards
            // does not redirect this check-in.
            string? productId = CurrentProductId;
            // The task is not awaited; CheckInWithServerAsync catches its own exceptions.
            Task.Run(() => CheckInWithServerAsync(productId));
        }

        private async Task CheckInWithServerAsync(string? productId)
        {
            string? tmp = null;
            try
            {
                // The update server base without a trailing slash, then /api/license/, the escaped
                // machine ID and the escaped product as a query value; a null product is sent as
                // empty.
                string url = ApplicationConstants.APP_UPDATE_URL.TrimEnd('/') + "/api/license/"
                           + Uri.EscapeDataString(GetCurrentMachineId()) + "?product=" + Uri.EscapeDataString(productId ?? "");
                // A new client per check-in, limited to 20 seconds; a timeout surfaces as an
                // exception and lands in the catch below.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                using (var response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    // Any non-success status leaves the slots untouched.
                    if (!response.IsSuccessStatusCode)
                    {
                        DebugHelper.Log(DebugLevel.Info, CATEGORY, $"Check-in: server answered {(int)response.StatusCode}, nothing changed");
                        return;
                    }
                    // A unique temp name, so concurrent check-ins cannot overwrite each other's
                    // file; Import works from a path because it reads and then copies the file.
                    tmp = Path.Combine(Path.GetTempPath(), "checkin_license_" + Guid.NewGuid().ToString("N") + ".lic");
                    File.WriteAllBytes(tmp, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
                // The downloaded body goes through the same parse, signature, machine and expiry
                // checks as a manual import, into the slot of the product captured above.
                var result = Import(tmp, productId);
                DebugHelper.Log(result.IsValid ? DebugLevel.Info : DebugLevel.Warning, CATEGORY, "Check-in: " + result.Message);
            }
            catch (Exception ex)
            {
                DebugHelper.Log(DebugLevel.Warning, CATEGORY, "Check-in failed: " + ex.Message);
            }
            finally
            {
                // The temp file is removed on every path; a failed delete is ignored so cleanup
                // never throws from the background task.
                try { if (tmp != null && File.Exists(tmp)) File.Delete(tmp); } catch { }
            }
        }

        private LicenseValidationResult Import(string sourceFilePath, string? productId)
        {
            // A null, empty or nonexistent path is rejected before any read.
            if (string.IsNullOrEmpty(sourceFilePath) || !File.Exists(sourceFilePath))
                return Result(false, "The license file was not found.");
            var info = ReadLicenseFile(sourceFilePath);
            if (info == null)
                return Result(false, "The file is not a readable license file.");
            // Only an Active licence is accepted; an Expired or Invalid one is refused with
            // Check's reason and the slot file stays as it was.
            if (Check(info, out string reason) != LicenseStatus.Active)
                return Result(false, reason);

            // The checks above run without the lock; it covers only the copy and the reload.
            lock (_sync)
            {
                try
                {
                    Directory.CreateDirectory(_licenseFolder);
                    // Overwrites any file already in the slot; SlotPath sends a null or unknown
                    // product to the Setup slot.
                    File.Copy(sourceFilePath, SlotPath(productId), true);
                }
                catch (Exception ex)
                {
                    DebugHelper.LogException(CATEGORY, ex, "ImportLicenseFile");
                    return Result(false, "The license could not be saved: " + ex.Message);
                }
                // The reload runs the new file through LoadSlot, and being usable it removes any
                // trial from CurrentLicense.
                LoadAndValidateLicense();
            }
            // Built from the imported file's data read before the copy, not from the reloaded
            // slot.
            return Result(true, $"The license was imported successfully. Licensed to {info.LicensedTo}, valid until {info.ExpirationDate:yyyy-MM-dd}.");
        }

        private LicenseValidationResult Remove(string fileName, string productName)
        {
            lock (_sync)
            {
                string path = Path.Combine(_licenseFolder, fileName);
                // Noted before deleting, so the result can tell a removal from an empty slot; both
                // count as success.
                bool existed = File.Exists(path);
                try
                {
                    if (existed)
                        File.Delete(path);
                }
                catch (Exception ex)
                {
                    // On a failed delete the slots are not reloaded and keep their values.
                    DebugHelper.LogException(CATEGORY, ex, "RemoveLicense");
                    return Result(false, $"The {productName} license could not be removed: {ex.Message}");
                }
                // Dropping the last usable licence brings back the trial, running or expired.
                LoadAndValidateLicense();
                return Result(true, existed
                    ? $"The {productName} license was removed."
                    : $"No {productName} license was installed.");
            }
        }

        private string SlotPath(string? productId)
        {
            // Setup is the default: any product ID other than Analysis or Reporting, compared
            // case-insensitively, maps to it.
            string fileName = LicenseConstants.LICENSE_FILENAME;
            if (string.Equals(productId, LicenseConstants.PRODUCT_DATA_ANALYSIS, StringComparison.OrdinalIgnoreCase))
                fileName = LicenseConstants.LICENSE_FILENAME_ANA;
            else if (string.Equals(productId, LicenseConstants.PRODUCT_DATA_REPORTING, StringComparison.OrdinalIgnoreCase))
                fileName = LicenseConstants.LICENSE_FILENAME_REP;
            return Path.Combine(_licenseFolder, fileName);
        }

        /// <summary>
        /// Null when the slot has no file or the file does not parse; otherwise the licence with
        /// Status Active, Expired or Invalid.
        /// </summary>
        private LicenseInfo? LoadSlot(string fileName)
        {
            string path = Path.Combine(_licenseFolder, fileName);
            if (!File.Exists(path))
                return null;
            var info = ReadLicenseFile(path);
            if (info == null)
                return null;
            // Whatever Status the file holds is replaced; Status is not part of the signed text,
            // so only Check decides it.
            info.Status = Check(info, out string reason);
            // Non-active licences are still kept in the slot, so an expired one can supply its
            // date to the blocked messages.
            if (info.Status != LicenseStatus.Active)
                DebugHelper.Log(DebugLevel.Warning, CATEGORY, $"{fileName}: {reason}");
            return info;
        }

        private static LicenseInfo? ReadLicenseFile(string path)
        {
            try
            {
                // Malformed XML or a wrong root element throws and is caught below, so the slot
                // reads as empty.
                using (var reader = XmlReader.Create(path))
                    return (LicenseInfo?)_serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                DebugHelper.Log(DebugLevel.Warning, CATEGORY, $"Unreadable license file {Path.GetFileName(path)}: {ex.Message}");
                return null;
            }
        }

        private static LicenseStatus Check(LicenseInfo info, out string reason)
        {
            // Signature first: a file that fails it is Invalid even if it is also expired or meant
            // for another machine.
            if (!SignatureIsValid(info))
            {
                reason = "The license signature is not valid. The file may have been altered, or it is not a license for this program.";
                return LicenseStatus.Invalid;
            }
            string machineId = MachineIdGenerator.Generate();
            // Ordinal comparison, so IDs differing only in case do not match.
            if (!string.Equals(info.MachineId, machineId, StringComparison.Ordinal))
            {
                reason = $"This license was issued for another machine ({info.MachineId}). The ID of this machine is {machineId}.";
                return LicenseStatus.Invalid;
            }
            // Reached only for a correctly signed licence of this machine, which then reads
            // Expired rather than Invalid.
            if (info.IsExpired)
            {
                reason = $"This license expired on {info.ExpirationDate:yyyy-MM-dd}.";
                return LicenseStatus.Expired;
            }
            reason = "";
            return LicenseStatus.Active;
        }

        /// <summary>
        /// The signed text is the licence fields other than Signature and Status, joined by '|' in
        /// this order: LicenseId|MachineId|ProductId|LicensedTo|LicenseName|IssueDate|ExpirationDate|EnabledFeatures,
        /// with the dates as "yyyy-MM-ddTHH:mm:ss" (invariant culture) and the features joined by ','
        /// in file order. The signature is RSA SHA-256 PKCS#1 v1.5 over its UTF-8 bytes, in base64.
        /// </summary>
        private static string CanonicalText(LicenseInfo info)
        {
            // No time zone or fraction, so the parsed DateTime's Kind and sub-second part do not
            // change the signed text.
            const string dateFormat = "yyyy-MM-ddTHH:mm:ss";
            // Null fields become empty strings, so there are always eight fields. Example:
            // features "A" and "B" give "A,B" as the last field; no features give an empty last
            // field, so the text ends with '|'.
            return string.Join("|",
                info.LicenseId ?? "", info.MachineId ?? "", info.ProductId ?? "", info.LicensedTo ?? "",
                info.LicenseName ?? "",
                info.IssueDate.ToString(dateFormat, CultureInfo.InvariantCulture),
                info.ExpirationDate.ToString(dateFormat, CultureInfo.InvariantCulture),
                string.Join(",", info.EnabledFeatures ?? new List<string>()));
        }

        private static bool SignatureIsValid(LicenseInfo info)
        {
            try
            {
                using (var rsa = RSA.Create())
                {
                    // The public key is held as base64 of its XML form and decoded on each call.
                    rsa.FromXmlString(Encoding.UTF8.GetString(Convert.FromBase64String(LicenseConstants.PUBLIC_KEY_BASE64)));
                    // A null signature becomes an empty byte array, which does not verify.
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(CanonicalText(info)),
                        Convert.FromBase64String(info.Signature ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception ex)
            {
                // Bad base64 in the key or the signature throws and ends here, so the licence
                // reads as not signed.
                DebugHelper.Log(DebugLevel.Warning, CATEGORY, "Signature check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the first start from TRIAL_START_FILENAME, writing now there when the file is
        /// missing or unreadable.
        /// </summary>
        private DateTime ReadOrKeepTrialStart()
        {
            string path = Path.Combine(_licenseFolder, TRIAL_START_FILENAME);
            try
            {
                // A text ending in 'Z' parses as UTC and is turned into local time, since
                // CreateTrial compares against the local DateTime.Now.
                if (File.Exists(path) && DateTime.TryParse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out DateTime start))
                    return start.Kind == DateTimeKind.Utc ? start.ToLocalTime() : start;
                // A missing or unparseable file is written afresh with now, which restarts the
                // trial from this moment.
                DateTime now = DateTime.Now;
                Directory.CreateDirectory(_licenseFolder);
                File.WriteAllText(path, now.ToString("o", CultureInfo.InvariantCulture));
                return now;
            }
            catch (Exception ex)
            {
                // When the file cannot be written, the trial counts from now for this load only,
                // and the next load tries again.
                DebugHelper.LogException(CATEGORY, ex, "Trial start");
                return DateTime.Now;
            }
        }

        private LicenseInfo CreateTrial(DateTime start)
        {
            // Start plus TRIAL_DAYS whole days, at the same time of day.
            DateTime end = start.AddDays(LicenseConstants.TRIAL_DAYS);
            // Strictly before now: at the exact end moment the trial still runs, and past it the
            // trial gets Status Expired and an empty feature list.
            bool expired = end < DateTime.Now;
            // Built in memory and never written to disk; bound to this machine and to the product
            // current at load time.
            return new LicenseInfo
            {
                LicenseId = "TRIAL",
                MachineId = GetCurrentMachineId(),
                ProductId = CurrentProductId ?? "",
                LicensedTo = "Not registered",
                LicenseName = "Trial Edition",
                IssueDate = start,
                ExpirationDate = end,
                EnabledFeatures = expired ? new List<string>() : LicenseConstants.TRIAL_FEATURES.ToList(),
                Status = expired ? LicenseStatus.Expired : LicenseStatus.Trial
            };
        }

        /// <summary>
        /// Always three items in slot order, nulls included; callers filter them with IsUsable.
        /// </summary>
        private IEnumerable<LicenseInfo?> Licenses()
        {
            yield return _currentLicense;
            yield return _currentLicenseAna;
            yield return _currentLicenseRep;
        }

        /// <summary>
        /// Tests both Status and date, so a licence loaded as Active that passes its date while
        /// running stops counting at once; NotNullWhen lets callers use the licence without a null
        /// check after true.
        /// </summary>
        private static bool IsUsable([NotNullWhen(true)] LicenseInfo? license) =>
            license != null && (license.Status == LicenseStatus.Active || license.Status == LicenseStatus.Trial)
            && !license.IsExpired;

        private static LicenseValidationResult Result(bool isValid, string message) =>
            new LicenseValidationResult { IsValid = isValid, Message = message };
    }
}
