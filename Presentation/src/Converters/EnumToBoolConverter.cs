/*
 * Maps an enum value to a bool by comparing it with the enum passed as the converter parameter,
 * and writes that parameter back when the check state means a match.
 */
using System;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        private bool isInverted;

        public bool IsInverted
        {
            get { return isInverted; }
            set { isInverted = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Enum enumValue = (Enum)value;
            Enum enumParameter = (Enum)parameter;
            // The parameter must be an enum instance, not a string, for the cast to succeed; value
            // Red with parameter Red gives true, or false when IsInverted is set.
            return IsInverted ? !enumValue.Equals(enumParameter) : enumValue.Equals(enumParameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the parameter only when the check state means a match; otherwise nothing
            // is written back.
            if (value is bool && (bool)value != IsInverted)
                return parameter;
            return Binding.DoNothing;
        }

        #endregion
    }
}
