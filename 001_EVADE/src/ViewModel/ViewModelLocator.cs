using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EVADE.ViewModel;

/// <summary>
/// Sets up the services and view models that the program reads from Ioc, and hands views the
/// view models they bind to. Making a locator is cheap; the container is set up once, by App.
/// </summary>
public class ViewModelLocator
{
    /// <summary>
    /// Called once, before the main window is made. The messenger is the one the view models use
    /// by default, so views and view models hear each other.
    /// </summary>
    public static void ConfigureServices()
    {
        Ioc.Default.ConfigureServices(new ServiceCollection()
            .AddSingleton<IMessenger>(WeakReferenceMessenger.Default)
            .AddSingleton<ILogger, NLogLogger>()
            .AddSingleton<IMetrics, UsageMetrics>()
            .AddSingleton<IRecentProjects, RecentProjectStore>()
            .AddSingleton<IProjectManager, XMLProjectManager>()
            .AddSingleton<MainViewModel>()
            .AddSingleton<PlaybackViewModel>()
            .AddSingleton<ProjectEditorViewModel>()
            .AddSingleton<ChannelEditorViewModel>()
            .AddSingleton<LogFileImportViewModel>()
            .AddSingleton<VideoChannelOptionsViewModel>()
            .BuildServiceProvider());
    }

    public MainViewModel Main => Ioc.Default.GetService<MainViewModel>();

    public PlaybackViewModel Playback => Ioc.Default.GetService<PlaybackViewModel>();

    public ProjectEditorViewModel ProjectEditor => Ioc.Default.GetService<ProjectEditorViewModel>();

    public ChannelEditorViewModel ChannelEditor => Ioc.Default.GetService<ChannelEditorViewModel>();

    public LogFileImportViewModel LogFileImport => Ioc.Default.GetService<LogFileImportViewModel>();

    public VideoChannelOptionsViewModel VideoOptions => Ioc.Default.GetService<VideoChannelOptionsViewModel>();

    // The dialogs below get a new view model each, which reads the current channel and playback
    // state when it is made.

    public AddAnalysisViewModel AddAnalysis => new AddAnalysisViewModel();

    public AddBookmarkViewModel AddBookmark => new AddBookmarkViewModel();

    public AddThresholdViewModel AddThreshold => new AddThresholdViewModel();

    public BookmarkGenerationViewModel BookmarkGeneration => new BookmarkGenerationViewModel();

    public LogOptionsViewModel LogOptions => new LogOptionsViewModel();
}
