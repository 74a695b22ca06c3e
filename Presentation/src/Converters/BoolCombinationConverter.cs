/*
 * Combines several bound values into one bool for a WPF multi-binding, using And or Or as chosen
 * by Combination.
 */
namespace ValbeVio.Presentation.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    public class BoolCombinationConverter : IMultiValueConverter
    {
        public enum CombinationType
        {
            And,
            Or
        }

        public CombinationType Combination { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool input, including null, makes the whole result null rather than causing
            // a failed cast.
            if (!values.All(obj => obj is bool))
                return null;

            switch (this.Combination)
            {
                // With And, {true, false} gives false while Or gives true; an empty array gives
                // true for And and false for Or.
                case CombinationType.And:
                    return values.All(value => (bool)value);
                case CombinationType.Or:
                    return values.Any(value => (bool)value);
                default:
                    return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { };
        }
    }
}
