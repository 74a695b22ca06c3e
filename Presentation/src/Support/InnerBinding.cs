using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using ValbeVio.Presentation.Converters;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// An extended binding that allows the binding path to drill deeper into inner object structures
    /// than would normally be allowed by binding.
    /// This is most useful when binding wrapped objects, as it will automatically drill into the given propertyPath
    /// from the contained object automatically.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class InnerBinding : BindingDecoratorBase
    {
        /// <summary>
        /// The inner path that it apply from the object the path points to.
        /// </summary>
        public string SubPath { get; set; }

        /// <summary>
        /// Expected to bind to a model object
        /// </summary>
        public  InnerBinding(string basePath)
        {
            // A null basePath leaves Path unset, so the inner path is evaluated from the binding
            // source itself.
            if (basePath != null)
            {
                Path = new PropertyPath(basePath);
            }
        }

        /// <summary>
        /// Every evaluation goes through InnerPathConverter, which receives SubPath as its
        /// parameter and this binding as RootProvider.
        /// </summary>
        public override object ProvideValue(IServiceProvider provider)
        {
            if (Converter != null)
            {
                throw new NotImplementedException("TODO: Chaining user converter with internal converter");
            }

            // This must happen before base.ProvideValue builds the expression. Any
            // ConverterParameter given in markup is replaced by SubPath here.
            base.Converter = new InnerPathConverter() { GhettoImmutability = GhettoImmutability, RootProvider = this };
            ConverterParameter = SubPath;

            // The returned value is whatever the decorated binding produces, so this extension
            // declares object as its return type.
            return base.ProvideValue(provider);
        }

        public object GetSourceRoot()
        {
            return null;
        }

        /// <summary>
        /// When ghetto immutability is enabled then as the inner paths are evaluated each object is copied with
        /// the copy constructor (for they're all required to be immutable) so that any object that participates in
        /// property inheritance (such as Modeling.Models) will receive notifications to inherit again.
        /// Often times when you have the immutable objects that doesn't make it easy to deal with this automatic
        /// property inheritance that we've been supporting in the modeling namespace, so this allows you to use
        /// your immutable objects and still get your auto inheritance again.
        /// This should only be used if you know for sure your objects are immutable, for the copy constructor will
        /// constantly create new instances of the object for display, but if you happen to mutate the results
        /// of the displayed objects it'll not be mutating the original data but instead the copy.  In addition
        /// performance will likely degrade as it'll be constantly re-copying objects; in un-modeling terms not
        /// notifying "property changed" notifications for each copy.
        /// </summary>
        public bool GhettoImmutability { get; set; }
    }
}
