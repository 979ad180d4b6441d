/*
 * Turns a PDR1500 CSV log into a LogFileDetails holding noise data points. ImportData reads the
 * file name from the view on the UI thread and resets per-import state. It then passes the open
 * reader to ReadOpenDataFilePDR1500, which collects the header lines up to the "record," line,
 * takes the log interval and units from them, and parses each eight-field row into _arlReadings. A
 * malformed row with good rows on both sides is rebuilt from its neighbours, and consecutive bad
 * rows abort the import. The readings become points whose X is seconds since the earliest
 * timestamp and whose Y is DecAvg.
 */
using EVADE.Plugins.Importer.PDR1500;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace EVADE.Plugins;

[Export(typeof(IDataImporter))]
public class PDR1500Parser : IDataImporter
{
    /// <summary>
    /// Parsed rows in file order. Its count also gives each new row's Seconds offset.
    /// </summary>
    private readonly List<FileVals> _arlReadings = new();
    private readonly CultureInfo _culture = new("en-US");
    private PDR1500View _view;
    private List<DataType> _dataTypes;

    /// <summary>
    /// logPeriod is the header's interval in seconds. _intBadFileLineCount counts the rows rebuilt
    /// by averaging.
    /// </summary>
    private int logPeriod, _intBadFileLineCount;
    private string _units;

    public PDR1500Parser()
    {
        _view = new PDR1500View(this);
        _dataTypes = new List<DataType>
        {
            DataType.Noise
        };
    }

    public LogFileDetails ImportData()
    {
        string fileName = "";

        // WPF controls may only be read on their owning thread, so the text is fetched through the
        // application dispatcher, and Invoke waits until it has been copied.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            fileName = _view.txtFileName.Text;
        });

        // Cleared so that a second import on the same instance does not mix in earlier readings or
        // counts.
        _arlReadings.Clear();
        logPeriod = 0;
        _intBadFileLineCount = 0;

        if (!File.Exists(fileName))
        {
            throw new FileNotFoundException("File not found: " + fileName, fileName);
        }

        // FileShare.None makes any other attempt to open the file fail while it is being read.
        using (FileStream fileStream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
        using (StreamReader smrReader = new(fileStream))
        {
            // The first line is kept as header entry 0, so later label searches also see it.
            string strIDNum = smrReader.ReadLine()?.Trim();
            ReadOpenDataFilePDR1500(smrReader, strIDNum);
        }

        LogFileDetails logFileDetails = new LogFileDetails();
        logFileDetails.Name = fileName;
        logFileDetails.Units = _units;

        // Min throws InvalidOperationException when no data row was parsed.
        var firstTime = _arlReadings.Min(m => m.CombinedTime);

        // Example: with the earliest reading at 10:00:00, a reading at 10:00:30 gets X = 30.
        logFileDetails.Data = _arlReadings.Select(s => new DataPoint
        {
            X = (s.CombinedTime - firstTime).TotalSeconds,
            Y = Convert.ToDouble(s.DecAvg, _culture)
        }).ToList();

        // Duration is the largest X, the span from the earliest to the latest timestamp.
        logFileDetails.Duration = TimeSpan.FromSeconds(logFileDetails.Data.Max(m => m.X));

        return logFileDetails;
    }

    public FrameworkElement View => _view;
    public string ImporterName => "PDR1500";
    public IEnumerable<DataType> DataTypes => _dataTypes;

    #region Import9820

    private void ReadOpenDataFilePDR1500(TextReader smrReader, string strIDNum)
    {
        string[] strArrayHeader = ReturnPDR1500Header(smrReader, "record,", strIDNum);
        DetailsVals udtDetails = ExtractPDR1500Details(strArrayHeader);

        logPeriod = udtDetails.LogInterval;
        _units = udtDetails.Units;

        string[] strLastLine = null;

        // Data ends at end of file or at a line consisting of a single space.
        for (string strLine = smrReader.ReadLine(); strLine != null && strLine != " "; strLine = smrReader.ReadLine())
        {
            string[] strLineValues = strLine.Split(',');
            // A good row has eight comma fields: point, average, temperature, RH, pressure, flags,
            // time, date.
            if (strLineValues.Length == 8)
            {
                ProcessReadingLinePDR1500(strLineValues);
                strLastLine = strLineValues;
            }
            else
            {
                string[] strNextLine = new string[8];
                int intFileLine = 0;
                // intFileLine counts every line the search reads, including the good one. A value
                // of 1 therefore means the row right after the bad row is good.
                if (ReturnNextGoodLine(smrReader, ref strNextLine, ref intFileLine) && intFileLine == 1)
                {
                    // A bad first data row has no row before it to average with, so only the good
                    // row after it is kept.
                    if (strLastLine != null)
                    {
                        string[] strNewLine = AverageTheseLines(strLastLine, strNextLine);
                        _intBadFileLineCount++;
                        ProcessReadingLinePDR1500(strNewLine);
                    }
                    ProcessReadingLinePDR1500(strNextLine);
                    strLastLine = strNextLine;
                }
                else if (intFileLine > 1)
                {
                    throw new ImportException("The data file contains multiple, consecutive bad lines and cannot be used.");
                }
                else
                {
                    // The search reached the end of the data (end of file or the single-space line).
                    break;
                }
            }
        }

        smrReader.Close();
    }

    /// <summary>
    /// Collects the ID line and the following lines until one starts with strLineBeginningWith.
    /// Example: ID, four header lines, then "record,...". intLine ends at 5, the marker is stored
    /// at index 5, and the resize to 5 keeps only the five lines before it.
    /// </summary>
    private string[] ReturnPDR1500Header(TextReader smrReader, string strLineBeginningWith, string strIDNum)
    {
        string[] strArrayHeader = new string[30];
        strArrayHeader[0] = strIDNum;
        string strLine = smrReader?.ReadLine();

        if (strLine != null)
        {
            int intLine = 1;

            while (strLine != null && !strLine.StartsWith(strLineBeginningWith))
            {
                strArrayHeader[intLine] = strLine;
                intLine++;
                strLine = smrReader.ReadLine();
                if (intLine > 30)
                    break;
            }

            strArrayHeader[intLine] = strLine;
            Array.Resize(ref strArrayHeader, intLine);
        }

        return strArrayHeader;
    }

    /// <summary>
    /// Each field is found by searching the header lines for its label, with the value taken from
    /// the second comma field. Quotes become spaces so that Trim strips them. A missing label
    /// leaves the field at its default.
    /// </summary>
    private DetailsVals ExtractPDR1500Details(string[] strArrayHeader)
    {
        DetailsVals udtDetails = new();

        string strLine = FindStringInArray(strArrayHeader, "PDR");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            udtDetails.Model = strbits[1].Trim();
        }

        strLine = FindStringInArray(strArrayHeader, "Log Period");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            string[] periodbits = strbits[1].Split(':');
            // The interval is read as h:m:s. For example, "01:01:30" gives 3600*1 + 60*1 + 30 = 3690
            // seconds.
            udtDetails.LogInterval = (3600 * Convert.ToInt32(periodbits[0].Trim(), _culture)) + (60 * Convert.ToInt32(periodbits[1].Trim())) + Convert.ToInt32(periodbits[2].Trim(), _culture);
        }

        strLine = FindStringInArray(strArrayHeader, "Start Date");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            udtDetails.StartDate = strbits[1].Trim();
        }

        // Character code 34 is the double quote, so this matches a line containing a quote
        // followed directly by "Number".
        strLine = FindStringInArray(strArrayHeader, Convert.ToChar(34, _culture) + "Number");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            udtDetails.PointCount = Convert.ToInt32(strbits[1].Trim(), _culture);
        }

        strLine = FindStringInArray(strArrayHeader, "Max STEL");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            udtDetails.MaxYValue = Convert.ToDecimal(strbits[1].Trim(), _culture);
        }


        strLine = FindStringInArray(strArrayHeader, "Unit Name");
        strLine = strLine.Replace('"', ' ');

        if (strLine != "")
        {
            string[] strbits = strLine.Split(',');
            udtDetails.Units = strbits[1].Trim();
        }

        return udtDetails;
    }

    /// <summary>
    /// Returns the first line containing strWhat anywhere, compared case-sensitively, or "" when
    /// none does, which callers treat as "not present".
    /// </summary>
    private string FindStringInArray(string[] strArrayHeader, string strWhat)
    {
        foreach (string s in strArrayHeader)
        {
            if (s.Contains(strWhat))
                return s;
        }

        return "";
    }

    private void ProcessReadingLinePDR1500(string[] strValues)
    {
        // Example: with a 10-second period, the third row added (count 2) gets Seconds = 20.
        FileVals udtValues = new()
        {
            Point = Convert.ToInt32(strValues[0].Trim(), _culture),
            Seconds = _arlReadings.Count * logPeriod,
            DecAvg = Convert.ToDecimal(strValues[1].Trim(), _culture),
            Temp = Convert.ToDecimal(strValues[2].Trim(), _culture),
            RH = Convert.ToDecimal(strValues[3].Trim(), _culture),
            Press = Convert.ToDecimal(strValues[4].Trim(), _culture),
            Flags = Convert.ToInt32(strValues[5].Trim(), _culture),
            Time = strValues[6].Trim(),
            Date = strValues[7].Trim()
        };

        // The date and time fields are joined and parsed with en-US rules. Text that does not
        // parse throws FormatException and stops the import.
        udtValues.CombinedTime = DateTime.Parse(udtValues.Date + " " + udtValues.Time, _culture);

        _arlReadings.Add(udtValues);
    }

    /// <summary>
    /// Reads forward past lines that lack eight fields and stops at the first good line, at end of
    /// file, or at a single-space line. intFileLine is added to, not reset, so callers start it at
    /// 0.
    /// </summary>
    private static bool ReturnNextGoodLine(TextReader smrReader, ref string[] strNextLine, ref int intFileLine)
    {
        bool blnNewLineFound = false;
        string strLine = smrReader.ReadLine();

        while (strLine != null && strLine != " ")
        {
            intFileLine = intFileLine + 1;
            string[] strNextLineValues = strLine.Split(',');

            if (strNextLineValues.Length != 8)
            {
                strLine = smrReader.ReadLine();
            }
            else
            {
                strNextLine = strNextLineValues;
                blnNewLineFound = true;
                break;
            }
        }

        return blnNewLineFound;
    }

    /// <summary>
    /// Rebuilds a missing row from its neighbours. The point number is one past the earlier row,
    /// the four readings and the flags are averaged, the time is the earlier time plus logPeriod,
    /// and the date is copied from the earlier row.
    /// </summary>
    private string[] AverageTheseLines(string[] strBefore, string[] strAfter)
    {
        return new[]
        {
            (Convert.ToInt32(strBefore[0], _culture) + 1).ToString(),
            AverageDblString(strBefore[1], strAfter[1]),
            AverageDblString(strBefore[2], strAfter[2]),
            AverageDblString(strBefore[3], strAfter[3]),
            AverageDblString(strBefore[4], strAfter[4]),
            AverageIntString(strBefore[5], strAfter[5]),
            ReturnNewTimeString(strBefore[6]),
            strBefore[7]
        };
    }

    private string AverageDblString(string str1, string str2)
    {
        // Example: "50" and "54.5" give "52.25".
        return ((Convert.ToDouble(str1, _culture) + Convert.ToDouble(str2, _culture)) / 2).ToString(_culture);
    }

    private string AverageIntString(string str1, string str2)
    {
        // Integer division truncates, so flags 3 and 4 average to 3.
        return ((Convert.ToInt32(str1, _culture) + Convert.ToInt32(str2, _culture)) / 2).ToString();
    }

    /// <summary>
    /// Seconds carry into minutes and minutes into hours. The hour is not wrapped at 24, and the
    /// fields are not zero-padded: 9:59:50 plus 15 gives "10:0:5".
    /// </summary>
    private string ReturnNewTimeString(string strTimeOld)
    {
        string[] strbits = strTimeOld.Split(':');
        int intHours = Convert.ToInt32(strbits[0], _culture);
        int intMins = Convert.ToInt32(strbits[1], _culture);
        int intSec = Convert.ToInt32(strbits[2], _culture) + logPeriod;

        if (intSec > 59)
        {
            intMins += intSec / 60;
            intSec %= 60;

            if (intMins > 59)
            {
                intHours += intMins / 60;
                intMins %= 60;
            }
        }

        return intHours + ":" + intMins + ":" + intSec;
    }

    #endregion
}
