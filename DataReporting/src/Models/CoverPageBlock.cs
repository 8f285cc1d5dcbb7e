/*
 * Defines the serialisable cover page block, a flat set of text fields for the report front page
 * plus one date. The constructor sets the block type, a fresh GUID Id and the date.
 */
using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for a report cover page.
    /// </summary>
    [DataContract]
    public class CoverPageBlock : ReportBlock
    {
        public CoverPageBlock()
        {
            BlockType = ReportBlockType.CoverPage;
            Id        = Guid.NewGuid().ToString();
            // Uses local time at the moment of creation, so a new cover page starts dated today.
            Date      = DateTime.Now;
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Subtitle { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public string Engineer { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string Reference { get; set; }

        [DataMember]
        public string Revision { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
