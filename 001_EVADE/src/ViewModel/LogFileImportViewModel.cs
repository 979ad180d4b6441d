/*
 * Selects a data importer plugin and runs it, either through the import window's commands or
 * directly for a legacy project's data file. InitializePlugins composes this object with the
 * application's MEF container to fill AllImporters. AvailableImporters narrows that list to the
 * current channel's data type. DoImport runs the chosen importer in the background and broadcasts
 * any result. ImportLegacyDataFile detects the file's format from its first line, picks the
 * matching importer by name, passes the path through that importer's view and imports
 * synchronously.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ComponentModel.Composition.Hosting;
using EVADE.Plugins;
using System.Threading.Tasks;
using EVADE.Services;
using System.Windows;
using EVADE.Model;
using System.Windows.Controls;
using System.Reflection;
using EVADE.Messaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace EVADE.ViewModel
{
    public class LogFileImportViewModel : EvadeObservableRecipient
    {
        /// <summary>
        /// Formats recognised from a legacy file's first line. Only AM510, PDR1500 and DataOnly map
        /// to an importer in ImportLegacyDataFile, so PDR1000 and Unknown both end in the "could
        /// not be determined" error.
        /// </summary>
        public enum FileType
        {
            PDR1000,
            PDR1500,
            AM510,
            DataOnly,
            Unknown
        }

        private IDataImporter _selectedImporter;
        private bool _isBusy;

        /// <summary>
        /// Filled by MEF when InitializePlugins composes this object; stays null if composition
        /// throws.
        /// </summary>
        [ImportMany]
        public IEnumerable<IDataImporter> AllImporters { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Importers whose DataTypes include the current channel's data type; for example, if two
        /// of five importers list that type, only those two are returned. Returns null, not an
        /// empty sequence, while AllImporters is unset.
        /// </summary>
        public IEnumerable<IDataImporter> AvailableImporters
        {
            get
            {
                if (AllImporters == null) { return null; }
                return AllImporters.Where(q => q.DataTypes.Contains(MainViewModel.CurrentChannel.DataType));
            }
        }

        public IDataImporter SelectedImporter
        {
            get { return _selectedImporter; }
            set
            {
                _selectedImporter = value;
                OnPropertyChanged("SelectedImporter");
                // Re-evaluates ImportCommand's guard, which enables it only while an importer is
                // selected. The constructor creates the command before anything can reach this
                // setter.
                ImportCommand.NotifyCanExecuteChanged();
            }
        }

        #region Commands

        public RelayCommand CancelCommand { get; set; }
        public RelayCommand ImportCommand { get; set; }
        #endregion

        public LogFileImportViewModel()
        {
            ImportCommand = new RelayCommand(DoImport, () => SelectedImporter != null);
            CancelCommand = new RelayCommand(Close);

            InitializePlugins();
        }

        /// <summary>
        /// Imports without user input: it chooses an importer by the detected format, writes the
        /// path into that importer's view, then calls ImportData on the calling thread. Every
        /// failure sends an error message and returns null.
        /// </summary>
        public LogFileDetails ImportLegacyDataFile(string fileName)
        {
            var fileType = DetermineLegacyDataFileType(fileName);
            if (fileType == FileType.AM510)
            {
                SelectedImporter = AllImporters?.FirstOrDefault(q => q.ImporterName == "AM510");
            }
            else if (fileType == FileType.PDR1500)
            {
                SelectedImporter = AllImporters?.FirstOrDefault(q => q.ImporterName == "PDR1500");
            }
            else if (fileType == FileType.DataOnly)
            {
                SelectedImporter = AllImporters?.FirstOrDefault(q => q.ImporterName == "Legacy Universal");
            }
            else
            {
                Messenger.Send(new NotificationMessage<string>("Unable to import data from legacy project file. The CSV data format could not be determined.", Messages.Error));
                return null;
            }

            if (SelectedImporter == null)
            {
                Messenger.Send(new NotificationMessage<string>("Unable to import data from legacy project file. Importer not found.", Messages.Error));
                return null;
            }

            // ImportData takes no path argument, so the path reaches the importer only through a
            // TextBox named txtFileName in its view.
            if (SelectedImporter.View.FindName("txtFileName") is not TextBox txtFileName)
            {
                Messenger.Send(new NotificationMessage<string>("Unable to import data from legacy project file. Unable to set file name on importer.", Messages.Error));
                return null;
            }

            try
            {
                txtFileName.Text = fileName;
                return SelectedImporter.ImportData();
            }
            catch (Exception)
            {
                // Any exception from ImportData ends up as this one generic message, unlike
                // DoImport, which logs the error and treats ImportException separately.
                Messenger.Send(new NotificationMessage<string>("Error during import routine.", Messages.Error));
            }

            return null;
        }

        /// <summary>
        /// Adds this object to a batch and composes it with the App's CompositionContainer, which
        /// fills the ImportMany property. A type-load failure logs each loader exception and then
        /// sends one user message; any other failure logs and shows its message text.
        /// </summary>
        protected void InitializePlugins()
        {
            try
            {
                CompositionBatch batch = new();
                batch.AddPart(this);
                (System.Windows.Application.Current as App).CompositionContainer.Compose(batch);
            }
            catch (ReflectionTypeLoadException ex)
            {
                foreach (Exception inner in ex.LoaderExceptions)
                {
                    Logger.Log(Severity.Error, "Error loading importer: '" + inner.Message, inner);
                }
                Messenger.Send(new NotificationMessage<string>("There was an error loading the importers. One of the plugins might be invalid. Check the log for more information.", Messages.Error));
            }
            catch (Exception ex)
            {
                Logger.Log(Severity.Error, "Error loading importers: '" + ex.Message, ex);
                Messenger.Send(new NotificationMessage<string>("There was an unexpected error loading the importers: " + ex.Message, Messages.Error));
            }
        }

        private void Close()
        {            
            Messenger.Send<string>(Messages.CloseImportWindow);
        }

        /// <summary>
        /// Runs ImportData on a thread-pool thread so the window stays responsive; exceptions
        /// thrown there surface at the await and are caught below. The usage metric is recorded
        /// before the try, so failed attempts are counted too.
        /// </summary>
        private async void DoImport()
        {
            LogFileDetails fileDetails = null;
            Metrics.TrackImporterUsed(SelectedImporter.ImporterName);
            try
            {
                IsBusy = true;
                await Task.Run(() => { fileDetails = SelectedImporter.ImportData(); });
            }
            catch (ImportException ex)
            {                
                // An ImportException may carry the offending line number, which is then added to
                // both the log entry and the user message.
                if (ex.LineNumber != null)
                {
                    Logger.Log(Severity.Warning, "Error in importer on line " + ex.LineNumber.Value.ToString() + " '" + SelectedImporter.ImporterName + "' --- " + ex.Message, ex);
                    Messenger.Send(new NotificationMessage<string>("There was an error during the import on line " + ex.LineNumber.Value.ToString() + ": " + ex.Message, Messages.Error));
                }
                else
                {
                    Logger.Log(Severity.Warning, "Error in importer '" + SelectedImporter.ImporterName + "' --- " + ex.Message, ex);
                    Messenger.Send(new NotificationMessage<string>("There was an error during the import: " + ex.Message, Messages.Error));
                }
            }
			catch (Exception ex)
			{
				Logger.Log(Severity.Error, "Unexpected error in importer '" + SelectedImporter.ImporterName + "' --- " + ex.Message, ex);
				Messenger.Send(new NotificationMessage<string>("An unexpected error occurred during the import: " + ex.Message, Messages.Error));
            }
            finally
            {
                IsBusy = false;
            }
            
            // Only a non-null result is broadcast with the ImportData message and closes the
            // window; on failure the window stays open for another attempt.
            if (fileDetails != null)
            {
                Messenger.Send(new NotificationMessage<LogFileDetails>(fileDetails, Messages.ImportData));
                Close();
            }
        }

        

        /// <summary>
        /// Classifies a file by its first trimmed line only. A missing file, an empty file or any
        /// exception gives Unknown.
        /// </summary>
        private static FileType DetermineLegacyDataFileType(string strThisFile)
        {
            try
            {
                if (!File.Exists(strThisFile))
                    return FileType.Unknown;

                // FileShare.None opens the file exclusively, so a file held open elsewhere throws
                // here and is reported by the catch below.
                using (FileStream fs = new FileStream(strThisFile, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line = sr.ReadLine()?.Trim();
                        if (line == null)
                            return FileType.Unknown;
                        // Releases the file once the single line is read; the using blocks dispose
                        // the reader and stream again afterwards.
                        sr.Close();
                        fs.Close();

                        // The case-sensitive PDR-1500 test must run before the lower-cased "pdr"
                        // test. "PDR-1500" also contains "pdr" once lower-cased, so with the order
                        // reversed it would be classed as PDR1000.
                        if (line.StartsWith(">") && line.Contains("PDR-1500"))
                            return FileType.PDR1500;
                        else if (line.StartsWith("TrakPro") && line.Contains("ASCII Data File"))
                            return FileType.AM510;
                        else
                        {
                            line = line.ToLower();
                            if (line.Contains("pdr"))
                                return FileType.PDR1000;
                            else if (line.StartsWith("1,"))
                            {
                                // we probably have a datafile (not a header)
                                string[] valSplit = line.Split(',');
                                // Exactly four comma-separated fields count as a bare data row:
                                // "1,2,3,4" gives DataOnly, while "1,2,3,4,5" gives Unknown.
                                if (valSplit.Length == 4)
                                    return FileType.DataOnly;
                                else return FileType.Unknown;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown to the user, and the method then falls through to Unknown.
                System.Windows.MessageBox.Show($"{ex}");
            }
            return FileType.Unknown;
        }
    }
}
