/*
 * Supplies the import settings UI: the parser reads the file name box and culture selector from
 * it, the parser is passed to the preview control, and the browse button fills in the path.
 */
using EVADE.Plugins;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Importer.HD7204 {
    /// <summary>
    /// Interaction logic for HD7204View.xaml
    /// </summary>
    public partial class HD7204View : UserControl {
        public HD7204View(IDataImporter parser) {
            InitializeComponent();
            preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Comma Separated Values|*.csv";
            dlg.ShowDialog();
            
            // A cancelled dialog leaves FileName empty, which clears the box and makes the import
            // report that no file is selected.
            txtFileName.Text = dlg.FileName;
        }
    }
}
