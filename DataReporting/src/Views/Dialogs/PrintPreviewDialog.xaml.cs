/*
 * Previews a report as a paged FlowDocument of fixed page size. The Print button exports the
 * ReportDocument kept from the constructor to PDF.
 */
using System.Windows;
using DataReporting.Models;
using DataReporting.Services;

namespace DataReporting.Views.Dialogs;

public partial class PrintPreviewDialog : Window
{
    private readonly ReportDocument _document;

    public PrintPreviewDialog(ReportDocument document, Window? owner = null)
    {
        InitializeComponent();
        _document = document;
        Owner = owner;

        var flowDoc = ReportPrintService.BuildFlowDocument(document);
        flowDoc.PageWidth = 816;
        flowDoc.PageHeight = 1056;
        // 756 is the page width of 816 less the 30-unit padding on each side. With flexible width
        // turned off, content lays out in one column of exactly that width.
        flowDoc.ColumnWidth = 756;
        flowDoc.IsColumnWidthFlexible = false;
        flowDoc.PagePadding = new Thickness(30);

        DocViewer.Document = flowDoc;
    }

    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        var service = new DataReporting.Services.ReportPrintService(null, null);
        service.ExportToPdf(_document, this);
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
}
