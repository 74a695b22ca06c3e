/*
 * A bindable holder for a settable field list, with a flag for whether it has fields, separate
 * events for content and order changes, and a method that announces the list has changed.
 */
using System;
using System.ComponentModel;
using DravoNia.Imaging;
using DravoNia.Imaging.Support;

namespace ValbeVio.Presentation.Interfaces
{
    public interface IFieldListSource : INotifyPropertyChanged
    {
        FieldList List { get; set; }

        bool HasFields { get; }

        void NotifyListChanged();

        event EventHandler ListChanged;

        event EventHandler ListOrderChanged;
    }
}
