/*
 * Holds a toolbar's child UI items in an ObservableCollection and exposes them only through a
 * read-only wrapper over that same collection. Binding targets therefore see every change, while
 * changes must go through Add and Remove. ToolBarEventArgs carries a toolbar view model to event
 * handlers.
 */
using System;
using System.Collections.ObjectModel;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    public class ToolBarEventArgs : EventArgs
    {
        public ToolBarViewModel ViewModel { get; private set; }

        public ToolBarEventArgs(ToolBarViewModel toggleButton)
        {
            ViewModel = toggleButton;
        }
    }

    public class ToolBarViewModel : UIItemViewModel
    {
        private ObservableCollection<UIItemViewModel> items;
        private ReadOnlyObservableCollection<UIItemViewModel> readonlyItems;

        public ReadOnlyObservableCollection<UIItemViewModel> Items
        {
            get { return readonlyItems; }
        }

        public ToolBarViewModel(UIItemID id, UIItemEnabledState enabledStates = UIItemEnabledState.AllViewModes, bool isSupport = false) : base(id, enabledStates, isSupport)
        {
            items = new ObservableCollection<UIItemViewModel>();
            // The wrapper reflects the live collection and does not copy it, so later Add and
            // Remove calls are visible through Items.
            readonlyItems = new ReadOnlyObservableCollection<UIItemViewModel>(items);
        }

        public void Add(UIItemViewModel item)
        {
            // Duplicates are not checked, so the same item can be added twice.
            items.Add(item);
        }

        public void Remove(UIItemViewModel item)
        {
            // Removing an item that is not present leaves the collection unchanged.
            items.Remove(item);
        }
    }
}
