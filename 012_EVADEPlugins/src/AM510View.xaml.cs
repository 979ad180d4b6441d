using System.Windows;
using Microsoft.Win32;

namespace EVADE.Plugins
{
    /// <summary>
    ///     Interaction logic for AM510View.xaml
    /// </summary>
    public partial class AM510View
    {
        public AM510View(IDataImporter parser)
        {
            InitializeComponent();
            preview.Parser = parser;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            // Only .csv files are offered in the dialog.
            openFileDialog.Filter = "Comma Separated Values|*.csv";

            // A cancelled dialog keeps the file already chosen.
            if (openFileDialog.ShowDialog() == true)
                txtFileName.Text = openFileDialog.FileName;
        }
    }
}
