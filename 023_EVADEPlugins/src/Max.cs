/*
 * Exports, through MEF, an analyzer that returns the data point with the largest Y value, along
 * with a view created once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using EVADE.Plugins;

namespace EVADE.Plugins;

[Export(typeof(IAnalyzer))]
public class Max : IAnalyzer
{
    public AnalysisResult Calculate(IEnumerable<DataPoint> data)
    {

        if (data == null || data.Count() == 0)
        {
            throw new Exception("There is no data for the selected time period.");
        }

        var maxValue = data.Max(m => m.Y);
        // On ties, the earliest point wins: for Y values 3, 7, 7 the second point is returned.
        var maxElement = data.First(q => q.Y == maxValue);

        return new(){ Value = maxElement };
    }

    public System.Windows.FrameworkElement View { get; private set; }
    public string AnalysisName => "Max";

    public Max()
    {
        View = new MaxView();
    }
    
}
