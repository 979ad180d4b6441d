/*
 * Code-behind for the importer's view: the constructor hands the importer to the preview control,
 * and the browse button writes the chosen Excel path into the fileName box that ImportData reads.
 */
using EVADE.Plugins;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Importer.Edge4
{
    /// <summary>
    /// Interaction logic for Edge4UI.xaml
    /// </summary>
    public partial class Edge4UI : UserControl
    {
        public Edge4UI(IDataImporter parser)
        {

            InitializeComponent();
            this.preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Excel |*.xlsx;*.xls";
            // ShowDialog returns bool?, so a cancel leaves the box unchanged.
            if (dlg.ShowDialog() == true)
            {
                fileName.Text = dlg.FileName;
            }
        }
    }
}
