/*
 * Stores project records as one XML list in the user's application data folder, with a single
 * in-memory list that every operation shares. GetAll loads the file on first use and then returns
 * that same list instance. Save and Delete change that instance and then rewrite the whole file
 * through Persist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DataReporting.Models;

namespace DataReporting.Services
{
    public class ProjectStorageService : IProjectStorageService
    {
        private readonly string _filePath;
        /// <summary>
        /// This is null until the first GetAll. After that it is the list handed to callers, so
        /// their changes to it show up here too.
        /// </summary>
        private List<ProjectInfo> _cache;

        public ProjectStorageService()
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DataReporting");
            Directory.CreateDirectory(dir);
            _filePath = Path.Combine(dir, "projects.xml");
        }

        public List<ProjectInfo> GetAll()
        {
            if (_cache != null)
                return _cache;

            _cache = Load();
            return _cache;
        }

        public void Save(ProjectInfo project)
        {
            var all = GetAll();
            // Matching is by Id. An entry with the same Id is replaced where it stands, and
            // otherwise the project is added at the end.
            var existing = all.FindIndex(p => p.Id == project.Id);
            if (existing >= 0)
                all[existing] = project;
            else
                all.Add(project);

            Persist(all);
        }

        public void Delete(string id)
        {
            var all = GetAll();
            // This removes every entry with this Id. An unknown Id leaves the list unchanged, but
            // the file is still rewritten.
            all.RemoveAll(p => p.Id == id);
            Persist(all);
        }

        private List<ProjectInfo> Load()
        {
            try
            {
                if (!File.Exists(_filePath))
                    return new List<ProjectInfo>();

                var serializer = new DataContractSerializer(typeof(List<ProjectInfo>));
                using (var stream = File.OpenRead(_filePath))
                {
                    return (List<ProjectInfo>)(serializer.ReadObject(stream) ?? new List<ProjectInfo>());
                }
            }
            catch
            {
                return new List<ProjectInfo>();
            }
        }

        private void Persist(List<ProjectInfo> list)
        {
            // The cache is set before the write, so the in-memory list keeps the change even when
            // writing the file fails.
            _cache = list;
            try
            {
                var serializer = new DataContractSerializer(typeof(List<ProjectInfo>));
                // File.Create empties any existing file first, so each Persist writes the full
                // list from the start.
                using (var stream = File.Create(_filePath))
                {
                    serializer.WriteObject(stream, list);
                }
            }
            catch
            {
                // silently fail — local storage is best-effort
            }
        }
    }
}
