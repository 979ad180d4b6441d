/*
 * Code-behind for the importer's view: the Browse button opens a file dialog and copies the chosen
 * path into the text box that the importer reads.
 */
using Microsoft.Win32;
using System.Diagnostics.Contracts;
using System.Windows.Controls;

namespace EVADE.Plugins.Importer.DefaultVideo
{
    public partial class DefaultVideoView : UserControl
    {
        private IVideoImporter _importer;
        public DefaultVideoView(IVideoImporter importer)
        {
            InitializeComponent();
            _importer = importer;
        }

        private void btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            bool? result = openFileDialog.ShowDialog();
            // ShowDialog gives false or null when the user cancels, so the text box keeps its
            // earlier value.
            if (result.HasValue && result.Value)
            {
                txtFileName.Text = openFileDialog.FileName;
            }
        }
    }
}
