/*
 * Maps a bool or int to one of two configurable Visibility values and back. Convert defaults to
 * Visible for true and Hidden for false, and ConvertBack accepts only those two values.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ValbeVio.Presentation.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region Fields

        public static readonly DependencyProperty TrueStateProperty =
                    DependencyProperty.Register("TrueState", typeof(Visibility), typeof(BoolToVisibilityConverter));
        public static readonly DependencyProperty FalseStateProperty =
                    DependencyProperty.Register("FalseState", typeof(Visibility), typeof(BoolToVisibilityConverter));

        #endregion Fields

        #region Properties
        public Visibility TrueState { get; set; }
        public Visibility FalseState { get; set; }

        #endregion Properties

        #region Constructors

        public BoolToVisibilityConverter()
        {
            TrueState = Visibility.Visible;
            FalseState = Visibility.Hidden;
        }

        #endregion Constructors

        #region Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val;

            // Any non-bool value is unboxed as int, so 0 gives false and any other int gives true;
            // null or any other type throws on the cast.
            if (value is bool)
                val = (bool)value;
            else
                val = !((int)value == 0);

            return val ? TrueState : FalseState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vis = (Visibility)value;

            // TrueState is tested first, so if both states are set to the same value the result is
            // always true.
            if (vis == TrueState)
                return true;
            if (vis == FalseState)
                return false;

            // With the defaults, Collapsed matches neither state and ends up here.
            throw new ArgumentOutOfRangeException("Unspecified conversion detected.");
        } 
        #endregion Methods
    }
}
