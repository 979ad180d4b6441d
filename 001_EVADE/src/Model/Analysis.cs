using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EVADE.Plugins;

namespace EVADE.Model
{
    /// <summary>
    /// The result of an analyzer run on a log channel between Start and End, both on the playback
    /// clock. Value is a number, a DataPoint, a TimeSpan or a List of DataPoints; the list shows
    /// as a derived channel.
    /// </summary>
    [XmlInclude(typeof(List<DataPoint>))]
    public class Analysis : ModelObject
    {
        private string _id = Guid.NewGuid().ToString();
        private string _name;
        private string _units;
        private object _value;
        private TimeSpan _start;
        private TimeSpan _end;
        private bool _showOnChart;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetEdited(ref _name, value);
        }

        public string Units
        {
            get => _units;
            set => SetEdited(ref _units, value);
        }

        public object Value
        {
            get => _value;
            set => SetEdited(ref _value, value);
        }

        public TimeSpan Start
        {
            get => _start;
            set => SetEdited(ref _start, value);
        }

        public TimeSpan End
        {
            get => _end;
            set => SetEdited(ref _end, value);
        }

        public bool ShowOnChart
        {
            get => _showOnChart;
            set => SetEdited(ref _showOnChart, value);
        }
    }
}
