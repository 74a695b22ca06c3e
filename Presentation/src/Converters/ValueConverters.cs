/*
 * Value converters for WPF bindings. One maps a RecipeGeneratedType to a background brush. One
 * applies a text substitution, with a reverse substitution for the way back. A multi-value
 * converter computes a centring offset. Another reports whether a collection contains the
 * converter parameter. Each converter is stateless apart from the two substitution strings.
 */
using System.Linq;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Recipe;
using DravoNia.Utility;
using System;
using System.Resources;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;


namespace ValbeVio.Presentation.Converters
{
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast fails when value is null or of another type. Cad gives light
            // yellow, Region gives light salmon, and every other value gives white.
            var type = (RecipeGeneratedType)value;
            if (type == RecipeGeneratedType.Cad)
                return new SolidColorBrush(Colors.LightYellow);
            else if (type == RecipeGeneratedType.Region)
                return new SolidColorBrush(Colors.LightSalmon);
            else
                return new SolidColorBrush(Colors.White);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A converter can be used by binding using converter placeholder like this: {scv:StringReplaceConverter FromString="x", ReplacingString="/"}
    /// </summary>
    public class StringReplaceConverter : IValueConverter
    {
        public static readonly DependencyProperty FromStringProperty = DependencyProperty.Register("FromString", typeof(string), typeof(StringReplaceConverter));

        public static readonly DependencyProperty ReplacingStringProperty = DependencyProperty.Register("ReplacingString", typeof(string), typeof(StringReplaceConverter));


        /// <summary>
        /// string to be replaced
        /// </summary>
        public string FromString { get; set; }

        /// <summary>
        /// string  replaced with
        /// </summary>
        public string ReplacingString { get; set; }

        public StringReplaceConverter()
        {
            this.FromString = string.Empty;
            this.ReplacingString = string.Empty;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            var str = value.ToString();
            // Replaces every occurrence: with FromString "x" and ReplacingString "/", "10x20"
            // becomes "10/20".
            return str.Replace(this.FromString, this.ReplacingString);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            // With no ReplacingString there is nothing to undo, so the text goes back unchanged.
            if (str == null || string.IsNullOrEmpty(this.ReplacingString))
                return str;
            // "10/20" becomes "10x20" again, but a "/" that was already in the original text also
            // turns into "x".
            return str.Replace(this.ReplacingString, this.FromString); //not symetrical for two string to one string
        }

        #endregion
    }

    /// <summary>
    /// This is used as a multibinder converter to compute the offset that centers a child within its container
    /// </summary>
    public class PlacementCenterConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // While any input is still DependencyProperty.UnsetValue, NaN is returned instead of
            // attempting the double casts.
            if (values.FirstOrDefault(v => v == DependencyProperty.UnsetValue)!= null)
                return double.NaN;
            var widthOfWhatIsBoundingMe = (double)values[0];
            var widthOfTheLabel = (double)values[1];
            // The outer width is first, the inner width second: 200 and 50 give 100 - 25 = 75.
            return widthOfWhatIsBoundingMe / 2 - widthOfTheLabel / 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class IsContainedConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-enumerable values, including null, give false. Items are compared with Equals
            // against the parameter.
            if (value is IEnumerable)
            {
                var castedValue = value as IEnumerable;
                foreach (var item in castedValue)
                    if (item.Equals(parameter))
                        return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A checked state (true) maps back to the parameter; false and non-bool values map to
            // null.
            if (value is bool)
            {
                if ((bool)value == true)
                    return parameter;
                else
                    return null;
            }
            return null;
        }

        #endregion
        
    }
}
