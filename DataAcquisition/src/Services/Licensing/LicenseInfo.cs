/*
 * Carries one license's fields and answers questions about them. The plain properties are the
 * XML-serialized payload. XmlIgnore keeps Status and the derived properties out of it, so after
 * XmlSerializer builds an instance through the parameterless constructor, Status stays Invalid
 * until other code sets it. Remaining days, expiry and edition text are recomputed on each read
 * from the stored date, Status and the feature list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataAcquisition.Services.Licensing
{
    [Serializable]
    public class LicenseInfo
    {
        public string LicenseId { get; set; }
        public string MachineId { get; set; }
        public string ProductId { get; set; }
        public string LicensedTo { get; set; }
        public string LicenseName { get; set; }
        public DateTime IssueDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Signature { get; set; }

        [XmlIgnore]
        public LicenseStatus Status { get; set; }
        public List<string> EnabledFeatures { get; set; }

        [XmlIgnore]
        public int DaysRemaining
        {
            get
            {
                // Ceiling rounds a partial day up: with 36 hours left the value is 1.5, shown as
                // 2, and any past expiration is clamped to 0.
                double days = (ExpirationDate - DateTime.Now).TotalDays;
                int rounded = (int)Math.Ceiling(days);
                return rounded <= 0 ? 0 : rounded;
            }
        }

        [XmlIgnore]
        public bool IsExpired => ExpirationDate < DateTime.Now;

        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                // Unlike EditionName, this ignores Status, so an expired license still shows its
                // name.
                if (!string.IsNullOrEmpty(LicenseName))
                    return LicenseName;
                if (EnabledFeatures == null || EnabledFeatures.Count == 0)
                    return "No License";
                return $"Custom License ({EnabledFeatures.Count} features)";
            }
        }

        [XmlIgnore]
        public string EditionName
        {
            get
            {
                // Trial, Expired and Invalid override the name; any other status falls through to
                // the license name or a label based on a percentage.
                switch (Status)
                {
                    case LicenseStatus.Trial:
                        return "Trial Edition";
                    case LicenseStatus.Expired:
                        return "Expired";
                    case LicenseStatus.Invalid:
                        return "Invalid";
                    default:
                        if (!string.IsNullOrEmpty(LicenseName))
                            return LicenseName;
                        if (EnabledFeatures == null || EnabledFeatures.Count == 0)
                            return "No Features";
                        int enabledCount = EnabledFeatures.Count;
                        int totalCount = LicenseConstants.ALL_FEATURES.Length;
                        // Integer percentage of the 26-entry ALL_FEATURES table: 24 entries give
                        // 92 (Full), 16 give 61 (Professional), 8 give 30 (Standard) and 7 give 26
                        // (Basic). Entries are counted without matching them to the table, so
                        // duplicates or ids outside it raise the count and can push the percentage
                        // past 100.
                        int percent = enabledCount * 100 / totalCount;
                        if (percent >= 90)
                            return "Full License";
                        if (percent >= 60)
                            return "Professional License";
                        if (percent >= 30)
                            return "Standard License";
                        return "Basic License";
                }
            }
        }

        [XmlIgnore]
        public int FeatureCount => EnabledFeatures != null ? EnabledFeatures.Count : 0;

        public LicenseInfo()
        {
            LicenseId        = "";
            MachineId        = "";
            ProductId        = "";
            LicensedTo       = "";
            LicenseName      = "";
            Signature        = "";
            // Starts empty rather than null, so a new instance reports "No License" and zero
            // features; the setter can still assign null, which the readers guard against.
            EnabledFeatures  = new List<string>();
            Status           = LicenseStatus.Invalid;
        }

        public bool HasFeature(string featureName)
        {
            if (EnabledFeatures == null || string.IsNullOrEmpty(featureName))
                return false;
            foreach (var f in EnabledFeatures)
            {
                // Case-insensitive linear scan; a null list or an empty name returns false.
                if (string.Equals(f, featureName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
