/*
 * Plain data-contract models for a saved report. ReportDocument is the root: it holds the content
 * blocks, the revision snapshots and a ReportMetadata record. ReportStorageService writes the
 * whole graph to a file named after Id and reads it back. ReportDocumentPaginator reads Title,
 * Reference, Status, CurrentRevision, Author, CreatedAt and the metadata client and project names
 * to draw the printed pages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    // ---------------------------------------------------------------
    // ReportDocument — root model for a persisted report
    // ---------------------------------------------------------------
    [DataContract]
    public class ReportDocument
    {
        /// <summary>
        /// DataContractSerializer does not run constructors when it reads a file. These defaults,
        /// including the non-null lists and metadata, therefore only apply to documents created in
        /// code.
        /// </summary>
        public ReportDocument()
        {
            // ReportStorageService builds the file path from this value, so changing Id after a
            // save makes the next save write a new file and leaves the old one in place.
            Id = Guid.NewGuid().ToString();
            CreatedAt = DateTime.Now;
            // ReportStorageService.Save overwrites ModifiedAt with the current time on every save,
            // so this initial value only lasts until the first save.
            ModifiedAt = DateTime.Now;
            // The paginator treats every status other than Final as a draft: it adds the watermark
            // and the draft eyebrow and status text.
            Status = ReportStatus.Draft;
            // If this is null, the cover page prints "1.0" instead.
            CurrentRevision = "v1.0";
            Language = "EN";
            Revisions = new List<ReportRevision>();
            Blocks = new List<ReportBlock>();
            Metadata = new ReportMetadata();
        }

        /// <summary>Unique ID — also the filename stem (e.g. "abc123.daqrpt").</summary>
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>Human-readable reference, e.g. "RPT-2026-0042-EN".</summary>
        [DataMember]
        public string Reference { get; set; }

        [DataMember]
        public string ProjectId { get; set; }

        /// <summary>Name of the associated project.</summary>
        [DataMember]
        public string ProjectName { get; set; }

        /// <summary>Username of the report author.</summary>
        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public DateTime ModifiedAt { get; set; }

        [DataMember]
        public ReportStatus Status { get; set; }

        /// <summary>Current revision label, e.g. "v1.0".</summary>
        [DataMember]
        public string CurrentRevision { get; set; }

        [DataMember]
        public List<ReportRevision> Revisions { get; set; }

        [DataMember]
        public List<ReportBlock> Blocks { get; set; }

        /// <summary>
        /// The paginator tolerates a null Metadata and then skips the Client and Project rows.
        /// </summary>
        [DataMember]
        public ReportMetadata Metadata { get; set; }

        /// <summary>Language code: "EN", "CS", "DE", "SK", etc.</summary>
        [DataMember]
        public string Language { get; set; }

        /// <summary>Template variant used when creating this report.</summary>
        [DataMember]
        public string TemplateName { get; set; }
    }

    // ---------------------------------------------------------------
    // ReportMetadata — optional extra fields copied from project
    // ---------------------------------------------------------------
    [DataContract]
    public class ReportMetadata
    {
        /// <summary>
        /// The cover prints a Client row only when this is non-empty.
        /// </summary>
        [DataMember]
        public string ClientName { get; set; }

        /// <summary>
        /// The cover prints a Project row only when this is non-empty, always in the sixth row
        /// slot.
        /// </summary>
        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string SiteLocation { get; set; }

        /// <summary>Author/engineer name.</summary>
        [DataMember]
        public string Engineer { get; set; }

        [DataMember]
        public string ProjectNumber { get; set; }

        [DataMember]
        public string CompanyName { get; set; }
    }

    // ---------------------------------------------------------------
    // ReportRevision — snapshot taken when a report is finalised
    // ---------------------------------------------------------------
    [DataContract]
    public class ReportRevision
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public int RevisionNumber { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public ReportStatus Status { get; set; }

        [DataMember]
        public string PdfPath { get; set; }

        /// <summary>Freetext change notes.</summary>
        [DataMember]
        public string Notes { get; set; }

        /// <summary>
        /// This list is polymorphic. It reads back only for block types listed as known types in
        /// ReportStorageService's serializer.
        /// </summary>
        [DataMember]
        public List<ReportBlock> Blocks { get; set; }
    }
}
