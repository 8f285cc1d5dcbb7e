namespace DataReporting.ViewModels
{
    /// <summary>Indicates whether a tree node represents a project or a report.</summary>
    public enum ReportTreeNodeType
    {
        /// <summary>
        /// Groups reports in the tree; reports are the child nodes.
        /// </summary>
        Project,
        Report
    }
}
