/*
 * Adds Offset to an int, float or double on the way to the target and subtracts it on the way
 * back; other types pass through unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Converters
{
    public class NumberOffsetConverter : IValueConverter
    {
        public double Offset { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return offset(value, Offset);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return offset(value, -Offset);
        }

        private object offset(object value, double offset)
        {
            // For ints the offset is truncated: with Offset 1.7, 5 becomes 6, and ConvertBack adds
            // (int)-1.7 = -1, giving 5 again.
            if (value is int)
            { return (int)value + (int)offset; }
            else if (value is float)
            { return (float)value + (float)offset; }
            else if (value is double)
            { return (double)value + offset; }
            else { return value; }
        }

        #endregion
    }
}
