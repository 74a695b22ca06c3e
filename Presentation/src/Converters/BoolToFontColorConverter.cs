/*
 * Turns a boolean into one of two brushes for a bound foreground, black for true and gray for
 * false, unless TrueState or FalseState is replaced.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;


namespace ValbeVio.Presentation.Converters
{
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class BoolToFontColorConverter : IValueConverter
    {
        public static readonly DependencyProperty TrueStateProperty =
            DependencyProperty.Register("TrueState", typeof(SolidColorBrush), typeof(BoolToFontColorConverter));
        public SolidColorBrush TrueState { get; set; }

        public static readonly DependencyProperty FalseStateProperty =
            DependencyProperty.Register("FalseState", typeof(SolidColorBrush), typeof(BoolToFontColorConverter));
        public SolidColorBrush FalseState { get; set; }

        public BoolToFontColorConverter()
        {
            // These defaults hold until XAML assigns the plain TrueState and FalseState
            // properties.
            TrueState = Brushes.Black;
            FalseState = Brushes.Gray;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; anything else fails the cast with an exception.
            bool useCase = (bool)value;
            if (!useCase)
            { return FalseState; }
            return TrueState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged when the binding is two-way.
            return Binding.DoNothing;
        }

        #endregion
    }
}
