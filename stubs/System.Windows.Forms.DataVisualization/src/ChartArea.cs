// Stand-in for System.Windows.Forms.DataVisualization's ChartArea and ChartAreaCollection: the area
// a Chart plots its series in.
using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting;

/// <summary>
/// Only a name here; the real ChartArea also has axes and styling.
/// </summary>
public class ChartArea
{
    public ChartArea(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}

public class ChartAreaCollection : Collection<ChartArea>
{
    private readonly Chart _chart;

    internal ChartAreaCollection(Chart chart)
    {
        _chart = chart;
    }

    public ChartArea Add(string name)
    {
        ChartArea area = new ChartArea(name);
        Add(area);
        return area;
    }

    protected override void InsertItem(int index, ChartArea item)
    {
        base.InsertItem(index, item);
        _chart.Invalidate();
    }
}
