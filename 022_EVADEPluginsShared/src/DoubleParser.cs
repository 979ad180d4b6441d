/*
 * A CsvHelper converter, for reading only, that turns a field into a double using caller-given
 * decimal and group separators layered on the invariant culture, and reports unparsable text as an
 * ImportException that quotes the value.
 */
using CsvHelper.TypeConversion;
using System;
using System.Globalization;
using CsvHelper.Configuration;
using CsvHelper;

namespace EVADE.Plugins.Shared
{
    public class DoubleParser : ITypeConverter
    {
        private CultureInfo culture;

        public DoubleParser(string decimalSeperator, string groupSeperator)
        {
            // Cloned because the invariant culture is read-only; all other number settings stay
            // invariant.
            culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = decimalSeperator;
            culture.NumberFormat.NumberGroupSeparator = groupSeperator;
        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            try
            {
                // With decimal "," and group ".", "1.234,5" gives 1234.5.
                return double.Parse(text, culture);
            }
            catch (FormatException)
            {
                // Only FormatException is translated; other exceptions propagate unchanged.
                throw new ImportException("Unable to convert \"" + text + "\" to a number. Ensure the value column index, decimal seperator, and group seperator are correct.");
            }
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            throw new NotSupportedException();
        }
    }
}
