// Stand-in for System.Windows.Forms.DataVisualization's Series, SeriesCollection and
// DataPointCollection: named series of (x, y) points that a Chart draws.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting;

/// <summary>
/// Only a name and points here, with no ChartType or ChartArea as the real Series has, so the Chart
/// draws each series alike.
/// </summary>
public class Series
{
    public Series(string name)
    {
        Name = name;
        Points = new DataPointCollection();
    }

    public string Name { get; set; }

    public DataPointCollection Points { get; }
}

public class SeriesCollection : Collection<Series>
{
    private readonly Chart _chart;

    internal SeriesCollection(Chart chart)
    {
        _chart = chart;
    }

    public Series this[string name]
    {
        get
        {
            foreach (Series series in this)
            {
                if (series.Name == name)
                {
                    return series;
                }
            }
            throw new ArgumentException("No series named '" + name + "' is in the chart.", nameof(name));
        }
    }

    public Series Add(string name)
    {
        Series series = new Series(name);
        Add(series);
        return series;
    }

    protected override void InsertItem(int index, Series item)
    {
        base.InsertItem(index, item);
        item.Points.Chart = _chart;
        _chart.Invalidate();
    }
}

public class DataPointCollection
{
    internal List<(double X, double Y)> Items { get; } = new List<(double X, double Y)>();

    internal Chart Chart { get; set; }

    /// <summary>
    /// Appends a point and returns its index.
    /// </summary>
    public int AddXY(double xValue, double yValue)
    {
        Items.Add((xValue, yValue));
        Chart?.Invalidate();
        return Items.Count - 1;
    }

    public void Clear()
    {
        Items.Clear();
        Chart?.Invalidate();
    }
}
