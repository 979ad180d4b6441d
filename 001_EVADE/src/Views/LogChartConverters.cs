using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace EVADE.Views
{
    /// <summary>
    /// Hands the chart a new array of the points each time the list is raised. The view model
    /// refills the same list, and the chart rebuilds its data only when it is given another object.
    /// </summary>
    public class PointsCopyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable)?.Cast<object>().ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A chart's x is seconds from the project start, while playback's current time is in seconds
    /// of the day. Values are playback's current time and its zero time, both in seconds. The zero
    /// time of the last conversion turns a position set on the chart back into playback time.
    /// </summary>
    public class ElapsedSecondsConverter : IMultiValueConverter
    {
        private double _zeroSeconds;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is not double currentSeconds || values[1] is not double zeroSeconds)
            {
                return 0.0;
            }

            _zeroSeconds = zeroSeconds;
            return currentSeconds - zeroSeconds;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { (double)value + _zeroSeconds, Binding.DoNothing };
        }
    }
}
