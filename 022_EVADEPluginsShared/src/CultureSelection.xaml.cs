/*
 * Lets the user pick a culture and the field delimiter, decimal separator and group separator used
 * to read delimited numeric files. The control starts from the current culture, and choosing
 * another culture refills all three text boxes with that culture's values, replacing anything
 * typed. The boxes stay editable, so GetCultureSelection returns whatever they hold when called,
 * which may differ from the selected culture's own settings.
 */
using CsvHelper.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Shared
{
    /// <summary>
    /// Interaction logic for CultureSelection.xaml
    /// </summary>
    public partial class CultureSelection : UserControl
    {
        public CultureSelection()
        {
            InitializeComponent();
            // Every culture known to the runtime, sorted by display name.
            culture.ItemsSource = CultureInfo.GetCultures(CultureTypes.AllCultures).OrderBy(o => o.DisplayName);
            culture.SelectedItem = CultureInfo.CurrentCulture;
            fieldDelimiter.Text = new CsvConfiguration(CultureInfo.CurrentCulture).Delimiter;
            decimalSeperator.Text = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            groupSeperator.Text = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
        }

        private void culture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var culture = (CultureInfo)this.culture.SelectedItem;
            decimalSeperator.Text = culture.NumberFormat.NumberDecimalSeparator;
            groupSeperator.Text = culture.NumberFormat.NumberGroupSeparator;
            // The delimiter is CsvHelper's default for the culture, not part of the culture's
            // number format.
            fieldDelimiter.Text = new CsvConfiguration(culture).Delimiter;
        }

        /// <summary>
        /// A snapshot of the control's current state; nothing is checked, so an empty box yields an
        /// empty string.
        /// </summary>
        public CultureSelectionModel GetCultureSelection()
        {
            return new CultureSelectionModel()
            {
                SelectedCulture = (CultureInfo)this.culture.SelectedItem,
                FieldDelimiter = fieldDelimiter.Text,
                DecimalSeperator = decimalSeperator.Text,
                GroupSeperator = groupSeperator.Text,
            };
        }
    }

    public class CultureSelectionModel
    {
        public CultureInfo SelectedCulture { get; set; }
        public string FieldDelimiter { get; set; }
        public string DecimalSeperator { get; set; }
        public string GroupSeperator { get; set; }
    }
}
