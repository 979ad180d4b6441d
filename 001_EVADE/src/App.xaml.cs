/*
 * Builds a MEF composition container from the application's own assemblies plus a per-user plugin
 * folder, then has ViewModelLocator configure services, both from the App constructor. The plugin
 * folder sits under the roaming application data folder and is created on first access; if
 * creating it fails, the directory catalog is skipped and only the application catalog is
 * composed. TestProjectManager is an IProjectManager that writes nothing and loads an empty
 * Project.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel.Composition.Hosting;
using CommunityToolkit.Mvvm.DependencyInjection;
using EVADE.Plugins;
using EVADE.Messaging;
using EVADE.ViewModel;
using EVADE.Model;
using EVADE.Views;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace EVADE
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Plugins are composed and the services set up in the constructor, which runs before the
        /// StartupUri window is created.
        /// </summary>
        public App()
        {
            this.InitializePlugins();
            ViewModelLocator.ConfigureServices();
        }

        public string PluginPath
        {
            get
            {
                // Recomputed on every read, so the folder is checked and possibly created each
                // time; InitializePlugins reads the property twice.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVADE", "Plugins");
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception)
                    {
                        // A null path tells InitializePlugins to compose from the application
                        // catalog alone.
                        path = null;
                    }
                }
                return path;
            }
        }

        protected void InitializePlugins()
        {
            AggregateCatalog catalog = new AggregateCatalog();

            catalog.Catalogs.Add(new ApplicationCatalog());
            if (this.PluginPath != null)
            {
                catalog.Catalogs.Add(new DirectoryCatalog(this.PluginPath));
            }

            this.CompositionContainer = new CompositionContainer(catalog);
        }

        public System.ComponentModel.Composition.Hosting.CompositionContainer CompositionContainer { get; set; }
    }

    public class TestProjectManager : IProjectManager
    {
        public Task SaveAsync(string fileName, Model.Project p)
        {
            // Completes without touching fileName or p.
            return Task.Run(DoNothing);
        }

        private void DoNothing() { }

        public Task<Model.Project> LoadAsync(string fileName)
        {
            return Task.Run(this.GetEmptyProject);
        }

        private Model.Project GetEmptyProject()
        {
            return new Model.Project();
        }

        /// <summary>
        /// The synchronous save is likewise a no-op.
        /// </summary>
        public void Save(string fileName, Model.Project p)
        {
        }
    }
}
