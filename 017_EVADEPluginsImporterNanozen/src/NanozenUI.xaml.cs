/*
 * Code-behind for the importer's view. It hands the importer to the preview control and lets the
 * user browse for a file, whose path the importer later reads from fileName.
 */
using EVADE.Plugins.Shared;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Importer.Nanozen
{
    /// <summary>
    /// Interaction logic for NanozenUI.xaml
    /// </summary>
    public partial class NanozenUI : UserControl
    {
        public NanozenUI(IDataImporter parser)
        {
            InitializeComponent();

            preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Comma Separated Values (csv) |*.csv"
            };


            // ShowDialog returns a nullable bool, so Cancel or closing the dialog leaves the
            // previous path in place.
            if (dialog.ShowDialog() == true)
            {
                fileName.Text = dialog.FileName;
            }
        }
    }
}
