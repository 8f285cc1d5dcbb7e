namespace DataReporting.Models
{
    /// <summary>
    /// Identifies where a project was created.
    /// </summary>
    public enum ProjectSource
    {
        /// <summary>Created in the DataReporting module.</summary>
        DataReporting,

        /// <summary>Created from Data Acquisition.</summary>
        DataAcquisition
    }
}
