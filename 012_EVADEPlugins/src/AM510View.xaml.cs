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
            openFileDialog.ShowDialog();

            // If the dialog is cancelled, FileName is empty, and the text box is cleared.
            txtFileName.Text = openFileDialog.FileName;
        }
    }
}
