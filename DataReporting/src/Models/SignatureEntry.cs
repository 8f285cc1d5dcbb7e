/*
 * Defines one serialisable signatory row of a signature block; each new entry gets a fresh GUID
 * string as its Id.
 */
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    [DataContract]
    public class SignatureEntry
    {
        public SignatureEntry() => Id = System.Guid.NewGuid().ToString();

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Role { get; set; }

        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// Held as text, not as a DateTime; the signature view-model fills new entries with the
        /// current date as yyyy-MM-dd.
        /// </summary>
        [DataMember]
        public string Date { get; set; }

        [DataMember]
        public bool IsSigned { get; set; }

        [DataMember]
        public string SignatureNote { get; set; }
    }
}
