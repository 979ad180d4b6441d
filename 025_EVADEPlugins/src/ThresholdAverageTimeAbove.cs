/*
 * Averages how long a series stays above a threshold the user enters, and is exported to MEF as an
 * IAnalyzer. Calculate reads the threshold from the view on the UI thread and orders the points by
 * X. It opens a period when Y exceeds the threshold and closes it when Y is back at or below it,
 * placing each edge midway between the crossing point and the point before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace EVADE.Plugins
{
    [Export(typeof(IAnalyzer))]
    public class ThresholdAverageTimeAbove : IAnalyzer
    {
        private ThresholdAverageTimeAbove_View _view = new ThresholdAverageTimeAbove_View();

        public FrameworkElement View
        {
            get { return _view; }
        }

        public string AnalysisName
        {
            get { return "Average Time Above Threshold"; }
        }

        public AnalysisResult Calculate(IEnumerable<DataPoint> data) {
            if (data == null || !data.Any()) {
                throw new Exception("There is no data for the selected time period.");
            }

            double threshold = 0;
            // The text box belongs to the UI thread, and text that fails to parse leaves the
            // threshold at 0.
            Application.Current.Dispatcher.Invoke(() => {
                Double.TryParse(_view.threshold.Text, out threshold);
            });

            var sortedData = data.OrderBy(o => o.X);
            //calculate average
            int dataCount = data.Count();
            double? start = null;
            List<double> times = new List<double>();

            for (int i = 0; i < dataCount; i++) {
                DataPoint prev = null;
                DataPoint current = sortedData.ElementAt(i);
                if (i == 0) {
                    prev = sortedData.ElementAt(i);
                } else {
                    prev = sortedData.ElementAt(i - 1);
                }

                if (current.Y > threshold) {
                    if (!start.HasValue) {
                        // Points at X=10 (below) and X=20 (above) give a start of 15, and later
                        // points above keep that start.
                        start = (current.X + prev.X) / 2;
                    }
                } else {
                    if (start.HasValue) {
                        //stop
                        double stop = (current.X + prev.X) / 2;
                        // If X=30 is still above and X=40 drops back, the stop is 35, so the
                        // period adds 35 - 15 = 20.
                        times.Add(stop - start.Value);
                        start = null;
                    }
                }
            }
            // A period still above at the last point ends there, as the first point is its own midpoint.
            if (start.HasValue) {
                times.Add(sortedData.Last().X - start.Value);
            }

            // X differences are taken as seconds; data never above the threshold averages zero.
            return new AnalysisResult {
                Value = TimeSpan.FromSeconds(times.DefaultIfEmpty().Average())
            };


        }
    }
}
