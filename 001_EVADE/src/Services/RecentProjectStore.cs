/*
 * Each call reads the whole list from the XML file in isolated storage, changes it and writes all
 * of it back. Nothing is cached between calls. Load and Save swallow every exception: a missing or
 * unreadable file gives an empty list, and a failed write is dropped silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using EVADE.Model;

namespace EVADE.Services
{
    /// <summary>
    /// The recent projects of this Windows user, newest first, one entry per file, kept in the
    /// user's isolated storage. A store that cannot be read or written counts as empty, so opening
    /// and saving projects never fail on it.
    /// </summary>
    public class RecentProjectStore : IRecentProjects
    {
        private const string FileName = "RecentProjects.xml";
        /// <summary>
        /// With at most ten entries, adding an eleventh distinct file drops the oldest.
        /// </summary>
        private const int MaxCount = 10;

        public IEnumerable<RecentProject> GetRecentProjects()
        {
            return Load();
        }

        public void AddToRecentProjects(RecentProject project)
        {
            var projects = Load();
            // Removing any entry for the same path first, ignoring case, and then inserting at the
            // front moves a reopened project to the top instead of listing it twice. For example,
            // 10 entries plus a new path make 11, and RemoveRange(10, 1) cuts the last one.
            projects.RemoveAll(q => string.Equals(q.Location, project.Location, StringComparison.OrdinalIgnoreCase));
            projects.Insert(0, project);
            if (projects.Count > MaxCount)
            {
                projects.RemoveRange(MaxCount, projects.Count - MaxCount);
            }
            Save(projects);
        }

        public void RemoveFromRecentProjects(string fileName)
        {
            var projects = Load();
            // A file name that is not in the list still rewrites the file, unchanged.
            projects.RemoveAll(q => string.Equals(q.Location, fileName, StringComparison.OrdinalIgnoreCase));
            Save(projects);
        }

        private static List<RecentProject> Load()
        {
            try
            {
                using var store = IsolatedStorageFile.GetUserStoreForDomain();
                if (store.FileExists(FileName))
                {
                    using var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read);
                    return (List<RecentProject>)new XmlSerializer(typeof(List<RecentProject>)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
            }

            return new List<RecentProject>();
        }

        private static void Save(List<RecentProject> projects)
        {
            try
            {
                using var store = IsolatedStorageFile.GetUserStoreForDomain();
                // CreateFile overwrites any existing file, so the saved list replaces the old one
                // whole.
                using var stream = store.CreateFile(FileName);
                new XmlSerializer(typeof(List<RecentProject>)).Serialize(stream, projects);
            }
            catch (Exception)
            {
            }
        }
    }
}
