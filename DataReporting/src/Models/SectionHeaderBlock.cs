using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for a section header block (1 = H1, 2 = H2, 3 = H3).
    /// </summary>
    [DataContract]
    public class SectionHeaderBlock : ReportBlock
    {
        public SectionHeaderBlock()
        {
            // Level is left at 0 here. That gives a LevelIndex of -1 and the fallback font size
            // until a level is set.
            BlockType = ReportBlockType.SectionHeader;
            // DataContract deserialisation skips constructors, so a loaded block keeps its saved
            // Id.
            Id        = Guid.NewGuid().ToString();
        }

        [DataMember]
        public string Title { get; set; }

        /// <summary>Heading level (1, 2 or 3). Controls outline indent and font size.</summary>
        [DataMember]
        public int Level { get; set; }
    }
}
