/*
 * One-way WPF value converter that maps null to false and any other value to true. Converting back
 * throws NotSupportedException, so bindings using it must not write back to their source.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
                return false;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
