/*
 * Reads, adds and removes recent-project entries. Removal goes by file name rather than by a
 * RecentProject object.
 */
using EVADE.Model;
using System.Collections.Generic;

namespace EVADE.Services
{
    public interface IRecentProjects
    {
        IEnumerable<RecentProject> GetRecentProjects();
        void AddToRecentProjects(RecentProject project);
        void RemoveFromRecentProjects(string fileName);
    }
}
