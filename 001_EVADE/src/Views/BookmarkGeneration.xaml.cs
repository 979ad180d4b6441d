/*
 * Bookmark generation window that closes on the CloseBookmarkGeneration message and limits typed
 * input in the number control to integer text. It registers in the constructor and unregisters on
 * unload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.ViewModel;

namespace EVADE.Views
{
    /// <summary>
    /// Interaction logic for BookmarkGeneration.xaml
    /// </summary>
    public partial class BookmarkGeneration : Window
    {
        public BookmarkGeneration()
        {
            this.InitializeComponent();
            this.Unloaded += this.BookmarkGeneration_Unloaded;

            Messenger.Register<BookmarkGeneration, string>(this, (r, message) =>
            {
                if (message == Messages.CloseBookmarkGeneration)                
                    r.Close();                
            });
        }

        private void BookmarkGeneration_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.UnregisterAll(this);
        }

        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        private void number_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled cancels the typed text, so only text that parses as an int
            // reaches the control.
            e.Handled = !this.isValidText(e.Text);
        }

        private bool isValidText(string text)
        {
            // Empty input is let through unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            int result = 0;
            // Each text composition is checked alone, usually one character: "7" passes, while
            // "a", "." and a lone "-" all fail to parse and are rejected.
            return int.TryParse(text, out result);
        }

        private void number_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
    }
}
