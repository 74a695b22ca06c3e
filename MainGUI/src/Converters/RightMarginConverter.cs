using System.Windows;

namespace ValbeVio.MainGUI.Converters
{
    // used to create a right margin with properties that need to be animated
    public class RightMarginConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Puts the bound number into the right margin only, so animating that number animates the
        /// margin.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new Thickness(0.0, 0.0, System.Convert.ToDouble(value), 0.0);
        }

        /// <summary>
        /// One-way only; nothing is written back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
