/*
 * Lets the user pick a CSV log into txtFileName, which the parser reads at import time, and hands
 * the preview control the parser passed in.
 */
using Microsoft.Win32;
using System.Windows.Controls;

namespace EVADE.Plugins;

public partial class PDR1500View : UserControl
{
    public PDR1500View(IDataImporter parser)
    {
        InitializeComponent();
        this.preview.Parser = parser;
    }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        OpenFileDialog openFileDialog = new();
        openFileDialog.Filter = "Comma Separated Values|*.csv";
        openFileDialog.ShowDialog();
        // Cancelling the dialog leaves FileName empty, which clears the box.
        this.txtFileName.Text = openFileDialog.FileName;
    }
}
