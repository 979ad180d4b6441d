/*
 * Holds the values read from a PDR1500 log. DetailsVals carries the header fields and FileVals
 * carries one data row, and comparing two FileVals orders them by DecAvg alone.
 */
using System;

namespace EVADE.Plugins.Importer.PDR1500;

#region Support Classes

public struct DetailsVals
{
    public int LogInterval { get; set; }
    public decimal MaxYValue { get; set; }
    public string Model { get; set; }
    public int PointCount { get; set; }
    public string StartDate { get; set; }
    public string Units { get; set; }
}


public struct FileVals : IComparable
{
    public string Date { get; set; }
    public decimal DecAvg { get; set; }
    public int Flags { get; set; }
    public int Point { get; set; }
    public decimal Press { get; set; }
    public decimal RH { get; set; }
    public double Seconds { get; set; }
    public decimal Temp { get; set; }
    public string Time { get; set; }

    /// <summary>
    /// The row's Date and Time parsed together, which the importer uses as the reading's timestamp.
    /// </summary>
    public DateTime CombinedTime { get; set; }

    public int CompareTo(object obj)
    {
        // Unboxing throws InvalidCastException when obj is not a FileVals, and
        // NullReferenceException when obj is null.
        FileVals target = (FileVals)obj;
        return this.DecAvg.CompareTo(target.DecAvg);
    }
}

#endregion
