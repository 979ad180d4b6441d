using System;
using System.Globalization;
using System.Windows.Data;

namespace EVADE.Views
{
    /// <summary>
    /// Maps a timeline point to a horizontal position for the current zoom. Values are point time,
    /// zoom, and optionally visible span and offset.
    /// </summary>
    public class ZoomValueConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            double timeOfPoint = 0;
            double visibleTimeSpan = 0;
            double zoom = 0;
            double offSet = 0;

            // A missing or non-double first or second value counts as 0 instead of throwing.
            try
            {
                timeOfPoint = (double)values[0];
            }
            catch (Exception)
            {
                timeOfPoint = 0;
            }

            try
            {
                zoom = (double)values[1];
            }
            catch (Exception)
            {
                zoom = 0;
            }

            if (values.Length > 2)
            {
                visibleTimeSpan = (double)values[2];
            }

            if (values.Length > 3)
            {
                offSet = (double)values[3] - 50;
            }

            // Example: time 10, visible 4, zoom 2, values[3] 60 (offset 10) gives (10 - 4) * 2 -
            // 10 = 2.
            return ((timeOfPoint - visibleTimeSpan) * zoom) - offSet;
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
