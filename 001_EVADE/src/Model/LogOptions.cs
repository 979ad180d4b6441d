/*
 * Every property setter and every change to the thresholds collection sends ProjectIsDirty through
 * ModelObject.
 */
using System.Collections.ObjectModel;

namespace EVADE.Model
{
    /// <summary>
    /// How a log channel's chart is drawn. MaxValue and MinValue hold a ChartScale marker or a
    /// fixed limit.
    /// </summary>
    public class LogOptions : ModelObject
    {
        private bool _showGridlines = true;
        private bool _showBookmarks = true;
        /// <summary>
        /// Both limits start at AutoScaleAll, so a new chart scales to all of the channel's data.
        /// Setting either limit to AutoScaleVisible or to a number changes only that limit.
        /// </summary>
        private double _maxValue = ChartScale.AutoScaleAll;
        private double _minValue = ChartScale.AutoScaleAll;
        private int _fontSize = 10;

        /// <summary>
        /// Thresholds has no setter, so this hook stays on the same collection for the object's
        /// whole life. Adding or removing a threshold marks the project dirty. Editing a
        /// Threshold's own properties does not, because Threshold is not a ModelObject.
        /// </summary>
        public LogOptions()
        {
            Thresholds = new ObservableCollection<Threshold>();
            Thresholds.CollectionChanged += (sender, e) => SendEdited();
        }

        public bool ShowGridlines
        {
            get => _showGridlines;
            set => SetEdited(ref _showGridlines, value);
        }

        public bool ShowBookmarks
        {
            get => _showBookmarks;
            set => SetEdited(ref _showBookmarks, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetEdited(ref _maxValue, value);
        }

        public double MinValue
        {
            get => _minValue;
            set => SetEdited(ref _minValue, value);
        }

        public int FontSize
        {
            get => _fontSize;
            set => SetEdited(ref _fontSize, value);
        }

        public ObservableCollection<Threshold> Thresholds { get; }
    }
}
