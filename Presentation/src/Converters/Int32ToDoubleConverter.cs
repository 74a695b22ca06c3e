/*
 * Lets an int property drive a double-typed binding target, widening the value on the way in and
 * truncating it on the way back.
 */
using System;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    public class Int32ToDoubleConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            return (double)val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)value;
            // The unboxing cast needs a boxed double exactly, and the int cast truncates toward
            // zero, so 3.9 becomes 3.
            return (int)val;
        }

        #endregion
    }
}
