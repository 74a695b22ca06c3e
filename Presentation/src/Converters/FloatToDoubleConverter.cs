using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    /// <summary>
    /// This is a handy dandy convenient converter for the WonderfulWorldOfTypeSafety(tm)
    /// </summary>
    public class FloatToDoubleConverter: IValueConverter
    {
        /// <summary>
        /// Converts a float to a double
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires the boxed value to be exactly a float. A double or int here throws
            // InvalidCastException.
            float temp = (float)value;
            return (double)temp;
        }

        /// <summary>
        /// Converts a double to a float
        /// </summary>
        /// <returns>&lt;number&gt;minvalue if you pass in null.  Ugly I know</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives double.MinValue rather than a float.
            if (value == null)
            {
                return double.MinValue;
            }

            // Narrowing to float loses precision beyond about seven significant digits.
            double temp = (double)value;
            return (float)temp;
        }
    }
}
