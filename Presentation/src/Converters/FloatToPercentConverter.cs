/*
 * Shows a fraction as a percentage by multiplying by 100, and divides entered values by 100 on the
 * way back; for example, 0.25 displays as 25 and 25 returns as 0.25.
 */
using System;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    public class FloatToPercentConverter: IValueConverter
    {
        
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToSingle accepts any IConvertible, such as a double or a numeric string, so
            // the bound source doesn't have to be a float.
            float val = System.Convert.ToSingle(value);
            return val * 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            float val = System.Convert.ToSingle(value);
            return val / 100;
        }

        #endregion
    }
}
