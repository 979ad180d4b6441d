using System.Xml.Serialization;

namespace EVADE.Model
{
    public class VideoSegment : Segment
    {
        /// <summary>
        /// False while the file cannot be found; checked again on each open, so never saved.
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; } = true;
    }
}
