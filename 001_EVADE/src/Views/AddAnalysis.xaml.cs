/*
 * Window for adding an analysis that closes itself when the shared messenger sends the
 * CloseNewAnalysis string. It registers in the constructor, unregisters on unload, and detaches
 * the hosted analyzer view when closed.
 */
using System.Windows;
using System.Windows.Controls;
using EVADE.ViewModel;
using EVADE.Messaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
namespace EVADE.Views
{
    public partial class AddAnalysis : Window
    {
        public AddAnalysis()
        {
            this.InitializeComponent();

            // The recipient r is this window, passed back so the handler captures nothing.
            Messenger.Register<AddAnalysis, string>(this, (r, message) =>
            {
                if (message == Messages.CloseNewAnalysis)
                {
                    r.Close();
                }
            });

            this.Unloaded += AddAnalysis_Unloaded;
            // An analyzer's view is one shared instance, so the closed window lets go of it for the next.
            this.Closed += (sender, args) => analyzerView.Content = null;
        }

        private void AddAnalysis_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Messenger.UnregisterAll(this);
        }

        /// <summary>
        /// Resolved from Ioc on every access; register and unregister rely on getting the same
        /// instance each time.
        /// </summary>
        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

    }
}
