/*
 * Sends a ReportDocument to a printer through the system print dialog. ExportToPdf loads settings
 * and resolves the linked project, shows the dialog and, only on confirmation, builds a
 * FlowDocument and hands it to ReportDocumentPaginator with the report, the settings, the project
 * and the printable page size. BuildFlowDocument walks the report blocks in order and passes each
 * kind to a static Add method, which appends WPF blocks styled from the shared static palette and
 * font. Cover-page blocks add nothing to the flow. Rich text is imported from RTF, with light
 * foreground colours darkened so they print readably.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Text;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Provides PDF export through the system print dialog.
    /// Builds a self-contained WPF FlowDocument without requiring UI controls to be in the
    /// visual tree.
    /// </summary>
    public class ReportPrintService : IExportService
    {
        // Dark blue accent
        private static readonly System.Windows.Media.Color PrimaryColor = System.Windows.Media.Color.FromRgb(30, 58, 95);
        /// <summary>
        /// Shared palette used by every builder below. Each use creates a new SolidColorBrush from
        /// these colours rather than sharing one brush instance.
        /// </summary>
        private static readonly System.Windows.Media.Color AccentColor = System.Windows.Media.Color.FromRgb(46, 109, 164);
        private static readonly System.Windows.Media.Color BodyTextColor = System.Windows.Media.Color.FromRgb(26, 26, 26);
        private static readonly System.Windows.Media.Color SecondaryTextColor = System.Windows.Media.Color.FromRgb(85, 85, 85);
        private static readonly System.Windows.Media.Color TableBorderColor = System.Windows.Media.Color.FromRgb(196, 208, 224);
        private static readonly System.Windows.Media.Color TableAltRowColor = System.Windows.Media.Color.FromRgb(240, 244, 248);
        private static readonly System.Windows.Media.Color TableHeaderBorder = System.Windows.Media.Color.FromRgb(42, 80, 120);
        /// <summary>
        /// Body font set explicitly on the flow document, on imported RTF paragraphs and on each
        /// hosted TextBlock.
        /// </summary>
        private static readonly System.Windows.Media.FontFamily BodyFont = new System.Windows.Media.FontFamily("Segoe UI");

        /// <summary>
        /// Both dependencies are optional. When either is absent, ExportToPdf falls back to default
        /// settings or to no project.
        /// </summary>
        private readonly IDataReportingSettingsService? _settingsService;
        private readonly IProjectStorageService? _projectStorage;

        public ReportPrintService(IDataReportingSettingsService? settingsService = null, IProjectStorageService? projectStorage = null)
        {
            _settingsService = settingsService;
            _projectStorage = projectStorage;
        }

        /// <summary>
        /// Prints the report through the system print dialog. Settings and the project are resolved
        /// before the dialog opens, so the storage lookup happens even when the user cancels.
        /// </summary>
        public void ExportToPdf(ReportDocument document, Window? owner = null)
        {
            // A null report returns without showing any dialog.
            if (document == null) return;

            // Load settings
            var settings = _settingsService?.Load() ?? new DataReportingSettings();
            // Null when no storage service was supplied, when the report has no project id, or
            // when no stored project matches.
            var project = ResolveProject(_projectStorage, document);

            // Show system print dialog
            var printDlg = new System.Windows.Controls.PrintDialog();
            // ShowDialog returns a nullable bool. Only an explicit true prints; cancel or close
            // (false or null) does nothing.
            bool? result = printDlg.ShowDialog();
            if (result == true)
            {
                // The flow document is built only after confirmation, so a cancelled dialog costs
                // no layout work.
                var flowDoc = BuildFlowDocument(document);
                // Page size comes from the printable area of the printer and options chosen in the
                // dialog, so it can differ from one print job to the next.
                var pageSize = new System.Windows.Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);
                var paginator = new ReportDocumentPaginator(document, flowDoc, settings, pageSize, project);
                // The report title names the print job, with a fixed fallback when the title is
                // null.
                printDlg.PrintDocument(paginator, document.Title ?? "Report");
            }
        }
        
        // Looks up the project referenced by the document from storage
        internal static ProjectInfo? ResolveProject(IProjectStorageService? projectStorage, ReportDocument document)
        {
            // A null document also lands here, because document?.ProjectId yields null, and the
            // result is null without touching storage.
            if (projectStorage == null || string.IsNullOrEmpty(document?.ProjectId)) return null;
            // Loads every stored project and returns the first whose Id equals the document's
            // ProjectId, or null when none match.
            return projectStorage.GetAll().Find(p => p.Id == document.ProjectId);
        }

        // ── Build FlowDocument (pure WPF, no Window required) ──────────────

        internal static FlowDocument BuildFlowDocument(ReportDocument document)
        {
            // Document-wide defaults: paragraphs that set no font, size, line height or foreground
            // of their own take these values.
            var flowDoc = new FlowDocument
            {
                FontFamily = BodyFont,
                FontSize = 10.5,
                LineHeight = 17,
                Foreground = new SolidColorBrush(BodyTextColor)
            };

            // A report with no block list yields an empty but styled document.
            if (document.Blocks == null) return flowDoc;

            // Blocks are appended in report order, so the printed sequence matches the list. Each
            // branch appends zero or more WPF blocks.
            foreach (var block in document.Blocks)
            {
                // Null entries and cover-page blocks add nothing to the flow content. Block types
                // with no matching branch below are skipped as well.
                if (block is null || block is CoverPageBlock) continue;

                // Type tests pick exactly one builder per block. The table of contents also
                // receives the whole report, because it lists headings from every block.
                if (block is SectionHeaderBlock hdr)
                    AddSectionHeader(flowDoc, hdr);
                else if (block is Models.TextBlock tb)
                    AddTextBlock(flowDoc, tb);
                else if (block is ImageBlock img)
                    AddImageBlock(flowDoc, img);
                else if (block is StatisticsTableBlock st)
                    AddStatisticsTable(flowDoc, st);
                else if (block is ChecklistBlock cl)
                    AddChecklist(flowDoc, cl);
                else if (block is SignatureBlock sb)
                    AddSignatureBlock(flowDoc, sb);
                else if (block is TableOfContentsBlock toc)
                    AddTableOfContents(flowDoc, toc, document);
                else if (block is PageBreakBlock)
                    AddPageBreak(flowDoc);
            }

            return flowDoc;
        }

        /// <summary>
        /// Chooses one of three header styles by Level. Level 1 gives a filled band, level 2 gives
        /// a stripe beside bold text, and every other value gives a plain bold paragraph, including
        /// 0 and negative values.
        /// </summary>
        private static void AddSectionHeader(FlowDocument flowDoc, SectionHeaderBlock block)
        {
            // A null title renders as an empty header rather than failing.
            string title = block.Title ?? string.Empty;

            switch (block.Level)
            {
                case 1:
                    // Full-width dark-blue filled band
                    var band = new Border
                    {
                        Background = new SolidColorBrush(PrimaryColor),
                        Padding = new Thickness(12, 7, 12, 7)
                    };
                    band.Child = new System.Windows.Controls.TextBlock
                    {
                        Text = title,
                        FontFamily = BodyFont,
                        FontSize = 15,
                        FontWeight = FontWeights.Bold,
                        Foreground = System.Windows.Media.Brushes.White
                    };
                    // A Border cannot sit directly in flow content, so the band is wrapped in a
                    // BlockUIContainer. The container's margin supplies the spacing above and
                    // below.
                    flowDoc.Blocks.Add(new System.Windows.Documents.BlockUIContainer(band)
                    {
                        Margin = new Thickness(0, 22, 0, 10)
                    });
                    break;

                case 2:
                    // Left accent stripe + blue bold text
                    var row = new System.Windows.Controls.DockPanel();
                    var stripe = new Border
                    {
                        Width = 4,
                        Background = new SolidColorBrush(AccentColor),
                        Margin = new Thickness(0, 0, 10, 0)
                    };
                    // Docking the stripe left lets the last child, the label, fill the remaining
                    // width. The stripe stretches to the label's height even when the title wraps.
                    System.Windows.Controls.DockPanel.SetDock(stripe, System.Windows.Controls.Dock.Left);
                    var label = new System.Windows.Controls.TextBlock
                    {
                        Text = title,
                        FontFamily = BodyFont,
                        FontSize = 12.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(PrimaryColor),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap
                    };
                    // Order matters: with the default last-child fill, the label must be added
                    // after the stripe to take the remaining space.
                    row.Children.Add(stripe);
                    row.Children.Add(label);
                    flowDoc.Blocks.Add(new System.Windows.Documents.BlockUIContainer(row)
                    {
                        Margin = new Thickness(0, 16, 0, 6)
                    });
                    break;

                // Reached by any level other than 1 or 2, so a level 0 header also gets this
                // style. The left margin of 14 indents it from body text.
                default:
                    // Level 3+: accent-colored bold text, no underline
                    flowDoc.Blocks.Add(new Paragraph(new Run(title))
                    {
                        FontSize = 11,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(AccentColor),
                        Margin = new Thickness(14, 10, 0, 3)
                    });
                    break;
            }
        }

        /// <summary>
        /// Imports RTF content when present and moves its blocks into the flow document. With no
        /// RTF, or when loading throws, falls back to PlainText in a single paragraph.
        /// </summary>
        private static void AddTextBlock(FlowDocument flowDoc, Models.TextBlock block)
        {
            if (!string.IsNullOrEmpty(block.RtfContent))
            {
                try
                {
                    // A throwaway RichTextBox supplies an empty FlowDocument for TextRange.Load to
                    // fill. It is never shown.
                    var rtb = new System.Windows.Controls.RichTextBox();
                    // The RTF string is turned into UTF-8 bytes so the loader can read it from a
                    // stream.
                    using var ms = new MemoryStream(Encoding.UTF8.GetBytes(block.RtfContent));
                    // The range spans the whole temporary document, so the loaded RTF replaces its
                    // content.
                    var tr = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                    tr.Load(ms, DataFormats.Rtf);

                    // A block can belong to only one document, so each block is detached from the
                    // temporary document before it is added. Taking FirstBlock each time keeps the
                    // paragraph order.
                    while (rtb.Document.Blocks.Count > 0)
                    {
                        var b = rtb.Document.Blocks.FirstBlock;
                        rtb.Document.Blocks.Remove(b);
                        if (b is Paragraph para)
                        {
                            // Paragraph-level font and margin are overwritten with the body font
                            // and a uniform 6-unit bottom gap. Runs that carry their own font in
                            // the RTF keep it.
                            para.FontFamily = BodyFont;
                            para.Margin = new Thickness(0, 0, 0, 6);
                            // Some applications save RTF with a white foreground (e.g. designed for dark screens).
                            // Normalize any near-white text to dark so it is readable on white paper.
                            NormalizeBlockColors(para);
                        }
                        // Blocks that are not paragraphs, such as lists or tables, are moved as
                        // they are, without font or colour changes.
                        flowDoc.Blocks.Add(b);
                    }
                    // Returning here skips the plain-text fallback once the RTF has loaded.
                    return;
                }
                catch { /* fall through to plain text */ }
            }

            // Plain-text fallback, used when RtfContent is empty or loading it threw. A null
            // PlainText yields an empty paragraph.
            flowDoc.Blocks.Add(new Paragraph(new Run(block.PlainText ?? string.Empty))
            {
                Foreground = new SolidColorBrush(BodyTextColor),
                FontFamily = BodyFont,
                Margin = new Thickness(0, 0, 0, 6)
            });
        }

        /// <summary>
        /// Decodes the stored image bytes and adds the image in a bordered container, followed by
        /// an optional caption. Empty data or undecodable bytes add nothing at all, not even the
        /// caption.
        /// </summary>
        private static void AddImageBlock(FlowDocument flowDoc, ImageBlock block)
        {
            if (block.ImageData == null || block.ImageData.Length == 0) return;
            System.Windows.Media.Imaging.BitmapImage bmp;
            try
            {
                bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // OnLoad caching reads and decodes the whole stream during EndInit, so the bitmap
                // no longer depends on the stream afterwards.
                bmp.StreamSource = new MemoryStream(block.ImageData);
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                bmp.Freeze();
            }
            catch { return; }

            // WidthPercent scales a 600-unit base: 50 gives a maximum width of 300 and 100 gives
            // 600. Uniform stretch keeps the aspect ratio within that limit.
            var img = new System.Windows.Controls.Image
            {
                Source = bmp,
                Stretch = Stretch.Uniform,
                MaxWidth = 600 * (block.WidthPercent / 100.0)
            };

            // Thin grey border around the image for a professional report look
            var imgBorder = new Border
            {
                Child = img,
                BorderBrush = new SolidColorBrush(TableBorderColor),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4)
            };

            flowDoc.Blocks.Add(new System.Windows.Documents.BlockUIContainer(imgBorder)
            {
                Margin = new Thickness(0, 8, 0, 4)
            });

            // The caption only follows a successfully decoded image, because failures return
            // earlier.
            if (!string.IsNullOrEmpty(block.Caption))
            {
                flowDoc.Blocks.Add(new Paragraph(new Run(block.Caption))
                {
                    FontSize = 9.5,
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(SecondaryTextColor),
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 12)
                });
            }
        }

        /// <summary>
        /// Adds an optional title and a bordered table. The column count comes from the headers, or
        /// from the first row when there are no headers.
        /// </summary>
        private static void AddStatisticsTable(FlowDocument flowDoc, StatisticsTableBlock block)
        {
            if (!string.IsNullOrEmpty(block.Title))
            {
                flowDoc.Blocks.Add(new Paragraph(new Run(block.Title))
                {
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 10.5,
                    Foreground = new SolidColorBrush(PrimaryColor),
                    Margin = new Thickness(0, 14, 0, 4)
                });
            }

            // Example: with no headers and a first row of 3 values, there are 3 columns. A later
            // row of 5 values is cut to 3, and a row of 2 gets an empty third cell. Missing
            // headers together with null, empty or null-first rows give 0.
            int colCount = (block.Headers != null && block.Headers.Count > 0)
                ? block.Headers.Count
                : (block.Rows != null && block.Rows.Count > 0 && block.Rows[0] != null)
                    ? block.Rows[0].Count
                    : 0;

            // With no columns nothing more is added, though a title already written stays in the
            // document.
            if (colCount == 0) return;

            var table = new Table
            {
                CellSpacing = 0,
                Margin = new Thickness(0, 0, 0, 14),
                BorderBrush = new SolidColorBrush(TableBorderColor),
                BorderThickness = new Thickness(1)
            };

            // One TableColumn per computed column, with no width set on any of them.
            for (int i = 0; i < colCount; i++)
                table.Columns.Add(new TableColumn());

            var group = new TableRowGroup();
            table.RowGroups.Add(group);

            // Header row — dark blue, white text
            if (block.Headers != null && block.Headers.Count > 0)
            {
                var headerRow = new TableRow { Background = new SolidColorBrush(PrimaryColor) };
                // Each header string becomes one cell, and a null header shows as empty. Each
                // header cell draws only a right-hand divider, in the darker header border colour.
                foreach (string h in block.Headers)
                {
                    headerRow.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(h ?? string.Empty))
                    {
                        FontWeight = FontWeights.Bold,
                        FontSize = 9.5,
                        Foreground = System.Windows.Media.Brushes.White
                    })
                    {
                        BorderBrush = new SolidColorBrush(TableHeaderBorder),
                        BorderThickness = new Thickness(0, 0, 1, 0),
                        Padding = new Thickness(8, 5, 8, 5)
                    });
                }
                group.Rows.Add(headerRow);
            }

            // Data rows — banded, with column borders
            if (block.Rows != null)
            {
                // Banding starts on a white row and alternates. Skipped null rows do not flip it,
                // so the rows that are shown still alternate.
                bool isAlt = false;
                foreach (var row in block.Rows)
                {
                    if (row == null) continue;
                    var tr = new TableRow
                    {
                        Background = isAlt ? new SolidColorBrush(TableAltRowColor) : System.Windows.Media.Brushes.White
                    };
                    for (int c = 0; c < colCount; c++)
                    {
                        // Cells beyond a short row's length and null values both render as empty
                        // text, so each row built here has colCount cells.
                        string val = c < row.Count ? row[c] ?? string.Empty : string.Empty;
                        tr.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(val))
                        {
                            FontSize = 9.5,
                            Foreground = new SolidColorBrush(BodyTextColor)
                        })
                        {
                            // Right and bottom borders on each cell combine with the table's outer
                            // border into a full grid.
                            BorderBrush = new SolidColorBrush(TableBorderColor),
                            BorderThickness = new Thickness(0, 0, 1, 1),
                            Padding = new Thickness(8, 4, 8, 4)
                        });
                    }

                    // Pad missing cells
                    while (tr.Cells.Count < colCount)
                    {
                        tr.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph())
                        {
                            BorderBrush = new SolidColorBrush(TableBorderColor),
                            BorderThickness = new Thickness(0, 0, 1, 1)
                        });
                    }

                    group.Rows.Add(tr);
                    isAlt = !isAlt;
                }
            }

            flowDoc.Blocks.Add(table);
        }

        /// <summary>
        /// Adds an optional title and a three-column table holding a running number, the item text
        /// and a status mark. With no items, only the title appears.
        /// </summary>
        private static void AddChecklist(FlowDocument flowDoc, ChecklistBlock block)
        {
            if (!string.IsNullOrEmpty(block.Title))
            {
                flowDoc.Blocks.Add(new Paragraph(new Run(block.Title))
                {
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 10.5,
                    Foreground = new SolidColorBrush(PrimaryColor),
                    Margin = new Thickness(0, 14, 0, 4)
                });
            }

            if (block.Items == null || block.Items.Count == 0) return;

            var table = new Table
            {
                CellSpacing = 0,
                Margin = new Thickness(0, 0, 0, 14),
                BorderBrush = new SolidColorBrush(TableBorderColor),
                BorderThickness = new Thickness(1)
            };
            // The number and status columns have fixed widths, and the star column gives all
            // remaining width to the item text.
            table.Columns.Add(new TableColumn { Width = new GridLength(36) });      // #
            table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) }); // Item
            table.Columns.Add(new TableColumn { Width = new GridLength(72) });        // Status

            var group = new TableRowGroup();
            table.RowGroups.Add(group);

            // Header
            var headerRow = new TableRow { Background = new SolidColorBrush(PrimaryColor) };
            // Header labels are fixed text. The number and status headings are centred to line up
            // with their centred cells.
            foreach (string h in new[] { "#", "Verification Item", "Status" })
            {
                headerRow.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(h))
                {
                    FontWeight = FontWeights.Bold,
                    FontSize = 9.5,
                    Foreground = System.Windows.Media.Brushes.White,
                    TextAlignment = h == "#" || h == "Status" ? TextAlignment.Center : TextAlignment.Left
                })
                {
                    BorderBrush = new SolidColorBrush(TableHeaderBorder),
                    BorderThickness = new Thickness(0, 0, 1, 0),
                    Padding = new Thickness(6, 5, 6, 5)
                });
            }
            group.Rows.Add(headerRow);

            // Numbering starts at 1 and counts every item in list order.
            int num = 1;
            bool isAlt = false;
            foreach (var item in block.Items)
            {
                // Rows alternate between white and tinted, starting with white.
                var bg = isAlt ? new SolidColorBrush(TableAltRowColor) : System.Windows.Media.Brushes.White;
                var row = new TableRow { Background = bg };

                row.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(num.ToString()))
                {
                    FontSize = 9.5,
                    Foreground = new SolidColorBrush(SecondaryTextColor),
                    TextAlignment = TextAlignment.Center
                })
                {
                    BorderBrush = new SolidColorBrush(TableBorderColor),
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(4, 4, 4, 4)
                });

                row.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(item.Text ?? string.Empty))
                {
                    FontSize = 9.5,
                    Foreground = new SolidColorBrush(BodyTextColor)
                })
                {
                    BorderBrush = new SolidColorBrush(TableBorderColor),
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(8, 4, 8, 4)
                });

                // Checked items show a green mark and unchecked items a grey one. Both are bold,
                // centred and set at 12 points, so they stand out from the 9.5-point text.
                string statusText = item.IsChecked ? "\u2713" : "\u25CB";
                System.Windows.Media.Brush statusColor = item.IsChecked
                    ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(39, 140, 70))
                    : new SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 153, 153));
                row.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph(new Run(statusText))
                {
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    Foreground = statusColor,
                    TextAlignment = TextAlignment.Center
                })
                {
                    // The status cell is the last column, so it draws only a bottom border; the
                    // table's outer border closes the right side.
                    BorderBrush = new SolidColorBrush(TableBorderColor),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(4, 4, 4, 4)
                });

                group.Rows.Add(row);
                num++;
                isAlt = !isAlt;
            }

            flowDoc.Blocks.Add(table);
        }

        /// <summary>
        /// Lays out signature entries as boxes in a borderless three-column table, three per row. A
        /// CellSpacing of 10 separates the boxes. With no entries, only the title is written.
        /// </summary>
        private static void AddSignatureBlock(FlowDocument flowDoc, SignatureBlock block)
        {
            if (!string.IsNullOrEmpty(block.Title))
            {
                flowDoc.Blocks.Add(new Paragraph(new Run(block.Title))
                {
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 10.5,
                    Foreground = new SolidColorBrush(PrimaryColor),
                    Margin = new Thickness(0, 14, 0, 6)
                });
            }

            if (block.Entries == null || block.Entries.Count == 0) return;

            // 3-column table, up to 3 entries per row
            var table = new Table
            {
                CellSpacing = 10,
                Margin = new Thickness(0, 0, 0, 16)
            };
            for (int i = 0; i < 3; i++)
                table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });

            var group = new TableRowGroup();
            table.RowGroups.Add(group);

            // Rows step by 3. For example, with 4 entries the first row holds entries 0 to 2, and
            // the second holds entry 3 plus two empty cells.
            for (int i = 0; i < block.Entries.Count; i += 3)
            {
                var row = new TableRow();
                for (int j = 0; j < 3; j++)
                {
                    int idx = i + j;
                    if (idx >= block.Entries.Count)
                    {
                        // Empty filler cells keep each row at three cells, so the boxes stay in
                        // their columns.
                        row.Cells.Add(new System.Windows.Documents.TableCell(new Paragraph())
                        {
                            Padding = new Thickness(0)
                        });
                        continue;
                    }

                    var entry = block.Entries[idx];
                    var cellContent = BuildSignatureBox(entry);
                    // The box is a UI element, so it is hosted in a BlockUIContainer inside the
                    // cell. Zero padding lets its border meet the cell edge.
                    row.Cells.Add(new System.Windows.Documents.TableCell(new BlockUIContainer(cellContent))
                    {
                        Padding = new Thickness(0)
                    });
                }
                group.Rows.Add(row);
            }

            flowDoc.Blocks.Add(table);
        }

        /// <summary>
        /// Builds one vertical box inside a thin border: a filled role band, the name, an optional
        /// company line, an empty ruled space to sign on with its label, and a date line. An empty
        /// Date prints a row of underscores as a blank to fill in by hand.
        /// </summary>
        private static Border BuildSignatureBox(SignatureEntry entry)
        {
            var panel = new StackPanel();

            // Header band
            var header = new Border
            {
                Background = new SolidColorBrush(PrimaryColor),
                Padding = new Thickness(8, 4, 8, 4)
            };
            // A null role shows the fixed word Role in the band.
            header.Child = new System.Windows.Controls.TextBlock
            {
                Text = entry.Role ?? "Role",
                FontFamily = BodyFont,
                FontSize = 8.5,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White
            };
            panel.Children.Add(header);

            // Name (bold)
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = entry.Name ?? string.Empty,
                FontFamily = BodyFont,
                FontSize = 9,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(BodyTextColor),
                Margin = new Thickness(8, 7, 8, 1)
            });

            // Company (secondary)
            if (!string.IsNullOrEmpty(entry.Company))
            {
                panel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = entry.Company,
                    FontFamily = BodyFont,
                    FontSize = 8.5,
                    Foreground = new SolidColorBrush(SecondaryTextColor),
                    Margin = new Thickness(8, 0, 8, 4)
                });
            }

            // Signature line
            var sigLine = new Border
            {
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 136, 136)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 30,
                Margin = new Thickness(8, 12, 8, 2)
            };
            // The 30-unit-high border has only a bottom edge, which leaves blank writing space
            // above the line.
            panel.Children.Add(sigLine);

            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Signature",
                FontFamily = BodyFont,
                FontSize = 7.5,
                Foreground = new SolidColorBrush(SecondaryTextColor),
                Margin = new Thickness(8, 1, 8, 6)
            });

            // Date line
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Date:  " + (string.IsNullOrEmpty(entry.Date) ? "___________" : entry.Date),
                FontFamily = BodyFont,
                FontSize = 8.5,
                Foreground = new SolidColorBrush(BodyTextColor),
                Margin = new Thickness(8, 2, 8, 8)
            });

            // The outer border wraps the whole stack, so each entry reads as one box.
            return new Border
            {
                BorderBrush = new SolidColorBrush(TableBorderColor),
                BorderThickness = new Thickness(1),
                Child = panel
            };
        }

        /// <summary>
        /// Writes a heading and a rule, then one line per section header found anywhere in the
        /// report, including headers that come before the table of contents. Entries show titles
        /// only, with no page numbers.
        /// </summary>
        private static void AddTableOfContents(FlowDocument flowDoc, TableOfContentsBlock block, ReportDocument document)
        {
            // A null title falls back to fixed heading text.
            flowDoc.Blocks.Add(new Paragraph(new Run(block.Title ?? "Table of Contents"))
            {
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(PrimaryColor),
                Margin = new Thickness(0, 20, 0, 8)
            });
            // A 2-unit-high filled Border hosted in the flow draws the rule under the heading.
            flowDoc.Blocks.Add(new System.Windows.Documents.BlockUIContainer(new Border
            {
                Height = 2,
                Background = new SolidColorBrush(PrimaryColor),
                Margin = new Thickness(0, 0, 0, 12)
            }));

            // Without a block list, only the heading and the rule appear.
            if (document.Blocks == null) return;

            foreach (var b in document.Blocks)
            {
                // Headers with null or empty titles are left out of the list, even though
                // AddSectionHeader still prints them as empty headers.
                if (b is SectionHeaderBlock shb && !string.IsNullOrEmpty(shb.Title))
                {
                    // Each heading level below 1 adds 20 units of indent. Levels 0 and 1 sit at 0,
                    // level 2 at 20 and level 3 at 40.
                    double indent = Math.Max(0, shb.Level - 1) * 20;
                    // Font size by level: 1 gives 11 in semibold and 2 gives 10. Any other level,
                    // including 0, gives 9.5, and every level except 1 uses normal weight.
                    double size = shb.Level == 1 ? 11 : shb.Level == 2 ? 10 : 9.5;
                    bool bold = shb.Level == 1;
                    var para = new Paragraph(new Run(shb.Title))
                    {
                        FontSize = size,
                        FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
                        Foreground = new SolidColorBrush(BodyTextColor),
                        Margin = new Thickness(indent, 2, 0, 2)
                    };
                    flowDoc.Blocks.Add(para);
                }
            }

            // The empty trailing paragraph only adds 8 units of space before the next content.
            flowDoc.Blocks.Add(new Paragraph
            {
                Margin = new Thickness(0, 8, 0, 0)
            });
        }

        /// <summary>
        /// Adds an empty paragraph with no margin whose BreakPageBefore flag makes pagination start
        /// it, and everything after it, on a new page.
        /// </summary>
        private static void AddPageBreak(FlowDocument flowDoc)
        {
            flowDoc.Blocks.Add(new Paragraph
            {
                BreakPageBefore = true,
                Margin = new Thickness(0)
            });
        }

        /// <summary>
        /// Recursively normalises foreground colours that are too light to read on white paper.
        /// Handles the common case of RTF saved with white text (e.g. 0xFFDDDDDD).
        /// </summary>
        private static void NormalizeBlockColors(System.Windows.Documents.Block block)
        {
            // Only paragraphs are handled. A light solid brush, or any paragraph brush that is not
            // solid, is replaced with the body text colour; other block kinds pass through
            // unchanged.
            if (block is System.Windows.Documents.Paragraph para)
            {
                // Set paragraph default
                if (para.Foreground is System.Windows.Media.SolidColorBrush defBrush && IsLightColor(defBrush.Color))
                    para.Foreground = new SolidColorBrush(BodyTextColor);
                else if (!(para.Foreground is System.Windows.Media.SolidColorBrush))
                    para.Foreground = new SolidColorBrush(BodyTextColor);

                // Visit inlines
                foreach (var inline in para.Inlines)
                    NormalizeInlineColors(inline);
            }
        }

        /// <summary>
        /// Darkens a light foreground only where the inline sets one itself. Inlines without a
        /// local value inherit the paragraph brush already corrected by the caller, so they need no
        /// change.
        /// </summary>
        private static void NormalizeInlineColors(System.Windows.Documents.Inline inline)
        {
            // Has its own explicit foreground → check it
            if (inline.ReadLocalValue(System.Windows.Documents.TextElement.ForegroundProperty) != System.Windows.DependencyProperty.UnsetValue)
            {
                // Local brushes that are not solid are left as they are here, unlike at paragraph
                // level.
                if (inline.Foreground is System.Windows.Media.SolidColorBrush brush && IsLightColor(brush.Color))
                    inline.Foreground = new SolidColorBrush(BodyTextColor);
            }

            // Recurse into Spans (nested inlines)
            if (inline is System.Windows.Documents.Span span)
            {
                // Spans such as Bold or Hyperlink hold child inlines, so the walk descends into
                // them and reaches runs nested at any depth.
                foreach (var child in span.Inlines)
                    NormalizeInlineColors(child);
            }
        }

        /// <summary>
        /// Weights red, green and blue by perceived brightness and scales the result to the range 0
        /// to 1. Alpha is ignored.
        /// </summary>
        private static bool IsLightColor(System.Windows.Media.Color c)
        {
            // Perceived luminance (BT.601 weighting)
            double lum = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
            // Examples: white gives 1.0 and counts as light, and pure yellow (255,255,0) gives
            // about 0.886 and counts as light. A mid grey of 170 gives about 0.667 and does not,
            // and the body text colour gives about 0.10.
            return lum > 0.7;
        }
    }
}
