using DataReporting.Models;
using System.Windows;

namespace DataReporting.Services
{
    /// <summary>
    /// Exports a report to Microsoft Word (.docx) format.
    /// </summary>
    public interface IDocxExportService
    {
        /// <summary>
        /// Exports the report to a .docx file chosen by the user.
        /// </summary>
        /// <param name="document">Report to export.</param>
        /// <param name="owner">Owner window for dialogs.</param>
        void ExportToDocx(ReportDocument document, Window owner = null);
    }
}
