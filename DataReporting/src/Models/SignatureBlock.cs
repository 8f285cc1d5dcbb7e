/*
 * A report block that carries a titled list of signature entries. Its constructor sets the
 * Signature block type, a fresh id, the default "Signatures" title and an empty entry list, so new
 * blocks start ready to receive entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataReporting.Models
{

    // ---------------------------------------------------------------
    // SignatureBlock
    // ---------------------------------------------------------------
    [DataContract]
    public class SignatureBlock : ReportBlock
    {
        public SignatureBlock()
        {
            BlockType = ReportBlockType.Signature;
            Id = Guid.NewGuid().ToString();
            Title = "Signatures";
            Entries = new List<SignatureEntry>();
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public List<SignatureEntry> Entries { get; set; }
    }
}
