/*
 * Channel editor window that closes when the shared messenger sends the CloseChannelEditor string.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Plugins;
using EVADE.Messaging;
using EVADE.ViewModel;
using EVADE.Model;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for ChannelEditor.xaml
    /// </summary>
    public partial class ChannelEditor : Window
    {
        public ChannelEditor()
        {
            this.InitializeComponent();

            Messenger.Register<ChannelEditor, string>(this, (r, m) =>
            {
                // Every string message on the messenger reaches HandleChannelMessage, which
                // ignores all but the close message.
                r.HandleChannelMessage(m);
            });
        }

        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        private void HandleChannelMessage(string message)
        {
            if (message == Messages.CloseChannelEditor)
            {
                this.Close();
            }
        }
    }
}
