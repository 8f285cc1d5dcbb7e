using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    // ---------------------------------------------------------------
    // ReportTemplate — defines the block structure of a new report
    // ---------------------------------------------------------------
    [DataContract]
    public class ReportTemplate
    {
        /// <summary>
        /// No defaults are set here, so DefaultBlocks and every string stay null until they are
        /// assigned or deserialized.
        /// </summary>
        public ReportTemplate()
        {
        }

        /// <summary>Unique template ID, e.g. "daq-template-v1-EN-sk".
        /// Optional; may be null or empty for non-system templates.</summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>Display name, e.g. "DAQ Template v1 (ENGLISH)".</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>Language code: "EN", "CS", "DE", "SK", etc.</summary>
        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>Category of template, e.g. "echo", "pressure", "data_experts".</summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>Blocks copied into every new report created from this template.</summary>
        [DataMember]
        public List<ReportBlock> DefaultBlocks { get; set; }
    }
}
