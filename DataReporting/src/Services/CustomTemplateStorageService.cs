/*
 * Keeps user-defined report templates in one XML file under the user's application data folder.
 * Load and Save each build a DataContractSerializer over the whole template list with the same
 * known block types, so a file Save writes can be read back by Load. Nothing is cached, so every
 * Load reads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using DataReporting.Models;

namespace DataReporting.Services
{
    public class CustomTemplateStorageService
    {
        private readonly string _filePath;

        /// <summary>
        /// Given to both serializers so that objects of these concrete block types can be written
        /// and read where the template model declares a more general type.
        /// </summary>
        private static readonly Type[] KnownBlockTypes =
        {
            typeof(SectionHeaderBlock),
            typeof(TextBlock),
            typeof(ImageBlock),
            typeof(StatisticsTableBlock),
            typeof(PageBreakBlock),
            typeof(CoverPageBlock),
            typeof(ChecklistBlock),
            typeof(SignatureBlock),
            typeof(TableOfContentsBlock),
        };

        public CustomTemplateStorageService()
        {
            var dataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DataReporting");

            // This has no effect when the folder already exists, so creating the service more than
            // once does no harm.
            Directory.CreateDirectory(dataDir);
            _filePath = Path.Combine(dataDir, "custom-templates.xml");
        }

        public List<ReportTemplate> Load()
        {
            if (!File.Exists(_filePath))
                return new List<ReportTemplate>();

            try
            {
                var serializer = new DataContractSerializer(typeof(List<ReportTemplate>), KnownBlockTypes);

                using (var stream = File.OpenRead(_filePath))
                using (var reader = XmlReader.Create(stream))
                {
                    // An empty or malformed file makes ReadObject throw, which sends control to
                    // the catch below rather than to the null fallback.
                    return (List<ReportTemplate>)serializer.ReadObject(reader) ?? new List<ReportTemplate>();
                }
            }
            catch
            {
                // Any read or parse failure gives an empty list, so callers cannot tell a damaged
                // file from a missing one.
                return new List<ReportTemplate>();
            }
        }

        public void Save(List<ReportTemplate> templates)
        {
            var serializer = new DataContractSerializer(typeof(List<ReportTemplate>), KnownBlockTypes);
            var settings = new XmlWriterSettings { Indent = true };

            // This creates or overwrites the whole file with the full list, and errors here reach
            // the caller, unlike in Load.
            using (var writer = XmlWriter.Create(_filePath, settings))
            {
                serializer.WriteObject(writer, templates);
            }
        }
    }
}
