/*
 * Report block type that marks where the table of contents goes, with an editable heading; each
 * new instance gets its block type and a fresh GUID id.
 */
using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{

    // ---------------------------------------------------------------
    // TableOfContentsBlock
    // ---------------------------------------------------------------
    [DataContract]
    public class TableOfContentsBlock : ReportBlock
    {
        [DataMember]
        public string Title { get; set; } = "Table of Contents";

        public TableOfContentsBlock()
        {
            BlockType = ReportBlockType.TableOfContents;
            Id = Guid.NewGuid().ToString();
        }
    }
}
