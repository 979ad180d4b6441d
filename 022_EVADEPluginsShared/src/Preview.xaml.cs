/*
 * Shows a preview of what a pluggable importer produces. The preview button hides itself and runs
 * Parser.ImportData, binding the result's Data to the grid, and refresh runs the import again.
 * Hide restores the button. Failed imports clear the grid and show an error text, adding a line
 * number when an ImportException carries one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Shared
{
    /// <summary>
    /// Interaction logic for Preview.xaml
    /// </summary>
    public partial class Preview : UserControl
    {
        private bool previewShowing;
        public IDataImporter Parser { get; set; }
        public Preview()
        {
            InitializeComponent();
        }

        private void preview_click(object sender, RoutedEventArgs e)
        {
            previewShowing = true;
            btnPreview.Visibility = Visibility.Hidden;
            doPreview();
        }

        private void refresh_click(object sender,
            RoutedEventArgs e)
        {
            doPreview();
        }

        private void doPreview()
        {
            try
            {
                preview.Visibility = System.Windows.Visibility.Visible;
                // The import runs again on every preview or refresh, and no result is kept between
                // calls.
                var result = Parser.ImportData();
                grdPreview.DataContext = result.Data;
                txtError.Visibility = Visibility.Hidden;
            }
            catch (ImportException ex)
            {
                // Clearing the binding keeps rows from an earlier successful preview from showing
                // beside the error.
                grdPreview.DataContext = null;
                txtError.Text = "There was a problem importing the file ";
                if (ex.LineNumber.HasValue)
                    txtError.Text += "on line " + ex.LineNumber;
                txtError.Text += ": " + ex.Message;
                txtError.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Any other exception, including one from an unset Parser, is reported the same
                // way but without a line number.
                grdPreview.DataContext = null;
                txtError.Text = "There was a problem importing the file ";
                txtError.Text += ": " + ex.Message;
                txtError.Visibility = Visibility.Visible;
            }

        }

        private void hidePreview_Click(object sender, RoutedEventArgs e)
        {
            previewShowing = false;
            preview.Visibility = System.Windows.Visibility.Hidden;
            btnPreview.Visibility = Visibility.Visible;
        }
    }
}
