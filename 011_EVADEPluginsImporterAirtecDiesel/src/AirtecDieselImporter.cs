/*
 * Turns a CSV log of V readings into one plot series. ImportData reads the file path, measurement
 * type, units, calibration factor and flow rate from the view on the UI thread. It then takes a
 * reference row that fixes time zero and the baseline V. Each later row becomes a point: elapsed
 * seconds against -log10(V / baseline V) times the calibration factor. The sorted points go
 * through a rolling-window or 8-hour calculation that divides by the flow rate. The helpers read
 * _initialV, _calibrationFactor and _flowRate, so ImportData must set those fields before the row
 * loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel.Composition;
using EVADE.Plugins.Shared;
using System.IO;
using Microsoft.Win32;
using CsvHelper;
using System.Globalization;

namespace EVADE.Plugins.Importer.AirtecDiesel
{
    /// <summary>
    /// The MEF export lets the host find this class as an IDataImporter without a direct reference.
    /// </summary>
    [Export(typeof(IDataImporter))]
    public class AirtecDieselImporter : IDataImporter
    {
        /// <summary>
        /// Multiplies every absorbance value; set once per import from the view.
        /// </summary>
        private double _calibrationFactor;
        private List<DataType> _dataTypes;
        /// <summary>
        /// Divisor in both output calculations; getFlowRate rejects zero.
        /// </summary>
        private double _flowRate;
        /// <summary>
        /// Timestamp of the reference row; every X value is seconds since this moment.
        /// </summary>
        private DateTime _initialTime;
        /// <summary>
        /// V of the reference row; getTransmittance divides each later V by it.
        /// </summary>
        private double _initialV;
        private AirtecDieselUI _view;

        public AirtecDieselImporter()
        {
            // The view gets this instance so its preview control can call back into the importer.
            _view = new AirtecDieselUI(this);
            _dataTypes = new List<DataType>();
            _dataTypes.Add(DataType.Plot);
        }

        #region IDataImporter Members

        public IEnumerable<DataType> DataTypes
        {
            get { return _dataTypes; }
        }

        public string ImporterName
        {
            get { return "Airtec Diesel"; }
        }

        public FrameworkElement View
        {
            get { return _view; }
        }

        public LogFileDetails ImportData()
        {
            // Get import file location
            string fileName = "";
            // Controls can only be read on the UI thread; Invoke blocks until the delegate has
            // run, so fileName holds the text before the next step.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                fileName = _view.fileName.Text;
            }));

            // Get which type of measurement
            string measurement = "";
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                measurement = _view.measurement.SelectedValue.ToString();
            }));

            // Get data units
            string units = "";
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                units = _view.units.SelectedValue.ToString();
            }));

            // Check if data offset is specified
            bool offset = false;

            // Get calibration factor
            _calibrationFactor = getCalibrationFactor();
            // Both numbers are checked before the file, so a bad factor or flow rate is reported
            // even when the path is wrong.
            _flowRate = getFlowRate();

            // Create new Log File Details
            LogFileDetails logFileDetails = new LogFileDetails();

            // Sanity check on filename
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ImportException("You must select a file to import.");
            }

            if (!File.Exists(fileName))
            {
                throw new ImportException("Could not find file '" + fileName + "'");
            }

            logFileDetails.Name = System.IO.Path.GetFileName(fileName);

            // Read the data
            List<DataPoint> tempData = new List<DataPoint>();

            using (StreamReader sr = File.OpenText(fileName))
            {
                using var reader = new CsvReader(sr, CultureInfo.InvariantCulture, false);
                // Read first entry
                reader.Read();
                // When the first row does not start with "$rd-data", it is skipped and the second
                // row becomes the reference row.
                if (reader[0] != "$rd-data")
                {
                    reader.Read();
                }

                // The reference row supplies only the zero time and baseline V; it never becomes a
                // data point.
                _initialTime = getTime(reader);
                _initialV = getV(reader);

                while (reader.Read())
                {
                    DataPoint dataPoint = new DataPoint();
                    // For example, reference 10:00:00 and a row at 10:01:30 give X = 90.
                    dataPoint.X = (getTime(reader) - _initialTime).TotalSeconds;
                    dataPoint.Y = getRawValue(reader);
                    tempData.Add(dataPoint);
                }
            }

            // Order based on x value (time)
            tempData = tempData.OrderBy(o => o.X).ToList();

            // These strings must match the view's selectable values exactly; the two numbers are
            // the window in seconds and the same window in minutes.
            switch (measurement)
            {
                case "1 minute rolling average":
                    logFileDetails.Data = calculateRollingAverage(tempData, 60, 1);
                    break;
                case "5 minute rolling average":
                    logFileDetails.Data = calculateRollingAverage(tempData, 300, 5);
                    break;
                case "10 minute rolling average":
                    logFileDetails.Data = calculateRollingAverage(tempData, 600, 10);
                    break;
                case "15 minute rolling average":
                    logFileDetails.Data = calculateRollingAverage(tempData, 900, 15);
                    break;
                case "8 hour TWA":
                    logFileDetails.Data = calculate8HourTWA(tempData);
                    break;
            }

            if (offset)
            {
                logFileDetails.StartTime = _initialTime.TimeOfDay;
            }

            // Duration is the largest elapsed time in the chosen output series.
            logFileDetails.Duration = TimeSpan.FromSeconds(logFileDetails.Data.Max(m => m.X));
            logFileDetails.Units = units;

            // Divides every Y by 1000, so 2500 becomes 2.5.
            if (units == "mg/m³")
            {
                // Convert to mg/m3
                logFileDetails.Data = logFileDetails.Data.Select(s => new DataPoint() { X = s.X, Y = s.Y/1000}).ToList();
            }

            return logFileDetails;
        }

        /// <summary>
        /// Scales each point by 480 minutes (8 hours) times the flow rate, then by 1000. With Y =
        /// 0.96 and flow rate 2, 0.96 / 960 * 1000 = 1.0. X values pass through unchanged.
        /// </summary>
        private List<DataPoint> calculate8HourTWA(List<DataPoint> tempData)
        {
            var result = new List<DataPoint>();
            foreach (var tempDataPoint in tempData)
            {
                var dataPoint = new DataPoint();
                dataPoint.X = tempDataPoint.X;
                dataPoint.Y = tempDataPoint.Y/(480 * _flowRate) * 1000;
                result.Add(dataPoint);
            }

            return result;
        }

        /// <summary>
        /// A point produces output only when another point sits exactly secondsInterval earlier.
        /// The match uses exact double equality on X, so irregular timestamps yield fewer outputs.
        /// The output is the rise in Y across the window divided by (multiplier * flow rate) *
        /// 1000. With window 60, flow rate 2, Y 0.5 at X = 120 and 0.3 at X = 60, that gives 0.2 /
        /// 2 * 1000 = 100.
        /// </summary>
        private List<DataPoint> calculateRollingAverage(List<DataPoint> tempData, double secondsInterval, double multiplier)
        {
            List<DataPoint> result = new List<DataPoint>();
            foreach (var tempDataPoint in tempData)
            {
                DataPoint backOneInterval = tempData.FirstOrDefault(o => o.X == (tempDataPoint.X - secondsInterval));
                if (backOneInterval != null)
                {
                    DataPoint dataPoint = new DataPoint();
                    dataPoint.X = tempDataPoint.X;

                    // Before the first windowed value, the sample just before it is added once,
                    // scaled the same way. The index is at least 1 because the matched earlier
                    // point precedes it in the sorted list.
                    if (!result.Any())
                    {
                        var indexOfTempDataPoint = tempData.IndexOf(tempDataPoint);
                        var preDataPoint = tempData.ElementAt(indexOfTempDataPoint - 1);
                        DataPoint dp = new DataPoint();
                        dp.X = preDataPoint.X;
                        
                        if (preDataPoint.Y > 0)
                        {
                            dp.Y = preDataPoint.Y / (multiplier * _flowRate) * 1000;
                        }
                        else
                        {
                            dp.Y = 0;
                        }
                        
                        result.Add(dp);
                    }

                    // A fall or no change across the window is clamped to 0 rather than emitted as
                    // negative.
                    if (tempDataPoint.Y - backOneInterval.Y > 0)
                    {
                        dataPoint.Y = Math.Abs(tempDataPoint.Y - backOneInterval.Y) / (multiplier * _flowRate) * 1000;
                    }
                    else
                    {
                        dataPoint.Y = 0;
                    }

                    result.Add(dataPoint);
                }
            }

            return result;
        }

        #endregion

        #region Private members

        private double getA(CsvReader reader, double transmittance)
        {
            // Absorbance from transmittance; for example, a transmittance of 0.1 gives 1 and 0.5
            // gives about 0.301.
            return -Math.Log10(transmittance);
        }

        private double getCalibrationFactor()
        {
            string calibrationFactorString = "";
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                calibrationFactorString = _view.calibrationFactor.Text;
            }));

            // TryParse uses the current culture, so the decimal separator follows the machine's
            // settings.
            if (!Double.TryParse(calibrationFactorString, out var d))
            {
                throw new ImportException("Calibration factor must be a number");
            }

            return d;   
        }
        
        private double getFlowRate()
        {
            string flowRateString = "";
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                flowRateString = _view.flowRate.Text;
            }));

            if (!Double.TryParse(flowRateString, out var d))
            {
                throw new ImportException("Flow rate must be a number");
            }

            // Zero is rejected here because both calculate methods divide by the flow rate.
            if (d == 0)
            {
                throw new ImportException("Flow rate cannot be 0");
            }

            return d;   
        }
        
        private double getRawValue(CsvReader reader)
        {
            double v = getV(reader);
            double transmittance = getTransmittance(reader, v);

            // For example, baseline V 2.0 and V 1.0 give transmittance 0.5 and absorbance about
            // 0.301, which is then multiplied by the calibration factor.
            return getA(reader, transmittance) * _calibrationFactor;
        }

        private DateTime getTime(CsvReader reader)
        {
            DateTime timestamp = DateTime.MinValue;
            // Joins column 2 (date) and column 1 (time) with a space and parses them with the
            // current culture; a failure reports the parser's row number.
            if (!DateTime.TryParse(reader[2] + " " + reader[1], out timestamp))
            {
                throw new ImportException(reader.Parser.Row, "Could not convert '" + reader[2] + " " +
                    reader[1] + "' to a date/time.");
            }

            return timestamp;
        }

        private double getTransmittance(CsvReader reader, double v)
        {
            double transmittance = 0;
            try
            {
                // Dividing a double by zero gives infinity rather than an exception, so zero is
                // checked explicitly. This turns into a row-numbered ImportException.
                if (_initialV == 0)
                {
                    throw new DivideByZeroException();
                }

                transmittance = v/_initialV;
            }
            catch (DivideByZeroException)
            {
                throw new ImportException(reader.Parser.Row, "The first value for V cannot be 0.");
            }

            return transmittance;
        }

        private double getV(CsvReader reader)
        {
            // Read V
            double v;
            // V is always taken from column 3, for the reference row and for every data row alike.
            if (!double.TryParse(reader[3], out v))
            {
                throw new ImportException(reader.Parser.Row, "Could not convert '" + reader[3] + "' to a valid number for V");
            }

            return v;
        }

        #endregion
    }
}
