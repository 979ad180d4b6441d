/*
 * Imports a comma-separated log whose data rows have four fields (point number, date, time of day,
 * value) and turns it into a LogFileDetails series of points. ImportData reads the chosen file
 * name and units from the view on the UI thread. It then calls ReadOpenUniversalDataFile, which
 * gets rows from ReadDataOnlyFile and parses each into the shared _arlReadings list; ImportData
 * clears that list first and afterwards turns it into points. ReadDataOnlyFile repairs a single
 * bad line between two good ones by inserting an averaged row, and rejects a file that starts with
 * a bad line or holds two bad lines in a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Globalization;
using EVADE.Plugins.Importer.LegacyUniversal;

namespace EVADE.Plugins
{
    [Export(typeof(IDataImporter))]
    public class LegacyUniversalImporter:IDataImporter
    {
        private LegacyUniversalView _view;
        /// <summary>
        /// Counts the bad lines seen by the main read loop in the latest import, and ImportData
        /// resets it. Lines consumed while looking ahead for the next good line are not counted.
        /// </summary>
        public int _intBadFileLineCount = 0;
        /// <summary>
        /// Holds the parsed rows of the current import, shared between ImportData and
        /// ReadOpenUniversalDataFile.
        /// </summary>
        readonly List<FileVals> _arlReadings = new List<FileVals>();
        private List<DataType> _dataTypes;
        /// <summary>
        /// Every number, date and time parse uses this fixed culture, so results do not depend on
        /// the machine's regional settings.
        /// </summary>
        CultureInfo _culture = new CultureInfo("en-US");

        public LegacyUniversalImporter()
        {
            // The view gets this importer so that its preview control can call back into it.
            _view = new LegacyUniversalView(this);
            _dataTypes = new List<DataType>();
            _dataTypes.Add(DataType.Dissolved_Oxygen);
            _dataTypes.Add(DataType.Temperature);
            _dataTypes.Add(DataType.RelativeHumidity);
            _dataTypes.Add(DataType.Pressure);
        }

        public string ImporterName
        {
            get { return "Legacy Universal"; }
        }

        public FrameworkElement View
        {
            get { return _view; }
        }

        public LogFileDetails ImportData()
        {
            string fileName = "";
            // The text box belongs to the UI thread, so its text is read through the dispatcher,
            // which lets ImportData run from another thread.
            Application.Current.Dispatcher.Invoke(new Action(() => { fileName = _view.txtFileName.Text; }));

            string units = "";
            Application.Current.Dispatcher.Invoke(new Action(() => { units = _view.units.Text; }));

            int intFileType = 0;

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found: " + fileName, fileName);
            }


            // Shared state is reset first; otherwise readings and bad-line counts from an earlier
            // import would carry over.
            _arlReadings.Clear();
            _intBadFileLineCount = 0;
            ReadOpenUniversalDataFile();

            var parsedInfo = new LogFileDetails();
            parsedInfo.Name = fileName;
            parsedInfo.Units = units;
            // X values are seconds since the earliest reading rather than the first row, so none
            // is negative. For example, rows at 10:00:00 and 10:00:10 give X values of 0 and 10.
            var firstTime = _arlReadings.Min(m => m.CombinedTime);
            parsedInfo.Data = _arlReadings.Select(s => new DataPoint() { X = (s.CombinedTime - firstTime).TotalSeconds, Y = Convert.ToDouble(s.DecAvg, _culture) }).ToList();

            if (intFileType != 0)
            {
                parsedInfo.StartTime = firstTime.TimeOfDay;
            }

            // Duration is the largest offset; offsets of 0, 10 and 20 give 20 seconds.
            parsedInfo.Duration = TimeSpan.FromSeconds(parsedInfo.Data.Max(m => m.X));

            return parsedInfo;
        }

        private DetailsVals ReadOpenUniversalDataFile()
        {
            var details = new DetailsVals();

            string fileName = "";
            Application.Current.Dispatcher.Invoke(new Action(() => { fileName = _view.txtFileName.Text; }));

            List<string> dataOnly = ReadDataOnlyFile(fileName, details.LogInterval);
            // At least two rows are needed because the sampling period is taken from the first
            // pair.
            if (dataOnly.Count < 2)
                throw new ImportException("The data file needs at least two data rows.");
            string strItem1 = dataOnly[0];
            string strItem2 = dataOnly[1];
            int intSamplingPeriod = CalculateDOSamplingPeriod(strItem1, strItem2);

            foreach (string strThisLine in dataOnly)
            {
                FileVals reading = new FileVals();
                string[] fields = strThisLine.Split(',');
                reading.Point = Convert.ToInt32(fields[0], _culture);
                // Seconds is the row's index times the period, ignoring the row's own time. For
                // example, the third row with a 10-second period gets 20.
                reading.Seconds = _arlReadings.Count * intSamplingPeriod;
                reading.DecAvg = Convert.ToDecimal(fields[3].Trim(), _culture);
                reading.Time = fields[2].Trim();
                reading.Date = fields[1].Trim();
                // CombinedTime adds the time-of-day field to the date. A field that fails to parse
                // throws here and stops the import.
                reading.CombinedTime = DateTime.Parse(reading.Date, _culture) + TimeSpan.Parse(reading.Time, _culture);
                _arlReadings.Add(reading);

            }

            return details;
        }

        private decimal ReturnMaximumValueInDataOnly(List<string> lstData)
        {
            // Starts at 0, so an empty list, or one holding only negative values, returns 0.
            decimal decMax = 0;
            foreach (string strThisLine in lstData)
            {
                decimal decValue = Convert.ToDecimal(strThisLine.Split(',')[3], _culture);
                if (!(decValue <= decMax))
                {
                    decMax = decValue;
                }
            }
            return decMax;
        }

        private int CalculateDOSamplingPeriod(string strItem1, string strItem2)
        {
            string[] fields1 = strItem1.Split(',');
            string[] fields2 = strItem2.Split(',');
            int intSeconds = 0;
            int intSeconds2 = 0;
            // Uses the time-of-day field of the first two rows, and a field that fails to parse
            // counts as 0 seconds. Example: 10:00:00 and 10:00:10 give 36010 - 36000 = 10. Rows on
            // either side of midnight give a negative period.
            if (TimeSpan.TryParse(fields1[2].Trim(), _culture, out TimeSpan timeSpan))
            {
                intSeconds = Convert.ToInt32(timeSpan.TotalSeconds, _culture);
            }
            if (TimeSpan.TryParse(fields2[2].Trim(), _culture, out TimeSpan timeSpan2))
            {
                intSeconds2 = Convert.ToInt32(timeSpan2.TotalSeconds, _culture);
            }
            return intSeconds2 - intSeconds;
        }

        public List<string> ReadDataOnlyFile(string strThisFile, int intLogPeriod)
        {   
            List<string> lstData = new List<string>();
            // FileShare.None opens the file exclusively, so opening fails while another process
            // has the file open.
            using (System.IO.FileStream fileIn = new System.IO.FileStream(strThisFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            {
                using (System.IO.StreamReader smrReader = new System.IO.StreamReader(fileIn))
                {
                    // The first line is read before the loop, and the loop stops at the first
                    // empty line or at the end of the file.
                    string readLine = smrReader.ReadLine()?.Trim();
                    while (!string.IsNullOrEmpty(readLine))
                    {
                        // A good line has exactly four comma-separated fields; any other count
                        // marks it as bad.
                        if (readLine?.Split(',').Length == 4)
                        {
                            lstData.Add(readLine);
                        }
                        else
                        {
                            _intBadFileLineCount++;
                            // A bad first line has no earlier good line to average from.
                            if (lstData.Count == 0)
                                throw new ImportException("The data file starts with a bad line and cannot be used.");
                            string lastGoodLine = lstData[lstData.Count - 1];
                            int intFileLine = 0;
                            // intFileLine counts every line read while looking ahead, including
                            // the good one found, so 1 means the line right after the bad one is
                            // good.
                            string nextGoodLine = ReturnNextUniversalGoodLine(smrReader, ref intFileLine);
                            // Bad lines at the end of the file have no later line to bridge to, so
                            // the data ends before them.
                            if (nextGoodLine == null)
                                break;
                            if (intFileLine == 1)
                            {
                                // The averaged row takes the bad line's place. The good line
                                // already consumed by the look-ahead is added here, because the
                                // loop will not read it again.
                                string strAveragedLine = ReturnAveragedUniversalLine(lastGoodLine, nextGoodLine);
                                lstData.Add(strAveragedLine);
                                lstData.Add(nextGoodLine);
                            }
                            else
                            {
                                // Two or more bad lines in a row make the file unusable.
                                throw new ImportException("The data file contains multiple, consecutive bad lines and cannot be used.");
                            }
                        }
                        readLine = smrReader.ReadLine()?.Trim();
                    }
                }
            }
            return lstData;
        }

        private string ReturnNextUniversalGoodLine(TextReader smrReader, ref int intFileLine)
        {
            // Reads on from the bad line until a four-field line or the end of the file. An empty
            // line counts as one more bad line, and null is returned only at the end of the file.
            var line = smrReader.ReadLine()?.Trim();
            while (line != null && line != " ")
            {
                intFileLine++;
                if (line.Split(',').Length == 4)
                {
                    break;
                }
                line = smrReader.ReadLine()?.Trim();
            }
            return line;
        }

        private string ReturnAveragedUniversalLine(string strLastGood, string strNextGoodLine)
        {
            string[] first = strLastGood.Split(',');
            string[] second = strNextGoodLine.Split(',');
            // Builds a row between its neighbours: the point number is the last good point plus
            // one, the date comes from the last good row, and the time and value are midpoints.
            // Example: point 5 at 10:00:00 with 7.0, followed by a row at 10:00:10 with 8.0, gives
            // point 6 at 10:00:05 with 7.5.
            int intPoint = Convert.ToInt32(first[0], _culture) + 1;
            string strReturn = intPoint.ToString() + ", ";
            TimeSpan tsLHS = TimeSpan.Parse(first[2], _culture);
            TimeSpan tsRHS = TimeSpan.Parse(second[2], _culture);
            TimeSpan tsAveraged = tsLHS + tsRHS;
            // Halving the summed ticks gives the midpoint; integer division drops an odd final
            // tick.
            tsAveraged = TimeSpan.FromTicks(tsAveraged.Ticks / 2);
            string strTime = tsAveraged.ToString();
            strReturn = strReturn + first[1] + ", " + strTime + ", ";
            decimal decValue = (Convert.ToDecimal(first[3], _culture) + Convert.ToDecimal(second[3], _culture)) / 2;
            strReturn += decValue.ToString(_culture);
            return strReturn;
        }

        public IEnumerable<DataType> DataTypes
        {
            get { return _dataTypes; }
        }
    }
}
