using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using EVADE.Plugins;

namespace EVADE.Model
{
    /// <summary>
    /// A row of the timeline: segments of one kind of file, one after another.
    /// </summary>
    public abstract class Channel : ModelObject
    {
        private string _id;
        private string _channelName;
        private LogOptions _options;
        private DataType _dataType;

        protected Channel()
        {
            // Saved with the project: window and layout ids are made from it.
            _id = Guid.NewGuid().ToString();
            _options = new LogOptions();
            Segments = new ObservableCollection<Segment>();
            Segments.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (Segment segment in e.NewItems)
                    {
                        segment.Channel = this;
                    }
                }

                SendEdited();
                Project?.UpdateTotalDuration();
            };
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string ChannelName
        {
            get => _channelName;
            set => SetEdited(ref _channelName, value);
        }

        public ObservableCollection<Segment> Segments { get; }

        [XmlIgnore]
        public Project Project { get; set; }

        /// <summary>
        /// Chart options; only log channels use them, but the current channel is read as a Channel.
        /// </summary>
        public LogOptions Options
        {
            get => _options;
            set => SetEdited(ref _options, value);
        }

        /// <summary>
        /// The kind of data of a log channel; it picks the importers offered for it.
        /// </summary>
        public DataType DataType
        {
            get => _dataType;
            set => SetEdited(ref _dataType, value);
        }
    }
}
