using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.ComponentModel.Composition;
using EVADE.Plugins;

namespace EVADE.Plugins
{
    /// <summary>
    /// MEF discovers this class through its IAnalyzer export.
    /// </summary>
    [Export(typeof(IAnalyzer))]
    public class Min : IAnalyzer
    {
        public AnalysisResult Calculate(IEnumerable<DataPoint> data)
        {
            // Min throws on an empty sequence, so report the missing data first.
            if (data == null || data.Count() == 0)
            {
                throw new Exception("There is no data for the selected time period.");
            } //if there is no data, throw exception
            double minValue = data.Min(m => m.Y);
            // Ties resolve to the earliest point; exact comparison works because minValue is one
            // of these Y values.
            DataPoint minPoint = data.First(q => q.Y == minValue);
            return new AnalysisResult()
            {
                Value = minPoint
            }; //return min value
        } //Calculate


        /// <summary>
        /// Gets the control that displays the results.
        /// </summary>
        public FrameworkElement View { get; private set; }

        /// <summary>
        /// Gets the name of the analysis.
        /// </summary>
        public string AnalysisName
        {
            get { return "Min"; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="Min"/>.
        /// </summary>
        public Min()
        {
            View = new MinView();
        }//Min
    } // class
} //namespace
