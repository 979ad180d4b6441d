/*
 * Imports a two-column CSV log chosen in a WPF view as a list of time-offset data points, and the
 * plugin host finds it through MEF as an IDataImporter. ImportData reads the file name, units,
 * culture settings, start row and column numbers from the view's controls on the UI thread and
 * validates them. It then reads the file with CsvHelper using the chosen delimiter and culture.
 * Each row's time and value go into a dictionary keyed by time, which rejects repeats, and the
 * entries are then sorted and turned into seconds since the earliest time. Reading and parse
 * failures surface as ImportException messages naming the row.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using EVADE.Plugins.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;

namespace EVADE.Plugins
{
    /// <summary>
    /// MEF export under the IDataImporter contract, so the host composes this class through that
    /// interface.
    /// </summary>
    [Export(typeof(IDataImporter))]
    public class GenericLogParser : IDataImporter
    {
        /// <summary>
        /// Created once in the constructor; ImportData reads every setting it uses from this
        /// control.
        /// </summary>
        private GenericLogParserView _view;
        private List<DataType> _dataTypes;
        public const string FORMAT_DESCRIPTION = "The file should be in comma seperated value (csv) format with the first column containing a time in the format 'h:mm:ss'. The second column should contain numbers for the data points.";
        public GenericLogParser()
        {
            // The view receives this instance so its preview control works with the same importer.
            _view = new GenericLogParserView(this);
            // Fixed set returned by DataTypes.
            _dataTypes = new List<DataType>() { DataType.Pressure, DataType.Thrust, DataType.Temperature, DataType.Voltage };
        }

        public LogFileDetails ImportData()
        {
            string fileName = "";
            // Controls are read through Dispatcher.Invoke so the WPF objects are touched on their
            // own thread whatever thread calls ImportData; Invoke blocks until the lambda has
            // assigned the local.
            Application.Current.Dispatcher.Invoke(() => fileName = _view.txtFileName.Text);
            if (string.IsNullOrEmpty(fileName))
                throw new ImportException("Please select a file to import.");
            if (!File.Exists(fileName))
                throw new ImportException("Could not find the file '" + fileName + "'");

            string units = "";
            Application.Current.Dispatcher.Invoke(() => units = _view.units.Text);

            CultureSelectionModel culture = new CultureSelectionModel();
            Application.Current.Dispatcher.Invoke(() => culture = _view.cultureSelection.GetCultureSelection());

            int startRow = 1;
            try
            {
                // The box holds a 1-based row number, and subtracting 1 gives how many rows to
                // skip, e.g. 3 becomes 2 and rows 1 and 2 are skipped. A parse error thrown inside
                // Invoke reaches the catch below.
                Application.Current.Dispatcher.Invoke(() => startRow = int.Parse(_view.startRow.Text) - 1);
            }
            catch (Exception)
            {
                throw new ImportException("Start row must be an integer.");
            }
            if (startRow < 0)
                throw new ImportException("Start row must be greater than 0.");

            int timeColumnIndex = 1;
            try
            {
                // Column numbers are likewise 1-based in the view and become 0-based field
                // indexes, e.g. 1 becomes index 0.
                Application.Current.Dispatcher.Invoke(() => timeColumnIndex = int.Parse(_view.timeColumnIndex.Text) - 1);
            }
            catch (Exception)
            {
                throw new ImportException("Time column index must be an integer.");
            }
            if (timeColumnIndex < 0)
                throw new ImportException("Time column index must be greater than 0.");

            int valueColumnIndex = 1;
            try
            {
                Application.Current.Dispatcher.Invoke(() => valueColumnIndex = int.Parse(_view.valueColumnIndex.Text) - 1);
            }
            catch (Exception)
            {
                throw new ImportException("Value column index must be an integer.");
            }
            if (valueColumnIndex < 0)
                throw new ImportException("Value column index must be greater than 0.");

            LogFileDetails logFileDetails = new LogFileDetails();
            logFileDetails.Name = fileName;
            logFileDetails.Data = new List<DataPoint>();
            DateTime? firstRun = default;
            // Keyed by timestamp so repeats are caught and the points can be sorted afterwards.
            Dictionary<DateTime, double> map = new Dictionary<DateTime, double>();

            // Converter for the value column, built from the culture's separators; times use the
            // configuration culture instead.
            DoubleParser valParser = new DoubleParser(culture.DecimalSeperator, culture.GroupSeperator);

            using (var reader = File.OpenText(fileName))
            {
                CsvConfiguration config = new CsvConfiguration(culture.SelectedCulture);
                // With no header record, the first line of the file is data unless the start row
                // skips it.
                config.HasHeaderRecord = false;
                config.Delimiter = culture.FieldDelimiter;
                // Trimming strips spaces around fields before they are converted.
                config.TrimOptions = TrimOptions.Trim;
                try
                {
                    using (var csvReader = new CsvReader(reader, config))
                    {
                        // Each Read consumes one record; if the file is shorter than the skip
                        // count, Read returns false and the while loop below reads nothing.
                        for (int i = 0; i < startRow; i++)
                        {
                            csvReader.Read();
                        }
                        while (csvReader.Read())
                        {
                            // Time conversion follows the selected culture; only differences
                            // between times are used once all rows are read.
                            DateTime time = csvReader.GetField<DateTime>(timeColumnIndex);
                            double value = csvReader.GetField<double>(valueColumnIndex, valParser);
                            if (!firstRun.HasValue)
                                firstRun = time;
                            // Each time may appear only once in the file; a repeated one is
                            // reported with its row.
                            if (!map.TryAdd(time, value))
                                throw new ImportException(csvReader.Parser.Row, "There are multiple values at " + time.ToString());
                        }
                    }
                }
                catch (BadDataException bde)
                {
                    throw new ImportException($"Data corruption on row {bde.Context.Parser.Row}. Ensure that the correct field delimiter is used.{Environment.NewLine}{Environment.NewLine}Text: {bde.Context.Parser.RawRecord}");
                }
                catch (TypeConverterException tce)
                {
                    throw new ImportException($"Unable to read data on row {tce.Context.Parser.Row}. Ensure that the file culture, delimiter, start row, and column indicies are correct.{Environment.NewLine}{Environment.NewLine}Text: {tce.Context.Parser.RawRecord}");
                }
                catch (CsvHelper.MissingFieldException mfe)
                {
                    // CurrentIndex is 0-based, so 1 is added to report the column as the user
                    // numbered it.
                    throw new ImportException($"Unable to read data on row {mfe.Context.Parser.Row}. There is no data at column index {mfe.Context.Reader.CurrentIndex + 1}. {Environment.NewLine}{Environment.NewLine}Text: {mfe.Context.Parser.RawRecord}");
                }
            }

            // Without this check the Max calls below would throw on an empty sequence.
            if (map.Count == 0)
                throw new ImportException("The file has no data rows from the start row on.");
            // Times are offsets from the earliest timestamp rather than the first row read, so an
            // out-of-order file still starts at 0.
            DateTime zero = map.Min(m => m.Key);
            // Dictionary enumeration order is not defined, so points are sorted by time to come
            // out ascending.
            foreach (var kvp in map.OrderBy(o => o.Key))
            {
                // X is seconds since the earliest time: with zero at 0:00:10 and a key of 0:01:40,
                // X is 90.
                logFileDetails.Data.Add(new DataPoint((kvp.Key - zero).TotalSeconds, kvp.Value));
            }
            // Whole seconds of the last point after sorting; fractions are dropped by rounding,
            // e.g. 90.6 s gives 91.
            logFileDetails.Duration = new TimeSpan(0, 0, Convert.ToInt32(logFileDetails.Data.Max(m => m.X)));
            logFileDetails.Units = units;

            return logFileDetails;
        }

        public string ImporterName
        {
            get { return "Generic CSV"; }
        }

        /// <summary>
        /// The same control ImportData reads its settings from.
        /// </summary>
        public FrameworkElement View
        {
            get { return _view; }
        }

        public IEnumerable<DataType> DataTypes
        {
            get { return _dataTypes; }
        }
    }
}
