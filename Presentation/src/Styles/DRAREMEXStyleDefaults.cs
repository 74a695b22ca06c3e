/*
 * Shared colour defaults for the presentation layer: a palette of sixty fully opaque colours, and
 * a light gray background colour with a matching brush. DefaultColors builds its observable
 * collection lazily from DefaultColorArray on first read and labels each item with its red, green
 * and blue values. Static fields are initialised in declaration order, which is why the background
 * colour field comes before the brush that is built from it.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Microsoft.Windows.Controls;

namespace ValbeVio.Presentation.Styles
{
    public static class DRAREMEXStyleDefaults
    {
        /// <summary>
        /// A single collection instance is handed to every caller, so any change one consumer makes
        /// is seen by all of them.
        /// </summary>
        private static ObservableCollection<ColorItem> defaultColors = new ObservableCollection<ColorItem>();

        public static ObservableCollection<ColorItem> DefaultColors
        {
            get
            {
                // The collection fills only while it is empty, so a consumer that clears it gets
                // it refilled on the next read. A colour with R=10, G=20, B=30 gets the label
                // "10,20,30", and alpha is left out of the label.
                if (defaultColors.Count == 0)
                {
                    foreach (Color color in DefaultColorArray)
                    {
						defaultColors.Add(new ColorItem(color, string.Format("{0},{1},{2}", color.R, color.G, color.B)));
                    }
                }

                return defaultColors;
            }
        }

		/// <summary>
		/// This is a public mutable field. Assigning it later changes MediumControlBackgroundColor
		/// but not the brush, which copies the colour once when the type initialises.
		/// </summary>
		public static Color mediumControlBackgroundColor = Color.FromRgb( (byte)244, (byte)244, (byte)244 );
		/// <summary>
		/// If this field were declared above the colour field, the property would return the
		/// default Color, with all four channels zero, when the brush is built.
		/// </summary>
		public static Brush MediumControlBackgroundBrush = new SolidColorBrush(MediumControlBackgroundColor);
		public static Color MediumControlBackgroundColor
		{
			get { return DRAREMEXStyleDefaults.mediumControlBackgroundColor; }
		}

        /// <summary>
        /// The array is read only when DefaultColors fills its collection, so replacing entries
        /// after that first fill does not show up unless the collection has been emptied.
        /// </summary>
        public static Color[ ] DefaultColorArray = new Color[ ]
                            {
                                Color.FromArgb( 255, 255, 255, 255 ),
                                Color.FromArgb( 255, 255, 195, 198 ),
                                Color.FromArgb( 255, 255, 227, 198 ),
                                Color.FromArgb( 255, 255, 241, 198 ),
                                Color.FromArgb( 255, 255, 255, 198 ),
                                Color.FromArgb( 255, 198, 255, 198 ),
                                Color.FromArgb( 255, 198, 255, 255 ),
                                Color.FromArgb( 255, 198, 195, 255 ),
                                Color.FromArgb( 255, 226, 195, 255 ),
                                Color.FromArgb( 255, 255, 195, 255 ),
                                Color.FromArgb( 255, 231, 227, 231 ),
                                Color.FromArgb( 255, 255, 130, 132 ),
                                Color.FromArgb( 255, 255, 195, 132 ),
                                Color.FromArgb( 255, 255, 225, 132 ),
                                Color.FromArgb( 255, 255, 255, 132 ),
                                Color.FromArgb( 255, 132, 255, 132 ),
                                Color.FromArgb( 255, 132, 255, 255 ),
                                Color.FromArgb( 255, 132, 130, 255 ),
                                Color.FromArgb( 255, 193, 130, 255 ),
                                Color.FromArgb( 255, 255, 130, 255 ),
                                Color.FromArgb( 255, 198, 195, 198 ),
                                Color.FromArgb( 255, 255, 0, 0 ),
                                Color.FromArgb( 255, 255, 130, 0 ),
                                Color.FromArgb( 255, 255, 192, 0 ),
                                Color.FromArgb( 255, 255, 255, 0 ),
                                Color.FromArgb( 255, 0, 255, 0 ),
                                Color.FromArgb( 255, 0, 255, 255 ),
                                Color.FromArgb( 255, 0, 0, 255 ),
                                Color.FromArgb( 255, 127, 0, 255 ),
                                Color.FromArgb( 255, 255, 0, 255 ),
                                Color.FromArgb( 255, 132, 130, 132 ),
                                Color.FromArgb( 255, 198, 0, 0 ),
                                Color.FromArgb( 255, 198, 65, 0 ),
                                Color.FromArgb( 255, 198, 130, 0 ),
                                Color.FromArgb( 255, 198, 195, 0 ),
                                Color.FromArgb( 255, 0, 195, 0 ),
                                Color.FromArgb( 255, 0, 195, 198 ),
                                Color.FromArgb( 255, 0, 0, 198 ),
                                Color.FromArgb( 255, 99, 0, 198 ),
                                Color.FromArgb( 255, 198, 0, 198 ),
                                Color.FromArgb( 255, 66, 65, 66 ),
                                Color.FromArgb( 255, 132, 0, 0 ),
                                Color.FromArgb( 255, 132, 65, 0 ),
                                Color.FromArgb( 255, 132, 97, 0 ),
                                Color.FromArgb( 255, 132, 130, 0 ),
                                Color.FromArgb( 255, 0, 130, 0 ),
                                Color.FromArgb( 255, 0, 130, 132 ),
                                Color.FromArgb( 255, 0, 0, 132 ),
                                Color.FromArgb( 255, 66, 0, 132 ),
                                Color.FromArgb( 255, 132, 0, 132 ),
                                Color.FromArgb( 255, 0, 0, 0 ),
                                Color.FromArgb( 255, 66, 0, 0 ),
                                Color.FromArgb( 255, 132, 65, 66 ),
                                Color.FromArgb( 255, 99, 65, 66 ),
                                Color.FromArgb( 255, 66, 65, 0 ),
                                Color.FromArgb( 255, 0, 65, 0 ),
                                Color.FromArgb( 255, 0, 65, 66 ),
                                Color.FromArgb( 255, 0, 0, 66 ),
                                Color.FromArgb( 255, 33, 0, 66 ),
                                Color.FromArgb( 255, 66, 0, 66 )
                            };
    }
}
