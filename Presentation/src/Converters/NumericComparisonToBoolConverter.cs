/*
 * Turns a numeric binding value into a bool by testing it against one bound or a closed range,
 * with the bounds and the test set as properties in XAML.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    public class NumericComparisonToBoolConverter : IValueConverter
    {
        public float AlphaValue { get; set; }
        public float BaseValue { get; set; }
        public ComparisonType Comparison { get; set; }
        /// <summary>
        /// With these defaults a fresh converter answers whether the value is above zero.
        /// </summary>
        public NumericComparisonToBoolConverter()
        {
            AlphaValue = 0.0f;
            BaseValue = 0.0f;
            Comparison = ComparisonType.GreaterThanBase;
        }

        public enum ComparisonType
        {
            GreaterThanBase,
            GreaterThanOrEqualToBase,
            LessThanBase,
            LessThanOrEqualToBase,
            BetweenBaseAndAlpha,
            NotBetweenBaseAndAlpha
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value System.Convert can turn into a float is accepted; the test always comes
            // from the Comparison property, and parameter is not read.
            float val = System.Convert.ToSingle(value);
            return compare(val, Comparison);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }

        private bool compare(float value, ComparisonType comparer)
        {
            switch(comparer)
            {
                case ComparisonType.GreaterThanBase:
                    return value > BaseValue;
                case ComparisonType.LessThanBase:
                    return value < BaseValue;
                case ComparisonType.GreaterThanOrEqualToBase:
                    return value >= BaseValue;
                case ComparisonType.LessThanOrEqualToBase:
                    return value <= BaseValue;
                case ComparisonType.BetweenBaseAndAlpha:
                    // The range is inclusive and order-free: with BaseValue 5 and AlphaValue 2 it
                    // spans 2 to 5, so both 2 and 5 give true.
                    float min = Math.Min(BaseValue, AlphaValue);
                    float max = Math.Max(BaseValue, AlphaValue);
                    return (min <= value && value <= max);
                case ComparisonType.NotBetweenBaseAndAlpha:
                    // Negating the inclusive test means only values strictly below min or above
                    // max give true.
                    return !compare(value, ComparisonType.BetweenBaseAndAlpha);
                default:
                    throw new Exception("Invalid comparison type");
            }
        }

    }
}
