using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Microsoft.Win32;
using EVADE.Plugins.Shared;

namespace EVADE.Plugins.Importer.AirtecDiesel
{
    /// <summary>
    /// Interaction logic for AirtecDieselUI.xaml
    /// </summary>
    public partial class AirtecDieselUI : UserControl
    {
        public AirtecDieselUI(IDataImporter parser)
        {
            InitializeComponent();
            
            // Bind the preview control to the current instance of this parser class
            preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            // Only .csv files are offered; a typed path is still checked when importing.
            dialog.Filter = "Comma Separated Values|*.csv";

            if (dialog.ShowDialog() == true)
            {
                fileName.Text = dialog.FileName;
            }
        }
    }
}
