using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// A markup extension that wraps a <see cref="Binding"/>: derived extensions set the binding's
    /// path, converter and parameter, and the wrapped binding provides the value.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public abstract class BindingDecoratorBase : MarkupExtension
    {
        private readonly Binding binding = new Binding();

        public Binding Binding { get { return binding; } }

        public PropertyPath Path { get { return binding.Path; } set { binding.Path = value; } }

        public IValueConverter Converter { get { return binding.Converter; } set { binding.Converter = value; } }

        public object ConverterParameter { get { return binding.ConverterParameter; } set { binding.ConverterParameter = value; } }

        public override object ProvideValue(IServiceProvider provider)
        {
            return binding.ProvideValue(provider);
        }
    }
}
