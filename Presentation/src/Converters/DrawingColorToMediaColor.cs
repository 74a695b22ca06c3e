/*
 * Turns a System.Drawing color into a WPF media color for binding, copying alpha, red, green and
 * blue unchanged.
 */
using System.Globalization;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    using System;

    
    [ValueConversion(typeof(System.Drawing.Color), typeof(System.Windows.Media.Color))]
    public class DrawingColorToMediaColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var loDrawingColor = (System.Drawing.Color)value;

            // Both types hold each channel as a byte, so A=255, R=0, G=128, B=64 comes out as the
            // same four values.
            System.Windows.Media.Color loMediaColor = System.Windows.Media.Color.FromArgb(loDrawingColor.A, loDrawingColor.R,
                                        loDrawingColor.G, loDrawingColor.B);

            return loMediaColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter;
        }
    }
}
