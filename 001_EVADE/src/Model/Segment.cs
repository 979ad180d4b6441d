using System;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;

namespace EVADE.Model
{
    /// <summary>
    /// One file placed on a channel: Offset is where it starts from the project start.
    /// </summary>
    public abstract class Segment : ModelObject
    {
        private string _fileLocation;
        private TimeSpan _duration;
        private TimeSpan _offset;

        /// <summary>
        /// The XML element name FileLocation is read when a package is unpacked.
        /// </summary>
        public string FileLocation
        {
            get => _fileLocation;
            set => SetEdited(ref _fileLocation, value);
        }

        public TimeSpan Duration
        {
            get => _duration;
            set
            {
                if (SetEdited(ref _duration, value))
                {
                    Channel?.Project?.UpdateTotalDuration();
                }
            }
        }

        /// <summary>
        /// A move of a segment on a channel is announced; a segment still being built or loaded
        /// belongs to no channel yet and is not.
        /// </summary>
        public TimeSpan Offset
        {
            get => _offset;
            set
            {
                if (SetEdited(ref _offset, value) && Channel != null)
                {
                    WeakReferenceMessenger.Default.Send(new NotificationMessage<Segment>(this, Messages.SegmentOffsetChanged));
                    Channel.Project?.UpdateTotalDuration();
                }
            }
        }

        [XmlIgnore]
        public Channel Channel { get; set; }
    }
}
