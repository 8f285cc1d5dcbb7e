/*
 * Contract for sending a PNG image with a title and description into a report, either by default
 * or into a given document and section. Each lookup and the report-creation method pair with a
 * settable delegate property of the same shape, such as CreateReportCallback taking title, project
 * and template ids. ProjectsChanged can be raised through RaiseProjectsChanged.
 */
using System;
using System.Collections.Generic;

namespace DataAcquisition.Services
{
    public interface ISendToReportService
    {
        bool IsActive { get; }

        Func<IList<ReportDocumentInfo>> GetDocumentsCallback { get; set; }
        IList<ReportDocumentInfo> GetDocuments();

        Func<IList<ReportProjectInfo>> GetProjectsCallback { get; set; }
        IList<ReportProjectInfo> GetProjects();

        Func<string> GetCurrentProjectCallback { get; set; }
        string GetCurrentProjectId();

        Func<IList<ReportTemplateInfo>> GetTemplatesCallback { get; set; }
        IList<ReportTemplateInfo> GetTemplates();

        Func<string, string, string, string> CreateReportCallback { get; set; }
        string CreateReport(string title, string projectId, string templateId);

        Func<IList<ReportSectionInfo>> GetSectionsCallback { get; set; }
        IList<ReportSectionInfo> GetSections();

        event EventHandler ProjectsChanged;
        void RaiseProjectsChanged();

        void Send(string title, string description, byte[] pngImageBytes);
        void Send(string title, string description, byte[] pngImageBytes, string targetDocumentId, string targetSectionId);
    }
}
