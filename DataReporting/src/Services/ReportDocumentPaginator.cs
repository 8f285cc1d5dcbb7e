/*
 * Wraps the paginator of a report's FlowDocument and returns a printable page sequence. Page 0 is
 * a cover drawn directly with a DrawingContext. Every later page stacks the matching flow page
 * under a draft watermark, a header band and a footer band. The constructor fixes the page size
 * and padding on the FlowDocument and counts its pages once, so PageCount is stable afterwards.
 * Logos are resolved from project overrides and global settings on first use and cached per
 * instance, so the cover and all headers share the same images.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Composes a final paginator that adds cover page, repeating header,
    /// watermark (drafts only), and footer with "Page X of Y" to a report's
    /// FlowDocument content.
    /// </summary>
    public class ReportDocumentPaginator : DocumentPaginator
    {
        /// <summary>
        /// Left and right margin, shared by the FlowDocument padding, the header, the footer and
        /// the cover text so their edges line up.
        /// </summary>
        private const double MarginH = 56;
        /// <summary>
        /// The header band runs from y=48 to y=80 (48 + HeaderH).
        /// </summary>
        private const double MarginVTop = 48;
        /// <summary>
        /// The footer band's top border sits at h - 48 - 22 = h - 70.
        /// </summary>
        private const double MarginVBottom = 48;
        private const double HeaderH = 32;
        /// <summary>
        /// FooterH also sets the cover's metadata row height and the row height MetaRow centres
        /// text in.
        /// </summary>
        private const double FooterH = 22;

        private readonly ReportDocument _document;
        private readonly DocumentPaginator _content;
        private readonly DataReportingSettings _settings;
        private readonly ProjectInfo _project;
        private readonly bool _isDraft;
        private readonly Brush _primary;
        /// <summary>
        /// Set once in the constructor. PageCount and every "Page X of Y" label derive from it.
        /// </summary>
        private readonly int _contentPageCount;

        private Size _pageSize;
        private BitmapImage _logo;
        /// <summary>
        /// This flag is kept separately from _logo so that a null result (no logo) is cached too,
        /// and the file system is not checked again.
        /// </summary>
        private bool _logoCached;
        private BitmapImage _clientLogo;
        private bool _clientLogoCached;

        public ReportDocumentPaginator(ReportDocument document,
                                       FlowDocument flowDoc,
                                       DataReportingSettings settings,
                                       Size pageSize,
                                       ProjectInfo project = null)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (flowDoc == null) throw new ArgumentNullException(nameof(flowDoc));

            _document = document;
            // A null settings argument falls back to a default settings object, so later code
            // reads _settings without null checks.
            _settings = settings ?? new DataReportingSettings();
            _project = project;
            // Any non-Final status, not only Draft, counts as a draft here.
            _isDraft = document.Status != ReportStatus.Final;
            _pageSize = pageSize;

            var primary = new SolidColorBrush(Color.FromRgb(0x1E, 0x3A, 0x5F));
            // Frozen so the shared brush can be reused in every visual and across threads.
            primary.Freeze();
            _primary = primary;

            // Push content so the top 86 px of each page leave room for
            // the header band, and the bottom 76 px for the footer band.
            flowDoc.PageHeight = pageSize.Height;
            flowDoc.PageWidth = pageSize.Width;
            // The top padding of 86 clears the header band ending at y=80 with a 6 px gap. The
            // bottom padding of 76 stops content 6 px above the footer border at h - 70.
            flowDoc.PagePadding = new Thickness(MarginH, 86, MarginH, 76);

            _content = ((IDocumentPaginatorSource)flowDoc).DocumentPaginator;
            // The content is paginated at the constructor's size. A later PageSize set on this
            // class does not repaginate it.
            _content.PageSize = pageSize;
            if (!_content.IsPageCountValid)
                _content.ComputePageCount();
            // The page count is computed eagerly, which is why IsPageCountValid can simply report
            // true.
            _contentPageCount = _content.PageCount;
        }

        // ---------------------------------------------------------------
        //  DocumentPaginator overrides
        // ---------------------------------------------------------------

        public override bool IsPageCountValid => true;

        /// <summary>
        /// Example: 5 flow pages give PageCount 6, with the cover as page 0.
        /// </summary>
        public override int PageCount => _contentPageCount + 1; // +1 cover

        public override Size PageSize
        {
            get { return _pageSize; }
            // This only changes where the cover and the bands are drawn; the flow content keeps
            // its original layout.
            set { _pageSize = value; }
        }

        public override IDocumentPaginatorSource Source => null;

        public override DocumentPage GetPage(int pageNumber)
        {
            if (pageNumber == 0) return BuildCoverPage();
            // Flow page 0 becomes page 1 of the output and is labelled "Page 2" in the footer.
            return BuildContentPage(pageNumber - 1); // pageNumber-1 = index into _content
        }

        // ---------------------------------------------------------------
        //  Cover page
        // ---------------------------------------------------------------

        private DocumentPage BuildCoverPage()
        {
            // Cover layout: an 88 px top band, a light card in the middle and a 72 px bottom band.
            double w = _pageSize.Width;
            double h = _pageSize.Height;

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));

                // Top band
                dc.DrawRectangle(_primary, null, new Rect(0, 0, w, 88));

                // Company name (left) and logo (right)
                string company = _settings.CompanyName ?? string.Empty;
                if (!string.IsNullOrEmpty(company))
                {
                    var ct = Text(company, 16, Brushes.White, bold: true);
                    // Vertically centred on y=44, the middle of the 88 px top band.
                    dc.DrawText(ct, new Point(MarginH, 44 - ct.Height / 2));
                }

                var logo = GetLogo();
                if (logo != null)
                {
                    double side = 68;
                    // When pixel sizes are unavailable, the aspect ratio falls back to 2:1.
                    // Example: a 200×100 logo gives aspect 2, width 68 × 2 = 136, right-aligned at
                    // x = w - 136 - 56 and spanning y 10 to 78 inside the band.
                    double aspect = logo.PixelWidth > 0 && logo.PixelHeight > 0
                        ? (double)logo.PixelWidth / logo.PixelHeight : 2;
                    double ww = side * aspect;
                    dc.DrawImage(logo, new Rect(w - ww - MarginH, 10, ww, side));
                }

                // Big content card
                var cardBg = new SolidColorBrush(Color.FromRgb(0xF5, 0xF7, 0xFA));
                cardBg.Freeze();
                // The card fills the space between the bands: height h - 160.
                dc.DrawRectangle(cardBg, null, new Rect(0, 88, w, h - 88 - 72));

                // Eyebrow "DRAFT REPORT" / "TECHNICAL REPORT" above title
                double y = 88 + (h - 88 - 72) * 0.28;
                var eyebrow = Text(_isDraft ? "DRAFT REPORT" : "TECHNICAL REPORT",
                                   10, _primary, bold: true);
                // Setting MaxTextWidth to the width between the margins lets the centre alignment
                // centre the text on the page when it is drawn at x = MarginH.
                eyebrow.MaxTextWidth = w - 2 * MarginH;
                eyebrow.TextAlignment = TextAlignment.Center;
                dc.DrawText(eyebrow, new Point(MarginH, y));
                y += eyebrow.Height + 10;

                // Title with horizontal rule above and below
                dc.DrawRectangle(_primary, null,
                    new Rect(w * 0.22, y, w * 0.56, 2));
                y += 14;

                // A null title prints as "Report". The title is width-bounded like the eyebrow, so
                // a long title wraps and pushes everything below it down.
                var title = Text(_document.Title ?? "Report", 30, _primary, bold: true);
                title.MaxTextWidth = w - 2 * MarginH;
                title.TextAlignment = TextAlignment.Center;
                dc.DrawText(title, new Point(MarginH, y));
                y += title.Height + 14;

                dc.DrawRectangle(_primary, null,
                    new Rect(w * 0.22, y, w * 0.56, 2));
                y += 28;

                // Metadata rows (reference / date / revision / author / client)
                double labelX = w * 0.24;
                double valueX = w * 0.50;
                // Rows step by 22 px. Client and Project use fixed slots 4 and 5, so an empty
                // client leaves a blank row above Project.
                double rowH = FooterH;
                var m = _document.Metadata;
                MetaRow(dc, labelX, valueX, y, "Reference:", _document.Reference ?? "—");
                // The cover shows only the creation date here, not ModifiedAt.
                MetaRow(dc, labelX, valueX, y + rowH, "Date:", _document.CreatedAt.ToString("yyyy-MM-dd"));
                MetaRow(dc, labelX, valueX, y + rowH * 2, "Revision:",
                    _document.CurrentRevision ?? "1.0");
                MetaRow(dc, labelX, valueX, y + rowH * 3, "Author:",
                    _document.Author ?? "—");
                if (m != null && !string.IsNullOrEmpty(m.ClientName))
                    MetaRow(dc, labelX, valueX, y + rowH * 4, "Client:", m.ClientName);
                if (m != null && !string.IsNullOrEmpty(m.ProjectName))
                    MetaRow(dc, labelX, valueX, y + rowH * 5, "Project:",
                        m.ProjectName);

                // Bottom band: client logo, status marker, page info right-aligned
                dc.DrawRectangle(_primary, null, new Rect(0, h - 72, w, 72));

                // Client logo at the left edge, before the status marker
                double statusX = MarginH;
                var clientLogo = GetClientLogo();
                if (clientLogo != null)
                {
                    double logoH = 52;
                    // The client logo is 52 px tall, leaving 10 px above and below inside the 72
                    // px band. Its width follows the same 2:1 fallback aspect as the company logo.
                    double aspect = clientLogo.PixelWidth > 0 && clientLogo.PixelHeight > 0
                        ? (double)clientLogo.PixelWidth / clientLogo.PixelHeight : 2;
                    double logoW = logoH * aspect;
                    dc.DrawImage(clientLogo, new Rect(MarginH, h - 72 + (72 - logoH) / 2, logoW, logoH));
                    // The status text starts 12 px to the right of the client logo instead of at
                    // the margin.
                    statusX = MarginH + logoW + 12;
                }

                var statusMarker = Text(_isDraft ? "DRAFT — NOT FOR DISTRIBUTION" : "FINAL",
                    12, Brushes.White, bold: true);
                dc.DrawText(statusMarker,
                    new Point(statusX, h - 72 + (72 - statusMarker.Height) / 2));

                // Derived from PageCount, so the cover's total matches the footers on the content
                // pages.
                var pageInfo = Text($"Page 1 of {PageCount}", 10,
                    new SolidColorBrush(Color.FromArgb(180, 255, 255, 255)), bold: false);
                dc.DrawText(pageInfo, new Point(w - MarginH - pageInfo.Width, h - 72 + (72 - pageInfo.Height) / 2));
            }

            // The bleed box and the content box both equal the full page, because the cover draws
            // edge to edge.
            return new DocumentPage(visual, _pageSize, new Rect(_pageSize), new Rect(_pageSize));
        }

        // ---------------------------------------------------------------
        //  Content pages (real flow content + watermark + header + footer)
        // ---------------------------------------------------------------

        private DocumentPage BuildContentPage(int innerIdx)
        {
            // Example: innerIdx 0 is the second printed page, so pageNum is 2.
            int pageNum = innerIdx + 2;           // actual page number on screen (1 = cover)
            int total   = PageCount;

            var contentPageObj = _content.GetPage(innerIdx);

            // Children render in insertion order: white background, flow content, the translucent
            // watermark over the content, then the header and footer on top.
            var wrapper = new ContainerVisual();

            // White background
            var bg = new DrawingVisual();
            using (var dc = bg.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new Rect(_pageSize));
            wrapper.Children.Add(bg);

            // Report content
            wrapper.Children.Add(contentPageObj.Visual);

            // Watermark
            if (_isDraft)
            {
                var wm = new DrawingVisual();
                using (var dc = wm.RenderOpen())
                    DrawWatermark(dc);
                wrapper.Children.Add(wm);
            }

            // Header
            var header = new DrawingVisual();
            using (var dc = header.RenderOpen())
                DrawHeader(dc, pageNum);
            wrapper.Children.Add(header);

            // Footer
            var footer = new DrawingVisual();
            using (var dc = footer.RenderOpen())
                DrawFooter(dc, pageNum, total);
            wrapper.Children.Add(footer);

            return new DocumentPage(wrapper, _pageSize, new Rect(_pageSize), new Rect(_pageSize));
        }

        // ---------------------------------------------------------------
        //  Header
        // ---------------------------------------------------------------

        private void DrawHeader(DrawingContext dc, int pageNum)
        {
            double w = _pageSize.Width;
            double top = MarginVTop;   // header band top edge
            // The band spans y 48 to 80, and its 1 px bottom border sits at y 79.
            const double bandH = HeaderH; // 32 px

            // Bottom border line (primary-tinted, matching footer)
            dc.DrawRectangle(_primary, null, new Rect(0, top + bandH - 1, w, 1));

            // Logo (right) — optional
            var logo = GetLogo();
            double rightTextZone = w - MarginH;
            if (logo != null)
            {
                // Example: a 2:1 logo is 24 px tall and 48 px wide, drawn at y 52 to 76.
                double side = HeaderH - 8;   // 24 px, well inside the 32 px band
                double aspect = logo.PixelWidth > 0 && logo.PixelHeight > 0
                    ? (double)logo.PixelWidth / logo.PixelHeight : 2;
                double lw = side * aspect;
                dc.DrawImage(logo, new Rect(w - MarginH - lw, top + 4, lw, side));
                // The title's right limit moves left by the logo width plus an 8 px gap. Example:
                // w=794 with a 48 px logo gives 682.
                rightTextZone = w - MarginH - lw - 8;
            }

            // Title text — vertically centred above the border line, small primary ink, trimmed to width.
            // Company name is deliberately not repeated here: it already appears on the
            // cover page, and the footer carries a grayish company label for context.
            var titleText = Text(_document.Title ?? string.Empty, 9, _primary, bold: false);
            // Continuing the example: 682 - 56 - 4 leaves 622 px for the title.
            titleText.MaxTextWidth = rightTextZone - MarginH - 4;
            titleText.Trimming = TextTrimming.CharacterEllipsis;
            // The title is centred in the 31 px above the border line.
            dc.DrawText(titleText, new Point(MarginH, top + (bandH - 1 - titleText.Height) / 2));
        }

        // ---------------------------------------------------------------
        //  Footer
        // ---------------------------------------------------------------

        private void DrawFooter(DrawingContext dc, int pageNum, int totalPages)
        {
            double w = _pageSize.Width;
            double h = _pageSize.Height;

            // Thin primary top border matching the header's bottom border; text is gray
            var color = new SolidColorBrush(Color.FromRgb(100, 100, 100));
            color.Freeze();
            // The border line at h - 70 mirrors the header's bottom line. Each text item below is
            // centred in the 22 px under it, offset by 1 px for the line.
            dc.DrawRectangle(_primary, null, new Rect(0, h - MarginVBottom - FooterH, w, 1));

            // Reference — left
            if (!string.IsNullOrEmpty(_document.Reference))
            {
                var ref_ = Text(_document.Reference, 8, color, false);
                dc.DrawText(ref_, new Point(MarginH, h - MarginVBottom - FooterH + 1 + (FooterH - ref_.Height) / 2));
            }

            // Company name — centre, grayish (small, matches reference/page ink)
            string company = _settings.CompanyName ?? string.Empty;
            if (!string.IsNullOrEmpty(company))
            {
                var c = Text(company, 8, color, false);
                // The text is centred across the space between the margins, independent of the
                // reference and page text widths.
                c.MaxTextWidth = w - 2 * MarginH;
                c.TextAlignment = TextAlignment.Center;
                dc.DrawText(c, new Point(MarginH, h - MarginVBottom - FooterH + 1 + (FooterH - c.Height) / 2));
            }

            // Page X of Y — right
            var pageStr = Text($"Page {pageNum} of {totalPages}", 8, color, false);
            // Right-aligned by subtracting the measured text width from the right margin.
            dc.DrawText(pageStr, new Point(w - MarginH - pageStr.Width,
                                           h - MarginVBottom - FooterH + 1 + (FooterH - pageStr.Height) / 2));
        }

        // ---------------------------------------------------------------
        //  Watermark
        // ---------------------------------------------------------------

        private void DrawWatermark(DrawingContext dc)
        {
            double w = _pageSize.Width;
            double h = _pageSize.Height;

            // The origin moves to the page centre before rotating, so the text turns about the
            // centre.
            dc.PushTransform(new TranslateTransform(w / 2, h / 2));
            // In WPF's y-down coordinates, -45 degrees tilts the text to rise from lower left to
            // upper right.
            dc.PushTransform(new RotateTransform(-45));

            // An alpha of 35 out of 255 keeps the watermark faint over the content.
            var brush = new SolidColorBrush(Color.FromArgb(35, 0x1E, 0x3A, 0x5F));
            brush.Freeze();
            // Whitespace-only settings text counts as empty and falls back to "DRAFT".
            string wm = (!string.IsNullOrWhiteSpace(_settings.WatermarkText)
                            ? _settings.WatermarkText
                            : "DRAFT");
            var ft = Text(wm, 90, brush, bold: true);
            // Drawing at minus half the text size centres the text on the translated origin.
            dc.DrawText(ft, new Point(-ft.Width / 2, -ft.Height / 2));

            // Two pops match the two pushed transforms, so the context is balanced when the
            // drawing closes.
            dc.Pop();
            dc.Pop();
        }

        // ---------------------------------------------------------------
        //  Helpers
        // ---------------------------------------------------------------

        private static void MetaRow(DrawingContext dc, double c1, double c2, double y,
                                     string label, string value)
        {
            var lblColor = new SolidColorBrush(Color.FromRgb(80, 80, 80));
            lblColor.Freeze();
            var valColor = new SolidColorBrush(Color.FromRgb(30, 30, 30));
            valColor.Freeze();

            var lbl = Text(label, 10, lblColor, bold: true);
            // Label and value are each centred vertically in a FooterH-tall (22 px) row at the
            // given y.
            dc.DrawText(lbl, new Point(c1, y + (FooterH - lbl.Height) / 2));

            var val = Text(value, 10, valColor, bold: false);
            dc.DrawText(val, new Point(c2, y + (FooterH - val.Height) / 2));
        }

        private static FormattedText Text(string text, double size, Brush brush,
                                            bool bold = false)
        {
            var tf = new Typeface(
                new FontFamily("Segoe UI"),
                FontStyles.Normal,
                bold ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            // Null text becomes empty. A pixelsPerDip of 1.0 means sizes are in device-independent
            // units.
            return new FormattedText(text ?? string.Empty,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, tf, size, brush, 1.0);
        }

        private BitmapImage GetLogo()
        {
            if (_logoCached) return _logo;
            // The flag is set before resolving, so a missing or unreadable file yields null once
            // and is not retried for this instance.
            _logoCached = true;
            _logo = ResolveLogoImage(
                hideProject: _project?.HideCompanyLogo ?? false,
                projectPath: _project?.CompanyLogoPath,
                globalShow: _settings.ShowCompanyLogo,
                globalPath: _settings.CompanyLogoPath);
            return _logo;
        }

        private BitmapImage GetClientLogo()
        {
            if (_clientLogoCached) return _clientLogo;
            // The client logo is resolved the same way as the company logo, but from the
            // client-specific project and global fields.
            _clientLogoCached = true;
            _clientLogo = ResolveLogoImage(
                hideProject: _project?.HideClientLogo ?? false,
                projectPath: _project?.ClientLogoPath,
                globalShow: _settings.ShowClientLogo,
                globalPath: _settings.ClientLogoPath);
            return _clientLogo;
        }

        /// <summary>
        /// Resolve which logo image, if any, a print/preview page should use:
        /// 1) project explicit override → that file;
        /// 2) otherwise, when global setting is enabled → global file;
        /// 3) otherwise → hidden.
        /// Project-level "hide" always wins.
        /// </summary>
        private static BitmapImage ResolveLogoImage(bool hideProject, string projectPath,
                                                    bool globalShow, string globalPath)
        {
            if (hideProject) return null;
            // A project path is used only if its file exists, and it wins even when the global
            // show flag is off. A missing project file falls through to the global path, which
            // needs the show flag on.
            string path =
                (!string.IsNullOrEmpty(projectPath) && File.Exists(projectPath))
                    ? projectPath
                    : (globalShow && !string.IsNullOrEmpty(globalPath) && File.Exists(globalPath))
                        ? globalPath
                        : null;
            if (path == null) return null;
            try
            {
                var srcBmp = new BitmapImage();
                srcBmp.BeginInit();
                srcBmp.UriSource = new Uri(path, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit, so the image does not depend on the
                // file staying open afterwards.
                srcBmp.CacheOption = BitmapCacheOption.OnLoad;
                srcBmp.EndInit();
                // Freezing lets the cached image be shared by the cover and all header visuals.
                srcBmp.Freeze();
                return srcBmp;
            }
            catch
            {
                // Any load failure, such as a bad path or bad image data, yields null, so the page
                // is drawn without that logo.
                return null;
            }
        }
    }
}
