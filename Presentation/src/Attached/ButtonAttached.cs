/*
 * Declares an attached boolean property, IsDepressed, that any DependencyObject can carry,
 * defaulting to false, plus the static Get/Set pair XAML needs to read and write it.
 */
using System.Windows;

namespace ValbeVio.Presentation.Attached
{
    public class ButtonAttached
    {
        public static readonly DependencyProperty IsDepressedProperty =
            DependencyProperty.RegisterAttached("IsDepressed", typeof(bool), typeof(ButtonAttached),
            new UIPropertyMetadata(false));

        public static bool GetIsDepressed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDepressedProperty);
        }

        public static void SetIsDepressed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDepressedProperty, value);
        }
    }
}
