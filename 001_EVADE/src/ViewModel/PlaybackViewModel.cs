/*
 * Drives project playback as a shared clock: a 25 ms dispatcher timer advances ElapsedTime by the
 * measured wall-clock time while playing, and each user-driven position change is pushed out as a
 * messenger sync request that video channel views can follow. ElapsedTime is the one stored
 * position; CurrentTime and CurrentTimeInSeconds add the project's ZeroTime on top of it. Its
 * setter clamps the value to the project duration, pauses at the end and re-queries the dependent
 * commands. A second timer re-syncs every five seconds while playing, with a one-second tolerance.
 * Bookmarks, volume, hotkey seeks and requests from other view models come in and go out as
 * messages. Selecting a bookmark jumps the position to it, and any later position change deselects
 * it.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace EVADE.ViewModel
{
    /// <summary>
    /// Provides the UI with a connection to the global playback settings
    /// </summary>
    public class PlaybackViewModel : WindowViewModel
    {
        #region Constants

        /// <summary>
        /// Period of the drift-correcting sync that runs only while playing; see the sync timer in
        /// the constructor.
        /// </summary>
        private const int SYNC_INTERVAL_MS = 5000;
        /// <summary>
        /// Tick period of the playback loop. The clock advances by the measured gap between ticks,
        /// not by this value, so a late tick still adds the true time that has passed.
        /// </summary>
        private const int UPDATE_INTERVAL_MS = 25;

        #endregion Constants

        #region Fields

        private TimeSpan _elapsedTime = TimeSpan.Zero;
        private double _lastVolumeSetting;
        private Bookmark _selectedBookmark;
        private double _volume;
        private bool isPlaying = false;
        /// <summary>
        /// Wall-clock moment of the last clock advance. Its default, DateTime.MinValue, tells the
        /// first tick to start counting from that tick rather than add a gap measured from year
        /// one.
        /// </summary>
        private DateTime lastUpdate;
        private DispatcherTimer playbackTimer;
        private DispatcherTimer syncTimer;
        /// <summary>
        /// False only between the SelectedBookmark setter and the ElapsedTime assignment it makes.
        /// That jump therefore keeps the bookmark selected, while any other position change clears
        /// it.
        /// </summary>
        private bool clearBookmark = false;
        /// <summary>
        /// Step size for the GoForward and GoBackwards hotkey messages.
        /// </summary>
        private TimeSpan HOTKEY_TIME_INTERVAL = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Tolerance sent with the periodic syncs; user-driven syncs send zero instead.
        /// </summary>
        private TimeSpan MAX_ALLOWED_DIFFERENCE = new TimeSpan(0, 0, 0, 0, 1000);

        #endregion Fields

        #region Properties

        /// <summary>
        /// The time relative to Zero Time
        /// </summary>
        public TimeSpan CurrentTime => ElapsedTime + ZeroTime;

        /// <summary>
        /// The time relative to Zero Time in seconds
        /// </summary>
        public double CurrentTimeInSeconds
        {
            get => CurrentTime.TotalSeconds;
            set
            {
                // A NaN coming from the binding is ignored and leaves the position unchanged.
                if (Double.IsNaN(value))
                    return;

                // Converts absolute seconds to project-relative time. With ZeroTime 10:00:00 and a
                // value of 36030, ElapsedTime becomes 30 s, which its setter then clamps.
                ElapsedTime = TimeSpan.FromSeconds(value) - ZeroTime;

                // Calling Play or Pause again syncs the channels to the new position and
                // rebroadcasts the current state along with it.
                if (IsPlaying)
                    Play();
                else
                    Pause();
            }
        }

        /// <summary>
        /// The time elapsed relative to the start of the project, ignoring Zero Time
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get => _elapsedTime;
            set
            {
                //set to 0 if less than 0, set to TotalDuration if greater than TotalDuration
                if (value <= TimeSpan.Zero)
                    _elapsedTime = TimeSpan.Zero;
                else if (value >= MainViewModel.CurrentProject.TotalDuration)
                    _elapsedTime = MainViewModel.CurrentProject.TotalDuration;
                else
                    _elapsedTime = value;

                // Hitting the end clamp stops playback. The Play command then cannot execute,
                // because ElapsedTime is no longer below the duration.
                if (_elapsedTime == MainViewModel.CurrentProject.TotalDuration)
                    Pause();

                // Mirrored into the project so that it holds the position as well as this view
                // model.
                MainViewModel.CurrentProject.ElapsedTime = _elapsedTime;

                // Any position change other than the bookmark jump deselects the bookmark; see
                // clearBookmark.
                if (clearBookmark && SelectedBookmark != null)
                    SelectedBookmark = null;

                clearBookmark = true;

                OnPropertyChanged(nameof(CurrentTimeInSeconds));
                OnPropertyChanged(nameof(CurrentTime));
                OnPropertyChanged(nameof(ElapsedTime));
                // Bookmark navigation and play/pause availability depend on the position, so their
                // CanExecute is re-queried on every change.
                NextBookmarkCommand.NotifyCanExecuteChanged();
                PreviousBookmarkCommand.NotifyCanExecuteChanged();
                PlayCommand.NotifyCanExecuteChanged();
                PauseCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns the ending time of the entire project -- the end of the last video
        /// </summary>
        public TimeSpan EndTime => MainViewModel.CurrentProject.TotalDuration + ZeroTime;

        /// <summary>
        /// Muted means exactly zero volume; there is no separate flag.
        /// </summary>
        public bool IsMuted => Volume == 0;

        /// <summary>
        /// Returns true if the playback occuring so that we can sync
        /// </summary>
        public bool IsPlaying
        {
            get => isPlaying;
            set
            {
                // Only raises notifications. Starting or stopping the clock goes through Play and
                // Pause, which also send messages.
                isPlaying = value;
                OnPropertyChanged(nameof(IsPlaying));
                PlayCommand.NotifyCanExecuteChanged();
                PauseCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// The currently selected bookmark (most-recently-run)
        /// </summary>
        public Bookmark SelectedBookmark
        {
            get => _selectedBookmark;
            set
            {
                _selectedBookmark = value;
                // Setting null only clears the selection. A non-null bookmark moves the position
                // to its time and syncs, and clearBookmark is lowered first so that this
                // assignment does not undo the selection.
                if (_selectedBookmark != null)
                {
                    clearBookmark = false;
                    ElapsedTime = _selectedBookmark.Time;
                    RequestSync();
                }

                OnPropertyChanged(nameof(SelectedBookmark));
                DeleteBookmarkCommand.NotifyCanExecuteChanged();
                NextBookmarkCommand.NotifyCanExecuteChanged();
                PreviousBookmarkCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Each read builds a new view over the current project's channels, filtered to
        /// VideoChannel items. The project-changed handler raises this property so bindings pick up
        /// the new project's channels.
        /// </summary>
        public ICollectionView VideoChannels => new CollectionViewSource { Source = MainViewModel.CurrentProject.Channels, View = { Filter = (f => f is VideoChannel) } }.View;

        /// <summary>
        /// The volume of the video relative to the main volume, 0.0 to 1.0
        /// </summary>
        public double Volume
        {
            get => _volume;
            set
            {
                // Every assignment broadcasts the volume to listeners at once through
                // UpdateAudioInfo.
                _volume = value;
                UpdateAudioInfo();
                OnPropertyChanged(nameof(Volume));
                OnPropertyChanged(nameof(IsMuted));
            }
        }

        /// <summary>
        /// The time that represents T=0 for the data and videos
        /// </summary>
        public TimeSpan ZeroTime
        {
            get => MainViewModel.CurrentProject.ZeroTime;
            set
            {
                // Confirmation is asked only for a real change in a project that has analyses. The
                // same value, or a project without analyses, goes straight to assignment.
                if (MainViewModel.CurrentProject.ZeroTime != value)
                {
                    if (MainViewModel.CurrentProject.Channels.OfType<LogChannel>().SelectMany(s => s.Analyses).Any())
                    {
                        bool confirmed = false;
                        var parameters = new DialogParameters() { Message = "You will have to rerun any analyses if you change the project start time. Continue?", Title = "Rerun analyses?" };
                        // On confirmation the callback empties the analyses of every log channel
                        // and sets confirmed. The setter continues only if confirmed is true once
                        // Send returns.
                        Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(parameters, Messages.Confirm, () => { foreach (var c in MainViewModel.CurrentProject.Channels.OfType<LogChannel>()) while (c.Analyses.Any()) c.Analyses.RemoveAt(0); confirmed = true; }));
                        if (confirmed == false)
                            return;
                    }
                }
                // Captured before assignment so the broadcast below carries both the old and the
                // new value.
                var oldZeroTime = MainViewModel.CurrentProject.ZeroTime;

                // A value of 24 hours or more resets the zero time to zero.
                if (value >= new TimeSpan(24, 0, 0))
                    MainViewModel.CurrentProject.ZeroTime = TimeSpan.Zero;
                else
                    MainViewModel.CurrentProject.ZeroTime = value;

                OnPropertyChanged(nameof(CurrentTime));
                OnPropertyChanged(nameof(CurrentTimeInSeconds));
                OnPropertyChanged(nameof(ZeroTime));
                OnPropertyChanged(nameof(EndTime));
                // Broadcasts the change, with its old and new values, to other view models.
                Messenger.Send(new CommunityToolkit.Mvvm.Messaging.Messages.PropertyChangedMessage<TimeSpan>(this, nameof(ZeroTime), oldZeroTime, MainViewModel.CurrentProject.ZeroTime));
            }
        }

        #endregion Properties

        #region Commands

        public RelayCommand AddBookmarkCommand { get; set; }
        public RelayCommand DeleteBookmarkCommand { get; set; }
        public RelayCommand NextBookmarkCommand { get; set; }
        public RelayCommand PauseCommand { get; set; }
        public RelayCommand PlayCommand { get; set; }
        public RelayCommand PreviousBookmarkCommand { get; set; }
        public RelayCommand ToggleMuteCommand { get; set; }
        public RelayCommand TogglePlayPauseCommand { get; set; }

        #endregion Commands

        #region Constructors

        public PlaybackViewModel()
        {
            // Play needs a non-empty project and a position before the end.
            PlayCommand = new RelayCommand(Play, () => MainViewModel.CurrentProject.TotalDuration > TimeSpan.Zero && ElapsedTime < MainViewModel.CurrentProject.TotalDuration);
            PauseCommand = new RelayCommand(Pause, () => MainViewModel.CurrentProject.TotalDuration > TimeSpan.Zero && IsPlaying);
            AddBookmarkCommand = new RelayCommand(AddBookmark, () => MainViewModel.CurrentProject.TotalDuration > TimeSpan.Zero);
            DeleteBookmarkCommand = new RelayCommand(DeleteBookmark, () => SelectedBookmark != null);
            NextBookmarkCommand = new RelayCommand(SkipToNextBookmark, CanGoToNextBookmark);
            PreviousBookmarkCommand = new RelayCommand(SkipToPreviousBookmark, CanGoToPreviousBookmark);
            ToggleMuteCommand = new RelayCommand(ToggleMute);
            // Available whenever either of the underlying commands is available.
            TogglePlayPauseCommand = new RelayCommand(TogglePlayPause, () => PlayCommand.CanExecute(null) || PauseCommand.CanExecute(null));

            Title = "Bookmarks";
            Id = "bookmarks";
            // Set through the field, so no AudioChanged message is sent at construction; Play
            // sends the volume when it first runs.
            _volume = 0.5;

            //main playback loop
            playbackTimer = new DispatcherTimer();
            playbackTimer.Interval = new TimeSpan(0, 0, 0, 0, UPDATE_INTERVAL_MS);
            playbackTimer.Tick += (sender, e) =>
            {
                if (isPlaying)
                {
                    if (lastUpdate == DateTime.MinValue)
                        lastUpdate = DateTime.Now;

                    var difference = DateTime.Now - lastUpdate;
                    var previousTime = ElapsedTime;
                    // Adds the measured gap rounded to milliseconds; a tick arriving 40 ms after
                    // the last one adds 40 ms. The setter clamps the result and may pause at the
                    // end.
                    ElapsedTime += new TimeSpan(0, 0, 0, 0, Convert.ToInt32(difference.TotalMilliseconds));
                    lastUpdate = DateTime.Now;

                    // A video whose segment starts during this tick is synced, so it shows and
                    // plays from the matching position.
                    if (MainViewModel.WindowViewModels.OfType<VideoChannelViewModel>().Any(c => c.GetSegmentForTime(previousTime) == null && c.GetSegmentForTime(ElapsedTime) != null))
                        RequestSync();
                }

                // Runs on every tick, playing or not, so each channel switches to the file of the
                // segment under the current position.
                CheckSegments();

                //stop playing if we hit the end
                if (ElapsedTime > MainViewModel.CurrentProject.TotalDuration)
                    Pause();
            };
            playbackTimer.Start();

            //sync timer
            syncTimer = new DispatcherTimer();
            syncTimer.Interval = new TimeSpan(0, 0, 0, 0, SYNC_INTERVAL_MS);
            syncTimer.Tick += (sender, e) =>
            {
                //only sync if playing, otherwise packets fight back and forth
                if (isPlaying)
                    RequestSync(MAX_ALLOWED_DIFFERENCE);
            };
            syncTimer.Start();

            //find out if playback is occuring
            Messenger.Register<PlaybackViewModel, NotificationMessageWithCallback>(this, (r, message) =>
            {
                // Answers a GetIsPlaying query by passing the current state to the sender's
                // callback.
                if (message.Notification == Messages.GetIsPlaying)
                    message.Execute(r.IsPlaying);
            });

            //go to requested time
            Messenger.Register<PlaybackViewModel, NotificationMessage<TimeSpan>>(this, (r, message) =>
            {
                if (message.Notification == Messages.GoToTime)
                {
                    // The requested time is project-relative and goes through ElapsedTime's
                    // clamping before the sync.
                    r.ElapsedTime = message.Content;
                    r.RequestSync();
                }
            });

            //add bookmark
            Messenger.Register<PlaybackViewModel, NotificationMessage<Bookmark>>(this, (r, message) =>
            {
                // Adds the bookmark from every such message, whatever its notification text.
                // Navigation is then refreshed, since the first or last bookmark may have changed.
                r.MainViewModel.CurrentProject.Bookmarks.Add(message.Content);
                r.NextBookmarkCommand.NotifyCanExecuteChanged();
                r.PreviousBookmarkCommand.NotifyCanExecuteChanged();
            });

            //notify time changed if our segment offset changed
            Messenger.Register<PlaybackViewModel, NotificationMessage<Segment>>(this, (r, message) =>
            {
                if (message.Notification == Messages.SegmentOffsetChanged)
                    r.RequestSync();
            });

            //handle project/duration changes
            Messenger.Register<PlaybackViewModel, NotificationMessage>(this, (r, message) =>
            {
                if (message.Notification == Messages.ProjectDurationChanged)
                {
                    // Only EndTime and command availability depend on the duration, so only those
                    // are refreshed.
                    Utility.DispatchIfNecessary(() =>
                    {
                        r.OnPropertyChanged(nameof(EndTime));
                        r.PlayCommand.NotifyCanExecuteChanged();
                        r.PauseCommand.NotifyCanExecuteChanged();
                        r.AddBookmarkCommand.NotifyCanExecuteChanged();
                    });
                }
            });

            Messenger.Register<PlaybackViewModel, string>(this, (r, message) =>
            {
                if (message == Messages.CurrentProjectChanged)
                {
                    // A new project changes the channels, zero time, duration and bookmarks, so
                    // every property and command that depends on them is refreshed.
                    r.OnPropertyChanged(nameof(VideoChannels));
                    r.OnPropertyChanged(nameof(CurrentTime));
                    r.OnPropertyChanged(nameof(CurrentTimeInSeconds));
                    r.OnPropertyChanged(nameof(ZeroTime));
                    r.OnPropertyChanged(nameof(EndTime));
                    r.NextBookmarkCommand.NotifyCanExecuteChanged();
                    r.PreviousBookmarkCommand.NotifyCanExecuteChanged();
                    r.PlayCommand.NotifyCanExecuteChanged();
                    r.PauseCommand.NotifyCanExecuteChanged();
                    r.AddBookmarkCommand.NotifyCanExecuteChanged();
                }
                else if(message == Messages.GoForward)
                {
                    // Hotkey seek of one second, clamped by ElapsedTime, followed by a
                    // zero-tolerance sync.
                    r.ElapsedTime += r.HOTKEY_TIME_INTERVAL;
                    r.RequestSync(TimeSpan.Zero);
                }
                else if (message == Messages.GoBackwards)
                {
                    r.ElapsedTime -= r.HOTKEY_TIME_INTERVAL;
                    r.RequestSync(TimeSpan.Zero);
                }
            });
        }

        private void TogglePlayPause()
        {
            // The flag picks the direction and CanExecute can block it; for example, Play at the
            // end of the project does nothing.
            if (PlayCommand.CanExecute(null) && !IsPlaying)
            {
                PlayCommand.Execute(null);
            }
            else if (PauseCommand.CanExecute(null) && IsPlaying)
            {
                PauseCommand.Execute(null);
            }
        }

        #endregion Constructors

        #region Methods

        public void AddBookmark()
        {
            // Sends the project-relative position, not CurrentTime, to open the add dialog. The
            // new bookmark comes back through the NotificationMessage<Bookmark> handler.
            Messenger.Send(new NotificationMessage<TimeSpan>(ElapsedTime, Messages.OpenAddBookmark));
        }

        public void CheckSegments()
        {
            // A channel with no segment under the position keeps its current file.
            foreach (var channel in MainViewModel.WindowViewModels.OfType<VideoChannelViewModel>())
            {
                var segment = channel.GetSegmentForTime(ElapsedTime);
                if (segment != null && segment.FileLocation != channel.FileLocation)
                    channel.FileLocation = segment.FileLocation;
            }
        }

        public void Pause()
        {
            // Syncing before the flag changes lines the channels up at the paused position, and
            // the Pause message then carries that position.
            RequestSync();
            IsPlaying = false;
            Messenger.Send(new NotificationMessage<TimeSpan>(this, ElapsedTime, Messages.Pause));
        }

        public void Play()
        {
            RequestSync();
            IsPlaying = true;
            UpdateAudioInfo();
            Messenger.Send(new NotificationMessage<TimeSpan>(this, ElapsedTime, Messages.Play));
            // Resetting the reference time keeps the paused interval out of the next tick's gap.
            // After a 10 s pause, the first tick adds about 25 ms rather than 10 s.
            lastUpdate = DateTime.Now;
            NextBookmarkCommand.NotifyCanExecuteChanged();
            PreviousBookmarkCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Zero-tolerance sync used for user-driven changes.
        /// </summary>
        public void RequestSync()
        {
            CheckSegments();
            RequestSync(TimeSpan.Zero);
        }
        
        public void RequestSync(TimeSpan maxAllowedDifference)
        {
            CheckSegments();
            // Targets ElapsedTime, the project-relative position, not CurrentTime.
            var syncParameters = new SyncParameters() { MaxAllowedDifference = maxAllowedDifference, TargetTime = ElapsedTime };
            Messenger.Send(new NotificationMessage<SyncParameters>(this, syncParameters, Messages.SyncRequested));
        }

        /// <summary>
        /// Move to the next bookmark
        /// </summary>
        public void SkipToNextBookmark()
        {
            // Strictly later: with bookmarks at 5 s and 20 s and the position at 5 s, the next one
            // is 20 s. If none is later, the selection is cleared and playback carries on.
            var search = MainViewModel.CurrentProject.Bookmarks.OrderBy(o => o.Time).FirstOrDefault(q => q.Time > ElapsedTime);
            if (search != null)
                Pause();

            // Assigning a bookmark moves the position to it through the SelectedBookmark setter.
            SelectedBookmark = search;
            RequestSync();
        }

        public void SkipToPreviousBookmark()
        {
            // Strictly earlier, mirroring SkipToNextBookmark: at 20 s, with bookmarks at 5 s and
            // 20 s, the previous one is 5 s.
            var search = MainViewModel.CurrentProject.Bookmarks.OrderBy(o => o.Time).LastOrDefault(q => q.Time < ElapsedTime);
            if (search != null)
                Pause();

            SelectedBookmark = search;
            RequestSync();
        }

        public void UpdateAudioInfo()
        {
            // Carries only the volume, read each time this runs.
            var info = new AudioInfo() { Volume = Volume };
            Messenger.Send(new NotificationMessage<AudioInfo>(info, Messages.AudioChanged));
        }

        private bool CanGoToNextBookmark()
        {
            // Matches SkipToNextBookmark: allowed exactly when some bookmark lies strictly after
            // the position, which holds when the latest one does.
            var last = MainViewModel.CurrentProject.Bookmarks.OrderBy(o => o.Time).LastOrDefault();
            if (last == null)
                return false;

            return ElapsedTime < last.Time;
        }

        private bool CanGoToPreviousBookmark()
        {
            // Allowed exactly when the earliest bookmark lies strictly before the position,
            // matching SkipToPreviousBookmark.
            var first = MainViewModel.CurrentProject.Bookmarks.OrderBy(o => o.Time).FirstOrDefault();
            if (first == null)
                return false;

            return ElapsedTime > first.Time;
        }

        private void DeleteBookmark()
        {
            var parameters = new DialogParameters() { Title = "Delete Bookmark?", Message = "Are you sure you want to delete this bookmark?" };
            // Deletion happens only in the confirmation callback, which removes the selected
            // bookmark and clears the selection.
            Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(parameters, Messages.Confirm, () =>
            {
                MainViewModel.CurrentProject.Bookmarks.Remove(SelectedBookmark);
                SelectedBookmark = null;
            }));
        }

        private void ToggleMute()
        {
            // Unmuting restores the volume saved when mute was switched on, or half volume when
            // none was saved, as after the slider was dragged to zero.
            if (IsMuted)
                Volume = _lastVolumeSetting == 0 ? 0.5 : _lastVolumeSetting;
            else
            {
                if (Volume == 0)
                    _lastVolumeSetting = 0.5;
                else
                    _lastVolumeSetting = Volume;

                // Zero volume makes IsMuted true, and the setter broadcasts the change.
                Volume = 0;
            }
        }
        #endregion Methods
    }
}
