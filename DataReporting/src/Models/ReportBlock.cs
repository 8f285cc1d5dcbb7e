using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Abstract base of all report blocks that the user can add to a report.
    /// Derived blocks are persisted as data contracts.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SectionHeaderBlock))]
    [KnownType(typeof(TextBlock))]
    [KnownType(typeof(ImageBlock))]
    [KnownType(typeof(StatisticsTableBlock))]
    [KnownType(typeof(PageBreakBlock))]
    [KnownType(typeof(CoverPageBlock))]
    [KnownType(typeof(ChecklistBlock))]
    [KnownType(typeof(SignatureBlock))]
    [KnownType(typeof(TableOfContentsBlock))]
    public abstract class ReportBlock
    {
        /// <summary>Unique block identifier (GUID).</summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>The concrete block type.</summary>
        [DataMember]
        public ReportBlockType BlockType { get; protected set; }

        /// <summary>Sequential order index within the document.</summary>
        [DataMember]
        public int Order { get; set; }
    }
}
