using System.Collections.ObjectModel;
using EVADE.Plugins;

namespace EVADE.Model
{
    /// <summary>
    /// An imported log: X of each point is in seconds from the start of the segment.
    /// </summary>
    public class LogSegment : Segment
    {
        private ObservableCollection<DataPoint> _data = new ObservableCollection<DataPoint>();

        public ObservableCollection<DataPoint> Data
        {
            get => _data;
            set => SetEdited(ref _data, value);
        }
    }
}
