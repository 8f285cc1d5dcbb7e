using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for a statistics table block.
    /// </summary>
    [DataContract]
    public class StatisticsTableBlock : ReportBlock
    {
        public StatisticsTableBlock()
        {
            BlockType = ReportBlockType.StatisticsTable;
            Id = Guid.NewGuid().ToString();
            // Starts empty; the view-model substitutes two default headers when there are none.
            Headers = new List<string>();
            Rows = new List<List<string>>();
        }

        /// <summary>
        /// Optional title displayed above the table.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Column headers.
        /// </summary>
        [DataMember]
        public List<string> Headers { get; set; }

        /// <summary>
        /// Table data rows. Each inner list corresponds to one row of cell values.
        /// </summary>
        [DataMember]
        public List<List<string>> Rows { get; set; }
    }
}
