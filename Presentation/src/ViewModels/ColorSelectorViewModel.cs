/*
 * Holds red, green and blue channel values for a color picker and exposes the color they make as a
 * brush, calling OnPropertyChanged for EndColor whenever a channel is set.
 */
using System.Windows.Media;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels
{
    public class ColorSelectorViewModel : ViewModelBase, IColorSelectorViewModel
    {
        private int redValue;
        public int RedValue
        {
            get { return redValue; }
            set
            {
                redValue = value;
                // Each channel setter also announces EndColor, because the brush is derived from
                // all three channels.
                OnPropertyChanged("RedValue");
                OnPropertyChanged("EndColor");
            }
        }

        private int blueValue;
        public int BlueValue
        {
            get { return blueValue; }
            set
            {
                blueValue = value;
                OnPropertyChanged("BlueValue");
                OnPropertyChanged("EndColor");
            }
        }

        private int greenValue;
        public int GreenValue
        {
            get { return greenValue; }
            set
            {
                greenValue = value;
                OnPropertyChanged("GreenValue");
                OnPropertyChanged("EndColor");
            }
        }

        public Brush EndColor
        {
            get
            {
                // A new brush is built on every read; each int is cast to byte, so values above
                // 255 wrap, e.g. 300 becomes 44.
                return new SolidColorBrush(Color.FromRgb((byte) redValue, (byte) greenValue, (byte) blueValue));
            }

            set
            {
                OnPropertyChanged("EndColor");
            }
        }
    }
}
