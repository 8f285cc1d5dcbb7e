namespace DataReporting.Models
{
    /// <summary>Workflow status of a <see cref="ReportDocument"/>.</summary>
    public enum ReportStatus
    {
        /// <summary>Report is still being drafted and has not been reviewed.</summary>
        Draft,

        /// <summary>Report has been submitted for peer review.</summary>
        InReview,

        /// <summary>Report has been reviewed and finalised.</summary>
        Final,

        /// <summary>Report is complete and archived; read-only.</summary>
        Archived,

        /// <summary>Report has been saved in corrected version; original preserved. Read-only.</summary>
        Corrected
    }
}
