using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace EVADE.Model
{
    /// <summary>
    /// A horizontal line drawn on a log channel's chart at Value. Color and DashStyle are saved
    /// in forms XmlSerializer can read back: "#AARRGGBB" and the dash lengths.
    /// </summary>
    public class Threshold
    {
        [XmlIgnore]
        public Color Color
        {
            get => (Color)ColorConverter.ConvertFromString(ColorValue);
            set => ColorValue = value.ToString();
        }

        [XmlElement("Color")]
        public string ColorValue { get; set; }

        [XmlIgnore]
        public LogChannel Channel { get; set; }

        public double Value { get; set; }

        [XmlIgnore]
        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// A loaded style is frozen, like the DashStyles it comes from, so any thread may draw it.
        /// </summary>
        public double[] Dashes
        {
            get => DashStyle?.Dashes.ToArray();
            set
            {
                var dashStyle = new DashStyle(value, 0);
                dashStyle.Freeze();
                DashStyle = dashStyle;
            }
        }
    }
}
