/*
 * Defines the serialisable checklist block, which holds a title, a description and an ordered list
 * of items. Each item carries text, a checked flag and a category, and each new block and new item
 * gets a fresh GUID string as its Id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DataReporting.Models;

namespace DataReporting.Models
{
    [DataContract]
    public class ChecklistItem
    {
        public ChecklistItem() => Id = System.Guid.NewGuid().ToString();

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public bool IsChecked { get; set; }

        [DataMember]
        public string Category { get; set; }
    }

    [DataContract]
    public class ChecklistBlock : ReportBlock
    {
        public ChecklistBlock()
        {
            BlockType = ReportBlockType.Checklist;
            Id = System.Guid.NewGuid().ToString();
            // A new block starts titled "Checklist" with an empty item list, so items can be added
            // straight away.
            Title = "Checklist";
            Items = new List<ChecklistItem>();
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<ChecklistItem> Items { get; set; }
    }
}
