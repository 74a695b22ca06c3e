/*
 * A WPF value converter that negates a boolean in both binding directions, so a control can bind
 * to the opposite of a view-model flag.
 */
using System;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    public class BoolToInverseConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws on null or on any non-bool value instead of converting it.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool) value;
        }

        #endregion
    }
}
