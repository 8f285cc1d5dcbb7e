/*
 * Shows or hides the chart context-menu items tagged "SendToReport" depending on whether the
 * shared send-to-report service is present and active. It also captures a chart surface as a PNG
 * at its current layout size, lets the user pick a target document and section in a modal dialog,
 * and passes the image to that service. Both methods read WindowManager.SendToReportService again
 * on every call, so a service that goes inactive later is noticed the next time either one runs.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAcquisition.Services;
using DataAcquisition.Services.Navigation;
using DataAcquisition.Views.CustomMessageWindows;

namespace DataAnalysis.Views.Controls
{
    internal static class ChartContextMenuService
    {
        internal static void OnContextMenuOpened(ContextMenu menu)
        {
            ISendToReportService service = WindowManager.SendToReportService;
            // A missing service is treated the same as an inactive one, so the items collapse.
            Visibility vis = service != null && service.IsActive
                ? Visibility.Visible
                : Visibility.Collapsed;

            foreach (object item in menu.Items)
            {
                MenuItem mi = item as MenuItem;
                // Entries that are not MenuItems, such as separators, are skipped, and only an
                // exact "SendToReport" string Tag is matched.
                if (mi != null && mi.Tag as string == "SendToReport")
                    mi.Visibility = vis;
            }
        }

        internal static void SendToReport(UIElement surface, string chartName)
        {
            ISendToReportService service = WindowManager.SendToReportService;
            if (service == null || !service.IsActive)
                return;

            FrameworkElement fe = surface as FrameworkElement;
            if (fe == null)
                return;

            // This forces a layout pass so ActualWidth and ActualHeight are current, and the int
            // casts truncate them (300.7 becomes 300). A collapsed or unmeasured surface gives
            // zero, so there is nothing to capture.
            fe.UpdateLayout();
            int w = (int)fe.ActualWidth;
            int h = (int)fe.ActualHeight;
            if (w <= 0 || h <= 0)
                return;

            // At 96 DPI one bitmap pixel equals one device-independent unit, so the image matches
            // the on-screen size.
            RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, 96.0, 96.0, PixelFormats.Pbgra32);
            bmp.Render(surface);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            byte[] pngBytes;
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                pngBytes = ms.ToArray();
            }

            System.Collections.Generic.IList<ReportDocumentInfo> docs = service.GetDocuments();
            Window owner = Window.GetWindow(fe);
            SendToReportSectionDialog dlg = new SendToReportSectionDialog(docs, service) { Owner = owner };
            // ShowDialog returns false or null on cancel, and the encoded PNG is then discarded.
            if (dlg.ShowDialog() != true)
                return;

            // chartName is passed as both of the first two arguments.
            service.Send(chartName, chartName, pngBytes, dlg.SelectedDocumentId, dlg.SelectedSectionId);
        }
    }
}
