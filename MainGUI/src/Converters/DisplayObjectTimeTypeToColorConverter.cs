/*
 * Maps a frame's time category to the color the gallery viewer uses for it, for one-way data
 * binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.MainGUI.Enums.GalleryViewer;

namespace ValbeVio.MainGUI.Converters
{
    /// <summary>
    ///     Value Transformation class
    /// </summary>
    public class DisplayObjectTimeTypeToColorConverter : IValueConverter
    {
        /// <summary>
        ///     This can be used for binder, if you want to change the cell color based on Time
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DisplayObjectTimeType displayTimeEnum = default(DisplayObjectTimeType);
            // Parsing the value's string form accepts both an enum value and its name. A null or
            // unparsable value leaves result false and falls through to the regular frame color.
            var result = value != null && Enum.TryParse(value.ToString(), out displayTimeEnum);

            if (result)
                switch (displayTimeEnum)
                {
                    case DisplayObjectTimeType.Event_Frame:
                        return GalleryViewerVM.EventFrameColor;
                    case DisplayObjectTimeType.First_Frame:
                        return GalleryViewerVM.FirstFrameColor;
                    case DisplayObjectTimeType.Last_Frame:
                        return GalleryViewerVM.LastFrameColor;
                    case DisplayObjectTimeType.Middle_Frame:
                        return GalleryViewerVM.MidFramecolor;
                    // A number that parses but matches none of the listed members, such as a
                    // numeric string, also gets the regular color.
                    default:
                        return GalleryViewerVM.RegularFrameColor;
                }
            return GalleryViewerVM.RegularFrameColor;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the incoming value unchanged rather than mapping a color back to a category.
            return value;
        }
    }
}
