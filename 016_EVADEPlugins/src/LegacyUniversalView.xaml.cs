/*
 * Code-behind for the importer's settings panel. It hands the importer to the preview control at
 * construction and lets the user pick a CSV file, whose path the importer later reads from the
 * file name text box.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for LegacyUniversalView.xaml
    /// </summary>
    public partial class LegacyUniversalView : UserControl
    {
        public LegacyUniversalView(IDataImporter parser)
        {
            this.InitializeComponent();
            preview.Parser = parser;
        }

 
  

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog newDialog = new OpenFileDialog();
            newDialog.Filter = "Comma Separated Values|*.csv";
            // A cancelled dialog keeps the file already chosen.
            if (newDialog.ShowDialog() == true)
                this.txtFileName.Text = newDialog.FileName;
        }


    }
}
