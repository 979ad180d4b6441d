/*
 * Carries one imported log: its name, duration, start time, units and list of data points, as
 * returned by IDataImporter.ImportData.
 */
using System;
using System.Collections.Generic;

namespace EVADE.Plugins
{
    public class LogFileDetails
    {
        public string Name
        {
            get;
            set;
        }
        public TimeSpan Duration
        {
            get;
            set;
        }
        /// <summary>
        /// Because Data is a List, it can be passed directly to IAnalyzer.Calculate, which accepts
        /// any IEnumerable&lt;DataPoint&gt;.
        /// </summary>
        public List<DataPoint> Data
        {
            get;
            set;
        }
        public TimeSpan StartTime
        {
            get;
            set;
        }
        public string Units
        {
            get;
            set;
        }
    }
}
