/*
 * Code-behind for a user control whose bookmarks grid turns Enter presses into a rightward focus
 * move; the messenger is fetched from the default IoC container on each access.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Messaging;

using Ioc = CommunityToolkit.Mvvm.DependencyInjection.Ioc;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for Playback.xaml
    /// </summary>
    public partial class Playback : UserControl
    {
        /// <summary>
        /// Injected Messenger Service
        /// </summary>
        protected IMessenger Messenger => Ioc.Default.GetService<IMessenger>();

        public Playback()
        {
            InitializeComponent();
        }

        private void grdBookmarks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement originSource = e.OriginalSource as UIElement;

            if (e.Key == Key.Enter && originSource != null)
            {
                // Handling the preview event stops the grid's own Enter processing, so the press
                // only moves focus right.
                e.Handled = true;
                originSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            }
        }
    }
}
