/*
 * Turns a bound double into a fixed pixel-based GridLength for row or column sizes; converting
 * back does not read the GridLength but returns the binding's converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ValbeVio.MainGUI.Helpers;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Model;
using ValbeVio.MainGUI.Model.Application.Settings;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Views.Dialogs;
using DravoNia.Imaging;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Converters
{
    /// <summary>
    ///     Converts a double to a GridLength.
    /// </summary>
    /// <remarks>
    ///     This can be a replacement for Row/ColumnDefinition.Height/Width = <code>new GridLength(value);</code>.
    /// </remarks>
    [ValueConversion(typeof(double), typeof(GridLength))]
    public class DoubleToGridLengthConverter : IValueConverter 
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Unboxing needs a boxed double: a boxed int throws InvalidCastException and null
            // throws NullReferenceException.
            var d = (double) value;
            return new GridLength(d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Gives whatever ConverterParameter the binding set, or null when it set none.
            return parameter;
        }

        #endregion IValueConverter Members
    }
}
