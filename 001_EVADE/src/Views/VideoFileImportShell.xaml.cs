/*
 * Dialog that lets the user pick a video importer plugin and hands back the file path it produces
 * in FileName. Importers are composed through MEF from the application's CompositionContainer and
 * listed by ImporterName. Choosing one shows its View and enables OK. OK asks the chosen importer
 * for the path, records the importer in metrics and closes; an ImportException keeps the window
 * open and sends an error message. Cancel leaves FileName null.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Plugins;
using EVADE.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Views
{
    public partial class VideoFileImportShell : Window
    {
        public string FileName { get; set; }

        public VideoFileImportShell()
        {
            // Composition runs first so that AllImporters is filled before the list below reads
            // it; when composition fails, AllImporters may stay null and the ?. leaves the list
            // empty.
            InitializePlugins();
            InitializeComponent();
            importer.ItemsSource = AllImporters?.OrderBy(o => o.ImporterName);
            // OK stays disabled until importer_SelectionChanged sees a selection.
            btnOk.IsEnabled = false;
            // An importer's view is one shared instance, so the closed window lets go of it for the next.
            Closed += (sender, args) => importerView.Content = null;
        }

        /// <summary>
        /// Filled by ComposeParts with every exported IVideoImporter.
        /// </summary>
        [ImportMany]
        public IEnumerable<IVideoImporter> AllImporters
        {
            get;
            set;
        }

        protected void InitializePlugins()
        {
            try
            {
                ((App)Application.Current).CompositionContainer.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException typeLoadException)
            {
                // Each loader failure is logged on its own, followed by a single error message for
                // the user.
                foreach (Exception ex in typeLoadException.LoaderExceptions)
                {
                    Logger.Log(Severity.Error, "Error loading importer: '" + ex.Message, ex);
                }

                Messenger.Send(new NotificationMessage<string>("There was an error loading the importers. One of the plugins might be invalid. Check the log for more information.", Messages.Error));
            }
            catch (Exception ex)
            {
                Logger.Log(Severity.Error, "Error loading importers: '" + ex.Message, ex);
                Messenger.Send(new NotificationMessage<string>("There was an unexpected error loading the importers: " + ex.Message, Messages.Error));
            }
        }

        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        public ILogger Logger
        {
            get
            {
                return Ioc.Default.GetService<ILogger>();
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Metrics are recorded and the window closed only after GetVideoFilePath returns
                // without an ImportException.
                FileName = ((IVideoImporter)importer.SelectedItem).GetVideoFilePath();
                Ioc.Default.GetService<IMetrics>().TrackImporterUsed(((IVideoImporter)importer.SelectedItem).ImporterName + " (Video)");
                this.Close();
            }
            catch (ImportException ex)
            {
                Messenger.Send(new NotificationMessage<string>("There was an error adding a video: " + ex.Message, Messages.Error));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A null FileName tells the caller the import was cancelled.
            FileName = null;
            this.Close();
        }

        private void importer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            importerView.Content = ((IVideoImporter)importer.SelectedItem).View;
            btnOk.IsEnabled = true;
        }
    }
}
