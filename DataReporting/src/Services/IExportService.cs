using System.Windows;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Exports a report to PDF.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Exports the report to a PDF file chosen by the user.
        /// </summary>
        /// <param name="document">Report to export.</param>
        /// <param name="owner">Owner window for dialogs.</param>
        void ExportToPdf(ReportDocument document, Window owner = null);
    }
}
