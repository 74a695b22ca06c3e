/*
 * Produces an opposite colour from a Color or SolidColorBrush and returns the same kind of value,
 * or null for anything else. Both directions apply the same per-channel mapping. Alpha is kept
 * unless WrapAlpha is set, and the default mapping is WrapAround.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ValbeVio.Presentation.Converters
{
    public class ColorToOppositeConverter : IValueConverter
    {
        #region Fields

        public enum OppositeBehavior { Reflection, WrapAround }

        #endregion Fields

        #region Properties

        public bool WrapAlpha { get; set; }
        public OppositeBehavior Behavior { get; set; }

        #endregion Properties

        #region Constructors

        public ColorToOppositeConverter()
        {
            Behavior = OppositeBehavior.WrapAround;
        }

        #endregion Constructors

        #region Methods
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
                return wrapColor((Color)value, Behavior, WrapAlpha);
            if (value is SolidColorBrush)
                return new SolidColorBrush(wrapColor((value as SolidColorBrush).Color, Behavior, WrapAlpha));

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
                return wrapColor((Color)value, Behavior, WrapAlpha);
            if (value is SolidColorBrush)
                return new SolidColorBrush(wrapColor((value as SolidColorBrush).Color, Behavior, WrapAlpha));
            return null;
        }

        private Color wrapColor(Color toWrap, OppositeBehavior behavior, bool wrapAlpha)
        {
            Color wrapped = new Color();

            // By default alpha is copied as is, so a fully transparent input stays fully
            // transparent.
            if (wrapAlpha)
                wrapped.A = wrapByte(toWrap.A, behavior);
            else
                wrapped.A = toWrap.A;

            wrapped.R = wrapByte(toWrap.R, behavior);
            wrapped.G = wrapByte(toWrap.G, behavior);
            wrapped.B = wrapByte(toWrap.B, behavior);

            return wrapped;
        }

        private byte wrapByte(byte colorValue, OppositeBehavior behavior)
        {
            switch (behavior)
            {
                case OppositeBehavior.Reflection:

                    // Reflection gives 255 minus the value: 200 gives 55, and 0 gives 255.
                    return (byte)Math.Abs(colorValue - 255);

                case OppositeBehavior.WrapAround:

                    // WrapAround adds 127 modulo 256: 0 gives 127, 128 gives 255, 129 wraps to 0,
                    // and 200 gives 71.
                    return (byte)((colorValue + 127) % 256);

            }

            // Reached only for an enum value outside the two named ones, in which case the channel
            // is returned unchanged.
            return colorValue;
        }

        #endregion Methods

    }
}
