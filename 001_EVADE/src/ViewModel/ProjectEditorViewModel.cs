using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;

namespace EVADE.ViewModel;

/// <summary>
/// The project editor window: channels and their segments on one timeline. Its zoom, in pixels
/// per second, is kept in the project. MainViewModel builds this one in its own constructor, so
/// nothing here may ask for MainViewModel before the first command or message.
/// </summary>
public class ProjectEditorViewModel : WindowViewModel
{
    private const double ZoomFactor = 1.2;
    private const double MinZoom = 0.01;
    private const double MaxZoom = 100;

    public ProjectEditorViewModel()
    {
        Title = "Project Editor";
        Id = "projectEditor";
        ZoomIncreaseCommand = new RelayCommand(() => SetZoom(Zoom * ZoomFactor), () => Zoom < MaxZoom);
        ZoomDecreaseCommand = new RelayCommand(() => SetZoom(Zoom / ZoomFactor), () => Zoom > MinZoom);
        ZoomFitCommand = new RelayCommand(ZoomFit);

        Messenger.Register<ProjectEditorViewModel, NotificationMessage<Segment>>(this, (r, m) => r.HandleMessage(m));
        Messenger.Register<ProjectEditorViewModel, string>(this, (r, m) =>
        {
            // Another project brings its own zoom.
            if (m == Messages.CurrentProjectChanged)
            {
                r.ZoomIncreaseCommand.NotifyCanExecuteChanged();
                r.ZoomDecreaseCommand.NotifyCanExecuteChanged();
            }
        });
    }

    public RelayCommand ZoomIncreaseCommand { get; set; }
    public RelayCommand ZoomDecreaseCommand { get; set; }
    public RelayCommand ZoomFitCommand { get; set; }

    private double Zoom => MainViewModel.CurrentProject.EditorZoom;

    /// <summary>
    /// Asks the view for a file through the importers (for a log, those of the channel's data
    /// type) and adds it to the channel as a segment after its last one.
    /// </summary>
    public void AddSegment(Channel channel)
    {
        if (channel is LogChannel logChannel)
        {
            // The import window offers the importers for the current channel's data type.
            MainViewModel.CurrentChannel = channel;
            Messenger.Send(new NotificationMessageWithCallback(Messages.AddLogFileToChannel, new Action<LogFileDetails>(details =>
            {
                logChannel.Units = details.Units;
                channel.Segments.Add(new LogSegment
                {
                    FileLocation = details.Name,
                    Duration = details.Duration,
                    Offset = EndOfLastSegment(channel),
                    Data = new ObservableCollection<DataPoint>(details.Data)
                });
            })));
        }
        else if (channel is VideoChannel)
        {
            // The view offers the video importers, as it offers the log importers for a log.
            Messenger.Send(new NotificationMessageWithCallback(Messages.AddVideoFileToChannelWithPlugin, new Action<VideoFileDetails>(details =>
            {
                channel.Segments.Add(new VideoSegment
                {
                    FileLocation = details.FileName,
                    Duration = details.Duration,
                    Offset = EndOfLastSegment(channel)
                });
            })));
        }
    }

    /// <summary>
    /// Asks the view where the missing file of a video segment is now.
    /// </summary>
    public void LocateMissingSegmentFile(VideoSegment segment)
    {
        Messenger.Send(new NotificationMessageWithCallback(Messages.LocateMissingSegmentFile, new Action<string>(fileName =>
        {
            segment.FileLocation = fileName;
            segment.IsValid = true;
            // Redraws the segment in the colour of a selected, valid one.
            Messenger.Send(new NotificationMessage<Segment>(segment, Messages.SegmentSelected));
        })));
    }

    /// <summary>
    /// Makes the segment viewers forget their selected segment.
    /// </summary>
    public void ClearSelectedSegment()
    {
        Messenger.Send(new NotificationMessage(Messages.ClearSelectedSegment));
    }

    private void HandleMessage(NotificationMessage<Segment> message)
    {
        if (message.Notification != Messages.SegmentSelected)
        {
            return;
        }

        // No segment is selected once the selected one is deleted.
        if (message.Content == null)
        {
            ClearSelectedSegment();
        }
        else if (message.Content is VideoSegment { IsValid: false } segment)
        {
            LocateMissingSegmentFile(segment);
        }
    }

    private static TimeSpan EndOfLastSegment(Channel channel)
    {
        return channel.Segments.Select(s => s.Offset + s.Duration).DefaultIfEmpty(TimeSpan.Zero).Max();
    }

    private void SetZoom(double zoom)
    {
        var oldZoom = Zoom;
        MainViewModel.CurrentProject.EditorZoom = Math.Clamp(zoom, MinZoom, MaxZoom);
        ZoomIncreaseCommand.NotifyCanExecuteChanged();
        ZoomDecreaseCommand.NotifyCanExecuteChanged();
        // The view keeps its scroll position relative to the new zoom.
        Broadcast(oldZoom, Zoom, nameof(Project.EditorZoom));
    }

    /// <summary>
    /// Zooms in until the editor has to scroll, then out until the whole project is in view, so
    /// the project fills the editor's width.
    /// </summary>
    private void ZoomFit()
    {
        while (MainViewModel.CurrentProject.TotalDuration > TimeSpan.Zero && ZoomIncreaseCommand.CanExecute(null) && !CanProjectEditorScroll())
        {
            SetZoom(Zoom * ZoomFactor);
        }

        while (ZoomDecreaseCommand.CanExecute(null) && CanProjectEditorScroll())
        {
            SetZoom(Zoom / ZoomFactor);
        }
    }

    private bool CanProjectEditorScroll()
    {
        var canScroll = false;
        Messenger.Send(new NotificationMessageWithCallback(Messages.CanProjectEditorScroll, new Action<bool>(result => canScroll = result)));
        return canScroll;
    }
}
