/*
 * One parsed data row of a PDR-1000 log, with a CompareTo that orders rows by their concentration
 * value so readings can be sorted or ranked by DecAvg.
 */
using System;

namespace EVADE.Plugins.Importer.PDR1000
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
        /// Compares only DecAvg, so rows with equal concentration compare as equal; an argument
        /// that is not a FileVals fails at the cast and throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            FileVals other = (FileVals)obj;

            return this.DecAvg.CompareTo(other.DecAvg);
        }
    }
}
