/*
 * Analysis plugin contract: Calculate reduces data points to an AnalysisResult, and View and
 * AnalysisName present the plugin in WPF.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace EVADE.Plugins
{
    public interface IAnalyzer
    {
        AnalysisResult Calculate(IEnumerable<DataPoint> data);
        FrameworkElement View { get; }
        String AnalysisName { get; }
    }
}
