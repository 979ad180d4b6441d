using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for VideoOptions.xaml
    /// </summary>
    public partial class VideoOptions : Window
    {
        public VideoOptions()
        {
            InitializeComponent();
            // Closes on a plain string CloseVideoOptions message; channels hear OpenVideoOptions
            // through their own message type.
            Messenger.Register<VideoOptions, string>(this, (r, m) => r.HandleMesasge(m));
            Unloaded += this.VideoOptions_Unloaded;
        }

        private void VideoOptions_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering on unload stops a closed window from handling later messages.
            Messenger.UnregisterAll(this);
        }

        private void HandleMesasge(string message)
        {
            if (message == EVADE.Messaging.Messages.CloseVideoOptions)
            {
                this.Close();
            }
        }

        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }
    }
}
