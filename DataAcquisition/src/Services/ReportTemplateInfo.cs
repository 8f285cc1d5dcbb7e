namespace DataAcquisition.Services
{
    /// <summary>
    /// A template a new report can start from; an empty Id is the blank report.
    /// </summary>
    public class ReportTemplateInfo
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Category { get; set; } = "";
    }
}
