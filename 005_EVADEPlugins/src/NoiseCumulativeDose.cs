/*
 * Computes a running noise dose as a percentage from a series of level readings, with the
 * parameters taken from the plugin's own input panel. Calculate reads the four parameter boxes on
 * the UI thread and passes them to CalculateDose. CalculateDose sorts the readings by X and adds a
 * dose share for every reading at or above the threshold. It returns one point for each reading,
 * holding the total so far.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace EVADE.Plugins
{

    /// <summary>
    /// Exported through MEF as an IAnalyzer; View exposes the same panel instance whose boxes
    /// Calculate reads.
    /// </summary>
    [Export(typeof(IAnalyzer))]
    public class NoiseCumulativeDose : IAnalyzer
    {
        /// <summary>
        /// Created once with the analyzer, so values typed into the panel persist between
        /// calculations.
        /// </summary>
        NoiseCumulativeDoseUI _view = new NoiseCumulativeDoseUI();

        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            var result = new AnalysisResult();

            double threshold = 0;
            double exchangeRate = 0;
            double criterion = 0;
            double criterionDuration = 0;

            // Invoke runs synchronously on the UI thread, so each value is set before the next
            // line runs; text that fails to parse leaves the value at 0.
            Application.Current.Dispatcher.Invoke(new Action(() => double.TryParse(_view.txtThreshold.Text, out threshold)));
            Application.Current.Dispatcher.Invoke(new Action(() => double.TryParse(_view.txtExchangeRate.Text, out exchangeRate)));
            Application.Current.Dispatcher.Invoke(new Action(() => double.TryParse(_view.txtCriterion.Text, out criterion)));
            Application.Current.Dispatcher.Invoke(new Action(() => double.TryParse(_view.txtCriterionDuration.Text, out criterionDuration)));

            result.Value = CalculateDose(data, threshold, exchangeRate, criterion, criterionDuration);
            result.Units = "% dose";

            return result;
        }

        private List<DataPoint> CalculateDose(IEnumerable<DataPoint> data, double threshold, double exchangeRate, double criterion, double criterionDuration)
        {
            // Sorting by X makes each interval a gap to the neighbouring earlier reading.
            var orderedData = data.OrderBy(o => o.X).ToList();

            double cumulativeDose = 0;
            var doseData = new List<DataPoint>();

            for (int i = 0; i < orderedData.Count; i++)
            {
                var current = orderedData[i];

                // Readings below the threshold add nothing, but they still emit a point that
                // carries the current total.
                if (current.Y >= threshold)
                {
                    double interval = 0;
                    // The first reading borrows the gap to the second reading; a single-reading
                    // series gets interval 0 and adds no dose.
                    if (i == 0 && orderedData.Count > 1)
                    {
                        interval = orderedData[1].X - current.X;
                    }
                    else if (i > 0)
                    {
                        interval = current.X - orderedData[i - 1].X;
                    }

                    // Allowed time halves for every exchangeRate above criterion; e.g. Y=95,
                    // criterion 90, rate 5, duration 8 gives 8/2^1 = 4 h, so a 3600 s interval
                    // adds 3600/3600/4*100 = 25%.
                    double dose = interval / 3600 / (criterionDuration / Math.Pow(2, (current.Y - criterion) / exchangeRate)) * 100;
                    cumulativeDose += dose;
                }

                var point = new DataPoint();
                point.X = current.X;
                point.Y = cumulativeDose;
                doseData.Add(point);
            }

            return doseData;
        }

        public System.Windows.FrameworkElement View
        {
            get { return _view; }
        }

        public string AnalysisName
        {
            get { return "Noise Cumulative Dose"; }
        }
    }
}
