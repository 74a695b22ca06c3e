/*
 * Multi-binding converter that reduces several bound values to one, chosen by the Function
 * dependency property, which defaults to Mean.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    public class NumberSetConverter : DependencyObject, IMultiValueConverter
    {
        public static readonly DependencyProperty FilterProperty =
          DependencyProperty.Register("Function",
          typeof(NumberSetFunction),
          typeof(NumberSetConverter),
          new UIPropertyMetadata(NumberSetFunction.Mean));

        public NumberSetFunction Function
        {
            get { return (NumberSetFunction)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are null or not IComparable are dropped so the comparisons below can
            // run; if none remain, Min and Max return null.
            values = values.Where(value => value is IComparable).ToArray();

            // Min and Max use the default comparer, so the remaining values must be comparable
            // with each other, for example all doubles.
            switch (Function)
            {
                case NumberSetFunction.Min:
                    return values.Min();
                case NumberSetFunction.Max:
                    return values.Max();
                default:
                    throw new NotImplementedException();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
