/*
 * Reads a CSV noise log into a LogFileDetails whose points pair elapsed seconds with Leq values.
 * ImportData takes the file name from the view's text box on the UI thread, skips records until
 * one whose first field is 'Time History', reads the next record as headers and locates the Date,
 * Time and Leq columns in it. Each later record is turned into a date plus a time, measured in
 * seconds from the first record's moment, and added as a point. The parse helpers turn bad fields
 * into ImportExceptions that carry the row number.
 */
using EVADE.Plugins.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace EVADE.Plugins
{
    /// <summary>
    /// Makes the class available to MEF composition under the IDataImporter contract.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IDataImporter))]
    public class NoiseParser : IDataImporter
    {
        /// <summary>
        /// Appended to the missing-section and missing-column errors so the user sees the expected
        /// layout.
        /// </summary>
        private const string FORMAT_EXPLANATION = "This importer expects a line labeled 'Time History' with the next line being column headers. " +
                                                  "The Date column should be named 'Date' and in the format 'm/d/yyyy'. " +
                                                  "The Time column should be named 'Time' and in the format 'h:mm:ss'. " +
                                                  "The value column should be named 'Leq' and be a number.";
        private NoiseParserView _view;
        private List<DataType> _dataTypes;
        /// <summary>
        /// A fixed en-US culture makes CSV splitting, month-first dates and '.' decimals parse the
        /// same whatever the machine's locale.
        /// </summary>
        private CultureInfo _culture = new CultureInfo("en-US");

        public NoiseParser()
        {
            // The view receives this importer so its preview can call it.
            _view = new NoiseParserView(this);
            _dataTypes = new List<DataType>();
            _dataTypes.Add(DataType.Noise);
        }

        public string ImporterName => "Larson-Davis Spark Dosimeter";
        public FrameworkElement View => _view;

        public LogFileDetails ImportData()
        {
            // Get fileName on the UI thread. 
            string fileName = "";
            // Invoke blocks until the delegate has run, so fileName is set before it is used
            // below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                fileName = _view.txtFileName.Text;
            });

            bool anchorTime = false;

            LogFileDetails logFile = new LogFileDetails();
            logFile.Name = fileName;
            logFile.Data = new List<DataPoint>();

            // openFile wraps any open failure in an ImportException, and the using disposes the
            // reader on every exit, including the throws below.
            using(StreamReader tReader = openFile(fileName))
            {
                CsvHelper.Configuration.CsvConfiguration csvConfig = new CsvHelper.Configuration.CsvConfiguration(_culture);
                // The headers are not on the first line, so CsvHelper must not treat that line as
                // a header. The columns are found by hand later.
                csvConfig.HasHeaderRecord = false;
                using (CsvHelper.CsvReader csvReader = new CsvHelper.CsvReader(tReader, csvConfig))
                {
                    
                    bool found = false;
                    while(!found && csvReader.Read())
                    {
                        // This is an exact, case-sensitive match on the first field, so trailing
                        // spaces or other casing mean the section is not found.
                        if (csvReader[0] == "Time History")
                            found = true;
                    }

                    if (!found)
                        throw new ImportException(0, "The file appears to be empty or invalid. " + FORMAT_EXPLANATION);

                    // Moves onto the header record, and the three index lookups read fields of
                    // this current record.
                    if (!csvReader.Read())
                        throw new ImportException(0, "The file appears to be empty or invalid. " + FORMAT_EXPLANATION);

                    int indexTime = getTimeIndex(csvReader);
                    int indexValue = getValueIndex(csvReader);
                    int indexDate = getDateIndex(csvReader);

                    DateTime startTime = DateTime.MinValue;
                    while(csvReader.Read())
                    {
                        // Parser.Row is the reader's current row count and is used only to locate
                        // errors in messages.
                        DateTime tDate = parseDate(csvReader[indexDate], csvReader.Parser.Row);
                        TimeSpan tTime = parseTime(csvReader[indexTime], csvReader.Parser.Row);
                        double tDB = parseValue(csvReader[indexValue], csvReader.Parser.Row);

                        DateTime dateTime = tDate + tTime;
                        if (startTime == DateTime.MinValue)
                            startTime = dateTime;

                        // Seconds from the first record: a first row at 8:00:00 and a row at
                        // 8:00:30 on the same date give X = 30. Duration() makes the offset
                        // positive even if a row is earlier than the first.
                        TimeSpan timeSpan = dateTime - startTime;
                        // Each new X is compared against every earlier point, so a repeated
                        // timestamp stops the whole import instead of being skipped.
                        if (logFile.Data.Select(p => p.X).Contains(timeSpan.Duration().TotalSeconds))
                        {
                            throw new ImportException(csvReader.Parser.Row, "There are multiple values at " + dateTime.ToString());
                        }
                        logFile.Data.Add(new DataPoint(timeSpan.Duration().TotalSeconds, tDB));
                    }

                    // This check also keeps Max below from running on an empty list, which would
                    // throw.
                    if (!logFile.Data.Any())
                        throw new ImportException("The file appears to be in the correct format but does not contain any data.");

                    if (anchorTime)
                        logFile.StartTime = startTime.TimeOfDay;
                }

                // Convert.ToInt32 rounds the largest X to the nearest whole second, with halves
                // going to even, so 90.5 becomes 90.
                logFile.Duration = new TimeSpan(0, 0,Convert.ToInt32(logFile.Data.Max(m => m.X), _culture));
                logFile.Units = "dB(A)";

                return logFile;
            }
        }

        private StreamReader openFile(string fileName)
        {
            try
            {
                return File.OpenText(fileName);
            }
            catch (Exception e)
            {
                // Keeps the original exception as the inner exception while showing its message to
                // the user.
                throw new ImportException("There was a problem reading the file: " + e.Message, e);
            }
        }

        private int getDateIndex(CsvHelper.CsvReader reader)
        {
            // Any exception while reading a field, such as going past the end of the record, is
            // reported as the column not being found.
            try
            {
                // Scans at most the first 100 header fields, skipping blank ones and matching
                // names case-insensitively after trimming.
                for(int x = 0; x < 100; x++)
                {
                    if (string.IsNullOrWhiteSpace(reader[x]))
                        continue;

                    if (reader[x].ToLower().Trim() == "date")
                        return x;
                }
            }
            catch (Exception)
            {
                throw new ImportException(reader.Parser.Row, "Could not find a column named 'Date'. " + FORMAT_EXPLANATION);
            }

            throw new ImportException(reader.Parser.Row, "Could not find a column named 'Date'. " + FORMAT_EXPLANATION);
        }

        private int getValueIndex(CsvHelper.CsvReader reader)
        {
            try
            {
                // The same scan as getDateIndex, matching 'leq'.
                for (int x = 0; x < 100; x++)
                {
                    if (string.IsNullOrWhiteSpace(reader[x]))
                        continue;

                    if (reader[x].ToLower().Trim() == "leq")
                        return x;
                }
            }
            catch (Exception)
            {
                throw new ImportException(reader.Parser.Row, "Could not find a column named 'Leq' for data values. " + FORMAT_EXPLANATION);
            }

            throw new ImportException(reader.Parser.Row, "Could not find a column named 'Leq' for data values. " + FORMAT_EXPLANATION);
        }

        private int getTimeIndex(CsvHelper.CsvReader reader)
        {
            try
            {
                // The same scan as getDateIndex, matching 'time'.
                for(int x = 0; x < 100; x++)
                {
                    if (string.IsNullOrWhiteSpace(reader[x]))
                        continue;

                    if (reader[x].ToLower().Trim() == "time")
                        return x;
                }
            }
            catch (Exception)
            {
                throw new ImportException(reader.Parser.Row, "Could not find a column named 'Time'. " + FORMAT_EXPLANATION);
            }

            throw new ImportException(reader.Parser.Row, "Could not find a column named 'Time'. " + FORMAT_EXPLANATION);
        }

        private DateTime parseDate(string input, long lineNumber)
        {
            try
            {
                // With en-US, DateTime.Parse reads dates month-first. A null input raises
                // ArgumentNullException, which is reported with the 'was empty' message.
                return DateTime.Parse(input, _culture);
            }
            catch (ArgumentNullException e)
            {
                throw new ImportException(lineNumber, "The 'Date' column on row " + lineNumber.ToString() + " was empty.", e);
            }
            catch(FormatException e)
            {
                throw new ImportException(lineNumber, "The 'Date' column on row " + lineNumber.ToString() + " ('" + input + "') does not appear to be a valid date.", e);
            }
        }

        private TimeSpan parseTime(string input, long lineNumber)
        {
            try
            {
                // TimeSpan.Parse also accepts forms such as 'd.hh:mm:ss'. An hour part of 24 or
                // more raises OverflowException, which is reported as an invalid time just like a
                // FormatException.
                return TimeSpan.Parse(input, _culture);
            }
            catch (ArgumentNullException e)
            {
                throw new ImportException(lineNumber, "The 'Time' column on row " + lineNumber.ToString() + " was empty.", e);
            }
            catch (Exception e)
            {
                // Any other exception type is rethrown unchanged.
                if (e is FormatException || e is OverflowException)
                    throw new ImportException(lineNumber, "The 'Time' column on row " + lineNumber.ToString() + " ('" + input + "') does not appear to be a valid time.", e);
                else
                    throw;
            }
        }

        private double parseValue(string input, long lineNumber)
        {
            try
            {
                // Under en-US, '.' is the decimal point and ',' is the group separator.
                return double.Parse(input, _culture);
            }
            catch (ArgumentNullException e)
            {
                throw new ImportException(lineNumber, "The 'Leq' column on row " + lineNumber.ToString() + " was empty.", e);
            }
            catch (Exception e)
            {
                if (e is FormatException || e is OverflowException)
                    throw new ImportException(lineNumber, "The 'Leq' column on row " + lineNumber.ToString() + " ('" + input + "') does not appear to be a valid number.", e);
                else
                    throw;
            }
        }

        /// <summary>
        /// Holds only Noise, added in the constructor.
        /// </summary>
        public IEnumerable<DataType> DataTypes => _dataTypes;
    }
}
