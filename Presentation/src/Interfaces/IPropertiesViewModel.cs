/*
 * A bindable view of a model and its name; the constants hold the matching property name strings.
 */
using System.ComponentModel;
using DravoNia.Modeling;

namespace ValbeVio.Presentation.Interfaces {
    public interface IPropertiesViewModel : INotifyPropertyChanged {
        IModel Model { get; }
        string Name { get; }
    }

    public static class IPropertiesViewModelConstants {
        public const string ModelKey = "Model";
        public const string NameKey = "Name";
    }
}
