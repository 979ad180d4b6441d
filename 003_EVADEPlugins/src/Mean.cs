/*
 * Exports, through MEF, an analyzer that averages the Y values of the supplied data points, with
 * one view created at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace EVADE.Plugins;

[Export(typeof(IAnalyzer))]
public class Mean : IAnalyzer
{
  private MeanView _view;

  public AnalysisResult Calculate(IEnumerable<DataPoint> data)
  {
    // Null or empty input throws rather than averaging nothing.
    if (data == null || !data.Any())
      throw new Exception("There is no data for the selected time period.");

    return new AnalysisResult()
    {
      Value = data.Average(q => q.Y)
    };
  }

  public FrameworkElement View => _view;

  public string AnalysisName => "Mean";

  public Mean()
  {
    _view = new MeanView();
  }
}
