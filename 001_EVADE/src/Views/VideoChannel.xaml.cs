/*
 * Plays one channel's video file in step with a shared playback timeline. The MediaElement is
 * built in code inside mediaContainer, so it can be thrown away and rebuilt after a player
 * failure. While the control is loaded, it hears several messages: play and pause times, sync
 * requests, volume changes and requests to open the options. It turns timeline times into file
 * positions by subtracting the offset of the segment under the playback view model's elapsed time,
 * and hides the video behind noMedia where no segment covers that time. Seeks are ignored from a
 * source change until MediaOpened, which then asks the playback view model for a fresh sync.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Services;
using EVADE.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for VideoChannel.xaml
    /// </summary>
    public partial class VideoChannel : UserControl
    {
        /// <summary>
        /// Set when ViewModel_PropertyChanged assigns a new source and cleared in
        /// video_MediaOpened; while it is true, SetVideoPosition does nothing.
        /// </summary>
        private bool _videoLoading = false;
        /// <summary>
        /// Reassigned by replaceMediaElement, so every handler reads this field instead of keeping
        /// a reference to an older element.
        /// </summary>
        private MediaElement video;
        /// <summary>
        /// Follows the last Play or Pause message and decides whether a freshly opened source is
        /// left running or paused.
        /// </summary>
        private bool _isPlaying;

        public VideoChannel()
        {
            // Required initialization call.
            InitializeComponent();
            // Needs mediaContainer from InitializeComponent; DataContext can still be null here,
            // in which case no source is set until Loaded.
            replaceMediaElement();

            Loaded += this.VideoChannel_Loaded;
            Unloaded += this.VideoChannel_Unloaded;
        }

        private void VideoChannel_Loaded(object sender, RoutedEventArgs e)
        {
            // Each registration picks the HandleMessage overload by content type; all of them are
            // dropped by UnregisterAll on Unloaded.
            Messenger.Register<VideoChannel, NotificationMessage<TimeSpan>>(this, (r, m) => r.HandleMessage(m));
            Messenger.Register<VideoChannel, NotificationMessage<SyncParameters>>(this, (r, m) => r.HandleMessage(m));
            Messenger.Register<VideoChannel, NotificationMessage<AudioInfo>>(this, (r, m) => r.HandleMessage(m));
            Messenger.Register<VideoChannel, NotificationMessage<VideoChannelViewModel>>(this, (r, m) => r.HandleMessage(m));

            // The cast assumes DataContext is a VideoChannelViewModel; any other value, or null,
            // throws here.
            var myViewModel = (VideoChannelViewModel)DataContext;

            // Covers the case where createNewMediaElement ran before a DataContext existed and
            // left the source empty.
            if (video.Source == null && !String.IsNullOrEmpty(myViewModel.FileLocation))
            {
                video.Source = new FixedUri(myViewModel.FileLocation);
            }

            if (video.Source != null)
            {
                // Play then Pause opens the file under manual LoadedBehavior and leaves it still;
                // MediaOpened then requests a sync that moves it to the right place.
                video.Play();
                video.Pause();
            }

            // Both handlers are removed again on Unloaded, so a reloaded control reacts once.
            myViewModel.VideoChannel.PropertyChanged += this.VideoChannel_PropertyChanged;
            myViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            // Sets the starting mute state; later changes arrive through
            // VideoChannel_PropertyChanged.
            video.IsMuted = !myViewModel.VideoChannel.IsAudioOn;
        }

        /// <summary>
        /// Mirrors the model's IsAudioOn into IsMuted; the sender is cast to Model.VideoChannel.
        /// </summary>
        private void VideoChannel_PropertyChanged(object s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsAudioOn")
            {
                video.IsMuted = !((Model.VideoChannel)s).IsAudioOn;
            }
        }

        /// <summary>
        /// A new FileLocation shows the busy indicator, swaps the source and opens it, then stays
        /// paused unless playback is running; seeks wait until MediaOpened clears _videoLoading.
        /// </summary>
        private void ViewModel_PropertyChanged(object s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "FileLocation")
            {
                busyIndicator.IsBusy = _videoLoading = true;
                video.Source = new FixedUri(((VideoChannelViewModel)s).FileLocation);
                video.Play();

                if (!_isPlaying)
                {
                    video.Pause();
                }
            }
        }

        private void HandleMessage(NotificationMessage<VideoChannelViewModel> message)
        {
            // Every loaded channel receives this message, so the reference comparison with
            // DataContext limits the dialog to the channel that asked.
            if (message.Notification == Messages.OpenVideoOptions)
            {
                if (message.Content == DataContext)
                {
                    var options = new VideoOptions();
                    // The options view model is initialized before ShowDialog, which blocks until
                    // the dialog closes; Owner ties it to the window hosting this control.
                    Ioc.Default.GetService<VideoChannelOptionsViewModel>().Initialize();
                    options.Owner = Window.GetWindow(this);
                    options.ShowDialog();
                }
            }
        }

        private void HandleMessage(NotificationMessage<AudioInfo> message)
        {
            if (message.Notification == Messages.AudioChanged)
            {
                var viewModel = (VideoChannelViewModel)DataContext;

                // The message's Volume is assigned as is; MediaElement takes volumes from 0 to 1.
                video.Volume = message.Content.Volume;
            }
        }

        /// <summary>
        /// This and the other service properties resolve from Ioc.Default on every access rather
        /// than caching.
        /// </summary>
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

        public PlaybackViewModel PlaybackViewModel
        {
            get
            {
                return Ioc.Default.GetService<PlaybackViewModel>();
            }
        }

        /// <summary>
        /// Looks up the segment under the playback's ElapsedTime, not under a message's time; null
        /// means this channel has no video at that moment.
        /// </summary>
        private TimeSpan? GetVideoOffset(PlaybackViewModel playbackViewModel)
        {
            var currentSegment = ((VideoChannelViewModel)DataContext).GetSegmentForTime(playbackViewModel.ElapsedTime);

            if (currentSegment == null)
            {
                return null;
            }

            return currentSegment.Offset;
        }

        /// <summary>
        /// On a sync request the video is hidden when no segment covers the elapsed time, re-seeked
        /// when it has drifted, or parked at its end when the target lies past it. While
        /// NaturalDuration is still unknown, both duration comparisons are false, so nothing moves.
        /// </summary>
        private void HandleMessage(NotificationMessage<SyncParameters> message)
        {
            if (message.Notification == Messages.SyncRequested)
            {
                var offset = GetVideoOffset((PlaybackViewModel)message.Sender);

                if (!offset.HasValue)
                {
                    HideMedia();
                    return;
                }

                // Resync if the video has drifted too far, as long as the target is not past the end of the video
                if ((message.Content.TargetTime - offset.Value - video.Position).Duration() >= message.Content.MaxAllowedDifference.Duration()
                    && message.Content.TargetTime.Duration() < video.NaturalDuration + offset.Value)
                {
                    // Example: target 30s, offset 10s, position 18s, max difference 1s gives a
                    // drift of 2s, and with a 60s file 30s is below 70s, so the video seeks to
                    // 20s.
                    Logger.Log(Severity.Information, "Syncing video file: " + video.Source.ToString() + " Desired: " + (message.Content.TargetTime - offset.Value) + " Actual: " + video.Position);
                    SetVideoPosition(message.Content.TargetTime - offset.Value);
                    // A video reached during playback may not have been started yet.
                    if (_isPlaying)
                        video.Play();
                    // Returning skips the end-of-file clamp below.
                    return;
                }

                // Check to see if we are past the end of the video file. If so, move to its end
                if (video.NaturalDuration.HasTimeSpan && message.Content.TargetTime.Duration() >= video.NaturalDuration + offset.Value)
                {
                    // Position equal to NaturalDuration passes SetVideoPosition's greater-than
                    // check, so the last frame stays shown.
                    SetVideoPosition(video.NaturalDuration.TimeSpan);
                }
            }
        }

        /// <summary>
        /// Play and Pause carry the timeline time in Content; the segment is still found from the
        /// sender's ElapsedTime.
        /// </summary>
        private void HandleMessage(NotificationMessage<TimeSpan> message)
        {
            if (message.Notification == Messages.Play)
            {
                // Kept even where this channel has no video, so a segment reached later plays.
                _isPlaying = true;
                var offset = GetVideoOffset((PlaybackViewModel)message.Sender);

                if (!offset.HasValue)
                {
                    HideMedia();
                    return;
                }

                // Example: Content 00:25 with offset 00:10 seeks to 00:15 before playing.
                SetVideoPosition(message.Content - offset.Value);
                video.Play();
                return;
            }

            if (message.Notification == Messages.Pause)
            {
                // The player pauses before the segment lookup, so it stops even when the channel
                // has no video at this time.
                _isPlaying = false;
                video.Pause();
                var offset = GetVideoOffset((PlaybackViewModel)message.Sender);

                if (!offset.HasValue)
                {
                    HideMedia();
                    return;
                }

                SetVideoPosition(message.Content - offset.Value);
            }
        }

        /// <summary>
        /// Seeks with clamping. It does nothing while a source is loading. A negative position,
        /// such as -3s before the file begins, goes to zero and hides the video. A position beyond
        /// the file's length goes to the last frame and also hides it. Any other position is seeked
        /// to and shown.
        /// </summary>
        private void SetVideoPosition(TimeSpan position)
        {
            if (_videoLoading)
            {
                return;
            }

            if (position < TimeSpan.Zero)
            {
                Logger.Log(Severity.Information, "Setting position to " + TimeSpan.Zero.ToString());
                video.Position = TimeSpan.Zero;
                HideMedia();
                return;
            }

            // Position is non-negative here, so Duration() does not change it.
            if (video.NaturalDuration.HasTimeSpan && position.Duration() > video.NaturalDuration)
            {
                Logger.Log(Severity.Information, "Setting position to " + video.NaturalDuration.TimeSpan.ToString());
                video.Position = video.NaturalDuration.TimeSpan;
                HideMedia();
                return;
            }

            Logger.Log(Severity.Information, "Setting position to " + position.ToString());
            video.Position = position;
            ShowMedia();
        }

        /// <summary>
        /// Undoes Loaded: drops all messenger registrations, unsubscribes from both view models,
        /// closes the player and asks the shared PlaybackViewModel to pause. The pattern match
        /// tolerates a DataContext that is null or of another type by then.
        /// </summary>
        private void VideoChannel_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.UnregisterAll(this);
            if (DataContext is VideoChannelViewModel myViewModel)
            {
                myViewModel.VideoChannel.PropertyChanged -= this.VideoChannel_PropertyChanged;
                myViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            }
            video.Close();
            Logger.Log(Severity.Information, "Closing video due to unload");
            Ioc.Default.GetService<PlaybackViewModel>().Pause();
        }

        private void video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.Log(Severity.Error, "There was an error while playing " + (video.Source == null ? "NO SOURCE" : video.Source.AbsoluteUri) + " : " + e.ErrorException.Message, e.ErrorException);

            // Only these two error texts rebuild the element; any other failure is just logged.
            if (e.ErrorException.Message.Contains("0x8898050C") || e.ErrorException.Message.Contains("MILAVERR_UNEXPECTEDWMPFAILURE"))
            {
                // This indicates a media player failure. Replace the player control to reset it.
                replaceMediaElement();
            }
        }

        private void video_MediaEnded(object sender, RoutedEventArgs e)
        {
            // A later seek through SetVideoPosition can show the video again.
            Logger.Log(Severity.Information, "Media ended - " + video.Source.AbsoluteUri);
            HideMedia();
        }

        private void HideMedia()
        {
            video.Visibility = Visibility.Hidden;
            noMedia.Visibility = Visibility.Visible;
        }

        private void ShowMedia()
        {
            video.Visibility = Visibility.Visible;
            noMedia.Visibility = Visibility.Hidden;
        }

        private void video_MediaOpened(object sender, RoutedEventArgs e)
        {
            busyIndicator.IsBusy = _videoLoading = false;
            Logger.Log(Severity.Information, "Media opened - " + video.Source.AbsoluteUri);
            ShowMedia();
            PlaybackViewModel.RequestSync();
        }

        /// <summary>
        /// Scrolling down, which gives a negative Delta, steps backwards; scrolling up, or a zero
        /// Delta, steps forward.
        /// </summary>
        private void MouseWheel_Scrolled(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
            {
                Messenger.Send(Messages.GoBackwards);
            }
            else
            {
                Messenger.Send(Messages.GoForward);
            }
        }

        /// <summary>
        /// Manual loaded and unloaded behavior leave all Play, Pause and Close calls to this code,
        /// and ScrubbingEnabled lets a seek while paused refresh the frame. Every new element is
        /// wired to this control's handlers, so a replacement reports the same way.
        /// </summary>
        private MediaElement createNewMediaElement()
        {
            var newMediaElement = new MediaElement();
            newMediaElement.LoadedBehavior = MediaState.Manual;
            newMediaElement.UnloadedBehavior = MediaState.Manual;
            newMediaElement.ScrubbingEnabled = true;
            newMediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(video_MediaFailed);
            newMediaElement.MediaEnded += new RoutedEventHandler(video_MediaEnded);
            newMediaElement.MediaOpened += new RoutedEventHandler(video_MediaOpened);

            // The datacontext may not be loaded yet.
            if (DataContext != null)
            {
                newMediaElement.Source = new FixedUri(((VideoChannelViewModel)DataContext).FileLocation);
                newMediaElement.Play();
                if (!_isPlaying)
                {
                    newMediaElement.Pause();
                }
            }
            return newMediaElement;
        }

        /// <summary>
        /// Closes and removes every MediaElement in mediaContainer, copying the list first with
        /// ToList because the loop changes the collection, then adds the fresh element. This runs
        /// from the constructor and after a media failure.
        /// </summary>
        private void replaceMediaElement()
        {
            foreach (MediaElement videoElement in mediaContainer.Children.OfType<MediaElement>().ToList())
            {
                videoElement.Close();
                mediaContainer.Children.Remove(videoElement);
            }

            video = createNewMediaElement();
            mediaContainer.Children.Add(video);
        }
    }
}
