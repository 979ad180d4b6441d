/*
 * Adds up how long a series of data points stays above a threshold typed into its view, returned
 * as a TimeSpan. The threshold is read first, then points are sorted by X and scanned once. Each
 * run above the threshold starts and ends midway between neighbouring points, and the run lengths
 * are summed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace EVADE.Plugins
{
	[Export(typeof(IAnalyzer))]
	public class ThresholdTotalTimeAbove : IAnalyzer
	{

		ThresholdTotalTimeAbove_View _view = new ThresholdTotalTimeAbove_View();

		public System.Windows.FrameworkElement View => _view;

		public string AnalysisName => "Total Time Above Threshold";

		public AnalysisResult Calculate(IEnumerable<DataPoint> data)
		{
			if ((data == null) || !data.Any()) { throw new Exception("There is no data for the selected time period."); }

			double threshold = 0;
			// WPF controls belong to the UI thread, so the text box is read through the
			// dispatcher; text that fails to parse leaves the threshold at 0.
			Application.Current.Dispatcher.Invoke(() => { double.TryParse(_view.threshold.Text, out threshold); });

			var sortedData = data.OrderBy(o => o.X);
			int dataPointCount = data.Count();

			double? thresholdStart = null;
			var timeFragments = new List<double>();
			for (int i = 0; i < dataPointCount; i++)
			{
				DataPoint prevPoint = null;
				DataPoint curPoint = sortedData.ElementAt(i);

				if (i == 0)
				{
					prevPoint = sortedData.ElementAt(i);
				}
				else { prevPoint = sortedData.ElementAt(i - 1); }

				if (curPoint.Y > threshold)
				{
					if (thresholdStart == null)
					{
						// Example: a point at X 10 below and one at X 20 above start a run at 15;
						// the first point pairs with itself, so a run there starts at its own X.
						thresholdStart = (curPoint.X + prevPoint.X) / 2;
					}
				}
				else
				{
					if (thresholdStart != null)
					{
						// Example: above at X 20 and below at X 30 end the run at 25, so a run
						// from 15 adds 10.
						var thresholdEnd = (curPoint.X + prevPoint.X) / 2;
						timeFragments.Add(thresholdEnd - thresholdStart.Value);
						thresholdStart = null;

					}
				}
			}
			// A period still above at the last point ends there, as the first point pairs with itself.
			if (thresholdStart != null) { timeFragments.Add(sortedData.Last().X - thresholdStart.Value); }

			// X differences are taken as seconds.
			var sumFragments = TimeSpan.FromSeconds(timeFragments.Sum());
			return new AnalysisResult() { Value = sumFragments };
		}
	}
}
