using System.Collections.Generic;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Provides access to built-in and user-created report templates.
    /// </summary>
    public interface ITemplateService
    {
        /// <summary>Returns all available templates (built-in + custom).</summary>
        List<ReportTemplate> GetAll();

        /// <summary>Returns templates matching the given language code.</summary>
        List<ReportTemplate> GetByLanguage(string language);

        /// <summary>Create a new <see cref="ReportDocument"/> from the named template.</summary>
        ReportDocument CreateFromTemplate(string templateId, ReportMetadata metadata, string language);

        /// <summary>Create a blank report document with no blocks.</summary>
        ReportDocument CreateBlank(ReportMetadata metadata, string language);

        /// <summary>Persist a user-created template so it appears in the template list.</summary>
        void SaveAsCustomTemplate(ReportTemplate template);

        /// <summary>Delete a user-created template by its id.</summary>
        void DeleteCustomTemplate(string id);

        /// <summary>Returns true when the template is user-created (not a built-in).</summary>
        bool IsCustomTemplate(string id);
    }
}
