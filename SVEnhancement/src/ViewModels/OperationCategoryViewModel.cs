/*
 * Holds the operation-group view models listed under one named category and exposes them only
 * through a read-only collection.
 */
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.SVEnhancement.ViewModels
{
    public class OperationCategoryViewModel : ViewModelBase
    {
        private ObservableCollection<OperationGroupViewModel> groups;
        private ReadOnlyObservableCollection<OperationGroupViewModel> readonlyGroups;
        private string name;

        public ReadOnlyObservableCollection<OperationGroupViewModel> Groups
        {
            get
            {
                return readonlyGroups;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public OperationCategoryViewModel(IEnumerable<OperationGroupViewModel> groups, string categoryName)
        {
            this.groups = new ObservableCollection<OperationGroupViewModel>(groups);
            // The read-only wrapper tracks the inner collection and relays its change
            // notifications, but outside code cannot add or remove groups through it.
            readonlyGroups = new ReadOnlyObservableCollection<OperationGroupViewModel>(this.groups);
            // Name is set once here and never raises a change notification.
            name = categoryName;
        }
    }
}
