/*
 * Converts binding values between Int, Float, Double and Decimal. Convert turns the source value
 * into DestType, and ConvertBack turns the target value back into SourceType. Both directions go
 * through System.Convert in convertTo. Both types start as Int and are meant to be set where the
 * converter is declared.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace ValbeVio.Presentation.Converters
{
    public class NumberToNumberConverter: IValueConverter
    {

        public enum NumericType
        {
            Int,
            Float,
            Double,
            Decimal,
        }

        public static readonly DependencyProperty SourceTypeProperty =
            DependencyProperty.Register("SourceType", typeof(NumericType), typeof(NumberToNumberConverter));

        public static readonly DependencyProperty DestTypeProperty =
            DependencyProperty.Register("DestType", typeof(NumericType), typeof(NumberToNumberConverter));


        /// <summary>
        /// These plain properties are what the conversions read.
        /// </summary>
        public NumericType SourceType { get; set; }
        public NumericType DestType { get; set; }
        /// <summary>
        /// Returned by ConvertBack when it gets null. It is null unless it is set.
        /// </summary>
        public object DefaultValue { get; set; }

        public NumberToNumberConverter()
        {
            SourceType = NumericType.Int;
            DestType = NumericType.Int;
        }

        /// <summary>
        /// No null check is needed here, because System.Convert returns zero of the requested type
        /// for a null object.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return convertTo(DestType, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DefaultValue;
            }

            return convertTo(SourceType, value);
        }

        private object convertTo(NumericType targetType, object number)
        {
            switch (targetType)
            {
                case NumericType.Int:
                    // Rounds to the nearest integer with ties going to even, so 2.5 gives 2 and
                    // 3.5 gives 4, where a cast would truncate. A value outside the Int32 range
                    // throws OverflowException.
                    return System.Convert.ToInt32(number);
                case NumericType.Float:
                    return System.Convert.ToSingle(number);
                case NumericType.Double:
                    return System.Convert.ToDouble(number);
                case NumericType.Decimal:
                    // NaN, infinity, or a double beyond the decimal range throws
                    // OverflowException.
                    return System.Convert.ToDecimal(number);
                default:
                    // Reached only when the enum holds a value outside its four members, for
                    // example one cast from an int.
                    throw new Exception("Invalid enum value");
            }
        }
    }
}
