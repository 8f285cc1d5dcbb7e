namespace DataAcquisition.Services
{
    /// <summary>
    /// A project that a new report can belong to.
    /// </summary>
    public class ReportProjectInfo
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
