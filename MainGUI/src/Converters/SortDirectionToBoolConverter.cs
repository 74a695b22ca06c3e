/*
 * Turns a ListSortDirection into a bool by comparing it with the direction given as the converter
 * parameter, optionally inverted.
 */
using System;
using System.Windows.Data;
using System.ComponentModel;

namespace ValbeVio.MainGUI.Converters
{
    public class SortDirectionToBoolConverter : IValueConverter
    {
        public SortDirectionToBoolConverter()
        {
            IsInverted = false;
        }

        public bool IsInverted { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var currentValue = (ListSortDirection)value;

            var comparisonValue = (ListSortDirection)parameter;

            // With value Ascending and parameter Ascending this gives true, or false when
            // IsInverted is set. Both value and parameter must unbox as ListSortDirection, or the
            // cast throws.
            return IsInverted ? !currentValue.Equals(comparisonValue) : currentValue.Equals(comparisonValue);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Ignores value and returns the parameter direction, whatever state the target
            // reports.
            return parameter;
        }
    }

}
