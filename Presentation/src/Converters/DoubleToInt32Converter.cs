using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    /// <summary>
    /// This is a handy dandy convenient converter for the WonderfulWorldOfTypeSafety(tm)
    /// </summary>
    public class DoubleToInt32Converter: IValueConverter
    {
        /// <summary>
        /// Converts a double to an int
        /// </summary>
        /// <returns>0 if you pass in null</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives 0.
            if (value == null)
            {
                return 0;
            }

            // The value must be a boxed double exactly, or unboxing throws.
            double temp = (double)value;
            // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
            return (int)temp;
        }

        /// <summary>
        /// Converts an int to a double
        /// </summary>
        /// <returns>0 if you pass in null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 0.0;
            }

            // The value must be a boxed int exactly. A long or short throws here.
            int temp = (int)value;
            return (double)temp;
        }
    }
}
