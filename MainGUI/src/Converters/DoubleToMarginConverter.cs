/*
 * Converts a double into a WPF Thickness with that value on all four sides, so one number can
 * drive a uniform margin in bindings; for example 4.0 becomes a margin of 4 on left, top, right
 * and bottom.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ValbeVio.MainGUI.Converters
{
    [ValueConversion(typeof(Double), typeof(Thickness))]
    public class DoubleToMarginConverter : IValueConverter
    {
        #region Implements the IValueConverter
        public DoubleToMarginConverter()
        { 
        
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast requires a boxed double, so a null value or another numeric type
            // such as int throws here.
            double width = (double)value;
            return new Thickness(width, width, width, width);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter;
        }
        #endregion
    }
}
