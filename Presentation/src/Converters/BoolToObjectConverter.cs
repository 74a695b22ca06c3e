/*
 * Maps a bool to one of two configured objects, TrueValue or FalseValue, for a WPF binding, and
 * maps back by equality with TrueValue.
 */
namespace ValbeVio.Presentation.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BoolToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly, so a null or non-bool input throws instead of choosing
            // FalseValue.
            if (!(bool)value)
                return this.FalseValue;
            else
                return this.TrueValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(this.TrueValue);
        }
    }
}
