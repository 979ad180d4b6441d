using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Plugins;
using System.Linq;
using System.Windows;

namespace EVADE.Views;

public partial class LogFileImportShell : Window
{
    public LogFileDetails LogFileDetails { get; set; }
    
    public IMessenger Messenger => Ioc.Default.GetService<IMessenger>();
    
    public LogFileImportShell()
    {
        InitializeComponent();
        // The import view model is shared: an importer kept from a channel of another data type
        // is not offered for this one.
        var viewModel = (ViewModel.LogFileImportViewModel)DataContext;
        if (viewModel.SelectedImporter != null && !viewModel.AvailableImporters.Contains(viewModel.SelectedImporter))
            viewModel.SelectedImporter = null;
        // An importer's view is one shared instance, so the closed window lets go of it for the next.
        Closed += (sender, args) => importerView.Content = null;
        // Plain string messages close the window. Notifications carry the details of the file to
        // import.
        Messenger.Register<LogFileImportShell, NotificationMessage<LogFileDetails>>(this,
            (r, m) => r.HandleMessage(m));
        Messenger.Register<LogFileImportShell, string>(this,
            (r, m) => r.HandleMessage(m));
    }

    private void HandleMessage(string message)
    {
        if (message == Messages.CloseImportWindow)
        {
            Close();
        }
    }
    
    private void HandleMessage(NotificationMessage<LogFileDetails> message)
    {
        if (message.Notification == Messages.ImportData)
        {
            // Keeps only the latest ImportData details, so a later message replaces an earlier
            // one.
            LogFileDetails = message.Content;
        }
    }
}
