using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for a rich text block.
    /// Stores RTF content as a string for persistence.
    /// </summary>
    [DataContract]
    public class TextBlock : ReportBlock
    {
        public TextBlock()
        {
            // The block type is fixed per class; the setter is protected on the base.
            BlockType = ReportBlockType.Text;
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// RTF formatted text content.
        /// </summary>
        [DataMember]
        public string RtfContent { get; set; }

        /// <summary>
        /// Plain text version of the content.
        /// </summary>
        [DataMember]
        public string PlainText { get; set; }
    }
}
