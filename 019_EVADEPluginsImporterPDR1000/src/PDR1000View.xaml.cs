/*
 * Lets the user pick a CSV log file, whose path the parser reads from txtFileName during import,
 * and gives the parser to the embedded preview control.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using EVADE.Plugins;

namespace EVADE.Plugins.Importer.PDR1000
{
    /// <summary>
    /// Interaction logic for PDR1000View.xaml
    /// </summary>
    public partial class PDR1000View : UserControl
    {
        public PDR1000View(IDataImporter parser)
        {
            InitializeComponent();
            // The same parser instance that created this view is handed to the preview.
            preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Comma Separated Values|*.csv";
            openFileDialog1.ShowDialog();

            txtFileName.Text = openFileDialog1.FileName;
        }
    }
}
