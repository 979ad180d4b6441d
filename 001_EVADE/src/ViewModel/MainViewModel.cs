/*
 * Coordinates the main window: it holds the open project, keeps one window view model per channel
 * in WindowViewModels, and points the ribbon commands at whichever window is active. Channels
 * reach WindowViewModels in two ways: Channels_CollectionChanged handles single edits, and
 * ResetChannelViewModels rebuilds the whole list after a load or new project, after which
 * LoadStaticWindows must add the project editor and playback windows back. Loading, saving,
 * packaging and unpacking are each split between a messenger request (AskSave, SelectFile,
 * CreateFile, CreatePackage, SelectDirectory) and the callback that carries on the work. IsDirty
 * is set by the ProjectIsDirty message and cleared by a successful save, a load or a new project.
 * SetBusy and ClearBusy bracket the long file operations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Timers;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;
using EVADE.Services;

namespace EVADE.ViewModel
{
    /// <summary>
    /// ViewModel for the Main Window (MainWindow.xaml).  This manages the children windows and the current project.
    /// </summary>
    public class MainViewModel : EvadeObservableRecipient
    {
        #region Fields

        /// <summary>
        /// Typed as object; ActiveWindow uses its runtime type to decide which ribbon commands are
        /// wired to real handlers.
        /// </summary>
        private object _activeWindow;
        private Channel _currentChannel;
        /// <summary>
        /// The constructor assigns this field directly, which subscribes to channel changes without
        /// sending CurrentProjectChanged or raising property notifications during construction.
        /// </summary>
        private Project _currentProject;
        private bool _isDirty;

        private RelayCommand _openChannelOptionsCommand;

        private RelayCommand _generateBookmarksCommand;

        private RelayCommand _focusNextWindowCommand;

        private RelayCommand _addAnalysisCommand;

        private bool _ribbonMinimized;
        /// <summary>
        /// Created lazily by the WindowViewModels getter, so reads never see null even before
        /// anything is assigned.
        /// </summary>
        private ObservableCollection<WindowViewModel> _windowViewModels;

        private RelayCommand _zoomInCommand;

        private RelayCommand _zoomOutCommand;

        private RelayCommand _zoomFitCommand;

        private ObservableCollection<RecentProject> _recentProjects;

        private RecentProject _selectedRecentProject;
        private string _currentProjectFileName;
        /// <summary>
        /// Holds help processes that closeHelpProcesses kills on exit if they are still running.
        /// </summary>
        private readonly List<Process> _helpProcesses = new();
        // We need to pass a form as a hack so the help stays with EVADE windows
        private System.Windows.Forms.Form _dummyFormForHelp = new();
        #endregion
        #region properties

        /// <summary>
        /// Shows the project's file name without its folder, so "C:\work\site.dcf2" gives
        /// "site.dcf2 - EVADE".
        /// </summary>
        public string Title
        {
            get
            {
                if (!string.IsNullOrEmpty(CurrentProjectFileName))
                {
                    try
                    {
                        return Path.GetFileName(CurrentProjectFileName) + " - EVADE";
                    }
                    catch (Exception)
                    {
                        // Path.GetFileName can throw on a malformed path, so the title falls back
                        // to the bare application name instead of breaking the binding.
                        return "EVADE";
                    }

                }

                // Used while the file name is empty: for a new project, and after loading a .dcf
                // file, which clears the name.
                return "New Project - EVADE";
            }
        }

        /// <summary>
        /// Resolved from the Ioc container on every access; nothing is cached here.
        /// </summary>
        public IRecentProjects RecentProjectsService => Ioc.Default.GetService<IRecentProjects>();

        public RecentProject SelectedRecentProject
        {
            get => _selectedRecentProject;
            set
            {
                _selectedRecentProject = value;
                OnPropertyChanged(nameof(SelectedRecentProject));
            }
        }

        public ObservableCollection<RecentProject> RecentProjects
        {
            get => _recentProjects;
            set
            {
                _recentProjects = value;
                OnPropertyChanged(nameof(RecentProjects));
            }
        }

        /// <summary>
        /// The setter swaps every ribbon command to match the type of the new active window and
        /// raises a change for each one, so buttons bound to these properties rebind and re-query
        /// CanExecute.
        /// </summary>
        public object ActiveWindow
        {
            get => _activeWindow;
            set
            {
                _activeWindow = value;
                if (_activeWindow == null)
                {
                    // With no active window, every command becomes a no-op whose CanExecute
                    // returns false, which greys out the bound ribbon buttons.
                    ZoomInCommand = new RelayCommand(() => { }, () => false);
                    ZoomOutCommand = new RelayCommand(() => { }, () => false);
                    ZoomFitCommand = new RelayCommand(() => { }, () => false);

                    OpenChannelOptionsCommand = new RelayCommand(() => { }, () => false);

                    GenerateBookmarksCommand = new RelayCommand(() => { }, () => false);

                    AddAnalysisCommand = new RelayCommand(() => { }, () => false);
                }
                else if (_activeWindow is DerivedChannelViewModel)
                {
                    // Derived channel windows are checked before plain log channels and are used
                    // here through LogChannelViewModel, but AddAnalysis stays disabled for them.
                    // Moving this branch below the LogChannelViewModel branch would enable
                    // AddAnalysis for derived channels.
                    ZoomInCommand = ((LogChannelViewModel)_activeWindow).IncreaseXZoomCommand;
                    ZoomOutCommand = ((LogChannelViewModel)_activeWindow).DecreaseXZoomCommand;
                    ZoomFitCommand = ((LogChannelViewModel)_activeWindow).ZoomFitCommand;

                    OpenChannelOptionsCommand = ((LogChannelViewModel)_activeWindow).OpenOptionsCommand;

                    GenerateBookmarksCommand = ((LogChannelViewModel)_activeWindow).OpenBookmarkGeneration;

                    // No analyzing derived channel YET!
                    AddAnalysisCommand = new RelayCommand(() => { }, () => false);
                }
                else if (_activeWindow is LogChannelViewModel)
                {
                    // A log channel window supplies all six commands: zoom, options, bookmark
                    // generation and adding an analysis.
                    ZoomInCommand = ((LogChannelViewModel)_activeWindow).IncreaseXZoomCommand;
                    ZoomOutCommand = ((LogChannelViewModel)_activeWindow).DecreaseXZoomCommand;
                    ZoomFitCommand = ((LogChannelViewModel)_activeWindow).ZoomFitCommand;

                    OpenChannelOptionsCommand = ((LogChannelViewModel)_activeWindow).OpenOptionsCommand;

                    GenerateBookmarksCommand = ((LogChannelViewModel)_activeWindow).OpenBookmarkGeneration;

                    AddAnalysisCommand = ((LogChannelViewModel)_activeWindow).OpenAddAnalysis;
                }
                else if (_activeWindow is ProjectEditorViewModel)
                {
                    // The project editor exposes its zoom commands under its own names; the
                    // channel-only commands stay disabled.
                    ZoomInCommand = ((ProjectEditorViewModel)_activeWindow).ZoomIncreaseCommand;
                    ZoomOutCommand = ((ProjectEditorViewModel)_activeWindow).ZoomDecreaseCommand;
                    ZoomFitCommand = ((ProjectEditorViewModel)_activeWindow).ZoomFitCommand;

                    OpenChannelOptionsCommand = new RelayCommand(() => { }, () => false);

                    GenerateBookmarksCommand = new RelayCommand(() => { }, () => false);

                    AddAnalysisCommand = new RelayCommand(() => { }, () => false);
                }
                else if (_activeWindow is LogChannelAnalysisViewModel)
                {
                    // An analysis window has no zoom or options of its own, but it borrows
                    // bookmark generation and add-analysis from the log channel view model it was
                    // built from.
                    ZoomInCommand = new RelayCommand(() => { }, () => false);
                    ZoomOutCommand = new RelayCommand(() => { }, () => false);
                    ZoomFitCommand = new RelayCommand(() => { }, () => false);

                    OpenChannelOptionsCommand = new RelayCommand(() => { }, () => false);

                    GenerateBookmarksCommand = ((LogChannelAnalysisViewModel)_activeWindow).LogChannelViewModel.OpenBookmarkGeneration;

                    AddAnalysisCommand = ((LogChannelAnalysisViewModel)_activeWindow).LogChannelViewModel.OpenAddAnalysis;
                }
                else if (_activeWindow is VideoChannelViewModel)
                {
                    // Video windows offer only channel options; zoom, bookmarks and analysis are
                    // disabled.
                    ZoomInCommand = new RelayCommand(() => { }, () => false);
                    ZoomOutCommand = new RelayCommand(() => { }, () => false);
                    ZoomFitCommand = new RelayCommand(() => { }, () => false);

                    OpenChannelOptionsCommand = ((VideoChannelViewModel)_activeWindow).OpenOptionsCommand;

                    GenerateBookmarksCommand = new RelayCommand(() => { }, () => false);

                    AddAnalysisCommand = new RelayCommand(() => { }, () => false);
                }
                else
                {
                    // Any other window type gets the same all-disabled set as the null case.
                    ZoomInCommand = new RelayCommand(() => { }, () => false);
                    ZoomOutCommand = new RelayCommand(() => { }, () => false);
                    ZoomFitCommand = new RelayCommand(() => { }, () => false);

                    OpenChannelOptionsCommand = new RelayCommand(() => { }, () => false);

                    GenerateBookmarksCommand = new RelayCommand(() => { }, () => false);

                    AddAnalysisCommand = new RelayCommand(() => { }, () => false);
                }

                // Raised after the command swap; each command setter has already sent its own
                // notification.
                OnPropertyChanged(nameof(ActiveWindow));
            }
        }

        /// <summary>
        /// True as soon as the project has one VideoChannel. It is raised again on every channel
        /// add or remove and whenever the project is replaced.
        /// </summary>
        public bool AudioSourcesExist => CurrentProject.Channels.OfType<VideoChannel>().Any();

        /// <summary>
        /// Gets the current state of the application.
        /// </summary>
        /// <value>
        /// A message that explains what the application is currently doing.
        /// </value>
        public string BusyMessage { get; private set; }

        public Channel CurrentChannel
        {
            get => _currentChannel;
            set
            {
                _currentChannel = value;
                OnPropertyChanged(nameof(CurrentChannel));
            }
        }

        /// <summary>
        /// Gets or sets the current project.
        /// </summary>
        /// <value>
        /// The current project.
        /// </value>
        public Project CurrentProject
        {
            set
            {
                // A new handler is attached to each assigned project's Channels, so later adds and
                // removes keep WindowViewModels in step with that project.
                _currentProject = value;
                CurrentProject.Channels.CollectionChanged += Channels_CollectionChanged;
                OnPropertyChanged(nameof(CurrentProject));
                // CanEditChannels and AudioSourcesExist are computed from the project, so they
                // must be refreshed when it changes.
                OnPropertyChanged(nameof(CanEditChannels));
                OnPropertyChanged(nameof(AudioSourcesExist));

                // Sent after the property notifications, so listeners see the new project already
                // in place.
                Messenger.Send(Messages.CurrentProjectChanged);
            }
            get => _currentProject;
        }

        public string CurrentProjectFileName
        {
            get => _currentProjectFileName;
            set
            {
                _currentProjectFileName = value;
                OnPropertyChanged(nameof(CurrentProjectFileName));
                // Title is derived from the file name, so it has to be refreshed with it.
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy { get; private set; }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                // Set by the ProjectIsDirty message; Exit, NewProject and SelectProject check it
                // to decide whether to ask about saving.
                _isDirty = value;
                OnPropertyChanged(nameof(IsDirty));
            }
        }

        public bool CanEditChannels
        {
            get
            {
                // Returns false when there is no project or no channel collection, and otherwise
                // whether at least one channel exists.
                if (CurrentProject == null || CurrentProject.Channels == null)
                {
                    return false;
                }

                return CurrentProject.Channels.Any();

            }
        }

        /// <summary>
        /// Gets the playback view model.
        /// </summary>
        /// <value>
        /// The playback view model.
        /// </value>
        public PlaybackViewModel PlaybackViewModel => Ioc.Default.GetService<PlaybackViewModel>();

        /// <summary>
        /// Returns the path to directory where log files will be stored.
        /// </summary>
        /// <value>
        /// The log path.
        /// </value>
        public string LogPath
        {
            get
            {

                // Resolves to EVADE\Logs under the roaming application data folder, and tries to
                // create it on each read where it does not exist yet.
                var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVADE", "Logs");
                if (!Directory.Exists(logPath))
                {
                    try
                    {
                        Directory.CreateDirectory(logPath);
                    }
                    catch (Exception ex)
                    {
                        // On failure the getter returns null after sending a warning, so callers
                        // must handle a null path.
                        logPath = null;
                        Messenger.Send(new NotificationMessage<string>("Warning: The directory for logs does not exist and could not be created. " + ex.Message, Messages.Error));
                    }
                }


                return logPath;
            }
        }

        private string _userId;

        /// <summary>
        /// Gets the anonymous user id.
        /// </summary>
        /// <value>
        /// The user id which is read from the roaming directory.
        /// </value>
        public string UserId
        {
            get
            {

                // The id is cached after the first successful read; a null or empty value sends
                // the next access back to the file.
                if (!string.IsNullOrEmpty(_userId))
                {
                    return _userId;
                }

                // The id file sits in the EVADE folder under roaming application data.
                var iidFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVADE/userId.txt");
                if (!File.Exists(iidFileName))
                {
                    try
                    {
                        // On first use the file is written with a single line holding a new GUID,
                        // which becomes the user id.
                        using var f = File.CreateText(iidFileName);
                        f.WriteLine(Guid.NewGuid());
                    }
                    catch (Exception ex)
                    {
                        Messenger.Send(new NotificationMessage<string>("Warning: The file for the user id does not exist and could not be created. " + ex.Message, Messages.Error));
                    }
                }

                string res = null;
                // Test reading the file.
                try
                {
                    // Open the file to read from.
                    using StreamReader sr = File.OpenText(iidFileName);
                    // Only the first line is read, which is the GUID written above.
                    res = sr.ReadLine();
                }
                catch (Exception ex)
                {
                    Messenger.Send(new NotificationMessage<string>("Warning: The user id could not be obtained.  " + ex.Message, Messages.Error));
                }




                // If the read failed, res is null, so this caches nothing and the next access
                // tries the file again.
                _userId = res;
                return _userId;
            }
        }

        /// <summary>
        /// A new GUID is made per view model instance; Exit passes it to Metrics.EndSession.
        /// </summary>
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets the project editor view model.
        /// </summary>
        /// <value>
        /// The project editor view model.
        /// </value>
        public ProjectEditorViewModel ProjectEditorViewModel => Ioc.Default.GetService<ProjectEditorViewModel>();

        public bool RibbonMinimized
        {
            get => _ribbonMinimized;
            set
            {
                _ribbonMinimized = value;
                OnPropertyChanged(nameof(RibbonMinimized));
            }
        }

        public ObservableCollection<WindowViewModel> WindowViewModels
        {
            get
            {
                if (_windowViewModels == null)
                {
                    _windowViewModels = new ObservableCollection<WindowViewModel>();
                }
                return _windowViewModels;
            }
            set
            {
                _windowViewModels = value;
                OnPropertyChanged(nameof(WindowViewModels));
            }
        }

        public IProjectManager ProjectManager => Ioc.Default.GetService<IProjectManager>();


        #endregion

        #region Commands

        public RelayCommand OpenHelpCommand { get; set; }
        public RelayCommand<string> OpenContextualHelpCommand { get; set; }
        public RelayCommand ExitCommand { get; set; }

        public RelayCommand NewProjectCommand { get; set; }

        /// <summary>
        /// Replaced by ActiveWindow whenever focus moves, so the setter raises a change to rebind
        /// the ribbon button.
        /// </summary>
        public RelayCommand OpenChannelOptionsCommand
        {
            get => _openChannelOptionsCommand;
            set
            {
                _openChannelOptionsCommand = value;
                OnPropertyChanged(nameof(OpenChannelOptionsCommand));
            }
        }

        public RelayCommand GenerateBookmarksCommand
        {
            get => _generateBookmarksCommand;
            set
            {
                _generateBookmarksCommand = value;
                OnPropertyChanged(nameof(GenerateBookmarksCommand));
            }
        }

        public RelayCommand AddAnalysisCommand
        {
            get => _addAnalysisCommand;
            set
            {
                _addAnalysisCommand = value;
                OnPropertyChanged(nameof(AddAnalysisCommand));
            }
        }

        public RelayCommand OpenProjectCommand { get; set; }
        public RelayCommand OpenRecentProjectCommand { get; set; }
        public RelayCommand PackageProjectCommand { get; set; }
        public RelayCommand SaveProjectAsCommand { get; set; }

        public RelayCommand SaveProjectCommand { get; set; }
        public RelayCommand ShowAllWindowsCommand { get; set; }
        public RelayCommand ToggleRibbonCommand { get; set; }

        public RelayCommand ZoomInCommand
        {
            get => _zoomInCommand;
            set
            {
                _zoomInCommand = value;
                OnPropertyChanged(nameof(ZoomInCommand));
            }
        }

        /// <summary>
        /// Gets or sets the zoom out command.
        /// </summary>
        /// <value>
        /// The zoom out command.
        /// </value>
        public RelayCommand ZoomOutCommand
        {
            get => _zoomOutCommand;
            set
            {
                _zoomOutCommand = value;
                OnPropertyChanged(nameof(ZoomOutCommand));
            }
        }

        public RelayCommand ZoomFitCommand
        {
            get => _zoomFitCommand;
            set
            {
                _zoomFitCommand = value;
                OnPropertyChanged(nameof(ZoomFitCommand));
            }
        }

        public RelayCommand ScreenshotCommand { get; set; }

        public RelayCommand FocusNextWindowCommand
        {
            get => _focusNextWindowCommand;
            set
            {
                _focusNextWindowCommand = value;
                OnPropertyChanged(nameof(FocusNextWindowCommand));
            }
        }

        public RelayCommand GoBackwardCommand { get; set; }
        public RelayCommand GoForwardCommand { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel()
        {
            // Each run gets its own session id, which is later used to end the metrics session.
            SessionId = Guid.NewGuid();

            // The fresh project has no channels, so at startup WindowViewModels holds only the
            // static windows.
            _currentProject = new Project();

            _currentProject.Channels.CollectionChanged += Channels_CollectionChanged;

            // The project editor and playback windows are added before any channel window, so they
            // sit at the front of the list.
            LoadStaticWindows();

            SaveProjectCommand = new RelayCommand(() =>
            {
                SaveProject();

            });

            SaveProjectAsCommand = new RelayCommand(SaveProjectAs);

            OpenProjectCommand = new RelayCommand(() =>
            {
                SelectProject();

            });
            // Shares SelectProject with OpenProjectCommand; the two differ only in whether
            // SelectedRecentProject was set beforehand.
            OpenRecentProjectCommand = new RelayCommand(SelectProject);

            PackageProjectCommand = new RelayCommand(PackageProject);

            NewProjectCommand = new RelayCommand(NewProject);

            ExitCommand = new RelayCommand(Exit);

            ShowAllWindowsCommand = new RelayCommand(ShowAll);

            ToggleRibbonCommand = new RelayCommand(() =>
            {
                RibbonMinimized = !RibbonMinimized;
            });

            OpenHelpCommand = new RelayCommand(OpenHelp);
            OpenContextualHelpCommand = new RelayCommand<string>(OpenContextualHelp);
            FocusNextWindowCommand = new RelayCommand(FocusNextWindow);

            GoBackwardCommand = new RelayCommand(() =>
            {
                Messenger.Send(Messages.GoBackwards);
            });

            GoForwardCommand = new RelayCommand(() =>
            {
                Messenger.Send(Messages.GoForward);
            });

            ScreenshotCommand = new RelayCommand(() =>
            {
                Messenger.Send(Messages.Screenshot);
            });

            // All context commands start disabled, because no window is active until ActiveWindow
            // is first set.
            ZoomInCommand = new RelayCommand(() =>
            {

            }, () => false);

            ZoomOutCommand = new RelayCommand(() =>
            {

            }, () => false);

            ZoomFitCommand = new RelayCommand(() =>
            {

            }, () => false);

            OpenChannelOptionsCommand = new RelayCommand(() => { }, () => false);

            GenerateBookmarksCommand = new RelayCommand(() => { }, () => false);

            AddAnalysisCommand = new RelayCommand(() => { }, () => false);

            // Load the most recent projects
            RecentProjects = new ObservableCollection<RecentProject>();
            // Fills RecentProjects from the service.
            UpdateRecentProjects();

            // Each handler below checks the message's Notification string and ignores kinds it
            // does not handle.
            Messenger.Register<MainViewModel, NotificationMessage<Channel>>(this, (r, m) => r.HandleChannelMessages(m));
            Messenger.Register<MainViewModel, string>(this, (r, m) => r.HandleMessage(m));
            Messenger.Register<MainViewModel, NotificationMessage<Analysis>>(this, (r, m) => r.HandleMessage(m));
        }

        /// <summary>
        /// Opens the help file at the topic whose id is section, using HelpNavigator.TopicId.
        /// </summary>
        private void OpenContextualHelp(string section)
        {
            _dummyFormForHelp.TopLevel = false;
            System.Windows.Forms.Help.ShowHelp(_dummyFormForHelp,
                "EVADE2_0.chm",
                System.Windows.Forms.HelpNavigator.TopicId,
                section);


        }

        /// <summary>
        /// Opens the help file at its default page, with the dummy form as the owner.
        /// </summary>
        private void OpenHelp()
        {
            _dummyFormForHelp.TopLevel = false;


            System.Windows.Forms.Help.ShowHelp(_dummyFormForHelp,
                "EVADE2_0.chm");

        }
        #endregion

        private void FocusNextWindow()
        {
            // IndexOf gives -1 when the active window is not in the list, so focus then moves to
            // index 0. With three windows and the active one at index 2, the index becomes 3,
            // which exceeds Count - 1 = 2, so it wraps to 0.
            var activeIndex = WindowViewModels.IndexOf((WindowViewModel)ActiveWindow) + 1;

            if (activeIndex > WindowViewModels.Count() - 1)
            {
                activeIndex = 0;
            }

            ActiveWindow = WindowViewModels.ElementAt(activeIndex);
        }

        public DateTime? getAcquisitionDate()
        {
            DateTime? res = null;




            var iidFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVADE/userId.txt");


            try
            {

                FileInfo fileInfo = new FileInfo(iidFileName);
            }
            catch (Exception ex)
            {
                Messenger.Send(new NotificationMessage<string>("Warning: The acquisition date could not be obtained.  " + ex.Message, Messages.Error));
            }

            return res;
        }

        /// <summary>
        /// Exits this instance.
        /// </summary>
        public void Exit()
        {
            // With unsaved changes, the exit continues only from the AskSave callback: Cancel
            // stops it, Save saves first, and any other answer exits without saving.
            if (IsDirty)
            {
                Messenger.Send(new NotificationMessageWithCallback(Messages.AskSave, new Action<ConfirmSaveResult>(result =>
                {
                    if (result == ConfirmSaveResult.Cancel)
                    {
                        return;
                    }

                    if (result == ConfirmSaveResult.Save)
                    {
                        SaveProject();
                        // If IsDirty is still set after SaveProject, for example because the Save
                        // As prompt returned no file name, the exit is dropped.
                        if (IsDirty)
                        {
                            return;
                        }
                    }

                    Metrics.EndSession(SessionId.ToString());
                    closeHelpProcesses();
                    Messenger.Send(Messages.Exit);
                })));

                return;
            }
            // Same ending as the callback: close the metrics session, kill the help processes,
            // then broadcast Exit.
            Metrics.EndSession(SessionId.ToString());
            closeHelpProcesses();
            Messenger.Send(Messages.Exit);
        }
        /// <summary>
        /// Kills each listed help process that has not exited on its own.
        /// </summary>
        void closeHelpProcesses()
        {
            //close help processes
            if (_helpProcesses.Any())
            {
                foreach (var helpProcess in _helpProcesses)
                {
                    if (!helpProcess.HasExited)
                    {
                        helpProcess.Kill();
                    }
                }

            }
        }

        /// <summary>
        /// Loads the project asynchronously.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public async void LoadProjectAsync(string fileName)
        {
            // The busy indicator is set before the file name is checked.
            SetBusy("Loading project...");
            Metrics.TrackProjectOpened();

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Playback is paused and rewound before the project is replaced, so it does not keep
            // running against channels that are about to go away.
            PlaybackViewModel.Pause();
            PlaybackViewModel.ElapsedTime = TimeSpan.Zero;

            // Deserialize project.
            var failed = false;
            try
            {
                // Assigning through CurrentProject subscribes to the new project's channels and
                // sends CurrentProjectChanged.
                CurrentProject = await ProjectManager.LoadAsync(fileName);
                // The playback position is restored from the elapsed time saved in the project.
                PlaybackViewModel.ElapsedTime = CurrentProject.ElapsedTime;
            }
            catch (IOException ioe)
            {
                failed = true;
                Messenger.Send(new NotificationMessage<string>("There was a problem reading the project file: " +
                            ioe.Message, Messages.Error));
            }
            catch (Exception)
            {
                // Any error other than an IOException is reported as a corrupt or invalid file
                // rather than as a read problem.
                failed = true;
                Messenger.Send(new NotificationMessage<string>("The selected project file is corrupt or invalid.", Messages.Error));
            }

            if (failed)
            {
                ClearBusy();
                return;
            }


            // Flags video segments whose files are missing before any windows are built for them.
            ValidateProject(CurrentProject);

            // Add the new project to the recent projects list
            RecentProjectsService.AddToRecentProjects(new RecentProject
            {
                Location = fileName,
                LastOpened = DateTime.Now
            });

            // Refresh the recent projects list
            UpdateRecentProjects();

            // For a name ending in .dcf the file name is cleared, so the title reads as a new
            // project and the next Save goes through Save As; any other name becomes the save
            // target.
            if (!fileName.EndsWith(".dcf"))
            {
                CurrentProjectFileName = fileName;
            }
            else
            {
                CurrentProjectFileName = "";
            }

            // Rebuilds every channel window; this also removes the static windows, which is why
            // LoadStaticWindows follows.
            ResetChannelViewModels();

            //Project editor will get recreated so we have to recreate it too
            LoadStaticWindows();

            // A stored layout is applied only after the windows it refers to exist.
            if (!string.IsNullOrEmpty(CurrentProject.Layout))
            {
                Messenger.Send(Messages.LoadLayout);
            }

            // Cleared after the rebuild, so a ProjectIsDirty message sent while the windows were
            // being recreated does not leave the fresh load marked as changed.
            IsDirty = false;
            ClearBusy();
        }

        /// <summary>
        /// Loads the static windows th.
        /// </summary>
        public void LoadStaticWindows()
        {
            // Appends to the list and does not check for existing entries, so it is called after
            // ResetChannelViewModels has emptied the list.
            WindowViewModels.Add(Ioc.Default.GetService<ProjectEditorViewModel>());
            WindowViewModels.Add(Ioc.Default.GetService<PlaybackViewModel>());
        }

        /// <summary>
        /// News the project.
        /// </summary>
        public void NewProject()
        {
            // Follows the same AskSave pattern as Exit: Cancel aborts, and a Save that leaves
            // IsDirty set also aborts.
            if (IsDirty)
            {
                Messenger.Send(new NotificationMessageWithCallback(Messages.AskSave, new Action<ConfirmSaveResult>(result =>
                {
                    if (result == ConfirmSaveResult.Cancel)
                    {
                        return;
                    }

                    if (result == ConfirmSaveResult.Save)
                    {
                        SaveProject();
                        if (IsDirty)
                        {
                            return;
                        }
                    }

                    LoadEmptyProject();
                })));

                return;
            }

            LoadEmptyProject();
        }

        /// <summary>
        /// Resets the channel viewmodels in case a log channel or video channel was updated.
        /// </summary>
        public void ResetChannelViewModels()
        {
            // Iterates over a copy, because removing items from the live ObservableCollection
            // while enumerating it would throw. Every window is dropped, including the editor and
            // playback windows, and each removed window is marked inactive.
            foreach (var windowViewModel in WindowViewModels.ToList())
            {
                WindowViewModels.Remove(windowViewModel);
                windowViewModel.IsActive = false;
            }


            // The layout is reset before the new windows are added, so old dock positions are not
            // applied to them.
            Messenger.Send(Messages.ResetLayout);


            foreach (var channel in CurrentProject.Channels)
            {
                // A video channel gets a single window, titled with the channel name.
                if (channel is VideoChannel)
                {
                    var vm = new VideoChannelViewModel
                    {
                        Channel = channel,
                        Title = channel.ChannelName
                    };

                    WindowViewModels.Add(vm);
                }
                else if (channel is LogChannel)
                {
                    // A log channel gets two windows: the channel view and an analysis view built
                    // on top of it.
                    var vm = new LogChannelViewModel
                    {
                        Channel = channel,
                        Title = channel.ChannelName
                    };

                    WindowViewModels.Add(vm);

                    // The analysis window's title is the channel title plus a suffix, so a channel
                    // named "Flow" gives "Flow - Analysis".
                    var analysisVm = new LogChannelAnalysisViewModel(vm)
                    {
                        Title = vm.Title + " - Analysis"
                    };
                    WindowViewModels.Add(analysisVm);

                    foreach (var analysis in ((LogChannel)channel).Analyses)
                    {
                        // Only analyses whose Value is a sequence of DataPoint become derived
                        // channel windows.
                        if (analysis.Value is IEnumerable<DataPoint>)
                        {
                            // CurrentChannel has to be set before the send, because the
                            // DerivedAnalysisAdded handler in this class uses it to find the
                            // parent LogChannelViewModel just added above.
                            CurrentChannel = channel;
                            Messenger.Send(new NotificationMessage<Analysis>(analysis, Messages.DerivedAnalysisAdded));
                        }
                    }


                }
            }

            // Forces a collection after dropping every window view model, to release large channel
            // data held by the old views.
            GC.Collect();
        }

        /// <summary>
        /// Saves the project.
        /// </summary>
        public void SaveProject()
        {
            //in the event that we don't know the file name, use save as
            if (string.IsNullOrEmpty(CurrentProjectFileName))
            {
                // With no file name, saving is handed to SaveProjectAs, whose callback sets the
                // name and calls SaveProject again; a first save is counted as a project creation.
                Metrics.TrackProjectCreated();
                SaveProjectAs();
                return;
            }

            // The layout is requested first, so that the callback can write CurrentProject.Layout
            // before the project is serialized.
            SaveLayout();
            ProjectManager.Save(CurrentProjectFileName, CurrentProject);

            // IsDirty is cleared only after ProjectManager.Save returns; if Save throws, the
            // project stays marked as changed.
            IsDirty = false;

            // Add the project that was just saved to the recent projects
            RecentProjectsService.AddToRecentProjects(new RecentProject
            {
                Location = CurrentProjectFileName,
                LastOpened = DateTime.Now
            });
            UpdateRecentProjects();
        }

        public void SaveProjectAs()
        {
            // Asks for a target file through CreateFile; an empty name means the prompt was
            // cancelled, and nothing changes.
            Messenger.Send(new NotificationMessageWithCallback(Messages.CreateFile,
                new Action<string>(fileName =>
                {
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return;
                    }

                    CurrentProjectFileName = fileName;
                    SaveProject();
                })));
        }

        protected void ClearBusy()
        {
            // IsBusy and BusyMessage have private setters with no notification of their own, so
            // both changes are announced here.
            IsBusy = false;
            BusyMessage = null;
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(BusyMessage));
        }

        protected void HandleChannelMessages(NotificationMessage<Channel> message)
        {
            // Adding to Channels fires Channels_CollectionChanged, which creates the channel's
            // windows; the editor then gets a segment for the same channel.
            if (message.Notification == Messages.AddChannel)
            {
                CurrentProject.Channels.Add(message.Content);

                 ProjectEditorViewModel.AddSegment(message.Content);
            }
        }

        /// <summary>
        /// Detects if the file is a packaged project and calles the respective action for it.
        /// </summary>
        /// <param name="fileName"></param>
        public void LoadOrUnpackProject(string fileName)
        {
            // A missing file is also removed from the recent list, so a stale entry does not stay
            // selectable.
            if (!File.Exists(fileName))
            {
                RecentProjectsService.RemoveFromRecentProjects(fileName);

                // Refresh the recent projects list
                UpdateRecentProjects();

                Messenger.Send(new NotificationMessage<string>("The file " + fileName + " does not exist.", Messages.Error));
                return;
            }

            // Try to extract the project first if it's a dcfx
            try
            {
                // The extension is lowercased first, so both "Site.DCFX" and "site.dcfx" take the
                // unpack path; any other extension is loaded directly.
                if (Path.GetExtension(fileName).ToLower() == ".dcfx")
                {
                    Messenger.Send(Messages.NotifyUnpack);

                    LoadPackagedProject(fileName);
                }
                else
                {
                    LoadProjectAsync(fileName);
                }
            }

            catch (Exception ex)
            {
                Messenger.Send(new NotificationMessage<string>("There was a problem loading the project file: " + ex.Message, Messages.Error));
            }
        }

        protected void UpdateRecentProjects()
        {
            try
            {
                // The existing collection is cleared and refilled rather than replaced, so
                // bindings to RecentProjects keep the same instance.
                RecentProjects.Clear();

                foreach (var p in RecentProjectsService.GetRecentProjects())
                {
                    RecentProjects.Add(p);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged but not shown to the user, and the list keeps whatever was
                // added before the error.
                Logger.Log(Severity.Error, "Unable to load recent projects list: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Selects the project.
        /// </summary>
        protected void SelectProject()
        {
            // Follows the same AskSave flow as Exit and NewProject, but also clears
            // SelectedRecentProject on each abort so no recent entry stays selected.
            if (IsDirty)
            {

                Messenger.Send(new NotificationMessageWithCallback(Messages.AskSave, new Action<ConfirmSaveResult>(result =>
                {
                    if (result == ConfirmSaveResult.Cancel)
                    {
                        SelectedRecentProject = null;
                        return;
                    }

                    if (result == ConfirmSaveResult.Save)
                    {
                        SaveProject();

                        if (IsDirty)
                        {
                            SelectedRecentProject = null;
                            return;
                        }
                    }

                    // With no recent entry chosen, the user is asked for a file, and the
                    // SelectFile callback loads it through LoadOrUnpackProject.
                    if (SelectedRecentProject == null)
                    {
                        Messenger.Send(new NotificationMessageWithCallback(Messages.SelectFile,
                            new Action<string>(LoadOrUnpackProject)));
                        return;
                    }

                    // A chosen recent entry is loaded from its stored location, and the selection
                    // is cleared afterwards.
                    LoadOrUnpackProject(SelectedRecentProject.Location);
                    SelectedRecentProject = null;

                })));



                return;
            }

            if (SelectedRecentProject == null)
            {
                Messenger.Send(new NotificationMessageWithCallback(Messages.SelectFile,
                    new Action<string>(LoadOrUnpackProject)));
                return;
            }

            LoadOrUnpackProject(SelectedRecentProject.Location);
            SelectedRecentProject = null;
        }

        protected void SetBusy(string busyMessage)
        {
            // Sets the flag and message and raises both property changes.
            IsBusy = true;
            BusyMessage = busyMessage;
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(BusyMessage));
        }

        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each added channel gets windows of the same kinds ResetChannelViewModels creates; a
            // log channel gets a channel window plus an analysis window built on it.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    Channel c = (Channel)item;

                    if (c is VideoChannel)
                    {
                        var vm = new VideoChannelViewModel
                        {
                            Title = c.ChannelName,
                            Channel = c
                        };
                        WindowViewModels.Add(vm);
                    }
                    else if (c is LogChannel)
                    {
                        var vm = new LogChannelViewModel
                        {
                            Channel = c,
                            Title = c.ChannelName
                        };
                        WindowViewModels.Add(vm);

                        var analysisVm = new LogChannelAnalysisViewModel(vm);
                        WindowViewModels.Add(analysisVm);
                    }
                }

            }

            // Each removed channel takes its window with it, and for a log channel also the
            // analysis window built on that view model.
            if (e.OldItems != null)
            {
                foreach (var removedItem in e.OldItems)
                {
                    // The window is matched by reference to its Channel; First throws if no
                    // channel window matches.
                    var vm = _windowViewModels.OfType<ChannelViewModel>().First(q => q.Channel == (Channel)removedItem);

                    if (vm != null)
                    {
                        // The window's messenger registrations are removed before it leaves the
                        // list, so it stops receiving broadcasts.
                        Messenger.UnregisterAll(vm);
                        WindowViewModels.Remove(vm);

                        if (vm is LogChannelViewModel)
                        {
                            var analysisVm = _windowViewModels.OfType<LogChannelAnalysisViewModel>().First(q => q.LogChannelViewModel == vm);
                            WindowViewModels.Remove(analysisVm);
                        }
                    }
                }
            }

            // Both properties depend on the channel count and types, so they are refreshed after
            // any add or remove.
            OnPropertyChanged(nameof(CanEditChannels));
            OnPropertyChanged(nameof(AudioSourcesExist));
        }

        private void HandleMessage(NotificationMessage<Analysis> message)
        {
            if (message.Notification == Messages.DerivedAnalysisAdded)
            {
                // Builds a derived channel window from the analysis: the Value is cast to
                // List<DataPoint> for Data, the Id is copied for later removal, and the parent is
                // the log channel window whose Channel equals CurrentChannel, or null if none
                // matches.
                var vm = new DerivedChannelViewModel()
                {
                    Data = (List<DataPoint>)message.Content.Value,
                    Analysis = message.Content,
                    Id = message.Content.Id,
                    ParentViewModel = _windowViewModels.OfType<LogChannelViewModel>().FirstOrDefault(q => q.Channel == CurrentChannel)

                };
                WindowViewModels.Add(vm);
            }
            else if (message.Notification == Messages.DerivedAnalysisRemoved)
            {
                // The window is found by the analysis Id; if nothing matches, FirstOrDefault gives
                // null and Remove leaves the collection unchanged.
                var channelToRemove = _windowViewModels.FirstOrDefault(q => q.Id == message.Content.Id);

                WindowViewModels.Remove(channelToRemove);
            }
        }

        private void HandleMessage(string message)
        {
            // Any string message other than ProjectIsDirty is ignored here.
            if (message == Messages.ProjectIsDirty)
            {
                IsDirty = true;
            }
        }

        private void LoadEmptyProject()
        {
            // The new project is assigned through CurrentProject so it subscribes to channel
            // changes and sends CurrentProjectChanged; the name and dirty flag are cleared so the
            // next save goes through Save As.
            CurrentProject = new Project();
            CurrentProjectFileName = "";
            IsDirty = false;

            PlaybackViewModel.Pause();
            PlaybackViewModel.ElapsedTime = TimeSpan.Zero;
            // The editor window is made visible for the empty project before the windows are
            // rebuilt.
            ProjectEditorViewModel.IsVisible = true;

            // Clear out all the children windows
            ResetChannelViewModels();

            LoadStaticWindows();
        }

        /// <summary>
        /// Rewrites the unpacked project file so that each video segment's FileLocation points into
        /// the extraction folder. It relies on ZipProjectAsync having stored bare entry names, so
        /// "clip.avi" unpacked into "C:\out" becomes "C:\out\clip.avi".
        /// </summary>
        private void updatePathsInProjectFile(string fileName, string directoryName)
        {
            //going to need to grab the xdocument
            var xsiNs = "http://www.w3.org/2001/XMLSchema-instance";
            var xDoc = XDocument.Parse(File.ReadAllText(fileName));
            // Selects only the Segment elements whose XML Schema instance type attribute is
            // VideoSegment; log segments keep their paths.
            foreach (var segment in xDoc.Descendants("Segment").Where(q => q.Attribute((System.Xml.Linq.XNamespace)xsiNs + "type").Value == "VideoSegment"))
            {
                var fLocation = segment.Descendants("FileLocation").First();

                //naive at best. Get the current directory and replace the file location with it.
                fLocation.SetValue(directoryName + "\\" + fLocation.Value);

            }
            // The edited document is written back over the same file before it is loaded.
            xDoc.Save(fileName);
        }

        /// <summary>
        /// Asks for a target folder through SelectDirectory; the callback unzips the package on a
        /// worker thread and then loads the extracted project.
        /// </summary>
        private void LoadPackagedProject(string fileName)
        {
            Messenger.Send(new NotificationMessageWithCallback(Messages.SelectDirectory,
                new Action<string>(async directoryName =>
                {
                    SetBusy("Unpacking project. This could take a while depending on the size of the files...");
                    Metrics.TrackPackageOpened();

                    // These flags are set inside Task.Run and read after the await, which carries
                    // the unpack result back to the callback.
                    var projectFile = "";
                    var failed = false;
                    var tryAgain = false;

                    // Unpack the project
                    await Task.Run(() =>
                    {
                        try
                        {
                            // Create the directory
                            if (!Directory.Exists(directoryName))
                            {
                                Directory.CreateDirectory(directoryName);
                            }

                            // Extracts every archive entry into the folder.
                            UnzipProject(fileName, directoryName);

                            // Find the project file and set it as the location to load
                            projectFile = directoryName + "\\" + Path.GetFileNameWithoutExtension(fileName) +
                                          ".dcf2";
                            try
                            {
                                updatePathsInProjectFile(projectFile, directoryName);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(Severity.Error, "Unable to update video segment paths in unpacked project", ex);
                                // The exception is logged and rethrown, so the outer handlers set
                                // failed and report it.
                                throw;
                            }
                        }
                        catch (IOException ex)
                        {
                            failed = true;
                            // A file that already exists in the folder is recognised by its
                            // message text; in that case the user is told to pick another folder,
                            // and tryAgain is set.
                            if (ex.Message.Contains("already exists"))
                            {
                                Messenger.Send(new NotificationMessage<string>(
                                    "There is a file name conflict in this folder. " + ex.Message +
                                    " To extract this dcfx choose a new destination folder.", Messages.Error));
                                tryAgain = true;
                            }
                            else
                            {
                                Messenger.Send(new NotificationMessage<string>(
                                    "There was an error while unpacking the file. Error text: " + ex.Message,
                                    Messages.Error));
                            }
                        }
                        catch (Exception ex)
                        {
                            failed = true;
                            Messenger.Send(new NotificationMessage<string>("There was an error while unpacking the file. Error text: " + ex.Message, Messages.Error));
                        }
                    });

                    // Cleared before loading, because LoadProjectAsync sets its own busy message.
                    ClearBusy();

                    // Load the project file
                    if (!failed)
                    {
                        // Loads the extracted project, which is now free of package-relative
                        // paths.
                        LoadProjectAsync(projectFile);
                    }
                    else if (tryAgain)
                    {
                        // If there was a naming conflict try again at new file location
                        LoadPackagedProject(fileName);
                    }
                })));
        }

        /// <summary>
        /// Loads a test project.
        /// </summary>
        private void LoadTestProject()
        {
            _currentProject = new Project();

            _currentProject.Channels.CollectionChanged += Channels_CollectionChanged;

            CurrentProject.Description = "This is the description of the project.";

            CurrentProject.Bookmarks.Add(new Bookmark()
            {
                Name = "My Bookmark",
                Time = TimeSpan.FromSeconds(30),
                Description = "This is my bookmark"
            });

            CurrentProject.Bookmarks.Add(new Bookmark()
            {
                Name = "Another bookmark",
                Time = TimeSpan.FromSeconds(101),
                Description = "This is another bookmark"
            });

            CurrentProject.Bookmarks.Add(new Bookmark()
            {
                Name = "Yet another bookmark",
                Time = TimeSpan.FromSeconds(730),
                AutoGenerated = true,
                Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Curabitur lobortis ultrices " +
                              "diam quis accumsan. Sed eget rhoncus sapien, non blandit enim. Cras vitae massa elementum," +
                              " iaculis dui ut, lacinia mauris. Vivamus varius mi accumsan dolor mattis ullamcorper. " +
                              "Donec blandit purus lacus, rhoncus porttitor nisl tempus eget. Pellentesque in nisl ex. " +
                              "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Aliquam nibh mauris, venenatis" +
                              " eget dui mollis, ornare pharetra tortor. Etiam est neque, iaculis eget ante vel, molestie" +
                              " cursus nisl. Quisque euismod gravida lobortis. Proin cursus interdum nulla, at sollicitudin" +
                              " sem sagittis vitae. Quisque sit amet magna a sem iaculis accumsan id et tortor. Pellentesque" +
                              " eleifend tellus congue, fringilla sem ultricies, porttitor ex. Nam leo ipsum, ornare tempor " +
                              "molestie sit amet, aliquam nec magna. Donec mattis at arcu non aliquam. Etiam auctor posuere " +
                              "dui non dignissim."
            });

            VideoChannel aviChannel = new VideoChannel();

            aviChannel.ChannelName = "AVI channel";

            aviChannel.Segments.Add(new VideoSegment
            {
                Duration = new TimeSpan(0, 3, 32),
                FileLocation = @"\\fileserver.example\project\SAMPLE_TEST\EVADE files\Dust\Universal.avi"
            });

            aviChannel.Segments.Add(new VideoSegment
            {
                Duration = new TimeSpan(0, 1, 21),
                Offset = new TimeSpan(0, 3, 32),
                FileLocation = @"\\fileserver.example\project\SAMPLE_TEST\EVADE files\Dust\EVADE_Sample.avi"
            });

            CurrentProject.Channels.Add(aviChannel);
            VideoChannel wmvChannel = new VideoChannel();

            wmvChannel.ChannelName = "WMV channel";

            wmvChannel.Segments.Add(new VideoSegment
            {
                Duration = new TimeSpan(0, 3, 32),
                FileLocation = @"\\fileserver.example\project\SAMPLE_TEST\EVADE files\Dust\Universal.wmv"
            });

            wmvChannel.Segments.Add(new VideoSegment
            {
                Duration = new TimeSpan(0, 1, 21),
                Offset = new TimeSpan(0, 3, 32),
                FileLocation = @"\\fileserver.example\project\SAMPLE_TEST\EVADE files\Dust\EVADE_Sample.wmv"
            });

            CurrentProject.Channels.Add(wmvChannel);

            VideoChannel noiseChannel = new VideoChannel();

            noiseChannel.ChannelName = "Noise channel (no audio)";

            noiseChannel.Segments.Add(new VideoSegment
            {
                Duration = new TimeSpan(0, 15, 25),
                FileLocation = @"\\fileserver.example\project\SAMPLE_TEST\EVADE files\Noise\patnoise.AVI"
            });


            CurrentProject.Channels.Add(noiseChannel);

            LogChannel logCh = new LogChannel();
            logCh.Units = "mg/m³";
            logCh.DataType = EVADE.Plugins.DataType.LogZeroMax;
            logCh.ChannelName = "My log channel";



            logCh.Segments.Add(new LogSegment()
            {
                Duration = TimeSpan.FromSeconds(300),
                FileLocation = "somefile",
                Data = new ObservableCollection<DataPoint>(RandomDataGenerator.GetRandomData(300, 1, 1, .1))
            });

            CurrentProject.Channels.Add(logCh);

            LogChannel logCh2 = new LogChannel();
            logCh2.Units = "mg/m³";
            logCh2.DataType = EVADE.Plugins.DataType.LogZeroMax;
            logCh2.ChannelName = "My log channel 2";



            logCh2.Segments.Add(new LogSegment()
            {
                Duration = TimeSpan.FromSeconds(30),
                FileLocation = "somefile",
                Data = new ObservableCollection<DataPoint>(RandomDataGenerator.GetRandomData(30, 1, 1, .1))
            });

            CurrentProject.Channels.Add(logCh2);


            LogChannel logCh3 = new LogChannel();
            logCh3.Units = "mg/m³";
            logCh3.DataType = EVADE.Plugins.DataType.LogZeroMax;
            logCh3.ChannelName = "My log channel 6";

            logCh3.Segments.Add(new LogSegment()
            {
                Duration = TimeSpan.FromSeconds(3000),
                FileLocation = "somefile",
                Data = new ObservableCollection<DataPoint>(RandomDataGenerator.GetRandomData(3000, 1, 1, .1))
            });

            CurrentProject.Channels.Add(logCh3);
        }

        private void PackageProject()
        {
            // Asks for the package location through CreatePackage; the callback saves the layout
            // and then builds the archive.
            Messenger.Send(new NotificationMessageWithCallback(Messages.CreatePackage,
                new Action<string>(async fileName =>
                {
                    SetBusy("Packing project... This could take a while depending on the size of the files.");
                    Metrics.TrackPackageCreated();
                    // Packing saves and reloads a copy of the project, which is no edit of this one.
                    var isDirty = IsDirty;

                    // Compress the project
                    try
                    {
                        // The current layout is stored in the project before it is serialized into
                        // the package.
                        SaveLayout();

                        await ZipProjectAsync(fileName);
                    }
                    catch (Exception ex)
                    {
                        Messenger.Send(new NotificationMessage<string>("There was an error while packaging the file: " +
                                    ex.Message, Messages.Error));
                    }
                    finally
                    {
                        // Runs even when packaging fails, so the flag returns to its earlier value
                        // and the busy indicator is always cleared.
                        IsDirty = isDirty;
                        ClearBusy();
                    }
                })));
        }

        /// <summary>
        /// Sends a SaveLayout request; the callback stores the serialized layout on the current
        /// project.
        /// </summary>
        private void SaveLayout()
        {
            Messenger.Send(new NotificationMessageWithCallback(Messages.SaveLayout,
                new Action<string>(serializedLayout =>
                {
                    CurrentProject.Layout = serializedLayout;
                })));
        }

        private void ShowAll()
        {
            // Makes every window in the list visible; an empty list does nothing.
            if (WindowViewModels != null && WindowViewModels.Any())
            {
                foreach (var vm in WindowViewModels)
                {
                    vm.IsVisible = true;
                }
            }
        }

        private void UnzipProject(string packageLocation, string destination)
        {
            // The archive is disposed when the method returns, which releases the package file.
            using var archive = ZipFile.OpenRead(packageLocation);
            archive.ExtractToDirectory(destination);
        }

        /// <summary>
        /// Since a project can be opened on a different computer than it was saved on, there is a chance
        /// that the video channels might not have the video segments specified in their channel since we 
        /// don't want to store absolute paths, so we just record the name and try to find it again when
        /// opening it
        /// </summary>
        /// <param name="p"></param>
        private void ValidateProject(Project p)
        {
            if (p == null)
            {
                return;
            }

            // Only video channels are checked, and only segments that are VideoSegment instances.
            foreach (var videoChannel in p.Channels.OfType<VideoChannel>())
            {
                if (videoChannel.Segments != null && videoChannel.Segments.Any())
                {
                    foreach (var videoSegment in videoChannel.Segments.OfType<VideoSegment>())
                    {
                        // A missing file marks the segment invalid and is both logged and
                        // reported; the segment stays in the channel.
                        if (!File.Exists(videoSegment.FileLocation))
                        {
                            videoSegment.IsValid = false;

                            Logger.Log(Severity.Warning, "Could not find video file " + videoSegment.FileLocation);
                            Messenger.Send(new NotificationMessage<string>("Could not find video file " + videoSegment.FileLocation, Messages.Error));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds the package on a worker thread from a reloaded copy of the project, so the
        /// FileLocation changes below never touch the open project.
        /// </summary>
        private Task ZipProjectAsync(string saveLocation)
        {
            return Task.Run(async () =>
            {
                // Serialize the current project
                var tempProjectPath = Path.GetTempFileName();
                // The round trip through a temporary file yields an independent copy of the
                // project to rewrite.
                ProjectManager.Save(tempProjectPath, CurrentProject);

                // Load it back off the disk
                var project = await ProjectManager.LoadAsync(tempProjectPath);
                // Log segment locations in the copy are reduced to their file names, so
                // "C:\data\run1.csv" is stored as "run1.csv".
                foreach (var logSegment in project.Channels.SelectMany(s => s.Segments).OfType<LogSegment>())
                {
                    logSegment.FileLocation = Path.GetFileName(logSegment.FileLocation);
                }



                // An existing file at the target is deleted first, because Create mode needs a new
                // archive.
                if (File.Exists(saveLocation))
                {
                    File.Delete(saveLocation);
                }

                // Zip up the video
                using (var archive = ZipFile.Open(saveLocation, ZipArchiveMode.Create))
                {
                    // Each video file is added under its own file name; a segment whose name
                    // matches another segment's gets a GUID inserted, so two segments named
                    // "clip.avi" become "clip" + GUID + ".avi" each, and both copies survive.
                    var videoSegments = project.Channels.SelectMany(s => s.Segments).OfType<VideoSegment>();
                    foreach (var videoSegment in videoSegments)
                    {
                        var entryName = Path.GetFileName(videoSegment.FileLocation);
                        //check for file name conflict
                        if (videoSegments.Any(q =>
                            q != videoSegment && Path.GetFileName(q.FileLocation) == entryName))
                        {
                            var ext = Path.GetExtension(entryName);
                            var name = Path.GetFileNameWithoutExtension(entryName);
                            entryName = name + Guid.NewGuid() + ext;
                        }
                        // Video files are stored without compression.
                        archive.CreateEntryFromFile(videoSegment.FileLocation, entryName, CompressionLevel.NoCompression);
                        // The copy now refers to the entry name, which updatePathsInProjectFile
                        // later prefixes with the extraction folder.
                        videoSegment.FileLocation = entryName;
                    }


                    // Save project to disk and add to zip
                    ProjectManager.Save(tempProjectPath, project);
                    // The project entry takes the package's base name with .dcf2, the same name
                    // LoadPackagedProject looks for after unpacking.
                    var projectFileName = Path.GetFileNameWithoutExtension(saveLocation);
                    archive.CreateEntryFromFile(tempProjectPath, projectFileName + ".dcf2");
                }

                // The temporary project file is deleted once the archive has been written and
                // disposed.
                File.Delete(tempProjectPath);
            });
        }
    }
}
