using System.Windows;

namespace EVADE.Views
{
    /// <summary>
    /// Tells the user that Windows Media Player is needed to play videos.
    /// </summary>
    public partial class WMPInstall : Window
    {
        public WMPInstall()
        {
            InitializeComponent();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
