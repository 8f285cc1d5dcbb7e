/*
 * Holds the report appearance and branding preferences as a data contract and stores them as
 * indented JSON in a file under the user's application data folder. Load falls back to a fresh
 * default instance when the file is missing, cannot be read or does not deserialize to this type.
 * Save writes a temporary file first and then swaps it in for the real one.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DataReporting.Services
{
    [DataContract]
    public class DataReportingSettings
    {
        /// <summary>
        /// These initializers apply to instances made with new, which is what Load returns on any
        /// failure. DataContractJsonSerializer does not run them when reading, so members missing
        /// from the file come back null or false.
        /// </summary>
        [DataMember] public string Theme { get; set; } = "Dark";
        [DataMember] public string Language { get; set; } = "EN";
        [DataMember] public string ExportFolder { get; set; } = string.Empty;

        [DataMember] public string CompanyName { get; set; } = string.Empty;
        [DataMember] public string CompanyLogoPath { get; set; } = string.Empty;
        [DataMember] public bool ShowCompanyLogo { get; set; } = true;
        [DataMember] public string ClientLogoPath { get; set; } = string.Empty;
        [DataMember] public bool ShowClientLogo { get; set; } = true;
        [DataMember] public string WatermarkText { get; set; } = "DRAFT";
    }

    public class DataReportingSettingsService : IDataReportingSettingsService
    {
        /// <summary>
        /// Static, so every service instance reads and writes the same file,
        /// DataAcquisition\DataReporting_Settings.json under ApplicationData.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DataAcquisition",
            "DataReporting_Settings.json"
        );

        private readonly DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(DataReportingSettings));

        public DataReportingSettings Load()
        {
            try
            {
                if (!File.Exists(SettingsPath))
                    return new DataReportingSettings();

                using (var fs = new FileStream(SettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var settings = _serializer.ReadObject(fs) as DataReportingSettings;
                    return settings ?? new DataReportingSettings();
                }
            }
            catch
            {
                return new DataReportingSettings();
            }
        }

        public void Save(DataReportingSettings settings)
        {
                // Unlike Load, Save reports failures: it throws here, and IO errors from the steps
                // below are not caught.
                if (settings == null)
                    throw new ArgumentNullException("settings");

            var directory = Path.GetDirectoryName(SettingsPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // Serializing into a side file means a failure during the write leaves the existing
            // settings file untouched.
            var tempPath = SettingsPath + ".tmp";

            using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(fs, Encoding.UTF8, ownsStream: false, indent: true))
            {
                _serializer.WriteObject(writer, settings);
                writer.Flush();
            }

            // File.Move throws if the destination exists, so the old file is deleted first.
            if (File.Exists(SettingsPath))
                File.Delete(SettingsPath);

            File.Move(tempPath, SettingsPath);
        }
    }
}
