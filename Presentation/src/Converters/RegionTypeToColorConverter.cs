/*
 * Picks a brush for a region type given as an int: white for nondetected, green accepted, red
 * rejected, yellow gating and blue external.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
namespace ValbeVio.Presentation.Converters
{
    using System;
    
    public class RegionTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed as an int and compared with each enum member cast to int.
            var loRegionType = (int)value;

            switch (loRegionType)
            {
                case (int)ImageDisplayRegionType.Nondetected:
                    return Brushes.White;
                case (int)ImageDisplayRegionType.Accepted:
                    return Brushes.Green;
                case (int)ImageDisplayRegionType.Rejected:
                    return Brushes.Red;
                case (int)ImageDisplayRegionType.Gating:
                    return Brushes.Yellow;
                case (int)ImageDisplayRegionType.External:
                    return Brushes.Blue;
            }

            // Any number outside the five listed members falls through to white, the same as
            // nondetected.
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack negates a bool and does not rebuild a region type.
            return !(bool)value;
        }
    }
}
