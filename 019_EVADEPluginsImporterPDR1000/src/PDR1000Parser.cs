/*
 * Turns a PDR-1000 comma-separated log into a LogFileDetails series. ImportData reads the chosen
 * path from the view on the UI thread, then ReadOpenDataFilePDR1000 walks the file once.
 * ReturnPDR1000Header gathers lines up to the "Point," column row, and ExtractPDR1000Details and
 * TranserResults turn them into the log period and units. Each later row becomes a FileVals in
 * _arlReadings. The header must be handled before any row, because row seconds and interpolated
 * row times use logPeriod. A single malformed line is replaced by an interpolated row, and the
 * buffered readings become points timed from the earliest reading.
 */
using EVADE.Plugins.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace EVADE.Plugins.Importer.PDR1000
{
    /// <summary>
    /// The MEF export lets a composition container supply this class wherever an IDataImporter is
    /// imported.
    /// </summary>
    [Export(typeof(IDataImporter))]
    public class PDR1000Parser : IDataImporter
    {
        /// <summary>
        /// Offers only raw data; the list is built once in the constructor.
        /// </summary>
        private List<DataType> _dataTypes;
        /// <summary>
        /// Counts malformed data lines seen in the current import; reset at the start of each
        /// ImportData.
        /// </summary>
        private int _intBadFileLineCount;
        /// <summary>
        /// Starts at the header's logged-point count and then grows by one per well-formed row, so
        /// it is not a plain row count.
        /// </summary>
        private int _intReadings;
        /// <summary>
        /// Holds the header start date, then is overwritten by each processed row's date, ending
        /// with the last row's date.
        /// </summary>
        private string _strDate;
        private string _units;
        /// <summary>
        /// Fixed en-US culture for number and date parsing, so '.' is the decimal separator
        /// whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo _culture = new CultureInfo("en-US");

        public PDR1000Parser()
        {
            // The view receives this parser so its preview control can use it; ImportData later
            // reads the file path from this view.
            _view = new PDR1000View(this);

            _dataTypes = new List<DataType> {DataType.Raw};
        }

        public IEnumerable<DataType> DataTypes
        {
            get { return _dataTypes; }
        }

        /// <summary>
        /// Readings of the current import in file order, including interpolated rows; cleared at
        /// the start of each ImportData.
        /// </summary>
        private List<FileVals> _arlReadings = new List<FileVals>();
        private PDR1000View _view;
        /// <summary>
        /// Seconds between readings, taken from the header; used for each row's Seconds and for
        /// stepping the time of an interpolated row.
        /// </summary>
        private int logPeriod;

        public string ImporterName
        {
            get { return "PDR1000"; }
        }

        public FrameworkElement View
        {
            get { return _view; }
        }

        /// <summary>
        ///     Imports the data.
        /// </summary>
        /// <returns>The details of the logging session</returns>
        public LogFileDetails ImportData()
        {
            // Reads the text from the GUI
            var fileName = "";
            // WPF controls may only be read on their own thread; Invoke runs the read there and
            // blocks until fileName is set, so the rest of the import can run on a worker thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                fileName = _view.txtFileName.Text;
            }));

            bool hasStartTime = false; // Keep track of whether a start time was found/available

            // Clear out variables first/reset
            _arlReadings.Clear();
            logPeriod = 0;
            _intBadFileLineCount = 0;

            // Check the source file exists
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found: " + fileName, fileName);
            }

            // Open the source csv file and save down the parameters and readings
            using (var s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // FileShare.None on the stream above keeps other processes from opening the file
                // while it is being read.
                using (var r = new StreamReader(s))
                {
                    // The first line is taken as the device ID and becomes slot 0 of the header
                    // array; the reader then continues from the second line.
                    var idNum = r.ReadLine()?.Trim();
                    ReadOpenDataFilePDR1000(r, idNum);
                }
            }

            // Pull the data into objects
            LogFileDetails lfdLogFile = new LogFileDetails();
            lfdLogFile.Name = fileName;
            lfdLogFile.Units = _units;
            // Min throws InvalidOperationException when no reading was parsed, so a file without
            // data rows fails here.
            DateTime firstTime = _arlReadings.Min(m => m.CombinedTime);

            // X is seconds since the earliest reading and Y the concentration, e.g. rows at
            // 10:00:00 and 10:00:30 give X = 0 and X = 30; using the earliest time rather than the
            // first row keeps every X non-negative.
            lfdLogFile.Data = _arlReadings.Select((s) =>
                new DataPoint
                {
                    X = (s.CombinedTime - firstTime).TotalSeconds,
                    Y = Convert.ToDouble(s.DecAvg, _culture)
                }).ToList();
            if (hasStartTime)
            {
                lfdLogFile.StartTime = firstTime.TimeOfDay;
            }
            // Duration is the largest X, i.e. the span from the earliest to the latest reading; a
            // single reading gives 0.
            lfdLogFile.Duration = TimeSpan.FromSeconds(lfdLogFile.Data.Max(m => m.X));

            return lfdLogFile;
        }

        /// <summary>
        /// Parses both strings as en-US numbers and returns their mean in the same format, e.g. "1"
        /// and "2" give "1.5".
        /// </summary>
        private static string AverageDblString(string str1, string str2)
        {
            return ((Convert.ToDouble(str1, _culture) + Convert.ToDouble(str2, _culture)) / 2).ToString(_culture);
        }

        /// <summary>
        /// Reads ahead until a line splits into exactly four comma fields and stores it in
        /// strNextLine. intFileLine counts every line read including the good one, so 1 means the
        /// line right after the caller's bad line was good. Reading stops with false at end of file
        /// or at a line that is a single space, and that last line is not counted.
        /// </summary>
        private static bool ReturnNextGoodLineOLd(TextReader smrReader, ref string[] strNextLine, ref int intFileLine)
        {
            var blnGoodLine = false;
            for (var strLine = smrReader.ReadLine();
                strLine != null && strLine != " ";
                strLine = smrReader.ReadLine())
            {
                intFileLine++;

                var strArray = strLine.Split(',');
                if (strArray.Length == 4)
                {
                    strNextLine = strArray;
                    blnGoodLine = true;
                    break;
                }
            }
            return blnGoodLine;
        }

        /// <summary>
        /// Builds the row that stands in for a bad line between strBefore and strAfter: point one
        /// past strBefore's, strBefore's date, its time plus one log period, and the mean
        /// concentration. E.g. strBefore "7, ..., 12:00:00, 1" and an after concentration of "2"
        /// with a 30 s period give point "8", time "12:0:30" and "1.5".
        /// </summary>
        private string[] AverageTheseLinesOld(string[] strBefore, string[] strAfter)
        {
            var strAverageLine = new string[4];
            // Write new line
            //Point
            var intPoint = Convert.ToInt32(strBefore[0], _culture);
            intPoint++;
            strAverageLine[0] = intPoint.ToString();
            //Date
            strAverageLine[1] = strBefore[1];
            //Time
            strAverageLine[2] = ReturnNewTimeString(strBefore[2]);
            //Concentration
            strAverageLine[3] = AverageDblString(strBefore[3], strAfter[3]);
            return strAverageLine;
        }

        /// <summary>
        /// Each field comes from the first header line containing its key, matched
        /// case-sensitively; a missing key leaves the field at its default (0 or null).
        /// </summary>
        private DetailsVals ExtractPDR1000Details(string[] strArrayHeader)
        {
            DetailsVals dtvResults;
            dtvResults = new DetailsVals();
            var strLine = FindStringInArray(strArrayHeader, "pDR");
            if (strLine != "")
            {
                var strArray = strLine.Split(' ');
                // Model is the first space-separated word of the line containing "pDR".
                dtvResults.Model = strArray[0];
            }
            strLine = FindStringInArray(strArrayHeader, "logged points");
            if (strLine != "")
            {
                var strArray = strLine.Split(':');
                // The trimmed text after the first colon must be an integer, or Convert throws
                // FormatException.
                dtvResults.PointCount = Convert.ToInt32(strArray[1].Trim(), _culture);
            }
            strLine = FindStringInArray(strArrayHeader, "and date:");
            if (strLine != "")
            {
                var strArray = strLine.Split(' ');
                // A line ending in a space splits into a final empty token, so the token before it
                // is taken as the start date.
                if (strArray[strArray.Length - 1] == "")
                {
                    dtvResults.StartDate = strArray[strArray.Length - 2];
                }
                else
                {
                    dtvResults.StartDate = strArray[strArray.Length - 1];
                }
            }
            strLine = FindStringInArray(strArrayHeader, "period (sec):");
            if (strLine != "")
            {
                var strArray = strLine.Split(':');
                // Log period in whole seconds, e.g. "... period (sec): 30" gives 30.
                dtvResults.LogInterval = Convert.ToInt32(strArray[1].Trim(), _culture);
            }
            strLine = FindStringInArray(strArrayHeader, "Max Display Concentration:");
            if (strLine != "")
            {
                var strArrayFirst = strLine.Split(':');
                // The text after the colon begins with a space, so splitting it on spaces puts an
                // empty token first: " 12.5 mg/m3" gives ["", "12.5", "mg/m3"], with the number at
                // index 1 and the units at index 2.
                var strArray = strArrayFirst[1].Split(' ');
                dtvResults.MaxYValue = Convert.ToDecimal(strArray[1].Trim(), _culture);
                dtvResults.Units = strArray[2];
            }
            return dtvResults;
        }

        /// <summary>
        /// Returns the first entry containing strWhat as an ordinal, case-sensitive substring, or
        /// "" if none does.
        /// </summary>
        private string FindStringInArray(string[] strArrayHeader, string strWhat)
        {
            foreach (var str in strArrayHeader)
            {
                if (str.Contains(strWhat))
                {
                    return str;
                }
            }
            return "";
        }

        /// <summary>
        /// Expects four fields in the order point, date, time, concentration.
        /// </summary>
        private void ProcessReadingLinePDR1000(string[] strValues)
        {
            var fvReading = new FileVals();
            {
                fvReading.Point = Convert.ToInt32(strValues[0].Trim(), _culture);
                // Seconds comes from the row's position times the log period, not from the file:
                // the fourth stored row with a 30 s period gets 90.
                fvReading.Seconds = _arlReadings.Count * logPeriod;
                fvReading.Date = strValues[1].Trim();
                _strDate = strValues[1].Trim();
                fvReading.Time = strValues[2].Trim();
                fvReading.DecAvg = Convert.ToDecimal(strValues[3].Trim(), _culture);
                // The current year is inserted between the date and time text before parsing, so
                // every combined time falls in the year of the import; Parse throws
                // FormatException if the text is not an en-US date and time.
                fvReading.CombinedTime = DateTime.Parse(fvReading.Date + " " + DateTime.Now.Year + " " + fvReading.Time, _culture);
                _arlReadings.Add(fvReading);
            }
        }

        private void ReadOpenDataFilePDR1000(StreamReader smrReader, string strIDNum)
        {
            // Consumes every line up to and including the "Point," column row, so the loop below
            // starts on the first data row.
            var strArrayHeader = ReturnPDR1000Header(smrReader, "Point,", strIDNum);

            var dtvResults = ExtractPDR1000Details(strArrayHeader);
            // Must come before any row is processed, since rows use logPeriod.
            TranserResults(dtvResults);

            var strLine = smrReader.ReadLine();
            string[] strBefore = null;

            // Stops at end of file or at the first empty line.
            for (; !string.IsNullOrEmpty(strLine); strLine = smrReader.ReadLine())
            {
                var strArray = strLine.Split(',');
                // A row is good when it has exactly four fields and a non-empty point number;
                // lines with an empty first field are skipped without being counted.
                if (strArray.Length == 4 && strArray[0] != string.Empty)
                {
                    ProcessReadingLinePDR1000(strArray);
                    _intReadings++;
                    strBefore = strArray;
                }
                else if (strArray[0] != string.Empty && !strLine.StartsWith("010032303"))
                {
                    // Reaching here means the line has a non-empty first field but not four
                    // fields, and does not start with the prefix tested above.
                    _intBadFileLineCount++;

                    var strNextLine = new string[4];
                    var intExtraLines = 0;
                    // Only a single bad line is repaired: the look-ahead must find a good line at
                    // once (intExtraLines == 1). If more lines had to be read, the file is
                    // rejected; if the file ended right away, nothing is added. E.g. good row 7, a
                    // bad line, then good row 9 give stored rows 7, 8 (interpolated) and 9.
                    if (ReturnNextGoodLineOLd(smrReader, ref strNextLine, ref intExtraLines) && intExtraLines == 1)
                    {
                        // A bad first data row has no row before it to average with, so only the
                        // good row after it is kept.
                        if (strBefore != null)
                        {
                            var strLineFixed = AverageTheseLinesOld(strBefore, strNextLine);
                            ProcessReadingLinePDR1000(strLineFixed);
                        }
                        ProcessReadingLinePDR1000(strNextLine);
                        // The look-ahead line becomes the new previous row, and the outer loop
                        // continues with the line after it.
                        strBefore = strNextLine;
                    }
                    else if (intExtraLines > 1)
                    {
                        throw new ImportException("The data file contains multiple, consecutitive bad lines and cannot be used.");
                    }
                }
            }
        }

        private string ReturnNewTimeString(string strTimeOld)
        {
            var strArray = strTimeOld.Split(':');
            var intHours = Convert.ToInt32(strArray[0], _culture);
            var intMinutes = Convert.ToInt32(strArray[1], _culture);
            var intSeconds = Convert.ToInt32(strArray[2], _culture);
            // Adds one log period to the previous row's time, e.g. 12:59:50 with a 30 s period
            // gives 13:0:20; seconds carry into minutes and minutes into hours, which never wrap
            // past 23.
            intSeconds += logPeriod;
            if (intSeconds > 59)
            {
                intMinutes += intSeconds / 60;
                intSeconds %= 60;
                if (intMinutes > 59)
                {
                    intHours += intMinutes / 60;
                    intMinutes %= 60;
                }
            }
            return string.Concat(intHours.ToString(), ":", intMinutes.ToString(), ":", intSeconds.ToString());
        }

        private string[] ReturnPDR1000Header(StreamReader smrReader, string strLineBeginningWith, string strIDNum)
        {
            if (smrReader == null)
            {
                throw new ArgumentNullException(nameof(smrReader));
            }
            // Slot 0 holds the ID line, leaving the rest of the fixed array for header lines.
            var strArray = new string[20];
            strArray[0] = strIDNum;
            var strLine = smrReader?.ReadLine();
            if (strLine != null)
            {
                var intPosition = 1;
                while (strLine != null && !strLine.StartsWith(strLineBeginningWith))
                {
                    // Trailing commas are stripped, e.g. "Logging period (sec): 30,,," becomes
                    // "Logging period (sec): 30", so the later split-and-convert sees only the
                    // number.
                    while (strLine != null && strLine.EndsWith(",") && strLine.Length > 0)
                    {
                        strLine = strLine.Remove(strLine.Length - 1);
                    }
                    strArray[intPosition] = strLine;
                    intPosition++;
                    strLine = smrReader?.ReadLine();
                    if (intPosition > 20)
                    {
                        break;
                    }
                }
                // The "Point," line, or null at end of file, is written one past the last header
                // line and then cut off by the resize, so the result holds the ID plus the header
                // lines only.
                strArray[intPosition] = strLine;
                Array.Resize(ref strArray, intPosition);
            }
            return strArray;
        }

        /// <summary>
        /// Moves the header values into fields that row processing and ImportData read later.
        /// </summary>
        private void TranserResults(DetailsVals dtvResults)
        {
            logPeriod = dtvResults.LogInterval;
            _strDate = dtvResults.StartDate;
            _intReadings = dtvResults.PointCount;
            _units = dtvResults.Units;
        }
    }
}
