/*
 * The code-behind of an editor view that links a scrollable display of channels and segments to
 * messenger traffic. Handlers are registered when the control loads and all of them are dropped
 * when it unloads, so it reacts to messages only while it is in the visual tree. Incoming messages
 * keep the horizontal scroller in proportion after zoom changes, keep the playback position inside
 * a 10% to 90% band of the visible width, recolor segment borders on selection, and answer
 * callback requests by showing file dialogs and passing the chosen results back. A playback-line
 * adorner is attached in the constructor, and mouse wheel input either zooms or steps playback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.ViewModel;
using Microsoft.Win32;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for ProjectEditor.xaml
    /// </summary>
    public partial class ProjectEditor : UserControl
    {
        /// <summary>
        /// Each access resolves the service again from the default provider; nothing is cached on
        /// the control.
        /// </summary>
        public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();

        public PlaybackViewModel PlaybackViewModel => Ioc.Default.GetService<PlaybackViewModel>();

        public ProjectEditorViewModel ProjectEditorViewModel => Ioc.Default.GetService<ProjectEditorViewModel>();

        public ProjectEditor()
        {
            InitializeComponent();

            // Runs after InitializeComponent because the adorner needs the channelDisplay element
            // that the markup creates.
            ConfigurePlaybackLine();

            // Registration waits for Loaded and is undone on Unloaded, so a control that is
            // reloaded registers once per load rather than stacking a second registration for the
            // same recipient and message type.
            Loaded += (sender, args) =>
            {
                Messenger.Register<ProjectEditor, NotificationMessage<Segment>>(this, (r, m) => r.HandleMessage(m));
                Messenger.Register<ProjectEditor, NotificationMessageWithCallback>(this,
                    (r, m) => r.HandleMessage(m));
                Messenger.Register<ProjectEditor, NotificationMessageWithCallback<string>>(this,
                    (r, m) => r.HandleMessage(m));
                Messenger.Register<ProjectEditor, NotificationMessage<double>>(this,
                    (r, m) => r.HandleMessage(m));
                Messenger.Register<ProjectEditor, PropertyChangedMessage<double>>(this,
                    (r, m) => r.HandleMessage(m));
            };
            Unloaded += (sender, args) => Messenger.UnregisterAll(this);
        }

        /// <summary>Handle a <see cref="PropertyChangedMessage{T}"/> of type double.</summary>
        /// <param name="message">message received</param>
        private void HandleMessage(PropertyChangedMessage<double> message) 
        {
            if (message.PropertyName == "EditorZoom")
            {
                try
                {
                    // The zero checks keep the ratio from dividing by zero. Example: Maximum 1000,
                    // zoom 1 to 2 and Value 300 give newMax 2000 and a new Value of 2000 * 300 /
                    // 1000 = 600, which keeps the view at the same relative place in the wider
                    // content.
                    if (scroller.Maximum != 0 && message.OldValue != 0 && message.NewValue != 0)
                    {
                        double newMax = scroller.Maximum / message.OldValue * message.NewValue;
                        scroller.Value = newMax * scroller.Value / scroller.Maximum;
                    }
                }
                catch (InvalidOperationException)
                {
                    
                }
            }
        }

        private void HandleMessage(NotificationMessage<double> message)
        {
            if (message.Notification == Messages.ProjectEditorCurrentPositionChanged)
            {
                // diff is where the playback position falls inside the visible width, with Content
                // read in the scroller's units. Example: width 1000, Value 500 and Content 1450
                // give a diff of 950, which is above 900, so Value becomes 550. Content 550 gives
                // a diff of 50, which is below 100, so Value becomes 450.
                double diff = message.Content - scroller.Value;
                if (diff > scroller.ActualWidth * 0.9)
                {
                    scroller.Value = message.Content - scroller.ActualWidth * 0.9;
                }
                else if (diff < scroller.ActualWidth * 0.1)
                {
                    scroller.Value = message.Content - scroller.ActualWidth * 0.1;
                }
            }
        }

        private void ConfigurePlaybackLine()
        {
            var playbackLineAdorner = new PlaybackLineAdorner(channelDisplay);
            // The bindings below resolve their paths from this view model, and the current time is
            // two-way so a value set on the adorner flows back to playback.
            playbackLineAdorner.DataContext = ProjectEditorViewModel;
            var currentTimeBinding = new Binding("MainViewModel.PlaybackViewModel.CurrentTimeInSeconds");
            currentTimeBinding.Mode = BindingMode.TwoWay;
            playbackLineAdorner.SetBinding(PlaybackLineAdorner.TotalSecondsProperty,
                currentTimeBinding);
            var zoomBinding = new Binding("MainViewModel.CurrentProject.EditorZoom");
            playbackLineAdorner.SetBinding(PlaybackLineAdorner.ZoomProperty,
                zoomBinding);
            var zeroSecondsBinding = new Binding("MainViewModel.PlaybackViewModel.ZeroTime.TotalSeconds");
            playbackLineAdorner.SetBinding(PlaybackLineAdorner.ZeroSecondsProperty,
                zeroSecondsBinding);
            AdornerLayer.GetAdornerLayer(channelDisplay).Add(playbackLineAdorner);
        }

        private void HandleMessage(NotificationMessageWithCallback message)
        {
            if (message.Notification == Messages.CanProjectEditorScroll)
            {
                // Reports true only when the scroller's Maximum is nonzero.
                message.Execute(scroller.Maximum != 0);
            }
            else if (message.Notification == Messages.AddVideoFileToChannel ||
                     message.Notification == Messages.AddVideoFileToChannelWithPlugin)
            {
                // A null or empty name means no file was picked, and then neither a length request
                // nor the original callback happens.
                string fileName = null;

                if (message.Notification == Messages.AddVideoFileToChannel)
                {
                    OpenFileDialog fileDialog = new();
                    if (fileDialog.ShowDialog() == true)
                    {
                        fileName = fileDialog.FileName;
                    }
                }
                else if (message.Notification == Messages.AddVideoFileToChannelWithPlugin)
                {
                    var importVideoFileShell = new VideoFileImportShell();
                    importVideoFileShell.ShowDialog();
                    fileName = importVideoFileShell.FileName;
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The busy indicator stays on until the GetVideoLength reply arrives; its
                    // callback clears the indicator and hands the duration and file name back to
                    // the original requester.
                    busyIndicator.IsBusy = true;
                    var openFileMessage = new NotificationMessageWithCallback<string>(fileName, Messages.GetVideoLength,
                        (TimeSpan length) =>
                        {
                            VideoFileDetails fileDetails = new VideoFileDetails { Duration = length, FileName = fileName };
                            busyIndicator.IsBusy = false;
                            message.Execute(fileDetails);
                        });
                    Messenger.Send(openFileMessage);
                }
            }
            else if (message.Notification == Messages.AddLogFileToChannel)
            {
                LogFileImportShell importLogFileShell = new LogFileImportShell();
                importLogFileShell.Owner = Window.GetWindow(this);
                importLogFileShell.ShowDialog();
                // The requester's callback runs only when the import dialog produced details.
                if (importLogFileShell.LogFileDetails != null)
                {
                    message.Execute(importLogFileShell.LogFileDetails);
                }
            }
            else if (message.Notification == Messages.LocateMissingSegmentFile)
            {
                OpenFileDialog fileDialog = new();
                if (fileDialog.ShowDialog() == true)
                {
                    message.Execute(fileDialog.FileName);
                }
            }
        }

        protected void HandleMessage(NotificationMessage<Segment> message)
        {
            if (message.Notification == Messages.SegmentSelected)
            {
                // Each TextBlock is assumed to sit in a StackPanel inside a Border, and the casts
                // throw otherwise. Every border is first reset to the normal or bad color, so the
                // previous selection is cleared. Segments that are not VideoSegment count as
                // valid.
                foreach (TextBlock child in ViewHelpers.FindVisualChildren<TextBlock>(channelDisplay))
                {
                    Border border = (Border)((StackPanel)child.Parent).Parent;
                    VideoSegment vidSeg = border.DataContext as VideoSegment;
                    bool isValid = true;
                    if (vidSeg != null)
                    {
                        isValid = vidSeg.IsValid;
                    }
                    if (isValid)
                        border.Background = (Brush)FindResource("SegmentColorBrush");
                    else
                        border.Background = (Brush)FindResource("BadSegmentColorBrush");
                    // An invalid segment keeps the bad color even when it is selected.
                    if (border.DataContext == message.Content && isValid)
                    {
                        border.Background = (Brush)FindResource("SelectedSegmentColorBrush");
                    }
                }
            }
        }

        private void channelDisplay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // With either Ctrl key held, wheeling up zooms in and wheeling down or zero zooms out,
            // each only if its command allows it.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Delta > 0)
                {
                    if (ProjectEditorViewModel.ZoomIncreaseCommand.CanExecute(null))
                    {
                        ProjectEditorViewModel.ZoomIncreaseCommand.Execute(null);
                    }
                }
                else
                {
                    if (ProjectEditorViewModel.ZoomDecreaseCommand.CanExecute(null))
                    {
                        ProjectEditorViewModel.ZoomDecreaseCommand.Execute(null);
                    }
                }
            }

            base.OnMouseWheel(e);
        }
        private bool FitsInWindow()
        {
            // True when the root grid is at least 150 units wider than the timeline.
            return rootGrid.ActualWidth >= timeline.ActualWidth + 150;
        }
        private void editChannel_Click(object sender, RoutedEventArgs e)
        {
            // The channel comes from the menu item's DataContext; the as-cast yields null for any
            // other type, and the message is sent either way.
            var message = new NotificationMessage<Channel>(((MenuItem)sender).DataContext as Channel,
                Messages.OpenChannelEditor);
            Messenger.Send(message);
        }

        private void addFile_Click(object sender, RoutedEventArgs e)
        {
            var channel = ((MenuItem)sender).DataContext as Channel;
            Ioc.Default.GetService<ProjectEditorViewModel>().AddSegment(channel);
        }

        private void timeline_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative delta steps backwards, and a positive or zero delta steps forward.
            if (e.Delta < 0)
            {
                Messenger.Send(Messages.GoBackwards);
            }
            else
            {
                Messenger.Send(Messages.GoForward);
            }
        }

        private void deleteChannel_Click(object sender, RoutedEventArgs e)
        {
            var message = new NotificationMessage<Channel>(((MenuItem)sender).DataContext as Channel,
                Messages.DeleteChannel);
            Messenger.Send(message);
        }
    }
}
