/*
 * Bookmark-adding window that listens on the shared messenger and closes when it receives the
 * CloseBookmarkWindow string.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for AddBookmarkWindow.xaml
    /// </summary>
    public partial class AddBookmarkWindow : Window
    {
        public AddBookmarkWindow()
        {
            this.InitializeComponent();

            // Registered in the constructor rather than on Loaded, so a close message can arrive
            // even before the window is shown.
            Messenger.Register<AddBookmarkWindow, string>(this, (r, message) =>
            {
                if (message == Messages.CloseBookmarkWindow)
                {
                    r.Close();
                }
            });

            this.Unloaded += AddBookmarkWindow_Unloaded;
        }

        private void AddBookmarkWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes every message registration made for this window, not only the close handler.
            Messenger.UnregisterAll(this);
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
