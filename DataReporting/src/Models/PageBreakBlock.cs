using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for a page break block.
    /// </summary>
    [DataContract]
    public class PageBreakBlock : ReportBlock
    {
        public PageBreakBlock()
        {
            // Only the type and Id are set; the block has no content.
            BlockType = ReportBlockType.PageBreak;
            Id = Guid.NewGuid().ToString();
        }
    }
}
