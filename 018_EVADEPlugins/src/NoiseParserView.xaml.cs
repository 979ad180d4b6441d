using EVADE.Plugins.Shared;
using Microsoft.Win32;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for NoiseParserView.xaml
    /// </summary>
    public partial class NoiseParserView
    {
        public NoiseParserView(IDataImporter parser)
        {
            InitializeComponent();

            preview.Parser = parser;
        }

        /// <summary>
        /// A cancelled dialog keeps the file already chosen.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // Only .csv files are listed, to match the comma-separated export the parser reads.
            fileDialog.Filter = "Comma Separated Values|*.csv";
            if (fileDialog.ShowDialog() == true)
                txtFileName.Text = fileDialog.FileName;
        }
    }
}
