/*
 * Turns a ReportDocument into a .docx with the Open XML SDK, following the print layout.
 * ExportToDocx handles the UI side: settings, project lookup, save dialog, logging and an error
 * window. WriteDocx builds the package into any stream in a fixed order: styles, cover, blocks in
 * list order, header and footer parts, then the section properties that tie them together. Small
 * static builders convert print sizes in DIP into Word units. Image and PixelSize embed PNG or
 * JPEG bytes after reading the pixel size from the file header.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DataAcquisition.Helpers;
using DataAcquisition.Views.CustomMessageWindows;
using DataReporting.Models;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace DataReporting.Services
{
    /// <summary>
    /// Exports a report to a Word document laid out as the printed report: cover, blocks in list
    /// order, header, footer with page numbers and, for drafts, the watermark.
    /// </summary>
    public class DocxExportService : IDocxExportService
    {
        private const string Category = "DocxExportService";
        /// <summary>
        /// Colours are RGB hex strings without a leading #, the form Word colour attributes take.
        /// </summary>
        private const string Primary = "1E3A5F", Accent = "2E6DA4", BodyText = "1A1A1A", Secondary = "555555",
            TableBorder = "C4D0E0", AltRow = "F0F4F8", White = "FFFFFF";
        // A4 in twips, with the print margins of 56 DIP at the sides.
        private const int PageWidth = 11906, PageHeight = 16838, SideMargin = 840, TextWidth = PageWidth - 2 * SideMargin;
        // The print path's full image width, 600 DIP (6.25 in), in EMU.
        private const long FullImageWidth = 600 * 9525;

        /// <summary>
        /// Shared counter for drawing ids. Interlocked increments keep ids distinct across exports,
        /// even concurrent ones, for the life of the process.
        /// </summary>
        private static int _lastPictureId;

        private readonly IDataReportingSettingsService? _settingsService;
        private readonly IProjectStorageService? _projectStorage;

        /// <summary>
        /// Both services are optional; without a settings service the default settings are used.
        /// </summary>
        public DocxExportService(IDataReportingSettingsService? settingsService = null, IProjectStorageService? projectStorage = null)
        {
            _settingsService = settingsService;
            _projectStorage = projectStorage;
        }

        public void ExportToDocx(ReportDocument document, System.Windows.Window? owner = null)
        {
            // A null document returns without a dialog or a message.
            if (document == null) return;

            var settings = _settingsService?.Load() ?? new DataReportingSettings();
            var project = ReportPrintService.ResolveProject(_projectStorage, document);

            // Invalid file-name characters become underscores, e.g. "Pump A/B: run" gives "Pump
            // A_B_ run". An empty or all-blank title falls back to "Report".
            string name = string.Join("_", (document.Title ?? "").Split(Path.GetInvalidFileNameChars())).Trim();
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Word Document (*.docx)|*.docx",
                DefaultExt = ".docx",
                FileName = name.Length > 0 ? name : "Report"
            };
            // The export folder is only a starting point, and it is used only when it still
            // exists.
            if (!string.IsNullOrEmpty(settings.ExportFolder) && Directory.Exists(settings.ExportFolder))
                dialog.InitialDirectory = settings.ExportFolder;
            // With an owner the dialog is modal to that window; any result but OK ends the export
            // without writing a file.
            if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) != true) return;

            try
            {
                // File.Create replaces an existing file; the stream is closed before the success
                // log.
                using (var stream = File.Create(dialog.FileName))
                    WriteDocx(document, stream, settings, project);
                DebugHelper.Log(DebugLevel.Info, Category, $"Exported report '{document.Id}' to {dialog.FileName}");
            }
            catch (Exception ex)
            {
                // A failure while creating or writing is logged and shown in a modal error window;
                // nothing is rethrown.
                DebugHelper.LogException(Category, ex, $"Failed to export report '{document.Id}'");
                new CustomMessageWindow
                {
                    Title = "DOCX Export",
                    Message = $"The report could not be saved:\n{ex.Message}",
                    IconType = System.Windows.MessageBoxImage.Error
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the report as a .docx into the stream. Touches no WPF type.
        /// </summary>
        public static void WriteDocx(ReportDocument document, Stream output, DataReportingSettings settings, ProjectInfo? project)
        {
            // Every status other than Final counts as a draft, which changes the cover labels and
            // adds the watermark.
            bool draft = document.Status != ReportStatus.Final;
            // Null when no logo applies or the file can't be read. Image then returns null and P
            // drops it, so the layout still works without logos.
            byte[]? logo = Logo(project?.HideCompanyLogo ?? false, project?.CompanyLogoPath, settings.ShowCompanyLogo, settings.CompanyLogoPath);
            byte[]? clientLogo = Logo(project?.HideClientLogo ?? false, project?.ClientLogoPath, settings.ShowClientLogo, settings.ClientLogoPath);

            // The package is written to the stream when it is disposed at the end of this method,
            // after all parts are set.
            using var package = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document);
            var main = package.AddMainDocumentPart();
            // Styles go in first so the Heading1-3 ids used by section headers resolve.
            main.AddNewPart<StyleDefinitionsPart>().Styles = BuildStyles();
            var body = new Body();
            main.Document = new Document(body);

            // Cover: company band, eyebrow, title between rules, label/value rows, status band.
            var m = document.Metadata;
            // The company band puts the name at the left and the logo at the right-aligned tab on
            // the text's right edge. The logo is 68 DIP high and its width follows its aspect
            // ratio.
            body.Append(
                P(new ParagraphProperties { Shading = Fill(Primary), Tabs = RightTab() },
                    R(settings.CompanyName, 16, true, White), new Run(new TabChar()), Image(main, logo, 0, 68)),
                P(new ParagraphProperties { SpacingBetweenLines = Space(220, 10), Justification = Center() },
                    R(draft ? "DRAFT REPORT" : "TECHNICAL REPORT", 10, true, Primary)),
                P(new ParagraphProperties
                {
                    ParagraphBorders = new ParagraphBorders(Line<TopBorder>(Primary, 12), Line<BottomBorder>(Primary, 12)),
                    SpacingBetweenLines = Space(0, 28),
                    Indentation = new Indentation { Left = "1780", Right = "1780" },
                    Justification = Center()
                }, R(document.Title ?? "Report", 30, true, Primary)));
            // Reference, Date, Revision and Author always get a value or a placeholder. Client and
            // Project come from the metadata and drop out when it is missing or empty.
            foreach (var (label, value) in new[]
            {
                ("Reference:", document.Reference ?? "—"), ("Date:", document.CreatedAt.ToString("yyyy-MM-dd")),
                ("Revision:", document.CurrentRevision ?? "1.0"), ("Author:", document.Author ?? "—"),
                ("Client:", m?.ClientName), ("Project:", m?.ProjectName)
            })
            {
                if (string.IsNullOrEmpty(value)) continue;
                // Labels start 2020 twips in, and values line up at the left tab at 5100 twips.
                body.Append(P(new ParagraphProperties { Tabs = new Tabs(new TabStop { Val = TabStopValues.Left, Position = 5100 }), Indentation = new Indentation { Left = "2020" } },
                    R(label, 10, true, "505050"), new Run(new TabChar()), R(value, 10, color: "1E1E1E")));
            }
            // The tab goes inside the logo's run so the status text follows the logo; with no
            // client logo there is no tab and the text starts at the margin.
            var clientPicture = Image(main, clientLogo, 0, 52);
            clientPicture?.Append(new TabChar());
            body.Append(
                P(new ParagraphProperties { Shading = Fill(Primary), SpacingBetweenLines = Space(200, 0) },
                    clientPicture, R(draft ? "DRAFT — NOT FOR DISTRIBUTION" : "FINAL", 12, true, White)),
                PageBreak());

            // Blocks of types not matched below produce no output; a null block list gives a
            // document with only the cover.
            foreach (var block in document.Blocks ?? new List<ReportBlock>())
            {
                switch (block)
                {
                    case SectionHeaderBlock h:
                        // Levels 1 and 2 map to their own styles; any other level, including 0 or
                        // negative, uses Heading3.
                        body.Append(P(new ParagraphProperties { ParagraphStyleId = new ParagraphStyleId { Val = h.Level == 1 || h.Level == 2 ? "Heading" + h.Level : "Heading3" } },
                            new Run(new Text(h.Title ?? "") { Space = SpaceProcessingModeValues.Preserve })));
                        break;
                    case Models.TextBlock t:
                        var run = new Run();
                        // Line endings are normalised and trailing newlines dropped, then the
                        // lines share one run separated by line breaks; e.g. "a\r\nb\n\n" gives
                        // "a", a break, "b".
                        var lines = (t.PlainText ?? "").Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i > 0) run.Append(new Break());
                            run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                        }
                        body.Append(P(new ParagraphProperties { SpacingBetweenLines = Space(0, 6) }, run));
                        break;
                    case ImageBlock img:
                        // Width is a share of the 600 DIP print width, e.g. 50% gives 2,857,500
                        // EMU. The height follows the pixel ratio, so an 800x600 image is
                        // 2,143,125 EMU high.
                        var picture = Image(main, img.ImageData, (long)(FullImageWidth * img.WidthPercent / 100), 0, TableBorder);
                        // Data that isn't a readable PNG or JPEG skips the whole block, caption
                        // included.
                        if (picture == null) break;
                        body.Append(P(new ParagraphProperties { SpacingBetweenLines = Space(8, 4), Justification = Center() }, picture));
                        if (!string.IsNullOrEmpty(img.Caption))
                            body.Append(P(new ParagraphProperties { SpacingBetweenLines = Space(0, 12), Justification = Center() },
                                R(img.Caption, 9.5, color: Secondary, italic: true)));
                        break;
                    case StatisticsTableBlock st:
                        AddTitle(body, st.Title, 4);
                        // The column count comes from the headers, else from the first row; with
                        // neither, the block ends after its title.
                        int columns = st.Headers != null && st.Headers.Count > 0 ? st.Headers.Count
                            : st.Rows != null && st.Rows.Count > 0 && st.Rows[0] != null ? st.Rows[0].Count : 0;
                        if (columns == 0) break;
                        // Columns share the text width equally by integer division, e.g. three
                        // columns of 3408 twips.
                        var table = Grid(Enumerable.Repeat(TextWidth / columns, columns).ToArray());
                        if (st.Headers != null && st.Headers.Count > 0)
                            table.Append(new TableRow(st.Headers.Select(c => HeaderCell(c))));
                        bool alt = false;
                        foreach (var row in (st.Rows ?? new List<List<string>>()).Where(r => r != null))
                        {
                            // Each row is fitted to the column count: short rows are padded with
                            // empty cells and extra values are dropped.
                            table.Append(new TableRow(Enumerable.Range(0, columns)
                                .Select(c => TextCell(c < row.Count ? row[c] : "", alt ? AltRow : null))));
                            // Shading alternates from the first data row, which stays unshaded;
                            // null rows are skipped and don't flip it.
                            alt = !alt;
                        }
                        body.Append(table, Spacer());
                        break;
                    case ChecklistBlock cl:
                        AddTitle(body, cl.Title, 4);
                        if (cl.Items == null || cl.Items.Count == 0) break;
                        // Fixed number and status columns, with the item text taking the rest: 540
                        // + 8606 + 1080 is the full 10226-twip text width.
                        var list = Grid(540, TextWidth - 1620, 1080);
                        list.Append(new TableRow(HeaderCell("#", true), HeaderCell("Verification Item"), HeaderCell("Status", true)));
                        for (int i = 0; i < cl.Items.Count; i++)
                        {
                            var item = cl.Items[i];
                            // Odd indexes, i.e. the 2nd, 4th and later items, get the alternate
                            // fill.
                            string? fill = i % 2 == 1 ? AltRow : null;
                            list.Append(new TableRow(TextCell((i + 1).ToString(), fill, Secondary, true), TextCell(item.Text, fill),
                                Cell(fill, null, P(new ParagraphProperties { Justification = Center() },
                                    item.IsChecked ? R("\u2713", 12, true, "278C46") : R("\u25CB", 12, true, "999999")))));
                        }
                        body.Append(list, Spacer());
                        break;
                    case SignatureBlock sb:
                        AddTitle(body, sb.Title, 6);
                        if (sb.Entries == null || sb.Entries.Count == 0) break;
                        var boxes = Grid(TextWidth / 3, TextWidth / 3, TextWidth / 3);
                        // Grid always puts TableProperties first, so this lookup finds it.
                        // Clearing its borders leaves only each box's own cell borders, with the
                        // boxes 100 twips apart.
                        var boxProperties = boxes.GetFirstChild<TableProperties>()!;
                        boxProperties.TableBorders = null;
                        boxProperties.TableCellSpacing = new TableCellSpacing { Width = "100", Type = TableWidthUnitValues.Dxa };
                        // Entries fill rows of three, and a short last row is padded with cells
                        // holding an empty paragraph. For example, 4 entries give one full row and
                        // a row of one box and two blanks.
                        for (int i = 0; i < sb.Entries.Count; i += 3)
                            boxes.Append(new TableRow(Enumerable.Range(i, 3).Select(j => j < sb.Entries.Count ? SignatureBox(sb.Entries[j]) : Cell(null, null, new Paragraph()))));
                        body.Append(boxes, Spacer());
                        break;
                    case TableOfContentsBlock toc:
                        body.Append(P(new ParagraphProperties
                        {
                            ParagraphBorders = new ParagraphBorders(Line<BottomBorder>(Primary, 12, 6)),
                            SpacingBetweenLines = Space(20, 12)
                        }, R(toc.Title ?? "Table of Contents", 16, true, Primary)));
                        // Lists every titled section header in the document, before or after this
                        // block, indented 300 twips per level below 1. No page numbers are given.
                        foreach (var h in document.Blocks!.OfType<SectionHeaderBlock>().Where(h => !string.IsNullOrEmpty(h.Title)))
                            body.Append(P(new ParagraphProperties { SpacingBetweenLines = Space(2, 2), Indentation = new Indentation { Left = (Math.Max(0, h.Level - 1) * 300).ToString() } },
                                R(h.Title, h.Level == 1 ? 11 : h.Level == 2 ? 10 : 9.5, h.Level == 1)));
                        body.Append(P(new ParagraphProperties { SpacingBetweenLines = Space(8, 0) }));
                        break;
                    case PageBreakBlock:
                        body.Append(PageBreak());
                        break;
                }
            }

            // Content pages: the title (and logo) above a rule, for drafts the watermark; below, the
            // reference, the company name and "Page X of Y". The cover has neither (titlePg).
            var header = main.AddNewPart<HeaderPart>();
            // The logo is added to the header part itself because the picture's relationship id
            // must belong to the part that shows it. The watermark sits in the header run so it
            // repeats on every content page.
            header.Header = new Header(P(new ParagraphProperties { ParagraphBorders = new ParagraphBorders(Line<BottomBorder>(Primary, 6)), Tabs = RightTab() },
                R(document.Title, 9, color: Primary), new Run(new TabChar()), Image(header, logo, 0, 24),
                draft ? Watermark(string.IsNullOrWhiteSpace(settings.WatermarkText) ? "DRAFT" : settings.WatermarkText) : null));
            var footer = main.AddNewPart<FooterPart>();
            // Centre and right tabs at half and full text width put the company name mid-footer
            // and the page count at the right edge.
            footer.Footer = new Footer(P(new ParagraphProperties
            {
                ParagraphBorders = new ParagraphBorders(Line<TopBorder>(Primary, 6)),
                Tabs = new Tabs(new TabStop { Val = TabStopValues.Center, Position = TextWidth / 2 }, new TabStop { Val = TabStopValues.Right, Position = TextWidth })
            }, R(document.Reference, 8, color: "646464"), new Run(new TabChar()), R(settings.CompanyName, 8, color: "646464"), new Run(new TabChar()),
                R("Page ", 8, color: "646464"), Field("PAGE"), R(" of ", 8, color: "646464"), Field("NUMPAGES")));

            // The section properties must be the body's last child, so they are appended after all
            // content; margins are in twips.
            body.Append(new SectionProperties(
                new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(header) },
                new FooterReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(footer) },
                new PageSize { Width = PageWidth, Height = PageHeight },
                new PageMargin { Top = 1290, Bottom = 1140, Left = SideMargin, Right = SideMargin, Header = 720, Footer = 720, Gutter = 0 },
                new TitlePage()));
        }

        // Normal in the body font, and Heading 1-3 drawn as print draws them: a band, a stripe, accent text.
        private static Styles BuildStyles()
        {
            // Document-wide defaults: Segoe UI in the body colour at 16 half-points (8 pt).
            var styles = new Styles(new DocDefaults(new RunPropertiesDefault(new RunPropertiesBaseStyle(
                new RunFonts { Ascii = "Segoe UI", HighAnsi = "Segoe UI", ComplexScript = "Segoe UI" },
                new Color { Val = BodyText }, new FontSize { Val = "16" }))));
            styles.Append(new Style(new StyleName { Val = "Normal" }, new PrimaryStyle()) { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true });
            // Per level: paragraph look, text colour and size in half-points. Level 1 is a filled
            // band with white text, level 2 has a thick accent stripe on the left, and level 3 is
            // indented accent text.
            var looks = new[]
            {
                (new StyleParagraphProperties { Shading = Fill(Primary), SpacingBetweenLines = Space(22, 10) }, White, "23"),
                (new StyleParagraphProperties { ParagraphBorders = new ParagraphBorders(Line<LeftBorder>(Accent, 24, 8)), SpacingBetweenLines = Space(16, 6) }, Primary, "19"),
                (new StyleParagraphProperties { SpacingBetweenLines = Space(10, 3), Indentation = new Indentation { Left = "210" } }, Accent, "17")
            };
            for (int level = 1; level <= 3; level++)
            {
                var (look, color, size) = looks[level - 1];
                look.KeepNext = new KeepNext();
                // Outline levels 0-2 let Word treat these paragraphs as headings in its
                // navigation.
                look.OutlineLevel = new OutlineLevel { Val = level - 1 };
                // The style ids Heading1-3 are the ones section header paragraphs reference.
                styles.Append(new Style(new StyleName { Val = "heading " + level }, new BasedOn { Val = "Normal" },
                    new NextParagraphStyle { Val = "Normal" }, new PrimaryStyle(), look,
                    new StyleRunProperties(new Bold(), new Color { Val = color }, new FontSize { Val = size }))
                { Type = StyleValues.Paragraph, StyleId = "Heading" + level });
            }
            return styles;
        }

        private static void AddTitle(Body body, string? title, double after)
        {
            // No title means no paragraph at all; KeepNext holds a title on the same page as the
            // content that follows.
            if (!string.IsNullOrEmpty(title))
                body.Append(P(new ParagraphProperties { KeepNext = new KeepNext(), SpacingBetweenLines = Space(14, after) }, R(title, 10.5, true, Primary)));
        }

        private static TableCell SignatureBox(SignatureEntry entry)
        {
            // Each box stacks a role band, the name, an optional company, an empty paragraph whose
            // bottom border is the signature line, a caption, and a date that shows a blank line
            // when unset.
            var line = new ParagraphBorders(Line<BottomBorder>("888888", 6));
            return Cell(null, new TableCellBorders(Line<TopBorder>(TableBorder, 6), Line<LeftBorder>(TableBorder, 6), Line<BottomBorder>(TableBorder, 6), Line<RightBorder>(TableBorder, 6)),
                P(new ParagraphProperties { Shading = Fill(Primary) }, R(entry.Role ?? "Role", 8.5, true, White)),
                P(new ParagraphProperties { SpacingBetweenLines = Space(7, 1) }, R(entry.Name, 9, true)),
                string.IsNullOrEmpty(entry.Company) ? null : P(new ParagraphProperties { SpacingBetweenLines = Space(0, 4) }, R(entry.Company, 8.5, color: Secondary)),
                P(new ParagraphProperties { ParagraphBorders = line, SpacingBetweenLines = Space(30, 2) }),
                P(new ParagraphProperties { SpacingBetweenLines = Space(1, 6) }, R("Signature", 7.5, color: Secondary)),
                P(new ParagraphProperties { SpacingBetweenLines = Space(2, 8) }, R("Date:  " + (string.IsNullOrEmpty(entry.Date) ? "___________" : entry.Date), 8.5)));
        }

        // A bordered fixed-layout table with the given column widths in twips.
        private static Table Grid(params int[] widths) => new Table(
            new TableProperties(
                new TableWidth { Width = widths.Sum().ToString(), Type = TableWidthUnitValues.Dxa },
                new TableBorders(Line<TopBorder>(TableBorder, 6), Line<LeftBorder>(TableBorder, 6), Line<BottomBorder>(TableBorder, 6),
                    Line<RightBorder>(TableBorder, 6), Line<InsideHorizontalBorder>(TableBorder, 6), Line<InsideVerticalBorder>(TableBorder, 6)),
                new TableLayout { Type = TableLayoutValues.Fixed }),
            new TableGrid(widths.Select(w => new GridColumn { Width = w.ToString() })));

        private static TableCell HeaderCell(string? text, bool center = false) =>
            Cell(Primary, null, P(new ParagraphProperties { Justification = center ? Center() : null }, R(text, 9.5, true, White)));

        private static TableCell TextCell(string? text, string? fill, string color = BodyText, bool center = false) =>
            Cell(fill, null, P(new ParagraphProperties { Justification = center ? Center() : null }, R(text, 9.5, color: color)));

        /// <summary>
        /// Null content entries are skipped, so callers can pass optional elements inline.
        /// </summary>
        private static TableCell Cell(string? fill, TableCellBorders? borders, params OpenXmlElement?[] content)
        {
            var cell = new TableCell(new TableCellProperties { TableCellBorders = borders, Shading = fill == null ? null : Fill(fill) });
            cell.Append(content.OfType<OpenXmlElement>());
            return cell;
        }

        /// <summary>
        /// Like Cell, this drops null entries, which is how missing logos and pictures vanish from
        /// the layout.
        /// </summary>
        private static Paragraph P(ParagraphProperties properties, params OpenXmlElement?[] content)
        {
            var paragraph = new Paragraph(properties);
            paragraph.Append(content.OfType<OpenXmlElement>());
            return paragraph;
        }

        // A run in the print size (DIP; a half-point is 2/3 DIP).
        private static Run R(string? text, double dip, bool bold = false, string? color = null, bool italic = false) => new Run(
            new RunProperties
            {
                Bold = bold ? new Bold() : null,
                Italic = italic ? new Italic() : null,
                Color = color == null ? null : new Color { Val = color },
                FontSize = new FontSize { Val = ((int)Math.Round(dip * 1.5)).ToString() }
            },
            new Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve });

        private static Paragraph PageBreak() => new Paragraph(new Run(new Break { Type = BreakValues.Page }));

        /// <summary>
        /// An empty 8 DIP paragraph with no spacing, giving a gap after each table.
        /// </summary>
        private static Paragraph Spacer() => P(new ParagraphProperties { SpacingBetweenLines = Space(0, 0) }, R("", 8));

        /// <summary>
        /// The "1" run is the field's shown result until Word updates PAGE or NUMPAGES.
        /// </summary>
        private static SimpleField Field(string name) => new SimpleField(R("1", 8, color: "646464")) { Instruction = " " + name + " " };

        /// <summary>
        /// One DIP is 15 twips and fractions are truncated, e.g. 220 DIP gives 3300 twips and 10.5
        /// DIP gives 157.
        /// </summary>
        private static SpacingBetweenLines Space(double beforeDip, double afterDip) =>
            new SpacingBetweenLines { Before = ((int)(beforeDip * 15)).ToString(), After = ((int)(afterDip * 15)).ToString() };

        private static Justification Center() => new Justification { Val = JustificationValues.Center };

        /// <summary>
        /// A right tab at the text's right edge, used to push logos to the right of the band and
        /// the header.
        /// </summary>
        private static Tabs RightTab() => new Tabs(new TabStop { Val = TabStopValues.Right, Position = TextWidth });

        /// <summary>
        /// A clear pattern with auto colour, so only the fill colour shows.
        /// </summary>
        private static Shading Fill(string color) => new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = color };

        /// <summary>
        /// Border size is in eighths of a point (12 is 1.5 pt) and the spacing is in points.
        /// </summary>
        private static T Line<T>(string color, uint eighths, uint space = 1) where T : BorderType, new() =>
            new T { Val = BorderValues.Single, Size = eighths, Color = color, Space = space };

        // The faint diagonal text of the printed drafts, as a VML text path behind the page.
        private static Run Watermark(string text)
        {
            // Escaping keeps quotes, ampersands and angle brackets in the text from breaking the
            // VML attribute.
            string escaped = System.Security.SecurityElement.Escape(text);
            // The shape is 44 pt wide per character, e.g. "DRAFT" gives 220 pt. It is rotated 315
            // degrees, centred on the margins and filled at 14% opacity, with a negative z-index
            // that puts it behind the text.
            return new Run(new Picture(
                "<w:pict xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:v=\"urn:schemas-microsoft-com:vml\">" +
                $"<v:shape id=\"ReportWatermark\" style=\"position:absolute;margin-left:0;margin-top:0;width:{44 * text.Length}pt;height:80pt;rotation:315;z-index:-251657216;" +
                "mso-position-horizontal:center;mso-position-horizontal-relative:margin;mso-position-vertical:center;mso-position-vertical-relative:margin\" " +
                "coordsize=\"21600,21600\" path=\"m0,10800r21600,0e\" fillcolor=\"#1E3A5F\" stroked=\"f\"><v:fill opacity=\".14\"/><v:path textpathok=\"t\"/>" +
                $"<v:textpath on=\"t\" fitshape=\"t\" style=\"font-family:&quot;Segoe UI&quot;;font-weight:bold\" string=\"{escaped}\"/></v:shape></w:pict>"));
        }

        // The logo print would show: none when the project hides it, else the project's file, else the global one when shown.
        private static byte[]? Logo(bool hideProject, string? projectPath, bool globalShow, string? globalPath)
        {
            // A project that hides the logo wins over everything. The project file is used
            // whenever it exists, and the global file only when the global setting shows it.
            if (hideProject) return null;
            string? path = !string.IsNullOrEmpty(projectPath) && File.Exists(projectPath) ? projectPath
                : globalShow && !string.IsNullOrEmpty(globalPath) && File.Exists(globalPath) ? globalPath : null;
            // A file that exists but can't be read gives no logo instead of failing the export.
            try { return path == null ? null : File.ReadAllBytes(path); }
            catch { return null; }
        }

        /// <summary>
        /// An inline picture of PNG or JPEG data, stored as an image part of <paramref name="part"/>. One of the
        /// width (EMU) and height (DIP) is given, the other follows the pixel aspect ratio. Null for other data.
        /// </summary>
        private static Run? Image(OpenXmlPart part, byte[]? data, long widthEmu, double heightDip, string? border = null)
        {
            // Data with no usable PNG or JPEG size returns null, so the caller adds nothing.
            var info = data == null ? null : PixelSize(data);
            if (info == null) return null;
            var (w, h, type) = info.Value;
            // A DIP is 9525 EMU. A given height sets the height and the width follows: 68 DIP of a
            // 400x200 logo gives width 1,295,400 and height 647,700 EMU. Otherwise the given width
            // is kept and the height follows.
            long cx = heightDip > 0 ? (long)(heightDip * 9525 * w / h) : widthEmu;
            long cy = heightDip > 0 ? (long)(heightDip * 9525) : widthEmu * h / w;

            // The image part belongs to the given part, and the blip below embeds it by that
            // part's relationship id.
            var image = part.AddNewPart<ImagePart>(type, null);
            using (var stream = new MemoryStream(data!))
                image.FeedData(stream);
            // The same id goes on the inline's DocProperties and on the picture's non-visual
            // properties.
            uint id = (uint)Interlocked.Increment(ref _lastPictureId);
            var shape = new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle });
            // An optional 1 DIP (9525 EMU) outline in the given colour frames report images.
            if (border != null)
                shape.Append(new A.Outline(new A.SolidFill(new A.RgbColorModelHex { Val = border })) { Width = 9525 });
            return new Run(new Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id },
                new A.Graphic(new A.GraphicData(new PIC.Picture(
                    new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                    new PIC.BlipFill(new A.Blip { Embed = part.GetIdOfPart(image) }, new A.Stretch(new A.FillRectangle())),
                    shape)) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))));
        }

        // Width, height and content type from a PNG header or a JPEG frame header.
        private static (int W, int H, string Type)? PixelSize(byte[] d)
        {
            (int W, int H, string Type)? size = null;
            // PNG: the IHDR fields give a big-endian width at byte 16 and height at byte 20.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                size = (BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20)), "image/png");
            else if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // JPEG: walks the segments after the start marker. Each FF marker is followed by a
                // big-endian length that counts itself, so the next marker is 2 + length bytes on.
                // The walk stops at the end of the data or at a byte that isn't FF.
                for (int i = 2; i + 8 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                {
                    // Start-of-frame markers C0-CF, excluding C4, C8 and CC, which are other
                    // segment types.
                    if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xCF && d[i + 1] != 0xC4 && d[i + 1] != 0xC8 && d[i + 1] != 0xCC)
                    {
                        // The frame header stores height before width, each big-endian, after the
                        // length and precision bytes.
                        size = (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6], "image/jpeg");
                        break;
                    }
                }
            }
            // Zero or negative sizes are rejected; a PNG value above int.MaxValue reads as
            // negative. This also keeps the aspect-ratio division in Image away from zero.
            return size is { W: > 0, H: > 0 } ? size : null;
        }
    }
}
