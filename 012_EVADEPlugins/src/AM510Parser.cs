/*
 * Imports an AM510 CSV log as one Rho series for the host's importer interface. ImportData reads
 * the chosen path from the view on the UI thread and skips the file's first line.
 * ReadOpenDataFileAM510 then reads a fixed 28-line header through ReadDetailsLinesAM510, which
 * sets LogPeriod and _units as side effects, and parses each data line into _arlReadings through
 * ProcessReadingLineAM510. A lone bad line between two good ones is replaced by their average,
 * built by ReturnNextAM510GoodLine and ReturnAveragedAM510Line. A bad first line or consecutive
 * bad lines abort the import. ImportData finally turns the readings into points timed in seconds
 * from the earliest one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using EVADE.Plugins.Importer.AM510;

namespace EVADE.Plugins
{
    [Export(typeof(IDataImporter))]
    public class AM510Parser : IDataImporter
    {
        private readonly List<FileVals> _arlReadings = new();
        private readonly CultureInfo _culture = new("en-US");
        private List<DataType> _dataTypes;
        /// <summary>
        /// Counts bad data lines in the current import; reset at the start of ImportData and only
        /// incremented in this class.
        /// </summary>
        private int _intBadFileLineCount;
        private string _units;
        private AM510View _view;
        private int LogPeriod;

        public AM510Parser()
        {
            // The view receives this parser so that its preview can call back into it.
            _view = new AM510View(this);
            _dataTypes = new List<DataType> { DataType.Rho };
        }

        /// <summary>
        /// Only Rho is offered; the list is set in the constructor and never changed.
        /// </summary>
        public IEnumerable<DataType> DataTypes => _dataTypes;

        public string ImporterName => "AM510";

        public FrameworkElement View => _view;

        public LogFileDetails ImportData()
        {
            var fileName = "";

            // The text box belongs to the UI thread, so it is read through the dispatcher; Invoke
            // blocks until fileName is filled.
            Application.Current.Dispatcher.Invoke(delegate { fileName = _view.txtFileName.Text; });

            bool hasStartTime = false;

            _arlReadings.Clear();
            _intBadFileLineCount = 0;

            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found: " + fileName, fileName);

            // open for read
            using (var fileIn = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (var smrReader = new StreamReader(fileIn))
                {
                    // Discards the file's first line, so header position 1 in
                    // ReadDetailsLinesAM510 is the file's second line.
                    smrReader.ReadLine();

                    ReadOpenDataFileAM510(smrReader);
                }
            }

            var ld = new LogFileDetails();

            ld.Name = fileName;
            ld.Units = _units;


            // Checked before Min, which throws on an empty sequence.
            if (_arlReadings.Count == 0)
                throw new ImportException("The file does not contain any data.");
            // Times are made relative to the earliest reading. For example, readings at 10:00:00
            // and 10:01:00 become X = 0 and X = 60 seconds.
            var firstTime = _arlReadings.Min(m => m.CombinedTime);


            ld.Data = _arlReadings.Select(s => new DataPoint
            {
                X = (s.CombinedTime - firstTime).TotalSeconds,
                Y = Convert.ToDouble(s.DecAvg, _culture)
            }).ToList();

            if (hasStartTime)
                ld.StartTime = firstTime.TimeOfDay;

            // Duration is the largest offset: readings at X = 0, 60 and 120 give two minutes.
            ld.Duration = TimeSpan.FromSeconds(ld.Data.Max(m => m.X));

            return ld;
        }

        #region Reads

        private static string[] ReadLineReturnArray(TextReader smrReader)
        {
            // Double quotes become spaces and are trimmed away, but inner spaces stay in the
            // fields, so callers trim where it matters; returns null at end of stream.
            string strLine = smrReader.ReadLine()?.Trim().Replace('"', ' ')?.Trim();
            if (strLine == null) return null;
            return strLine.Split(',');
        }

        /// <summary>
        /// Expects date, time and reading. Four fields mean the reading was split at its decimal
        /// point, so "3" and "25" are rejoined as "3.25".
        /// </summary>
        private void ProcessReadingLineAM510(string[] strValues, int intDataNum)
        {
            // date, time, reading (but sometimes reading, decimal)

            var rowFileData = new FileVals();
            rowFileData.Point = intDataNum;
            // Seconds assumes a fixed step of count times LogPeriod.
            rowFileData.Seconds = _arlReadings.Count * LogPeriod;

            var strReading = strValues[2];
            if (strValues.Length == 4)
                strReading = strValues[2] + "." + strValues[3];

            rowFileData.DecAvg = Convert.ToDecimal(strReading.Trim(), _culture);
            rowFileData.Time = strValues[1].Trim();
            rowFileData.Date = strValues[0].Trim();
            // The en-US culture reads the date month first and accepts the time as written in the
            // file.
            rowFileData.CombinedTime = DateTime.Parse(rowFileData.Date + " " + rowFileData.Time, _culture);


            _arlReadings.Add(rowFileData);
        }

        /// <summary>
        /// Reads exactly 28 lines and picks fields by position: 3 model, 7 start date, 11 log
        /// interval, 12 point count, 16 units, 21 maximum value. A file that ends early yields a
        /// null array, and indexing a null array throws.
        /// </summary>
        private DetailsVals ReadDetailsLinesAM510(TextReader smrReader)
        {
            var details = new DetailsVals();
            for (int i = 1; i < 29; i++)
            {
                var strValues = ReadLineReturnArray(smrReader);

                switch (i)
                {
                    case 3:
                        details.Model = strValues[1];
                        break;
                    case 7:
                        details.StartDate = strValues[1];
                        break;
                    case 11:
                        if (strValues[0].Contains("Log Interval (mm:ss):"))
                        {
                            string[] strMinSec = strValues[1].Trim().Split(':');
                            var intMin = Convert.ToInt32(strMinSec[0], _culture);
                            var intSec = Convert.ToInt32(strMinSec[1], _culture);

                            // An interval of "01:30" gives 1 * 60 + 30 = 90 seconds.
                            details.LogInterval = (intMin * 60) + intSec;
                            LogPeriod = details.LogInterval;
                        }

                        break;
                    case 12:
                        details.PointCount = Convert.ToInt32(strValues[1].Trim(), _culture);
                        break;
                    case 16:
                        details.Units = strValues[2];
                        _units = details.Units;
                        break;
                    case 21:
                        details.MaxYValue = Convert.ToDecimal(strValues[2], _culture);
                        break;
                }
            }

            return details;
        }

        private void ReadOpenDataFileAM510(TextReader smrReader)
        {
            _arlReadings.Clear();

            int intPointCounter = 0;

            DetailsVals detailsValsIn = ReadDetailsLinesAM510(smrReader);

            // The data loop stops at end of stream or at the first empty line, so anything after a
            // blank line is ignored.
            string strLine = smrReader.ReadLine();
            var strLastGood = "";
            while (strLine != null && strLine != "")
            {
                // data lines
                if (strLine != "MM/dd/yyyy,hh:mm:ss,mg/m^3")
                {
                    // A line is bad if it ends with "invalid" in any letter case, or if it does
                    // not split into 3 or 4 fields.
                    bool bolStatus = false;
                    if (strLine.ToLower().EndsWith("invalid"))
                        bolStatus = true;

                    string[] strValues = strLine.Split(',');
                    if (strValues.Length != 3 && strValues.Length != 4)
                        bolStatus = true;

                    if (!bolStatus)
                    {
                        intPointCounter++;
                        ProcessReadingLineAM510(strValues, intPointCounter);
                        strLastGood = strLine;
                    }
                    else
                    {
                        // this is a bad line, we add a count for this
                        _intBadFileLineCount++;
                        // A bad first line has no earlier good line to average from.
                        if (strLastGood == "")
                            throw new ImportException("The data file starts with a bad line and cannot be used.");

                        // Counts the lines ReturnNextAM510GoodLine consumes up to and including
                        // the good line. A value of 1 means the bad line was isolated. Those lines
                        // are gone from the reader, so the outer loop resumes after the good line.
                        int intFileLine = 0;
                        string strNextGoodLine = ReturnNextAM510GoodLine(smrReader, ref intFileLine);
                        // Bad lines at the end of the data have no later line to bridge to, so
                        // the data ends before them.
                        if (string.IsNullOrWhiteSpace(strNextGoodLine))
                            break;
                        if (intFileLine == 1)
                        {
                            // looks like an average line

                            var strAverage = ReturnAveragedAM510Line(strLastGood, strNextGoodLine);
                            // With a last good line at 10:00:00 reading 2.0 and the next at
                            // 10:00:20 reading 3.0, the inserted reading is 10:00:10 with 2.5,
                            // followed by the next line itself.
                            var strValuesAverage = strAverage.Split(',');

                            intPointCounter++;
                            ProcessReadingLineAM510(strValuesAverage, intPointCounter);

                            var strValuesNext = strNextGoodLine.Split(',');
                            intPointCounter++;
                            ProcessReadingLineAM510(strValuesNext, intPointCounter);
                            strLastGood = strNextGoodLine;
                        }
                        else
                        {
                            // Two or more bad lines in a row cannot be bridged by a single
                            // average, so the import stops.
                            throw new ImportException(
                                "The data file contains multiple, consecutive bad lines and cannot be used.");
                        }
                    }
                }

                strLine = smrReader.ReadLine();
            }


            smrReader.Close();
        }

        /// <summary>
        /// Builds a synthetic data line midway in time and value between two good lines. It takes
        /// its date from the earlier line and uses ", " separators, which ProcessReadingLineAM510
        /// trims away.
        /// </summary>
        private string ReturnAveragedAM510Line(string strLastGood, string strNextGoodLine)
        {
            string[] strValuesLastGood = strLastGood.Split(',');

            // get time component between this file line, and next good file line
            // we know we are incrementing line by 1, so the time must always be correct

            string[] strValuesNext = strNextGoodLine.Split(',');

            var tsInTime = TimeSpan.Parse(strValuesLastGood[1], _culture);
            var tsSecondTime = TimeSpan.Parse(strValuesNext[1], _culture);

            var tsAverageTime = tsInTime + tsSecondTime;
            // The two times are summed and the ticks halved; for example, 10:00:00 and 10:00:20
            // give 10:00:10.
            tsAverageTime = TimeSpan.FromTicks(tsAverageTime.Ticks / 2);
            var strTime = tsAverageTime.ToString();

            var strOut = strValuesLastGood[0] + ", " + strTime + ", ";


            var strInValue = strValuesLastGood[2];
            if (strValuesLastGood.Length == 4)
                strInValue = strValuesLastGood[2] + "." + strValuesLastGood[3];

            var strNextValue = strValuesNext[2];
            if (strValuesNext.Length == 4)
                strNextValue = strValuesNext[2] + "." + strValuesNext[3];

            var decAverageValue = (Convert.ToDecimal(strInValue, _culture) +
                                   Convert.ToDecimal(strNextValue, _culture)) / 2;

            return strOut + decAverageValue;
        }

        /// <summary>
        /// Skips lines ending in "invalid" and lines without 3 or 4 fields, and stops at the first
        /// good line. A blank line or end of stream instead returns blank or null, which the caller
        /// treats as the end of the data.
        /// </summary>
        private string ReturnNextAM510GoodLine(TextReader smrReader, ref int intFileLine)
        {
            if (smrReader == null) throw new ArgumentNullException(nameof(smrReader));

            var strLine = smrReader.ReadLine()?.Trim();
            while (!string.IsNullOrWhiteSpace(strLine))
            {
                intFileLine++;

                if (strLine == null)
                    continue;

                if (strLine.ToLower().EndsWith("invalid"))
                {
                    strLine = smrReader.ReadLine()?.Trim();
                    continue;
                }

                string[] strValues = strLine.Split(',');
                if (strValues.Length == 3 || strValues.Length == 4)
                    break;

                strLine = smrReader.ReadLine()?.Trim();
            }


            return strLine;
        }

        #endregion
    }
}

namespace EVADE.Plugins.Importer.AM510
{
    /// <summary>
    /// Holds the parsed header values. Only LogInterval and Units leave the parser, through
    /// LogPeriod and _units.
    /// </summary>
    public struct DetailsVals
    {
        public int LogInterval { get; set; }
        public decimal MaxYValue { get; set; }
        public string Model { get; set; }
        public int PointCount { get; set; }
        public string StartDate { get; set; }
        public string Units { get; set; }
    }

    /// <summary>
    /// One parsed reading. CompareTo orders readings by DecAvg alone, and comparing against
    /// anything that is not a FileVals throws InvalidCastException.
    /// </summary>
    public struct FileVals : IComparable
    {
        public string Date { get; set; }
        public decimal DecAvg { get; set; }
        public int Flags { get; set; }
        public int Point { get; set; }
        public decimal Press { get; set; }
        public decimal RH { get; set; }
        public double Seconds { get; set; }
        public decimal Temp { get; set; }
        public string Time { get; set; }

        public DateTime CombinedTime { get; set; }

        public int CompareTo(object obj)
        {
            var other = (FileVals)obj;
            return DecAvg.CompareTo(other.DecAvg);
        }
    }
}
