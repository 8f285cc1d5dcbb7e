/*
 * Stores each ReportDocument as its own XML file in a Reports folder under the user's
 * application-data folder, named after the document Id. The constructor creates the folder if
 * needed and builds one DataContractSerializer that knows every concrete block type. Save and
 * Delete log failures and rethrow them. Load returns null for missing or unreadable files. LoadAll
 * skips bad files and returns what it could read. All four build the path the same way, so the
 * same Id always maps to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DataAcquisition.Helpers;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// File-based CRUD for ReportDocument.
    /// Files live in %APPDATA%\SolriVik\Reports\{id}.daqrpt
    /// </summary>
    public class ReportStorageService : IReportStorageService
    {
        private const string Category = "ReportStorageService";
        private const string FileExtension = ".daqrpt";

        private readonly DataContractSerializer _serializer;

        public string RootFolder { get; }

        public ReportStorageService()
        {
            RootFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SolriVik", "Reports");

            // If the folder cannot be created, the constructor still succeeds and only logs the
            // error. Later Save calls then fail and throw.
            if (!Directory.Exists(RootFolder))
            {
                try
                {
                    Directory.CreateDirectory(RootFolder);
                    DebugHelper.Log(DebugLevel.Info, Category,
                        $"Created reports folder: {RootFolder}");
                }
                catch (Exception ex)
                {
                    DebugHelper.LogException(Category, ex, "Failed to create reports folder");
                }
            }

            // Every concrete ReportBlock subtype stored in Blocks must be listed here. A block
            // type missing from this list makes writing or reading a report fail.
            _serializer = new DataContractSerializer(
                typeof(ReportDocument),
                new[]
                {
                    typeof(SectionHeaderBlock),
                    typeof(TextBlock),
                    typeof(ImageBlock),
                    typeof(StatisticsTableBlock),
                    typeof(PageBreakBlock),
                    typeof(CoverPageBlock),
                    typeof(ChecklistBlock),
                    typeof(SignatureBlock)
                });
        }

        // ---------------------------------------------------------------
        //  IReportStorageService implementation
        // ---------------------------------------------------------------

        public void Save(ReportDocument doc)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));

            // ModifiedAt is set before the write so the file carries the new time. The caller's
            // object keeps the new value even if the write fails.
            doc.ModifiedAt = DateTime.Now;
            string path = GetFilePath(doc.Id);

            try
            {
                // FileMode.Create truncates an existing file, so saving again replaces the
                // previous content for that Id.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    _serializer.WriteObject(stream, doc);
                DebugHelper.Log(DebugLevel.Info, Category,
                    $"Saved report '{doc.Id}' to {path}");
            }
            catch (Exception ex)
            {
                DebugHelper.LogException(Category, ex, $"Failed to save report '{doc.Id}'");
                throw;
            }
        }

        public ReportDocument Load(string id)
        {
            // An empty id is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            string path = GetFilePath(id);

            if (!File.Exists(path))
            {
                DebugHelper.Log(DebugLevel.Warning, Category,
                    $"Report file not found: {path}");
                // A missing file is logged as a warning and returns null, just like a read error.
                return null;
            }

            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var doc = (ReportDocument)_serializer.ReadObject(stream);
                    DebugHelper.Log(DebugLevel.Info, Category,
                        $"Loaded report '{id}'");
                    return doc;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogException(Category, ex, $"Failed to load report '{id}'");
                return null;
            }
        }

        public List<ReportDocument> LoadAll()
        {
            var list = new List<ReportDocument>();

            if (!Directory.Exists(RootFolder))
                return list;

            string[] files;
            // Only files with the .daqrpt extension are read. The order is whatever
            // Directory.GetFiles returns; nothing sorts the list.
            try { files = Directory.GetFiles(RootFolder, "*" + FileExtension); }
            catch (Exception ex)
            {
                DebugHelper.LogException(Category, ex, "Failed to enumerate report files");
                return list;
            }

            foreach (var filePath in files)
            {
                try
                {
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var doc = (ReportDocument)_serializer.ReadObject(stream);
                        if (doc != null)
                            list.Add(doc);
                    }
                }
                catch (Exception ex)
                {
                    // One corrupt file is logged and skipped, so the remaining reports still load.
                    DebugHelper.LogException(Category, ex,
                        $"Skipping unreadable report file: {filePath}");
                }
            }

            DebugHelper.Log(DebugLevel.Info, Category,
                $"LoadAll: loaded {list.Count} reports from {RootFolder}");
            return list;
        }

        public void Delete(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            string path = GetFilePath(id);

            // Deleting a report that has no file is a logged no-op rather than an error.
            if (!File.Exists(path))
            {
                DebugHelper.Log(DebugLevel.Warning, Category,
                    $"Delete: file not found for id '{id}'");
                return;
            }

            try
            {
                File.Delete(path);
                DebugHelper.Log(DebugLevel.Info, Category,
                    $"Deleted report '{id}'");
            }
            catch (Exception ex)
            {
                DebugHelper.LogException(Category, ex, $"Failed to delete report '{id}'");
                // Unlike Load, a failed delete propagates to the caller after logging.
                throw;
            }
        }

        // ---------------------------------------------------------------
        //  Helpers
        // ---------------------------------------------------------------

        private string GetFilePath(string id)
            => Path.Combine(RootFolder, id + FileExtension);
    }
}
