/*
 * Code-behind for a channel analysis view that exposes the messenger, the main view model and its
 * typed DataContext.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;

namespace EVADE.Views;

public partial class LogChannelAnalysis : UserControl
{
    public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();

    public MainViewModel MainViewModel => Ioc.Default.GetService<MainViewModel>();

    /// <summary>
    /// The cast throws if the DataContext is a different type.
    /// </summary>
    public LogChannelAnalysisViewModel ViewModel => (LogChannelAnalysisViewModel)DataContext;

    public LogChannelAnalysis()
    {
        InitializeComponent();
    }
}
