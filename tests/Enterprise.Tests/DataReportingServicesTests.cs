/*
 * Checks the reporting services through the state they persist: the settings JSON, stored
 * projects, built-in and custom templates, report files with the .daqrpt extension, and the event
 * that hands content over to reporting. Most read-backs go through a new service instance, so what
 * is checked is what reached disk. Several tests write to per-user folders and clean up after
 * themselves, so that repeated runs see the same starting point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataReporting.Models;
using DataReporting.Services;
using Xunit;

namespace Enterprise.Tests
{
    public class DataReportingServicesTests
    {
        /// <summary>
        /// One block of each of the nine types; the storage test below relies on the checklist at
        /// index 7, the signature at 8 and the image at 4.
        /// </summary>
        private static List<ReportBlock> OneOfEachBlock() => new List<ReportBlock>
        {
            new CoverPageBlock { Title = "Cover" },
            new TableOfContentsBlock(),
            new SectionHeaderBlock { Title = "Intro", Level = 1 },
            new TextBlock { PlainText = "hello" },
            new ImageBlock { ImageData = new byte[] { 1, 2, 3 }, WidthPercent = 75 },
            new StatisticsTableBlock { Headers = { "A", "B" }, Rows = { new List<string> { "1", "2" } } },
            new PageBreakBlock(),
            new ChecklistBlock { Items = { new ChecklistItem { Text = "x", IsChecked = true } } },
            new SignatureBlock { Entries = { new SignatureEntry { Name = "N", Role = "R" } } }
        };

        [Fact]
        public void Settings_DefaultWithoutFile_RoundTrip_CorruptFileGivesDefaults_NullThrows()
        {
            var service = new DataReportingSettingsService();
            var defaults = service.Load();
            Assert.Equal(("Dark", "EN", "DRAFT", true), (defaults.Theme, defaults.Language, defaults.WatermarkText, defaults.ShowCompanyLogo));

            // An empty watermark must come back empty rather than reverting to the "DRAFT"
            // default.
            service.Save(new DataReportingSettings { CompanyName = "Co", Theme = "Blue", WatermarkText = "", ShowClientLogo = false });
            var loaded = new DataReportingSettingsService().Load();
            Assert.Equal(("Co", "Blue", "", false), (loaded.CompanyName, loaded.Theme, loaded.WatermarkText, loaded.ShowClientLogo));

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DataAcquisition", "DataReporting_Settings.json");
            // As with the analysis settings, a corrupt file gives defaults, and leaving it corrupt
            // lets later runs start from defaults.
            File.WriteAllText(path, "{garbage");
            Assert.Equal("Dark", service.Load().Theme);
            Assert.Throws<ArgumentNullException>(() => service.Save(null!));
        }

        [Fact]
        public void Projects_SaveRenameDelete_ReadBackByNewInstance()
        {
            var project = new ProjectInfo { Name = "P1", HideClientLogo = true };
            // The Id is read back before any was assigned, so a new ProjectInfo must already carry
            // one; Source defaults to DataReporting.
            new ProjectStorageService().Save(project);
            var read = new ProjectStorageService().GetAll().Single(p => p.Id == project.Id);
            Assert.Equal(("P1", true, ProjectSource.DataReporting), (read.Name, read.HideClientLogo, read.Source));

            var storage = new ProjectStorageService();
            // Saving under an existing Id replaces that project; a duplicate would make Single
            // throw.
            storage.Save(new ProjectInfo { Id = project.Id, Name = "P2" });
            Assert.Equal("P2", new ProjectStorageService().GetAll().Single(p => p.Id == project.Id).Name);

            storage.Delete(project.Id);
            Assert.DoesNotContain(new ProjectStorageService().GetAll(), p => p.Id == project.Id);
        }

        [Fact]
        public void CreateBlank_HasTitleIntroductionHeaderAndEngineerAsAuthor()
        {
            // A blank report takes its author from the engineer, uses the language passed in and
            // starts as a Draft with a single level-1 Introduction header.
            var doc = new TemplateService().CreateBlank(new ReportMetadata { Engineer = "Eng" }, "FR");

            Assert.Equal(("New Report", "Eng", "FR", ReportStatus.Draft), (doc.Title, doc.Author, doc.Language, doc.Status));
            var header = Assert.IsType<SectionHeaderBlock>(Assert.Single(doc.Blocks));
            Assert.Equal(("Introduction", 1), (header.Title, header.Level));
        }

        [Fact]
        public void CreateFromTemplate_CopiesBlocksWithNewIdsInOrder_UnknownIdThrows()
        {
            var service = new TemplateService();
            var template = service.GetAll().Single(t => t.Id == "fat-en");

            // The template Id is stored as "fat-en", so passing "FAT-EN" shows the lookup ignores
            // case.
            var doc = service.CreateFromTemplate("FAT-EN", new ReportMetadata { Engineer = "Eng" }, "EN");

            Assert.Equal(template.Name, doc.Title);
            Assert.Equal(template.DefaultBlocks.Select(b => b.GetType()), doc.Blocks.Select(b => b.GetType()));
            // All 18 template blocks are copied in order, renumbered 0 to 17, and given new Ids,
            // so editing the report cannot reach the template's blocks.
            Assert.Equal(18, doc.Blocks.Count);
            Assert.Equal(Enumerable.Range(0, 18), doc.Blocks.Select(b => b.Order));
            Assert.Empty(doc.Blocks.Select(b => b.Id).Intersect(template.DefaultBlocks.Select(b => b.Id)));
            // An unknown Id throws ArgumentException naming templateId before the null metadata is
            // touched.
            var error = Assert.Throws<ArgumentException>(() => service.CreateFromTemplate("nope", null!, "EN"));
            Assert.Equal("templateId", error.ParamName);
        }

        [Fact]
        public void BuiltInTemplates_Sixteen_ThirteenEnglishThreeFrench()
        {
            var service = new TemplateService();

            Assert.Equal(16, service.GetAll().Count);
            // Thirteen English and three French templates make up the 16; "fr" matching the French
            // ones shows language matching ignores case.
            Assert.Equal(13, service.GetByLanguage("EN").Count);
            Assert.Equal(3, service.GetByLanguage("fr").Count);
        }

        [Fact]
        public void CustomTemplate_SavedReadBackByNewService_ThenDeleted()
        {
            var template = new ReportTemplate { Id = "custom-1", Name = "Mine", Language = "EN", Category = "Custom", DefaultBlocks = OneOfEachBlock() };
            new TemplateService().SaveAsCustomTemplate(template);

            var service = new TemplateService();
            // The custom template adds one to the 16 built-ins and comes last, with all nine
            // blocks; the count assumes no custom template is left from an earlier run.
            Assert.Equal(17, service.GetAll().Count);
            Assert.Equal(9, service.GetAll().Last().DefaultBlocks.Count);
            Assert.True(service.IsCustomTemplate("custom-1"));

            service.DeleteCustomTemplate("custom-1");
            Assert.Equal(16, new TemplateService().GetAll().Count);
        }

        [Fact]
        public void ReportStorage_RoundTripsAllBlockTypes_MissingIsNull_LoadAllSkipsCorrupt_DeleteRemovesFile()
        {
            var storage = new ReportStorageService();
            var doc = new ReportDocument { Title = "Stored", Blocks = OneOfEachBlock() };
            storage.Save(doc);

            var loaded = storage.Load(doc.Id);
            // Each block comes back as its own subclass with the same Id and BlockType, so the
            // stored form keeps block types apart.
            Assert.Equal(doc.Blocks.Select(b => (b.GetType(), b.Id, b.BlockType)), loaded.Blocks.Select(b => (b.GetType(), b.Id, b.BlockType)));
            Assert.Equal("x", ((ChecklistBlock)loaded.Blocks[7]).Items.Single().Text);
            Assert.Equal("R", ((SignatureBlock)loaded.Blocks[8]).Entries.Single().Role);
            Assert.Equal(75, ((ImageBlock)loaded.Blocks[4]).WidthPercent);
            // An unknown Id gives null rather than an exception.
            Assert.Null(storage.Load("missing"));

            string bad = Path.Combine(storage.RootFolder, "bad.daqrpt");
            File.WriteAllText(bad, "garbage");
            // A file that is not a report sits beside the real one, and LoadAll must skip it
            // rather than fail; it is deleted straight after so later tests do not see it.
            Assert.Contains(storage.LoadAll(), d => d.Id == doc.Id);
            File.Delete(bad);

            storage.Delete(doc.Id);
            // Reports are stored as the document Id plus ".daqrpt" in RootFolder.
            Assert.False(File.Exists(Path.Combine(storage.RootFolder, doc.Id + ".daqrpt")));
        }

        [Fact]
        public void SendToReport_ActiveOnlyWithHandler_SendHandsOverContent_QueriesEmptyWithoutCallbacks()
        {
            var service = new SendToReportService();
            // With no ContentReceived handler the service is inactive and every query is empty.
            Assert.False(service.IsActive);
            Assert.Empty(service.GetDocuments());
            Assert.Empty(service.GetSections());
            Assert.Empty(service.GetTemplates());
            Assert.Empty(service.GetProjects());

            SendToReportEventArgs? received = null;
            service.ContentReceived += (_, e) => received = e;
            var bytes = new byte[] { 1, 2 };
            service.Send("t", "d", bytes);

            Assert.True(service.IsActive);
            Assert.Equal(("t", "d", null), (received!.Title, received.Description, received.TargetDocumentId));
            // Assert.Same shows the event carries the caller's own array rather than a copy.
            Assert.Same(bytes, received.PngImageBytes);
        }
    }
}
