/*
 * Imports a temperature log from a delimited text file chosen in HD7204View and returns it as a
 * list of time/value points. ImportData reads the file name and culture settings from the view,
 * skips nine leading lines, then reads the remaining rows with CsvHelper. The first row supplies
 * the units and the reference time, so each point's X is seconds since that first row. The value
 * is in field 2; when a row has five fields, field 3 is joined on as its fractional part.
 */
using CsvHelper;
using EVADE.Plugins;
using EVADE.Plugins.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;

namespace EVADE.Plugins.Importer.HD7204 {
    [Export(typeof(IDataImporter))]
    public class HD7204Parser : IDataImporter {
        public FrameworkElement View { get; set; }
        public string ImporterName => "HD-7204";
        public IEnumerable<DataType> DataTypes { get; set; } = new List<DataType> { DataType.Temperature };

        public HD7204Parser() {
            View = new HD7204View(this);
        }

        public LogFileDetails ImportData() {
            string fileName = "";
            // Control properties are read through the dispatcher so this works when it is called
            // from a non-UI thread; Invoke blocks until the lambda has run.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                fileName = ((HD7204View)View).txtFileName.Text;
            }));

            CultureSelectionModel culture = new CultureSelectionModel();
            Application.Current.Dispatcher.Invoke(new Action(() => {
                culture = ((HD7204View)View).culture.GetCultureSelection();
            }));

            LogFileDetails log = new LogFileDetails() {
                Name = fileName,
                Data = new List<DataPoint>()
            };

            if(string.IsNullOrEmpty(fileName)) {
                throw new ImportException("Please select a file to import.");
            }
            if(!File.Exists(fileName)) {
                throw new ImportException("Could not find the file '" + fileName + "'");
            }

            TimeSpan startTime;
            using(StreamReader sr = File.OpenText(fileName)) {
                // A file with nine or fewer lines reaches EndOfStream here and is rejected below.
                for(int i = 1; i <= 9; i++) { //discard first X rows  
                    sr.ReadLine();
                }
                if(sr.EndOfStream) {
                    throw new ImportException("The file appears to be empty or invalid. ");
                }

                var config = new CsvHelper.Configuration.CsvConfiguration(culture.SelectedCulture) {
                    HasHeaderRecord = false,
                    Delimiter = culture.FieldDelimiter,
                    TrimOptions = CsvHelper.Configuration.TrimOptions.Trim
                };
                using(CsvReader csvReader = new CsvReader(sr, config)) {
                    // This Read loads the first data row, which sets both the units and the start
                    // time.
                    csvReader.Read();
                    try {
                        // With five fields the value is split across fields 2 and 3, which moves
                        // the units from field 3 to field 4.
                        if(csvReader.Parser.Record.Length == 5) {
                            log.Units = csvReader[4];
                        } else {
                            log.Units = csvReader[3];
                        }
                    } catch(CsvHelper.MissingFieldException) {
                        log.Units = "";
                    }

                    startTime = ParseTime(csvReader);
                    double d;
                    d = ParseDataPoint(csvReader, culture);
                    // The first row defines time zero, so its point always has X = 0.
                    log.Data.Add(new DataPoint(0, d));

                    while(csvReader.Read()) {
                        TimeSpan currentTime = ParseTime(csvReader);
                        double tempData = ParseDataPoint(csvReader, culture);
                        // Example: a start of 12:00:00 and a row at 12:01:30 give X = 90.
                        log.Data.Add(new DataPoint((currentTime - startTime).TotalSeconds, tempData));
                    }
                }
            }

            // Data always holds the first point, so Max has a value. Convert.ToInt32 rounds the
            // largest offset to whole seconds, with halves going to the even number (90.5 becomes
            // 90).
            log.Duration = new TimeSpan(0, 0, Convert.ToInt32(log.Data.Max(m => m.X)));
            return log;

        }

        private double ParseDataPoint(CsvReader reader, CultureSelectionModel culture) {
            string s = reader[2];
            double d;
            if(reader.Parser.Record.Length == 5) {
                // Example: fields "21" and "5" with "." as the separator become "21.5".
                s = s + culture.DecimalSeperator + reader[3];
            }

            if(!ParseHelpers.ParseDataPoint(s, out d, culture)) {
                // The exception carries the parser's row number so the failing line can be
                // located.
                throw new ImportException(reader.Parser.Row, "Could not convert '" + s + "' into a number. ");
            }

            return d;
        }

        private TimeSpan ParseTime(CsvReader reader) {
            TimeSpan time;
            // The time of day is always taken from field 1.
            if(!ParseHelpers.ParseTime(reader[1], out time)) {
                throw new ImportException(reader.Parser.Row, "Could not convert '" + reader[1] + "' into a time value. ");
            }
            return time;
        }

    }
}
