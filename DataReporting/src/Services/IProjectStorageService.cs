using System.Collections.Generic;
using DataReporting.Models;

namespace DataReporting.Services
{
    /// <summary>
    /// Shared persistence for <see cref="ProjectInfo"/> across DataReporting, DataAcquisition, and Viewer.
    /// </summary>
    public interface IProjectStorageService
    {
        /// <summary>Returns all known projects.</summary>
        List<ProjectInfo> GetAll();

        /// <summary>Saves or updates a project. Identifies by Id.</summary>
        void Save(ProjectInfo project);

        /// <summary>Deletes a project by Id.</summary>
        void Delete(string id);
    }
}
