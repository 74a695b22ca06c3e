/*
 * Reads a property path off any object by binding a hidden dependency property to it once and
 * returning the value the binding produced.
 */
using System.Windows.Data;
using System.Windows;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// Provides a simple means to evaluate a property path to an object
    /// </summary>
    public static class PropertyPathHelper
    {
        private static Dummy _dummy = new Dummy();

        public static object GetValue(object obj, string propertyPath)
        {
            Binding binding = new Binding(propertyPath);
            binding.Mode = BindingMode.OneTime;
            binding.Source = obj;
            // Each call replaces the previous binding on the one shared object; with an explicit
            // source the OneTime value is filled when the binding is set, so it can be read
            // straight away.
            BindingOperations.SetBinding(_dummy, Dummy.ValueProperty, binding);

            return _dummy.GetValue(Dummy.ValueProperty);
        }

        private class Dummy : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value", typeof(object), typeof(Dummy), new UIPropertyMetadata(null));
        }
    }
}
