/*
 * Value types for the legacy universal import: FileVals holds one parsed data row, and DetailsVals
 * holds per-file settings such as log interval, point count and units.
 */
using System;

namespace EVADE.Plugins.Importer.LegacyUniversal
{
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
        public DateTime CombinedTime { get; set; }

        /// <summary>
        /// Rows are ordered by their averaged value alone. Passing anything other than a FileVals
        /// throws InvalidCastException, and passing null throws NullReferenceException when it is
        /// unboxed.
        /// </summary>
        public int CompareTo(object obj)
        {
            FileVals other = (FileVals)obj;
            return this.DecAvg.CompareTo(other.DecAvg);
        }
    }

    public struct DetailsVals
    {
        public int LogInterval { get; set; }
        public decimal MaxYValue { get; set; }
        public string Model { get; set; }
        public int PointCount { get; set; }
        public string StartDate { get; set; }
        public string Units { get; set; }
    }
}
