namespace DataReporting.Models
{
    /// <summary>The type of content a <see cref="ReportBlock"/> holds.</summary>
    public enum ReportBlockType
    {
        /// <summary>Section heading text.</summary>
        SectionHeader,

        /// <summary>Rich-text paragraph.</summary>
        Text,

        /// <summary>Image embedded in the report.</summary>
        Image,

        /// <summary>Tabular statistics table.</summary>
        StatisticsTable,

        /// <summary>Soft page break.</summary>
        PageBreak,

        /// <summary>Report cover page.</summary>
        CoverPage,

        /// <summary>Checklist with checkbox items.</summary>
        Checklist,

        /// <summary>Signature block with signature line and signer name/date.</summary>
        Signature,

        /// <summary>Auto-generated table of contents listing section headers.</summary>
        TableOfContents
    }
}
