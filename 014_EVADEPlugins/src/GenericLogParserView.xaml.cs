/*
 * Holds the settings the generic CSV importer reads: a file picker, default row and column
 * numbers, and a link into the help file.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EVADE.Plugins
{
    /// <summary>
    /// Interaction logic for GenericLogParserView.xaml
    /// </summary>
    public partial class GenericLogParserView : UserControl
    {
        public GenericLogParserView(IDataImporter parser)
        {
            InitializeComponent();
            preview.Parser = parser;
            // Defaults are 1-based as ImportData expects: data from row 1, time in column 1, value
            // in column 2.
            startRow.Text = "1";
            timeColumnIndex.Text = "1";
            valueColumnIndex.Text = "2";
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Comma Separated Values|*.csv";

            // A cancelled dialog keeps the file already chosen.
            if (dialog.ShowDialog() == true)
                txtFileName.Text = dialog.FileName;
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the compiled help file at a topic id instead of navigating to the link's
            // address.
            System.Windows.Forms.Help.ShowHelp(null, "EVADE2_0.chm", System.Windows.Forms.HelpNavigator.TopicId, 17.ToString());
        }
    }
}
