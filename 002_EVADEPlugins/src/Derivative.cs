/*
 * Turns a series of data points into a difference series and offers it as a pluggable analyzer
 * exported through MEF. Points are sorted by X, and each neighbouring pair gives one output point.
 * The constructor builds the view that goes with the analyzer.
 */
using EVADE.Plugins;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;

namespace EVADE.Plugins
{
    [Export(typeof(IAnalyzer))]
    public class Derivative : IAnalyzer
    {
        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            // Null or empty input throws instead of returning an empty result.
            if (data == null || data.Count() == 0)
            {
                throw new System.Exception("There is no data for the selected time period.");
            }
            // Sorting by X makes each index pair true X-neighbours. n inputs give n-1 outputs, so
            // a single point gives an empty list.
            var orderedData = data.ToList().OrderBy(o => o.X);
            var points = new List<DataPoint>();
            for (var i = 0; i < orderedData.Count(); i++)
            {   
                if (i == (orderedData.Count() - 1))
                    break; // prevent index out of bounds exception

                var point = new DataPoint();
                // Midpoint in X between neighbours, e.g. X=2 and X=6 give 4.
                point.X = orderedData.ElementAt(i).X + (orderedData.ElementAt(i + 1).X - orderedData.ElementAt(i).X) / 2;
                // Raw Y change, not divided by the X gap: Y=3 then Y=7 gives 4 whatever the
                // spacing.
                point.Y = orderedData.ElementAt(i + 1).Y - orderedData.ElementAt(i).Y;

                points.Add(point);
            }

            return new AnalysisResult { Value = points };
        }

        public FrameworkElement View { get; private set; }

        public string AnalysisName
        {
            get
            {
                return "Derivative";
            }
        }

        /// <summary>
        /// Each instance builds its own view once, here.
        /// </summary>
        public Derivative()
        {
            View = new DerivativeView();
        }
    }
}
