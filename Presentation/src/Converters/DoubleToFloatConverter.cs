/*
 * Converts between double and float for WPF bindings, narrowing toward the target and widening
 * back. Null becomes zero of the respective type, and a round trip can change the value: 0.1 comes
 * back as about 0.10000000149.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Globalization;

namespace ValbeVio.Presentation.Converters
{
    public class DoubleToFloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null)
                return (Object)((float)0.0);

            // Unboxing requires a boxed double exactly. A boxed float or int throws
            // InvalidCastException here.
            double dblBoxed = (double)value;
            float retval = (float)dblBoxed;
            return retval;
        }
        public object ConvertBack(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0.0;

            float fltBoxed = (float)value;
            double retval = (double)fltBoxed;
            return retval;
        }
    }
}
