/*
 * Computes the population standard deviation of a series' Y values, exported through MEF as an
 * analyzer with its own view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVADE.Plugins
{
    [Export(typeof(IAnalyzer))]
    public class StandardDeviation : IAnalyzer
    {
        private STD_View _view = new STD_View();
        public FrameworkElement View { get { return _view; } }

        public string AnalysisName
        {
            get { return "Standard Deviation"; }
        }

        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            // Empty input is rejected here, before Average would throw on an empty sequence.
            if (data == null || !data.Any())
            {
                throw new Exception("There is no data for the selected time period.");
            }

            double dblAvg = data.Select(s => s.Y).Average();
            // Divides by the count, not count minus one: Y values 2 and 4 give mean 3, squared
            // deviations 1 and 1, result 1.
            double dblResult = Math.Sqrt(data.Select(s => s.Y).Average(v => Math.Pow(v - dblAvg, 2)));

            return new AnalysisResult()
            {
                Value = dblResult
            };
        }
    }
}
