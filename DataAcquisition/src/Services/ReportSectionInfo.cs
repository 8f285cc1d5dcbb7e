namespace DataAcquisition.Services
{
    /// <summary>
    /// A section header of a report, a place to insert sent content after.
    /// </summary>
    public class ReportSectionInfo
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public int Level { get; set; }
    }
}
