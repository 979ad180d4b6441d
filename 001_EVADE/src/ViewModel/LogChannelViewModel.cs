/*
 * Turns a log channel's segments into one time-ordered list of chart points and exposes the chart
 * commands for its window. Each segment's points are shifted by that segment's offset, and the
 * segments are joined in offset order. The list is rebuilt when Channel is assigned, when a
 * segment is added, removed or changed, and when a SegmentOffsetChanged message names this
 * channel. Most commands record this channel as MainViewModel.CurrentChannel and then send a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;

namespace EVADE.ViewModel;

/// <summary>
/// The LogChannelViewModel is responsible for storing the data that makes up the Time-series data.
/// </summary>
public class LogChannelViewModel : ChannelViewModel
{
    /// <summary>
    /// UpdateData rebuilds this list in place, and replaces it with an empty list first if it was
    /// set to null.
    /// </summary>
    private List<DataPoint> _data;
    private bool _analysesAreValid;

    public LogChannelViewModel()
    {
        _data = new List<DataPoint>();
        DecreaseXZoomCommand = new RelayCommand(() =>
        {
            Messenger.Send(
                new NotificationMessage<LogChannelViewModel>(this, Messages.ZoomOut));
        });
        IncreaseXZoomCommand = new RelayCommand(() =>
        {
            Messenger.Send(
                new NotificationMessage<LogChannelViewModel>(this, Messages.ZoomIn));
        });
        ZoomFitCommand = new RelayCommand(() =>
        {
            ((LogChannel)Channel).Options.MaxValue = ChartScale.AutoScaleAll;
            ((LogChannel)Channel).Options.MinValue = ChartScale.AutoScaleAll;

            Messenger.Send(new NotificationMessage<LogChannelViewModel>(this,
Messages.ZoomFit));
        });
        OpenOptionsCommand = new RelayCommand(() =>
        {
            MainViewModel.CurrentChannel = Channel;
            Messenger.Send(new NotificationMessage<LogChannelViewModel>(this,
Messages.OpenLogOptions));
        });
        OpenAddBookmark = new RelayCommand(OpenAddBookmarkWindow);
        OpenBookmarkGeneration = new RelayCommand(OpenBookmarkGenerationWindow);
        // The command cannot run for a DerivedChannelViewModel.
        OpenAddAnalysis = new RelayCommand(NewAnalysis, () => this is not DerivedChannelViewModel);
        OpenAddPeaks = new RelayCommand(OpenAddPeaksWindow);
        // Listening to its own PropertyChanged lets every Channel assignment, including the one in
        // DerivedChannelViewModel's constructor, hook the new channel's segments.
        PropertyChanged += LogChannelViewModel_PropertyChanged;
        // The handler gets the recipient as r instead of capturing this, and reacts only to
        // segments that belong to this window's channel.
        Messenger.Register<LogChannelViewModel, NotificationMessage<Segment>>(this, (r, message) =>
        {
            if (message.Notification == Messages.SegmentOffsetChanged && message.Content.Channel == r.Channel)
            {
                r.UpdateData();
            }
        });
    }

    public List<DataPoint> Data
    {
        get => _data;
        set
        {
            _data = value;
            OnPropertyChanged();
        }
    }

    public bool AnalysesAreValid
    {
        get => _analysesAreValid;
        set
        {
            _analysesAreValid = value;
            OnPropertyChanged();
        }
    }

    public virtual string Units => ((LogChannel)Channel).Units;
    public RelayCommand DecreaseXZoomCommand { get; set; }
    public RelayCommand IncreaseXZoomCommand { get; set; }
    public RelayCommand ZoomFitCommand { get; set; }
    public RelayCommand OpenOptionsCommand { get; set; }
    public RelayCommand OpenAddBookmark { get; set; }
    public RelayCommand OpenAddPeaks { get; set; }
    public RelayCommand OpenBookmarkGeneration { get; set; }
    public RelayCommand OpenAddAnalysis { get; set; }

    private void LogChannelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Channel")
        {
            // Segments present now each get a property handler, and the collection handler makes
            // additions and removals rebuild Data too.
            Channel.Segments.CollectionChanged += Segments_CollectionChanged;

            foreach (var segment in Channel.Segments)
            {
                segment.PropertyChanged += segment_PropertyChanged;
            }
                
            UpdateData();
        }
    }

    private void segment_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdateData();
    }

    private void Segments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateData();
    }

    /// <summary>
    /// Updates the LogChannel's Data. This method will update anything related to <see cref="DataPoint"/>s.
    /// </summary>
    private void UpdateData()
    {
        // Without a channel, the existing Data is left unchanged.
        if (Channel == null) return;
        if (Data == null) Data = new List<DataPoint>();
        Data.Clear();

        foreach (Segment segment in Channel.Segments.OrderBy(o => o.Offset))
        {
            // Every segment is cast to LogSegment, and segments without data are skipped. A point
            // at X = 2.5 in a segment offset by 30 seconds lands at X = 32.5.
            if (((LogSegment)segment).Data != null)
                Data.AddRange(((LogSegment)segment).Data.Select(s => new DataPoint
                {
                    X = s.X + segment.Offset.TotalSeconds, Y = s.Y
                }));
        }

        // Data must be announced explicitly, because Clear and AddRange change the list without
        // going through its setter.
        OnPropertyChanged(nameof(Units));
        OnPropertyChanged(nameof(Data));
    }

    public void OpenAddBookmarkWindow()
    {
        // The content is the playback position at the moment the command runs.
        Messenger.Send(
            new NotificationMessage<TimeSpan>(MainViewModel.PlaybackViewModel.ElapsedTime, Messages.OpenAddBookmark));
    }

    public void OpenBookmarkGenerationWindow()
    {
        // CurrentChannel is set first, so it holds this channel by the time the message is
        // handled.
        MainViewModel.CurrentChannel = Channel;
        Messenger.Send(Messages.OpenBookmarkGeneration);
    }

    public void NewAnalysis()
    {
        MainViewModel.CurrentChannel = Channel;
        Messenger.Send(Messages.OpenNewAnalysis);
    }

    private void OpenAddPeaksWindow()
    {
        // Sends the same OpenBookmarkGeneration message as OpenBookmarkGenerationWindow.
        MainViewModel.CurrentChannel = Channel;
        Messenger.Send(Messages.OpenBookmarkGeneration);
    }
}
