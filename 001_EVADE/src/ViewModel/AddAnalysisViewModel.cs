/*
 * Lets the user run a chosen analyzer plugin over the current log channel between a start and an
 * end time, then stores the result on that channel. The constructor sets the default window to the
 * whole project, shifted by the playback ZeroTime. It then wires the commands and fills Analyzers
 * through MEF composition. AddAnalysis flattens the channel's segments into one offset-adjusted
 * point list. It filters that list to the window, sorts it by X and runs the analyzer on a worker
 * thread. The result becomes an Analysis, and the dialog is closed by sending CloseNewAnalysis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;
using EVADE.Services;

namespace EVADE.ViewModel;

public class AddAnalysisViewModel : EvadeObservableRecipient
{
    private TimeSpan _endTime;
    private IAnalyzer _selectedAnalyzer;
    private TimeSpan _startTime;
    private bool _isBusy;

    public AddAnalysisViewModel()
    {
        _startTime = MainViewModel.PlaybackViewModel.ZeroTime;
        _endTime = MainViewModel.CurrentProject.TotalDuration + MainViewModel.PlaybackViewModel.ZeroTime;
        // The command can run only while an analyzer is selected; the SelectedAnalyzer setter
        // calls NotifyCanExecuteChanged so that bound controls re-evaluate this.
        AddAnalysisCommand = new RelayCommand(AddAnalysis, () => SelectedAnalyzer != null);
        CancelAnalysisCommand = new RelayCommand(() => Messenger.Send(Messages.CloseNewAnalysis));
        // Current playback time is on the same ZeroTime-shifted scale as StartTime and EndTime, so
        // it is copied across unchanged.
        SetStartTime = new RelayCommand(() => { StartTime = MainViewModel.PlaybackViewModel.CurrentTime; });
        SetEndTime = new RelayCommand(() => { EndTime = MainViewModel.PlaybackViewModel.CurrentTime; });
        // If composition throws, the error is logged and reported, and Analyzers may stay unset.
        InitializePlugins();
    }

    /// <summary>
    /// Filled by ComposeParts in InitializePlugins from the application's CompositionContainer.
    /// </summary>
    [ImportMany]
    public IEnumerable<IAnalyzer> Analyzers { get; set; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    /// <summary>
    /// Resolved from the IoC container's MainViewModel on every read; the cast requires the current
    /// channel to be a LogChannel.
    /// </summary>
    public LogChannel Channel => (LogChannel)CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<MainViewModel>().CurrentChannel;

    public TimeSpan EndTime
    {
        get => _endTime;
        set
        {
            _endTime = value;
            OnPropertyChanged(nameof(EndTime));
        }
    }

    public IAnalyzer SelectedAnalyzer
    {
        get => _selectedAnalyzer;
        set
        {
            _selectedAnalyzer = value;
            OnPropertyChanged(nameof(SelectedAnalyzer));
            AddAnalysisCommand.NotifyCanExecuteChanged();
        }
    }

    public TimeSpan StartTime
    {
        get => _startTime;
        set
        {
            _startTime = value;
            OnPropertyChanged(nameof(StartTime));
        }
    }

    public RelayCommand AddAnalysisCommand { get; set; }

    public RelayCommand CancelAnalysisCommand { get; set; }

    public RelayCommand SetEndTime { get; set; }

    public RelayCommand SetStartTime { get; set; }

    protected async void AddAnalysis()
    {
        if (SelectedAnalyzer == null)
        {
            Messenger.Send(Messages.CloseNewAnalysis);
            return;
        }

        MainViewModel.CurrentChannel = Channel;

        AnalysisResult result = null;

        // Points are gathered on the calling thread before the work moves to Task.Run.
        var dataPointsWithOffsets = GetDataPointsWithOffsets();

        try
        {
            // Window bounds are converted to data seconds by subtracting ZeroTime; e.g. ZeroTime
            // 10 s, StartTime 15 s and EndTime 40 s keep points with X from 5 to 30, inclusive.
            var zeroTime = MainViewModel.PlaybackViewModel.ZeroTime.TotalSeconds;

            IsBusy = true;
            Metrics.TrackAnalysisRun(SelectedAnalyzer.AnalysisName);
            // Calculate runs off the UI thread while IsBusy is true; an exception it throws
            // resurfaces at the await and is caught below.
            await Task.Run(() =>
            {
                result = SelectedAnalyzer.Calculate(dataPointsWithOffsets.Where(q => q.X >= StartTime.TotalSeconds - zeroTime && q.X <= EndTime.TotalSeconds - zeroTime)
                    .OrderBy(o => o.X));
            });
        }
        catch (Exception e)
        {
            // On failure result stays null, so no analysis is added, but the dialog is still
            // closed.
            Logger.Log(Severity.Error, "Error in analysis '" + SelectedAnalyzer.AnalysisName + "' --- " + e.Message, e);
            Messenger.Send(new NotificationMessage<string>("There was an error during the analysis: " + e.Message, Messages.Error));
        }
        finally
        {
            IsBusy = false;
        }

        // A null result from the analyzer is skipped without any message.
        if (result != null)
        {
            var analysis = new Analysis();
            analysis.Start = StartTime;
            analysis.End = EndTime;
            analysis.Name = SelectedAnalyzer.AnalysisName;
            analysis.Units = result.Units;
            analysis.Value = result.Value;
            Channel.Analyses.Add(analysis);
            // A sequence of DataPoint is treated as a derived series; the name prefix is applied
            // after the Add, and it shows in the stored analysis because the same object is held.
            if (analysis.Value is IEnumerable<DataPoint>)
            {
                analysis.Name = MainViewModel.CurrentChannel.ChannelName + " - " + analysis.Name;
                Messenger.Send(new NotificationMessage<Analysis>(analysis, Messages.DerivedAnalysisAdded));
            }
        }

        Messenger.Send(Messages.CloseNewAnalysis);
    }

    protected void InitializePlugins()
    {
        try
        {
            AttributedModelServices.ComposeParts(((App)Application.Current).CompositionContainer, this);
        }
        catch (ReflectionTypeLoadException rtl)
        {
            // Each loader exception is logged separately before a single user notification is
            // sent.
            foreach (var loaderException in rtl.LoaderExceptions)
            {
                Logger.Log(Severity.Error, "Error loading analysis: '" + loaderException.Message, loaderException);
            }

            Messenger.Send(new NotificationMessage<string>("There was an error loading the analyzers. One of the plugins might be invalid. Check the log for more information.", Messages.Error));
        }
        catch (Exception e)
        {
            Logger.Log(Severity.Error, "Error loading analyzers: '" + e.Message, e);
            Messenger.Send(new NotificationMessage<string>("There was an unexpected error loading the analyzers: " + e.Message, Messages.Error));
        }
    }

    private List<DataPoint> GetDataPointsWithOffsets()
    {
        var dataPointsWithOffsets = new List<DataPoint>();
        // Only LogSegment instances contribute; segments are appended in collection order, and the
        // list is left unsorted because AddAnalysis sorts it.
        foreach (var segment in Channel.Segments.OfType<LogSegment>())
        {
            // Each X is shifted by its segment's offset; e.g. offset 120 s and X 3.5 give 123.5.
            dataPointsWithOffsets.AddRange(segment.Data.Select(s => new DataPoint { X = s.X + segment.Offset.TotalSeconds, Y = s.Y }));
        }

        return dataPointsWithOffsets;
    }
}
