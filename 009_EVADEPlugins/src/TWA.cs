/*
 * Exported through MEF as an analyzer that reduces a sequence of points to one time-weighted
 * average of Y over X, returned in an AnalysisResult, alongside a WPF view instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition; // Required for MEF attributes

namespace EVADE.Plugins
{
    [Export(typeof(IAnalyzer))]
    public class TWA : IAnalyzer
    {
        private readonly TWA_View _view = new();
        public FrameworkElement View => _view;
        
        public string AnalysisName => "Time-weighted Average";

        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            if (data == null || !data.Any()) throw new Exception("There is no data for the selected time period.");

            int dataPointCount = data.Count();

            double twa = 0;
            double totalTime = data.Max(m => m.X) - data.Min(m => m.X);
            for (int i = 0; i < dataPointCount; i++)
            {
                DataPoint current_datapoint = data.ElementAt(i);
                double prev_datapointX;
                // Each point's weight runs from the midpoint with its previous neighbour to the
                // midpoint with its next, and the first and last points use their own X as the
                // outer edge.
                if (i == 0) prev_datapointX = current_datapoint.X;
                else prev_datapointX = (current_datapoint.X + data.ElementAt(i - 1).X) / 2;

                double next_datapointX;
                if (i == dataPointCount - 1) next_datapointX = current_datapoint.X;
                else next_datapointX = (current_datapoint.X + data.ElementAt(i + 1).X) / 2;
                
                // For X 0,1,3 and Y 2,4,6 the terms are 2*0.5, 4*1.5 and 6*1, summing to 13, so
                // the result is 13/3.
                twa += current_datapoint.Y * (next_datapointX - prev_datapointX);
            }

            double result = 0;
            // A single point, or points that all share one X, give zero span, so the result stays
            // 0 rather than dividing by zero.
            if (totalTime != 0) result = twa / totalTime;

            var analysisResult = new AnalysisResult();
            analysisResult.Value = result;
            return analysisResult;
        }
    }
}
