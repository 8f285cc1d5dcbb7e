/*
 * Plain settable properties with no validation or defaults, so every string property and Metadata
 * stay null until a caller assigns them, and both flags start false.
 */
using DataReporting.Models;

namespace DataReporting.ViewModels
{
    /// <summary>
    /// Parameters collected from the new report dialog.
    /// </summary>
    public class NewReportParams
    {
        public bool Confirmed { get; set; }
        public string TemplateId { get; set; }
        public string Title { get; set; }
        public string Reference { get; set; }
        public ReportMetadata Metadata { get; set; }
        public string Language { get; set; }
        public bool IncludeToc { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
    }
}
