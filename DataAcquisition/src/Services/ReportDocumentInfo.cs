using System.Collections.Generic;

namespace DataAcquisition.Services
{
    /// <summary>
    /// A report offered as a Send to Report target, with its sections.
    /// </summary>
    public class ReportDocumentInfo
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public string ProjectId { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public bool IsActive { get; set; }
        public List<ReportSectionInfo> Sections { get; set; } = new List<ReportSectionInfo>();
    }
}
