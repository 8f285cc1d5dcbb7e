using System.Collections.Generic;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Persistence contract for <see cref="ReportDocument"/> objects.
    /// </summary>
    public interface IReportStorageService
    {
        /// <summary>Save (create or update) a report document.</summary>
        void Save(ReportDocument doc);

        /// <summary>Load a single report by its id. Returns null if not found.</summary>
        ReportDocument Load(string id);

        /// <summary>Load all persisted reports.</summary>
        List<ReportDocument> LoadAll();

        /// <summary>Delete a report by id.</summary>
        void Delete(string id);

        /// <summary>Root folder used for storage.</summary>
        string RootFolder { get; }
    }
}
