/*
 * Backs the window that lists one log channel's analyses. It holds the channel window it
 * describes, tracks the selected analysis, and offers commands to delete that analysis after
 * confirmation or to open bookmark generation for the channel. The parameterless constructor fills
 * it with generated test data, while the other wires it to a real channel window. AnalysesExist is
 * kept current by listening to the channel's analysis collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Versioning;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Model;
using EVADE.Plugins;
using EVADE.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EVADE.ViewModel;

public class LogChannelAnalysisViewModel : WindowViewModel
{
    private Analysis _selectedAnalysis;

    /// <summary>
    /// ActivatorUtilitiesConstructor makes dependency injection choose this constructor over the
    /// other one.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public LogChannelAnalysisViewModel()
    {
        LogChannelViewModel = GetTestData();
        OpenBookmarkGeneration = new RelayCommand(OpenBookmarksWindow);
        DeleteAnalysisCommand = new RelayCommand(DeleteAnalysis);
    }

    public LogChannelAnalysisViewModel(LogChannelViewModel vm)
    {
        LogChannelViewModel = vm;
        // The suffix keeps this window's Id apart from the channel window's, so "ch1" gives
        // "ch1Analysis". The title likewise becomes the channel title followed by " - Analysis".
        Id = vm.Channel.Id + "Analysis";
        Title = LogChannelViewModel.Title + " - Analysis";
        OpenBookmarkGeneration = new RelayCommand(OpenBookmarksWindow);
        DeleteAnalysisCommand = new RelayCommand(DeleteAnalysis);

        // The subscription is made once, against the collection present now, and only when the
        // channel has an Analyses collection.
        if (LogChannelViewModel is {Channel: {}} && (LogChannelViewModel.Channel as LogChannel).Analyses != null)
        {
            (LogChannelViewModel.Channel as LogChannel).Analyses.CollectionChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(AnalysesExist));
            };
        }
    }

    public LogChannelViewModel LogChannelViewModel { get; set; }

    /// <summary>
    /// False when there is no channel window, no channel, no collection, or an empty collection.
    /// </summary>
    public bool AnalysesExist => LogChannelViewModel is {Channel: {}} && (LogChannelViewModel.Channel as LogChannel).Analyses != null && (LogChannelViewModel.Channel as LogChannel).Analyses.Any();

    public Analysis SelectedAnalysis
    {
        get => _selectedAnalysis;
        set
        {
            _selectedAnalysis = value;
            OnPropertyChanged();
        }
    }

    public RelayCommand OpenBookmarkGeneration { get; set; }
    public RelayCommand DeleteAnalysisCommand { get; set; }

    private void DeleteAnalysis()
    {
        var dp = new DialogParameters
        {
            Title = "Delete Analysis?", Message = "Are you sure you want to delete this analysis?"
        };
        // Deletion and clearing the selection happen only inside the confirm callback.
        Messenger.Send(new NotificationMessageWithCallback<DialogParameters>(dp, Messages.Confirm, () =>
        {
            // Closes the derived chart of an analysis whose value is a list of points.
            if (SelectedAnalysis != null)
                Messenger.Send(new NotificationMessage<Analysis>(SelectedAnalysis, Messages.DerivedAnalysisRemoved));
            (LogChannelViewModel.Channel as LogChannel).Analyses.Remove(SelectedAnalysis);
            // The removed analysis no longer stays selected in the view.
            SelectedAnalysis = null;
        }));
    }

    /// <summary>
    /// Builds a placeholder channel window whose log channel holds one analysis named "Max",
    /// spanning 0 to 60 seconds and shown on the chart.
    /// </summary>
    public LogChannelViewModel GetTestData()
    {
        var lcvm = new LogChannelViewModel {Channel = new LogChannel()};
        var segment = new LogSegment();
        segment.Data = new ObservableCollection<DataPoint>(RandomDataGenerator.GetRandomData(60, 1, 1, 0.1d));

        ((LogChannel)lcvm.Channel).Analyses = new ObservableCollection<Analysis>()
        {
            new Analysis()
            {
                Name = "Max",
                Start = new TimeSpan(),
                End = new TimeSpan(0, 0, 60),
                ShowOnChart = true,
                Value = new DataPoint(4.0, 20.0)
            }
        };
        return lcvm;
    }

    public void OpenBookmarksWindow()
    {
        // CurrentChannel is set before sending, so it already holds this channel when a receiver
        // handles the message.
        MainViewModel.CurrentChannel = LogChannelViewModel.Channel;
        Messenger.Send(Messages.OpenBookmarkGeneration);
    }
}
