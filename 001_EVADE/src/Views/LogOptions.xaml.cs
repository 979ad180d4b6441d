/*
 * Options window that opens the add-threshold dialog and closes itself in response to messenger
 * messages, then unregisters from the messenger when unloaded.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;
using System.Windows;

namespace EVADE.Views;

public partial class LogOptions : Window
{
    public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();
    
    public LogOptions()
    {
        InitializeComponent();
        Messenger.Register<LogOptions, string>(this,
            (r, m) => r.HandleMesasge(m));
        // The dialog's view model is given the sender, cast to LogOptionsViewModel, as the options
        // it adds a threshold to.
        Messenger.Register<LogOptions, NotificationMessage>(this,
            (r, m) => r.HandleMessage(m));
        Unloaded += LogOptions_Unloaded;
    }

    private void HandleMessage(NotificationMessage message)
    {
        if (message.Notification == Messages.AddThreshold)
        {
            AddThreshold thresholdDialog = new();
            ((AddThresholdViewModel)thresholdDialog.DataContext).OptionsViewModel =
                (LogOptionsViewModel)message.Sender;
            thresholdDialog.Owner = this;
            // The threshold dialog is modal and owned by this window.
            thresholdDialog.ShowDialog();
        }
    }

    private void LogOptions_Unloaded(object sender, RoutedEventArgs e)
    {
        // Drops both registrations, so a closed window no longer receives messages.
        Messenger.UnregisterAll(this);
    }

    private void HandleMesasge(string message)
    {
        if (message == Messages.CloseLogOptions)
        {
            Close();
        }
    }
}
