/*
 * Saves a Project to a named file, either synchronously or asynchronously, and loads one back.
 */
using EVADE.Model;
using System.Threading.Tasks;

namespace EVADE
{
    public interface IProjectManager
    {
        void Save(string fileName, Project p);
        Task SaveAsync(string fileName, Project p);
        Task<Project> LoadAsync(string fileName);
    }
}
