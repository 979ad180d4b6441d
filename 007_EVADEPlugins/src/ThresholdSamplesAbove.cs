/*
 * Counts the data points whose Y value is above a threshold typed into a companion view, and is
 * exported through MEF as an IAnalyzer. Calculate rejects null or empty input, reads the threshold
 * text on the UI dispatcher, then counts the values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    [Export(typeof(IAnalyzer))]
    public class ThresholdSamplesAbove : IAnalyzer
    {
        ThresholdSamplesAbove_View _view = new ThresholdSamplesAbove_View();
        public FrameworkElement View { get { return _view; } }
        public string AnalysisName
        {
            get
            {
                return "Number of Samples Above Threshold";
            }
        }
        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            if (data == null || !data.Any())
            {
                throw new Exception("There is no data for the selected time period.");
            }

            double threshold = 0;

            // The text box belongs to the UI thread, so Dispatcher.Invoke reads it there even when
            // Calculate runs on another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // If the text does not parse, TryParse sets threshold to 0, so the result counts
                // the positive values.
                double.TryParse(_view.threshold.Text, out threshold);
            });

            // The comparison is strict: Y values 5, 10 and 12 with threshold 10 give 1.
            return new AnalysisResult()
            {
                Value = data.Count(q => q.Y > threshold)
            };
        }
    }
}
