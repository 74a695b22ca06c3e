/*
 * Adds an event, apart from PropertyChanged, for changes to properties that cached data depends
 * on.
 */
using System;
using System.ComponentModel;

namespace ValbeVio.Presentation.Interfaces
{
    public interface ICacheDependentViewModel : INotifyPropertyChanged
    {
        event EventHandler CacheDependentPropertyChanged;
    }
}
