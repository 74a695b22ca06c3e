using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Resources;
using ValbeVio.MainGUI.Views.Imaging;
using static ValbeVio.MainGUI.ViewModels.UIViewModels.GlobalToggleState;
using ValbeVio.MainGUI.ViewModels.Imaging.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Holds toolbars and free items in one dictionary keyed by ID and keeps at most one tool
    /// active, falling back to DefaultTool when the active one is switched off.
    /// </summary>
    public class ToolBarSetViewModel : ViewModelBase, IDisposable
    {
        #region Properties

        /// <summary>
        /// The field for the model.
        /// </summary>
        private IFieldListSource fieldSource;

        /// <summary>
        /// Gets or sets the field for this problem.
        /// </summary>
        public IFieldListSource FieldSource
        {
            get { return fieldSource; }
            set
            {
                if (fieldSource != value)
                {
                    fieldSource = value;
                    OnPropertyChanged("FieldSource");
                }
            }
        }

        /// <summary>
        /// The dictionary of items for faster access.
        /// </summary>
        private Dictionary<UIItemID, UIItemViewModel> items = new Dictionary<UIItemID, UIItemViewModel>();

        /// <summary>
        /// Gets the readonly list of ToolBars added to the tool.
        /// </summary>
        public ReadOnlyObservableCollection<ToolBarViewModel> ToolBars
        {
            get { return readonlyToolBars; }
        }
        /// <summary>
        /// The backing store for ToolBars.
        /// </summary>
        private ObservableCollection<ToolBarViewModel> toolBars = new ObservableCollection<ToolBarViewModel>();

        /// <summary>
        /// The readonly store for ToolBars.
        /// </summary>
        private ReadOnlyObservableCollection<ToolBarViewModel> readonlyToolBars;

        /// <summary>
        /// The list of all Tools easy access.
        /// </summary>
        private ObservableCollection<ToolViewModel> tools;

        /// <summary>
        /// Gets the read-only list of all Tools 
        /// </summary>
        public ReadOnlyObservableCollection<ToolViewModel> Tools
        {
            get { return readonlyTools; }
        }

        /// <summary>
        /// The readonly list of all tools.
        /// </summary>
        private ReadOnlyObservableCollection<ToolViewModel> readonlyTools;

        /// <summary>
        /// The backing fie for the ActiveToogle property.
        /// </summary>
        private ToolViewModel activeTool;

        /// <summary>
        /// Must name a tool registered in this set, or switching off the active tool throws when
        /// the lookup runs.
        /// </summary>
        private UIItemID defaultTool = UIItemID.PointerTool;

        /// <summary>
        /// Gets the active tool.
        /// </summary>
        public ToolViewModel ActiveTool
        {
            get { return activeTool; }
            private set
            {
                if (activeTool != value)
                {
                    activeTool = value;
                    OnPropertyChanged("ActiveTool");
                }
            }
        }

        /// <summary>
        /// Gets or sets the tool that gets active if all tool gets deactivated.
        /// </summary>
        public UIItemID DefaultTool {
            get { return defaultTool; }
            set { defaultTool = value; }
        }

        /// <summary>
        /// The backing store for the Viewer.
        /// </summary>
        private FieldViewer viewer;

        /// <summary>
        /// Gets or sets the DocumentViewer these ToolBars belong to.
        /// </summary>
        public FieldViewer Viewer
        {
            get { return viewer; }
            set
            {
                if (viewer != value)
                {
                    viewer = value;
                    // Pushes the new viewer to every registered item, bars included, so items
                    // added earlier follow the change.
                    foreach (UIItemViewModel item in items.Values)
                    {
                        item.Viewer = viewer;
                    }
                    OnPropertyChanged("Viewer");
                }
            }
        }

        /// <summary>
        /// An event raised when any tool is activated.
        /// </summary>
        public event EventHandler<ToolEventArgs> ToolActivatedChanged;

        /// <summary>
        /// Gets or sets if this set is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set {
                if (isEnabled != value) {
                    isEnabled = value;
                    OnPropertyChanged(IsEnabledKey);
                }
            }
        }
        /// <summary>
        /// Field for the IsEnabled property.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// A marker to catch any change of the IsEnabled property.
        /// </summary>
        public const string IsEnabledKey = "IsEnabled";
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new empty instance.
        /// </summary>
        public ToolBarSetViewModel() {
            toolBars = new ObservableCollection<ToolBarViewModel>();
            readonlyToolBars = new ReadOnlyObservableCollection<ToolBarViewModel>(toolBars);
            tools = new ObservableCollection<ToolViewModel>();
            readonlyTools = new ReadOnlyObservableCollection<ToolViewModel>(tools);
            REGISTERED_BARS.Add(this);
        }

        /// <summary>
        /// An empty finalizer only makes instances wait an extra collection cycle; no cleanup
        /// happens here.
        /// </summary>
        ~ToolBarSetViewModel() {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a new tool bar to this set.
        /// </summary>
        /// <param name="bar">The bar to be added.</param>
        public void AddBar(ToolBarViewModel bar) {
            // A bar whose ID is already registered is ignored silently, including when the ID
            // belongs to a free item.
            if (items.ContainsKey(bar.ID))
                return;
            toolBars.Add(bar);
            items.Add(bar.ID, bar);
            // Subscribes before copying the current items, so later changes to the bar are
            // tracked; a bar item whose ID is already taken makes addUIItem throw.
            ((System.Collections.Specialized.INotifyCollectionChanged)bar.Items).CollectionChanged += barItemsCollectionChanged;
            foreach (UIItemViewModel item in bar.Items)
                addUIItem(item);
        }

        /// <summary>
        /// Adds a new free flowing item to the set.
        /// </summary>
        /// <param name="item">The item to be addded.</param>
        public void AddFreeItem(UIItemViewModel item) {
            if (!items.ContainsKey(item.ID))
                addUIItem(item);
        }

        /// <summary>
        /// Removes the given free flowing item.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        public void RevmoeFreeItem(UIItemViewModel item)
        {
            if (items.ContainsKey(item.ID))
                removeUIItem(item);
        }

        /// <summary>
        /// Adds an item an registeres it.
        /// </summary>
        /// <param name="item">The item to be added.</param>
        private void addUIItem(UIItemViewModel item) {
            // Add throws on a duplicate ID, so public callers check ContainsKey first.
            items.Add(item.ID, item);
            item.Viewer = Viewer;
            item.ToolBarSet = this;
            if (item is ToolViewModel) {
                ToolViewModel tool = (ToolViewModel)item;
                // Each tool is registered as inactive, so an activation later on goes through
                // toolPropertyChanged and sets ActiveTool.
                tool.IsActive = false;
                tools.Add(tool);
                item.PropertyChanged += toolPropertyChanged;
                tool.IsActivatedPreview += tool_IsActivatedPreview;
            }
        }

        /// <summary>
        /// Removes a bar from this set.
        /// </summary>
        /// <param name="bar">The bar to be removed.</param>
        private void removeBar(ToolBarViewModel bar) {
            toolBars.Remove(bar);
            items.Remove(bar.ID);
            ((System.Collections.Specialized.INotifyCollectionChanged)bar.Items).CollectionChanged -= barItemsCollectionChanged;
            foreach (UIItemViewModel item in bar.Items)
                removeUIItem(item);
        }

        /// <summary>
        /// Removes the item and unregisters it.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        private void removeUIItem(UIItemViewModel item) {
            items.Remove(item.ID);
            item.Viewer = null;
            item.ToolBarSet = null;
            if (item is ToolViewModel) {
                ToolViewModel tool = (ToolViewModel)item;
                tools.Remove(tool);
                item.PropertyChanged -= toolPropertyChanged;
                tool.IsActivatedPreview -= tool_IsActivatedPreview;
                // Removing the active tool leaves no tool active; the default is not activated
                // here.
                if (tool == ActiveTool)
                    ActiveTool = null;
            }
        }

        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public UIItemViewModel GetItem(UIItemID id) {
            // Throws KeyNotFoundException for an unknown ID; use ContainsItem first. The typed
            // getters below also throw InvalidCastException when the item has a different type.
            return items[id];
        }

        public bool ContainsItem(UIItemID id) {
            return items.ContainsKey(id);
        }

        public bool ContainsAll(params UIItemID[] ids) {
            // An empty list returns true.
            return ids.All(id => ContainsItem(id));
        }

        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public ToolBarViewModel GetBar(UIItemID id) {
            return (ToolBarViewModel)items[id];
        }

        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public ToolViewModel GetTool(UIItemID id) {
            return (ToolViewModel)items[id];
        }

        /// <summary>
        /// Get the viewmodel with the given type.
        /// </summary>
        /// <typeparam name="ToolType">The type of the tool.</typeparam>
        /// <returns></returns>
        public ToolViewModel GetTool<ToolType>() where ToolType : IGalleryTool {
            // Returns the first registered tool whose Tool matches, or null.
            foreach (var viewModel in Tools) {
                if (viewModel.Tool is ToolType)
                    return viewModel;
            }
            return null;
        }

        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public ToggleButtonViewModel GetToggleButton(UIItemID id) {
            return (ToggleButtonViewModel)items[id];
        }

        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public GlobalToggleButtonViewModel GetGlobalToggleButtonViewModel(UIItemID id) {
            return (GlobalToggleButtonViewModel)items[id];
        }
        /// <summary>
        /// Gets the item with the given id.
        /// </summary>
        /// <param name="id">Get the item with this id.</param>
        /// <returns>The item with the given id.</returns>
        public ButtonViewModel GetButton(UIItemID id) {
            return (ButtonViewModel)items[id];
        }

        /// <summary>
        /// Sets the items of this set to the given enabled state.
        /// </summary>
        /// <param name="isEnabled">The new enabled state.</param>
        public void SetEnabled(bool isEnabled) {
            foreach (UIItemViewModel item in items.Values)
                item.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Sets all items of this set to the given visible state.
        /// </summary>
        /// <param name="isVisible">The new visible state.</param>
        public void SetVisible(bool isVisible) {
            foreach (UIItemViewModel item in items.Values)
                item.IsVisible = isVisible;
        }

        /// <summary>
        /// Sets all items of this set to the given visible state.
        /// </summary>
        /// <param name="isVisible">The new visible state.</param>
        /// <param name="isEnabled">The new enabled state.</param>
        public void SetState(bool isVisible, bool isEnabled) {
            foreach (UIItemViewModel item in items.Values) {
                item.IsVisible = isVisible;
                item.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Sets the given items to the given visible and enabled states.
        /// </summary>
        /// <param name="isVisible">The new visible state.</param>
        /// <param name="isEnabled">The new enabled state.</param>
        /// <param name="ids">The item list to be changes.</param>
        public void SetState(bool isVisible, bool isEnabled, IEnumerable<UIItemID> ids) {
            UIItemViewModel item;
            foreach (UIItemID id in ids) {
                // Unknown IDs are skipped, not reported.
                if (items.ContainsKey(id)) {
                    item = items[id];
                    item.IsVisible = isVisible;
                    item.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Invokes the given action for items with ids in the given list.
        /// </summary>
        /// <param name="action">The action to be invoked.</param>
        /// <param name="ids">The list of items for that the action should be invoked.</param>
        public void OnAll(Action<UIItemViewModel> action, IEnumerable<UIItemID> ids) {
            foreach (UIItemID id in ids) {
                if (items.ContainsKey(id))
                    action.Invoke(items[id]);
            }
        }

        /// <summary>
        /// Invokes the given action for items with ids in the given list.
        /// </summary>
        /// <param name="action">The action to be invoked.</param>
        /// <param name="ids">The list of items for that the action should be invoked.</param>
        public void OnAll(Action<UIItemViewModel> action, params UIItemID[] ids) {
            OnAll(action, (IEnumerable<UIItemID>)ids);
        }


        /// <summary>
        /// Invokes the given action for all items.
        /// </summary>
        /// <param name="action">The action to be invoked.</param>
        public void OnAll(Action<UIItemViewModel> action) {
            foreach (UIItemViewModel item in items.Values)
                action.Invoke(item);
        }

        /// <summary>
        /// Closes all popups of this viewmodel.
        /// </summary>
        public void ClosePopups() {
            foreach (UIItemViewModel item in items.Values)
                item.IsPopUpOpen = false;
        }


        /// <summary>
        /// Performs a global action on all viewmodels
        /// </summary>
        /// <param name="toolBarSetting">the action</param>
        public static void GlobalAction(System.Action<ToolBarSetViewModel> toolBarSetting) {
            // Acts on every set that has been created and not yet disposed.
            if (toolBarSetting != null)
                foreach (ToolBarSetViewModel item in REGISTERED_BARS)
                    toolBarSetting(item);
        }
        private static ObservableCollection<ToolBarSetViewModel> REGISTERED_BARS = new ObservableCollection<ToolBarSetViewModel>();

        /// <summary>
        /// Creates a new viewmodel with the default toolbars.
        /// </summary>
        /// <returns>The default configured viewmodel.</returns>
        public static ToolBarSetViewModel GetDefaultViewModel() {
            ToolBarSetViewModel viewModel = new ToolBarSetViewModel();
            //Populate ToolBars
            ToolBarViewModel examination =
                new ToolBarViewModel(UIItemID.ExaminationToolBar, UIItemEnabledState.AllViewModes, false);
            
            examination.Name = "Examination";
            examination.IsVisibleInMenu = true;
            // Only the examination bar is added; it starts with no items.
            viewModel.AddBar(examination);
            

            
            return viewModel;
        }
        #endregion

        #region (Inherited Properties)

        /// <summary>
        /// Refreshes tooltips of all Items.
        /// </summary>
        public override void RefreshProperties() {
            base.RefreshProperties();
            OnAll((item) => {
                item.RefreshProperties();
            });
        }

        #endregion

        #region (Event Handler Methods)

        /// <summary>
        /// Keeps track of the items if there are added to a bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void barItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Old items are removed before new ones are added, so a Replace that keeps the same ID
            // does not clash on the key.
            if (e.OldItems != null)
                foreach (UIItemViewModel item in e.OldItems)
                    removeUIItem(item);
            if (e.NewItems != null)
                foreach (UIItemViewModel item in e.NewItems)
                    addUIItem(item);
        }

        /// <summary>
        /// Listen to property changes of tools.
        /// </summary>
        /// <param name="sender">The item that raised the event.</param>
        /// <param name="e">The arguments of the event.</param>
        [DravoNia.Modeling.Documentation.Spec(293)]
        [DravoNia.Modeling.Documentation.Spec(276)]
        [DravoNia.Modeling.Documentation.Spec(450)]
        [DravoNia.Modeling.Documentation.Spec(460)]
        private void toolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            ToolViewModel tool = (ToolViewModel)sender;
            // Only IsActive changes matter; the set keeps a single active tool.
            if (e.PropertyName.Equals(UIItemViewModel.IsActiveKey)) {
                if (tool.IsActive) {
                    // The previous tool is read before ActiveTool is reassigned, so it can still
                    // be deactivated afterwards.
                    ToolViewModel defState = activeTool;
                    ActiveTool = tool;
                    if (defState != null && defState != ActiveTool)
                        defState.IsActive = false;
                }
                else {
                    if (ActiveTool == tool) {
                        // Falls back to the default tool; if the default is the tool that was just
                        // switched off, it is switched straight back on.
                        ActiveTool = GetTool(defaultTool);
                        ActiveTool.IsActive = true;
                    }
                }
                // Raised for activations and deactivations alike; the sender is the tool that
                // changed, not always the new active tool.
                if (ToolActivatedChanged != null)
                    ToolActivatedChanged(sender, new ToolEventArgs((ToolViewModel)sender));
            }
        }

        /// <summary>
        /// Is called when a tool changes its State, when other tools activate others gets deactivated.
        /// </summary>
        /// <param name="sender">The starting tool.</param>
        /// <param name="e">The event arguments.</param>
        private void tool_IsActivatedPreview(object sender, EventArgs e) {
            // Runs before a tool becomes active, so the old tool is switched off first and two
            // tools are never active at once.
            ToolViewModel newSelected = (ToolViewModel)sender;
            ToolViewModel activeToggle = activeTool;
            if (activeToggle != null && activeToggle != newSelected)
                activeToggle.IsActive = false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes all resources
        /// </summary>
        public void Dispose() {
            REGISTERED_BARS.Remove(this);
            // Items are only disposed; their event handlers stay attached and both collections
            // keep their entries.
            foreach (ToolBarViewModel bar in toolBars) {
                bar.Dispose();
            }
            foreach (ToolViewModel tool in tools) {
                tool.Dispose();
            }
        }

        #endregion

    }
}
