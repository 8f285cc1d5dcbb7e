/*
 * Connects callers to a reporting side through callbacks and events. The reporting side assigns
 * the callback properties and subscribes to ContentReceived. Callers then query documents,
 * sections, templates and projects, or push an image with text through Send. Each query reads its
 * callback once and returns an empty list when the callback is unset or returns null; the two
 * string queries return null in that case. Send only raises ContentReceived, so content sent with
 * no subscriber is dropped.
 */
namespace DataReporting.Services
{
    public class SendToReportService : DataAcquisition.Services.ISendToReportService
    {
        public event System.EventHandler<SendToReportEventArgs> ContentReceived;
        public event System.EventHandler ProjectsChanged;

        public System.Func<System.Collections.Generic.IList<DataAcquisition.Services.ReportDocumentInfo>> GetDocumentsCallback { get; set; }
        public System.Func<System.Collections.Generic.IList<DataAcquisition.Services.ReportSectionInfo>> GetSectionsCallback { get; set; }
        public System.Func<System.Collections.Generic.IList<DataAcquisition.Services.ReportTemplateInfo>> GetTemplatesCallback { get; set; }
        /// <summary>
        /// Receives title, projectId and templateId in that order, and its return value becomes the
        /// result of CreateReport.
        /// </summary>
        public System.Func<string, string, string, string> CreateReportCallback { get; set; }
        public System.Func<System.Collections.Generic.IList<DataAcquisition.Services.ReportProjectInfo>> GetProjectsCallback { get; set; }
        public System.Func<string> GetCurrentProjectCallback { get; set; }

        /// <summary>
        /// True once any handler is attached to ContentReceived, which lets callers check before
        /// calling Send.
        /// </summary>
        public bool IsActive => ContentReceived != null;

        public System.Collections.Generic.IList<DataAcquisition.Services.ReportDocumentInfo> GetDocuments()
        {
            // Copying the property to a local means a reassignment between the null check and the
            // call cannot cause a null invocation.
            var callback = GetDocumentsCallback;
            if (callback == null) return new System.Collections.Generic.List<DataAcquisition.Services.ReportDocumentInfo>();

            return callback() ?? new System.Collections.Generic.List<DataAcquisition.Services.ReportDocumentInfo>();
        }

        public System.Collections.Generic.IList<DataAcquisition.Services.ReportSectionInfo> GetSections()
        {
            var callback = GetSectionsCallback;
            if (callback == null) return new System.Collections.Generic.List<DataAcquisition.Services.ReportSectionInfo>();

            return callback() ?? new System.Collections.Generic.List<DataAcquisition.Services.ReportSectionInfo>();
        }

        public System.Collections.Generic.IList<DataAcquisition.Services.ReportTemplateInfo> GetTemplates()
        {
            var callback = GetTemplatesCallback;
            if (callback == null) return new System.Collections.Generic.List<DataAcquisition.Services.ReportTemplateInfo>();

            return callback() ?? new System.Collections.Generic.List<DataAcquisition.Services.ReportTemplateInfo>();
        }

        public System.Collections.Generic.IList<DataAcquisition.Services.ReportProjectInfo> GetProjects()
        {
            var callback = GetProjectsCallback;
            if (callback == null) return new System.Collections.Generic.List<DataAcquisition.Services.ReportProjectInfo>();

            return callback() ?? new System.Collections.Generic.List<DataAcquisition.Services.ReportProjectInfo>();
        }

        /// <summary>
        /// Null here can mean either that no callback is set or that the callback returned null,
        /// and callers cannot tell which.
        /// </summary>
        public string GetCurrentProjectId()
        {
            var callback = GetCurrentProjectCallback;
            if (callback == null) return null;

            return callback();
        }

        public string CreateReport(string title, string projectId, string templateId)
        {
            var callback = CreateReportCallback;
            if (callback == null) return null;

            return callback(title, projectId, templateId);
        }

        public void RaiseProjectsChanged()
        {
            // Handlers run synchronously on the calling thread and finish before this method
            // returns.
            var evt = ProjectsChanged;
            if (evt != null)
                evt(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Passes null targets, so handlers receive null TargetDocumentId and TargetSectionId.
        /// </summary>
        public void Send(string title, string description, byte[] pngImageBytes)
        {
            Send(title, description, pngImageBytes, null, null);
        }

        public void Send(string title, string description, byte[] pngImageBytes, string targetDocumentId, string targetSectionId)
        {
            // Takes a local copy of the delegate, so a handler removed after the null check cannot
            // cause a null reference.
            var evt = ContentReceived;
            if (evt != null)
            {
                evt(this, new SendToReportEventArgs(title, description, pngImageBytes, targetDocumentId, targetSectionId));
            }
        }

    }

    /// <summary>
    /// Private setters make the payload read-only after construction, but PngImageBytes keeps the
    /// array passed in rather than a copy.
    /// </summary>
    public class SendToReportEventArgs : System.EventArgs
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public byte[] PngImageBytes { get; private set; }
        public string TargetDocumentId { get; private set; }
        public string TargetSectionId { get; private set; }

        public SendToReportEventArgs(string title, string description, byte[] pngImageBytes, string targetDocumentId = null, string targetSectionId = null)
        {
            Title = title;
            Description = description;
            PngImageBytes = pngImageBytes;
            TargetDocumentId = targetDocumentId;
            TargetSectionId = targetSectionId;
        }
    }

}
