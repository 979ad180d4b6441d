/*
 * Threshold window that closes on the CloseAddThreshold message and selects the value box's text
 * when it gains focus. It registers on Loaded, so messages sent before the window loads are not
 * received, and unregisters on Unloaded.
 */
using EVADE.Messaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;

namespace EVADE.Views
{
    public partial class AddThreshold : Window
    {
        public AddThreshold()
        {
            this.InitializeComponent();

            this.Loaded += this.AddThreshold_Loaded;
            this.Unloaded += this.AddThreshold_Unloaded;
        }

        private void AddThreshold_Loaded(object sender, RoutedEventArgs e)
        {
            // Pairs with UnregisterAll in Unloaded; the toolkit messengers reject a second
            // registration of the same recipient and message type, so each Loaded must follow an
            // Unloaded.
            Messenger.Register<AddThreshold, string>(this, (r, m) =>
            {
                r.HandleMessage(m);
            });
        }

        private void AddThreshold_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.UnregisterAll(this);
        }

        private void HandleMessage(string message)
        {
            if (message == Messages.CloseAddThreshold)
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

        private void value_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all lets typed input replace the current value rather than append to it.
            this.value.SelectAll();
        }
    }
}
