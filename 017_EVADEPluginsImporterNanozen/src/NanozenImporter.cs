/*
 * Reads a semicolon-separated O2 log into a LogFileDetails. The constructor builds the NanozenUI
 * view around this importer. The user's chosen path ends up in the view's fileName box, and
 * ImportData reads that path. It takes the units from the second line and turns each later line
 * into a point of seconds since the first row against the O2 value. A bad time or value on a data
 * row raises an ImportException that carries the line number.
 */
using EVADE.Plugins.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins.Importer.Nanozen
{
    /// <summary>
    /// Contains methods for importing Nanozen O2 analyser files.
    /// </summary>
    [Export(typeof(IDataImporter))]
    public class NanozenImporter : IDataImporter
    {
        private NanozenUI _view;

        private List<DataType> _dataTypes;

        public FrameworkElement View { get { return _view; } }

        public string ImporterName { get { return "Nanozen"; } }

        public IEnumerable<DataType> DataTypes { get { return _dataTypes; } }

        public NanozenImporter()
        {
            _view = new NanozenUI(this);
            _dataTypes = new List<DataType>() { DataType.O2 };
        }

        /// <summary>
        /// Parses the file selected in the view.
        /// Returns a log file object containing the imported device
        /// log file details.
        /// </summary>
        /// <returns></returns>
        public LogFileDetails ImportData()
        {
            LogFileDetails log = new LogFileDetails();

            string filename = "";
            // The text box belongs to the UI thread, so its value is read through the dispatcher,
            // which lets ImportData run off that thread.
            Application.Current.Dispatcher.Invoke(() => { filename = _view.fileName.Text; });

            log.Name = Path.GetFileName(filename);

            if (!File.Exists(filename))
            {
                throw new ImportException("Could not find file " + filename);
            }

            using (FileStream s = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(s))
            {
                // Read header line
                sr.ReadLine();

                // The header and units lines are lines 1 and 2, so data starts on line 3.
                int lineNumber = 2;

                try
                {
                    // Read second line containing the units of the recorded measurement.
                    string[] second = sr.ReadLine()?.Split(';');

                    if (second == null)
                    {
                        throw new ApplicationException();
                    }

                    // Matches the text inside the first pair of parentheses in the third field, so
                    // a header such as "O2 (%)" gives "%".
                    Regex r = new Regex(@"(?<=\().+?(?=\))");

                    log.Units = r.Match(second[2])?.Value;
                }
                catch (Exception)
                {
                    // Any failure here, such as a missing second line or one with fewer than three
                    // fields, leaves Units empty instead of stopping the import.
                    log.Units = "";
                }

                // Create a new list for the data.
                log.Data = new List<DataPoint>();

                DateTime? start = null;

                // Process each line of the file.
                while (!sr.EndOfStream)
                {
                    lineNumber++;

                    string[] splitLine = sr.ReadLine()?.Split(';');

                    DateTime time;

                    // Get the time of the second
                    try
                    {
                        if (splitLine == null)
                        {
                            throw new ApplicationException();
                        }

                        // Field 0 is the date and field 1 the time. A blank line splits to a
                        // single field, so the indexing fails and is reported as an unreadable
                        // time.
                        time = parseTime(splitLine[0] + " " + splitLine[1]);
                    }
                    catch (Exception ex)
                    {
                        s.Dispose();
                        throw new ImportException(lineNumber, "Unable to read the time.", ex);
                    }

                    // The first row's time is the zero point: with a start of 10:00:00, a row at
                    // 10:00:05 gets X = 5.
                    if (start == null)
                    {
                        start = time;
                    }

                    double value = 0;

                    // Get the O2 value
                    try
                    {
                        value = parseDouble(splitLine[2]);
                    }
                    catch (Exception ex)
                    {
                        s.Dispose();
                        throw new ImportException(lineNumber, "Unable to read the value.", ex);
                    }

                    log.Data.Add(new DataPoint((time - start.Value).TotalSeconds, value));
                }

                // A file holding only the two header lines reaches here with no points and is
                // rejected.
                if (!log.Data.Any())
                    throw new ImportException("The file appears to be in the correct format but does not contain any data.");
                // Duration comes from the largest offset rather than the last row, so rows out of
                // time order still give the full span.
                log.Duration = TimeSpan.FromSeconds(log.Data.Max(m => m.X));
            }

            return log;
        }

        private DateTime parseTime(string v)
        {
            // A fixed en-US culture keeps the date order independent of the machine's regional
            // settings.
            return DateTime.Parse(v, new CultureInfo("en-US"));
        }

        private double parseDouble(string s)
        {
            // Commas become dots before parsing with en-US, so "20,9" and "20.9" both read as
            // 20.9.
            return double.Parse(s.Replace(',', '.'), new CultureInfo("en-US"));
        }
    }
}
