/*
 * Exports a report holding every block type to DOCX in memory, reopens it with the Open XML SDK
 * and checks that it validates and what it contains: cover texts, heading styles, image size,
 * table cells, page breaks, the header watermark and the footer page fields. The same report is
 * written once as Draft and once as Final to compare cover wording and watermark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataReporting.Models;
using DataReporting.Services;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Enterprise.Tests
{
    public class DocxExportTests
    {
        // A 1×1 PNG.
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>
        /// The second table row has only one cell, to check that short rows are filled out to the
        /// header's width.
        /// </summary>
        private static ReportDocument Report(ReportStatus status) => new ReportDocument
        {
            Title = "Test", Reference = "R-1", Author = "A", Status = status,
            Metadata = new ReportMetadata { ClientName = "ACME" },
            Blocks = new List<ReportBlock>
            {
                new CoverPageBlock(),
                new TableOfContentsBlock(),
                new SectionHeaderBlock { Title = "Intro", Level = 1 },
                new SectionHeaderBlock { Title = "Sub", Level = 2 },
                new TextBlock { PlainText = "hello" },
                new ImageBlock { ImageData = Png, Caption = "cap", WidthPercent = 50 },
                new StatisticsTableBlock { Title = "Tbl", Headers = { "A", "B" }, Rows = { new List<string> { "1", "2" }, new List<string> { "3" } } },
                new PageBreakBlock(),
                new ChecklistBlock { Title = "CL", Items = { new ChecklistItem { Text = "x", IsChecked = true }, new ChecklistItem { Text = "y" } } },
                new SignatureBlock { Entries = { new SignatureEntry { Name = "N", Role = "R" } } }
            }
        };

        private static WordprocessingDocument Write(ReportStatus status)
        {
            // The stream is not disposed here because the returned document reads from it; it is
            // rewound because writing leaves it at the end.
            var stream = new MemoryStream();
            DocxExportService.WriteDocx(Report(status), stream, new DataReportingSettings { CompanyName = "Co", WatermarkText = "DRAFT" }, null);
            stream.Position = 0;
            return WordprocessingDocument.Open(stream, false);
        }

        [Fact]
        public void WriteDocx_HoldsCoverHeadingsTextImageTablesBreaksHeaderAndFooter_FinalHasNoWatermark()
        {
            using var word = Write(ReportStatus.Draft);
            // No validation errors means the package matches the Open XML schema.
            Assert.Empty(new OpenXmlValidator().Validate(word));
            var body = word.MainDocumentPart!.Document.Body!;
            // Only paragraphs directly in the body are listed; text inside tables is not.
            var texts = body.Elements<Paragraph>().Select(p => p.InnerText).ToList();

            // InnerText joins runs with no separator, so a label and its value read as
            // "Reference:R-1".
            foreach (var cover in new[] { "DRAFT REPORT", "Test", "Reference:R-1", "Author:A", "Client:ACME", "Co", "DRAFT — NOT FOR DISTRIBUTION", "Table of Contents", "hello", "cap", "Tbl", "CL" })
                Assert.Contains(cover, texts);
            // Only paragraphs with a style Id count here, so cover and body text must have none
            // while header levels 1 and 2 map to Heading1 and Heading2.
            var headings = body.Elements<Paragraph>().Where(p => p.ParagraphProperties?.ParagraphStyleId != null)
                .Select(p => (p.InnerText, p.ParagraphProperties!.ParagraphStyleId!.Val!.Value!));
            Assert.Equal(new[] { ("Intro", "Heading1"), ("Sub", "Heading2") }, headings);

            var image = Assert.Single(word.MainDocumentPart.ImageParts);
            Assert.Equal("image/png", image.ContentType);
            // Extents are in EMU, 914400 per inch: 2857500 is 3.125 inches, half of 5715000 (6.25
            // inches), matching WidthPercent 50.
            Assert.Equal(2857500L, body.Descendants<DW.Extent>().Single().Cx!.Value);

            var tables = body.Elements<Table>().Select(t => t.Elements<TableRow>().Select(r => r.Elements<TableCell>().Select(c => c.InnerText).ToArray()).ToArray()).ToArray();
            // The short row gains an empty second cell.
            Assert.Equal(new[] { new[] { "A", "B" }, new[] { "1", "2" }, new[] { "3", "" } }, tables[0]);
            // Checked items show a check mark and unchecked ones an open circle, numbered from 1.
            Assert.Equal(new[] { new[] { "#", "Verification Item", "Status" }, new[] { "1", "x", "\u2713" }, new[] { "2", "y", "\u25CB" } }, tables[1]);
            // The first signature cell holds role, name and the signature and date lines, joined
            // by InnerText.
            Assert.Equal("RNSignatureDate:  ___________", tables[2][0][0]);
            // Exactly two page breaks must be written.
            Assert.Equal(2, body.Descendants<Break>().Count(b => b.Type?.Value == BreakValues.Page));

            string header = word.MainDocumentPart.HeaderParts.Single().Header.InnerXml;
            Assert.Contains("Test", header);
            // The watermark text appears in the header XML as a string attribute.
            Assert.Contains("string=\"DRAFT\"", header);
            var footer = word.MainDocumentPart.FooterParts.Single().Footer;
            Assert.Contains("R-1", footer.InnerText);
            // The footer shows page number and page count through PAGE and NUMPAGES fields, whose
            // instructions keep their surrounding spaces.
            Assert.Equal(new[] { " PAGE ", " NUMPAGES " }, footer.Descendants<SimpleField>().Select(f => f.Instruction!.Value));

            using var final = Write(ReportStatus.Final);
            var finalTexts = final.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText).ToList();
            Assert.Contains("TECHNICAL REPORT", finalTexts);
            Assert.Contains("FINAL", finalTexts);
            // A Final report must not contain DRAFT anywhere in its header XML.
            Assert.DoesNotContain("DRAFT", final.MainDocumentPart.HeaderParts.Single().Header.InnerXml);
        }
    }
}
