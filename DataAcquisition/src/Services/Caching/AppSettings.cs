using System.Collections.Generic;

namespace DataAcquisition.Services.Caching
{
    /// <summary>
    /// The DataAcquisition settings file: the acquisition projects, the current one and the theme.
    /// </summary>
    public class AppSettings
    {
        public List<string> ProjectNames { get; set; } = new List<string>();
        public string? CurrentProjectName { get; set; }
        public string Theme { get; set; } = "Dark";

        public List<string> GetProjectNames() => ProjectNames;
    }
}
