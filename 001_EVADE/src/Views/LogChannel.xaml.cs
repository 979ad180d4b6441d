/*
 * Code-behind for a log channel chart. It acts on zoom and options messages only when they name
 * its own view model. Wheel turns send step messages. Moving the scroll graph pauses playback. It
 * subscribes to the messenger on Loaded and unsubscribes on Unloaded, so a reloaded control
 * registers again.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVADE.Views;

public partial class LogChannel : UserControl
{
    /// <summary>
    /// Both services are looked up in the container on each access.
    /// </summary>
    public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();
    public PlaybackViewModel PlaybackViewModel => Ioc.Default.GetService<PlaybackViewModel>();

    public LogChannel()
    {
        InitializeComponent();
        Loaded += LogChannel_Loaded;
        Unloaded += LogChannel_Unloaded;
    }

    private void LogChannel_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        Messenger.Register<LogChannel, NotificationMessage<LogChannelViewModel>>(this,
            (r, m) => r.HandleMessage(m));
    }

    private void HandleMessage(NotificationMessage<LogChannelViewModel> message)
    {
        // The content must be the same instance as this control's DataContext, so only the
        // targeted channel responds.
        if (message.Notification == Messages.OpenLogOptions && message.Content == this.DataContext)
        {
            LogOptions options = new()
            {
                Owner = System.Windows.Window.GetWindow(this)
            };
            // The options window is modal and owned by this control's window.
            options.ShowDialog();
        }
        else if (message.Notification == Messages.ZoomIn && this.DataContext == message.Content)
        {
            chart.ZoomInX();
        }
        else if (message.Notification == Messages.ZoomOut && this.DataContext == message.Content)
        {
            chart.ZoomOutX();
        }
        else if (message.Notification == Messages.ZoomFit && this.DataContext == message.Content)
        {
            chart.ZoomMaxX();
        }
    }

    private void LogChannel_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        Messenger.UnregisterAll(this);
    }

    private void ScrollGraph_PositionChanged(object sender, System.Windows.RoutedEventArgs e)
    {
        if (PlaybackViewModel.IsPlaying)
        {
            PlaybackViewModel.Pause();
        }
    }

    private void ContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
    {
        ContextMenu menu = (ContextMenu)sender;
        // A context menu is not in the control's visual tree, so it does not inherit the
        // DataContext and gets it here when it opens.
        menu.DataContext = DataContext;
    }

    private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // With Ctrl held, the wheel sends no step message.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            return;
        }

        // A negative delta steps backwards; any other delta, zero included, steps forward.
        if (e.Delta < 0)
        {
            Messenger.Send(Messages.GoBackwards);
        }
        else
        {
            Messenger.Send(Messages.GoForward);
        }
    }
}
