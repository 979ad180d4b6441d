using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;

namespace EVADE.Model
{
    /// <summary>
    /// A project: channels of videos and logs placed on one timeline, bookmarks, and the state of
    /// playback and of the windows when it was saved.
    /// </summary>
    public class Project : ModelObject
    {
        private string _description;
        private string _layout;
        private TimeSpan _zeroTime;
        private TimeSpan _elapsedTime;
        private double _editorZoom = 1;
        private TimeSpan _lastTotalDuration;

        public Project()
        {
            // The handlers also run while a file loads, so loaded channels get their project too.
            Channels = new ObservableCollection<Channel>();
            Channels.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (Channel channel in e.NewItems)
                    {
                        channel.Project = this;
                    }
                }

                SendEdited();
                UpdateTotalDuration();
            };
            Bookmarks = new ObservableCollection<Bookmark>();
            Bookmarks.CollectionChanged += (sender, e) => SendEdited();
        }

        public ObservableCollection<Channel> Channels { get; }

        public ObservableCollection<Bookmark> Bookmarks { get; }

        public string Description
        {
            get => _description;
            set => SetEdited(ref _description, value);
        }

        /// <summary>
        /// The dock layout, captured before each save; not an edit of its own.
        /// </summary>
        public string Layout
        {
            get => _layout;
            set => SetProperty(ref _layout, value);
        }

        /// <summary>
        /// The time of day that counts as T=0 on the playback clock.
        /// </summary>
        public TimeSpan ZeroTime
        {
            get => _zeroTime;
            set => SetEdited(ref _zeroTime, value);
        }

        /// <summary>
        /// The playback position from the project start, mirrored here while playing; not an edit.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get => _elapsedTime;
            set => SetProperty(ref _elapsedTime, value);
        }

        /// <summary>
        /// Pixels per second in the project editor, above zero; a view setting, not an edit.
        /// </summary>
        public double EditorZoom
        {
            get => _editorZoom;
            set => SetProperty(ref _editorZoom, value);
        }

        /// <summary>
        /// The end of the last segment of any channel.
        /// </summary>
        public TimeSpan TotalDuration => Channels.SelectMany(c => c.Segments).Select(s => s.Offset + s.Duration).DefaultIfEmpty(TimeSpan.Zero).Max();

        /// <summary>
        /// Called when a channel, segment, offset or duration changes. The message may go out on
        /// a worker thread while a file loads there; its receiver dispatches.
        /// </summary>
        internal void UpdateTotalDuration()
        {
            var totalDuration = TotalDuration;
            if (totalDuration == _lastTotalDuration)
            {
                return;
            }

            _lastTotalDuration = totalDuration;
            OnPropertyChanged(nameof(TotalDuration));
            WeakReferenceMessenger.Default.Send(new NotificationMessage(this, Messages.ProjectDurationChanged));
        }
    }
}
