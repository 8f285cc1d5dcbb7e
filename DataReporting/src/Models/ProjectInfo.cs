using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    // ---------------------------------------------------------------
    // ProjectInfo — wrapper / DTO combining DataReporting identity with
    //               the DataAcquisition (DAQ) project that owns the
    //               actual measured data.
    //
    // Links:
    //   DataReportingProject.Id  <->  ProjectInfo.Id  (same identity)
    //   ProjectInfo.Project      <->  a DAQ Project (where data lives)
    // ---------------------------------------------------------------
    [DataContract]
    public class ProjectInfo
    {
        /// <summary>Project-specific company logo file; overrides the global setting when present.</summary>
        [DataMember]
        public string CompanyLogoPath { get; set; } = string.Empty;

        /// <summary>Project-specific client logo file; overrides the global setting when present.</summary>
        [DataMember]
        public string ClientLogoPath { get; set; } = string.Empty;

        /// <summary>
        /// Logo paths default to empty through their initializers, which the logo resolver treats
        /// as no project override.
        /// </summary>
        public ProjectInfo()
        {
            Id = Guid.NewGuid().ToString();
            CreatedAt = DateTime.Now;
            // New wrappers are marked as DataReporting-origin; DAQ-backed ones must set Source
            // explicitly.
            Source = ProjectSource.DataReporting;
        }

        /// <summary>Unique ID — primary key for this wrapper. Used by ReportDocument.ProjectId.</summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>Display name (duplicated from the underlying project for convenience).</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>Origin of this project. <see cref="ProjectSource.DAQ"/> means it also exists as a native DataAcquisition.Project.</summary>
        [DataMember]
        public ProjectSource Source { get; set; }

        /// <summary>Local timestamp of project creation.</summary>
        [DataMember]
        public DateTime CreatedAt { get; set; }

        /// <summary>Hides the company logo for this project regardless of the global setting.</summary>
        [DataMember]
        public bool HideCompanyLogo { get; set; }

        /// <summary>Hides the client logo for this project regardless of the global setting.</summary>
        [DataMember]
        public bool HideClientLogo { get; set; }
    }
}
