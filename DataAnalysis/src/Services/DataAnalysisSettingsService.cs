/*
 * Stores the module's user preferences as indented JSON in a file under the user's application
 * data folder. The property initializers of DataAnalysisSettings supply the values used when no
 * file exists yet. Load reads the file and falls back to a fresh default instance on any failure.
 * Save creates the folder if needed, writes a temporary file and then moves it into the settings
 * file's place.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Persisted settings for the DataAnalysis module.
    /// </summary>
    [DataContract]
    public class DataAnalysisSettings
    {
        [DataMember] public bool   ShowMinorGridLines { get; set; }
        [DataMember] public int    LineThickness      { get; set; } = 2;
        [DataMember] public bool   ShowLegend         { get; set; } = true;
        [DataMember] public bool   ShowMajorGridLines { get; set; } = true;
        [DataMember] public bool   LoopPlayback       { get; set; }
        [DataMember] public double DefaultPlaybackSpeed { get; set; } = 1.0;
        [DataMember] public string DefaultTdmsFolder    { get; set; } = string.Empty;
        [DataMember] public bool   AutoPlayOnOpen       { get; set; }
        [DataMember] public bool   AutoLoadLastFile     { get; set; }
        [DataMember] public int    MaxRecentFiles       { get; set; } = 5;
        [DataMember] public string ExportFolder         { get; set; } = string.Empty;
        [DataMember] public string CsvSeparator         { get; set; } = ";";
        [DataMember] public string Language             { get; set; } = "en-US";
        [DataMember] public string Theme                { get; set; } = "Light";
    }

    /// <summary>
    /// Load and save DataAnalysis settings to
    /// %APPDATA%\DataAcquisition\DataAnalysis_Settings.json
    /// Writes to a temporary file first, then replaces the settings file.
    /// </summary>
    public class DataAnalysisSettingsService
        : IDataAnalysisSettingsService
    {
        /// <summary>
        /// Resolved once per process. Save creates the DataAcquisition subfolder when it is
        /// missing.
        /// </summary>
        private static readonly string SettingsPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DataAcquisition",
                "DataAnalysis_Settings.json");

        private readonly DataContractJsonSerializer _serializer =
            new DataContractJsonSerializer(typeof(DataAnalysisSettings));

        public DataAnalysisSettings Load()
        {
            try
            {
                if (!File.Exists(SettingsPath))
                    return new DataAnalysisSettings();

                using (var fs = new FileStream(SettingsPath,
                    FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A file whose content deserializes to null also yields the defaults.
                    return (_serializer.ReadObject(fs) as DataAnalysisSettings)
                        ?? new DataAnalysisSettings();
                }
            }
            catch
            {
                // A locked file, missing access or malformed JSON all end here, so callers get an
                // instance and never see the exception.
                return new DataAnalysisSettings();
            }
        }

        public void Save(DataAnalysisSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            var folder = Path.GetDirectoryName(SettingsPath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The whole document goes to the .tmp file first, so a failure while serializing
            // leaves the existing settings file untouched.
            var tempPath = SettingsPath + ".tmp";
            using (var fs = new FileStream(tempPath,
                FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(
                fs,
                System.Text.Encoding.UTF8,
                false, true))
            {
                _serializer.WriteObject(writer, settings);
                // Flush moves the buffered JSON into the file stream before it is disposed. The
                // writer was created with ownsStream false and indent true, so the outer using
                // closes the stream.
                writer.Flush();
            }

            // File.Move throws when the target already exists, so the old file is deleted first.
            if (File.Exists(SettingsPath))
                File.Delete(SettingsPath);
            File.Move(tempPath, SettingsPath);
        }
    }
}
