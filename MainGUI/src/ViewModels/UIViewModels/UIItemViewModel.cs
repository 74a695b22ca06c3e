/*
 * Base view model for toolbar and menu items. It holds display state (name, icon, tooltip,
 * visibility and enabled), an optional pop-up factory and a read-only view of child items, and it
 * routes ApplyCommand to the overridable apply. When a FieldViewer is attached, the item and all
 * its children listen to the viewer's view model and recompute IsEnabled from EnabledState
 * whenever ViewMode changes. Dispose only removes that subscription.
 */
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Views.Imaging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
  public abstract class UIItemViewModel : DravoNia.Utility.ViewModelBase, IDisposable
  {
    #region Constants
    private const string HasPopUpKey = "HasPopUp";
    public const string PopUpKey = "PopUp";
    public const string ToolTipKey = "ToolTip";
    public const string NameKey = "Name";
    public const string IsActiveKey = "IsActive";
    #endregion

    #region Fields
    private ImageSource icon;
    private bool isEnabled;
    private bool isVisible;
    private string name;
    private string toolTip;
    /// <summary>
    /// Builds the pop-up content for a given item; null means there is no pop-up unless sub-items
    /// exist.
    /// </summary>
    private Func<UIItemViewModel, UIElement> popUp;
    private bool isVisibleInMenu;
    private ObservableCollection<UIItemViewModel> subItems;
    private ReadOnlyObservableCollection<UIItemViewModel> readonlySubItems;
    private ValbeVio.MainGUI.Views.Imaging.FieldViewer viewer;
    private bool isPopUpOpen;
    #endregion

    #region Properties
    public Func<UIItemViewModel, UIElement> PopUp
    {
      get { return popUp; }
      set
      {
        if (popUp != value)
        {
          popUp = value;
          // HasPopUp depends on PopUp, so its notification is raised alongside.
          OnPropertyChanged(PopUpKey, HasPopUpKey);
        }
      }
    }

    public bool HasPopUp
    {
      // Derived: true when there is a pop-up factory or at least one sub-item.
      get { return PopUp != null || SubItems.Count > 0; }
    }

    public bool IsPopUpOpen
    {
      get { return isPopUpOpen; }
      set
      {
        if (isPopUpOpen != value)
        {
          isPopUpOpen = value;
          OnPropertyChanged("IsPopUpOpen");
        }
      }
    }

    public ValbeVio.MainGUI.Views.Imaging.FieldViewer Viewer
    {
      get { return viewer; }
      set
      {
        if(viewer != value) 
        {
          // The old viewer's handler is removed before the field is replaced, so that viewer stops
          // updating this item.
          UnhookEvents();

          if (viewer != null)
            viewer.ViewModel.PropertyChanged -= ViewerPropertyChanged; 

          viewer = value;
          // Children take the same viewer, which recursively moves their subscriptions too.
          foreach (var item in SubItems)
            item.Viewer = value;

          if (viewer != null)
          {
            viewer.ViewModel.PropertyChanged += ViewerPropertyChanged;
            // Enabled state is recomputed at once, because the ViewMode event only covers later
            // changes. A null viewer leaves IsEnabled unchanged.
            IsEnabled = EnabledState.IsEnabled(Viewer.ViewModel);
          }
        }
      }
    }

    public ToolBarSetViewModel ToolBarSet { get; set; }
    
    public bool IsEnabled
    {
      get { return isEnabled; }
      set
      {
        if (isEnabled != value)
        {
          isEnabled = value;
          OnPropertyChanged("IsEnabled"); 
        }
      }
    }
    
    public bool IsVisible
    {
      get { return isVisible; }
      set
      {
        // Support-only items stay hidden unless Settings.IsSupportLicensed is true; for example,
        // assigning true to such an item without the license stores false.
        value &= !IsSupportOnly || Settings.IsSupportLicensed;
        if(isVisible != value) 
        {
          isVisible = value;
          OnPropertyChanged("IsVisible"); 
        }
      }
    }
    
    public virtual bool IsChecked
    {
      // Items are not checkable by default, and assignments are ignored unless a subclass
      // overrides this property.
      get { return false; }
      set {}
    }
    
    public ImageSource Icon
    {
      get { return icon; }
      set
      {
        if (icon != value)
        {
          icon = value;
          OnPropertyChanged("Icon");
        }
      }
    }
    
    public string ToolTip
    {
      get { return toolTip; }
      set
      {
        if(toolTip != value) 
        {
          toolTip = value;
          OnPropertyChanged(ToolTipKey); 
        }
      }
    }
    
    public string Name
    {
      get { return name; }
      set
      {
        if(name != value) 
        {
          name = value;
          OnPropertyChanged(NameKey); 
        }
      }
    }
    public UIItemID ID { get; private set; }

    public UIItemEnabledState EnabledState { get; private set; }

    public bool IsSupportOnly { get; private set; }

    public bool IsVisibleInMenu
    {
      get { return isVisibleInMenu; }
      set
      {
        if (isVisibleInMenu != value)
        {
          isVisibleInMenu = value;
          OnPropertyChanged("IsVisibleInMenu"); 
        }
      }
    }    
    
    public ReadOnlyObservableCollection<UIItemViewModel> SubItems
    {
      get { return readonlySubItems; }
      set { readonlySubItems = value; }
    }
    #endregion

    #region Constructors
    public UIItemViewModel(UIItemID id, UIItemEnabledState state, bool isSupport)
    {
      ID = id;
      // ApplyCommand is created first, and the private backing list is changed only by AddSubItem.
      setupCommands();
      subItems = new ObservableCollection<UIItemViewModel>();
      // The read-only wrapper reflects later additions to subItems.
      readonlySubItems = new ReadOnlyObservableCollection<UIItemViewModel>(subItems);
      IsSupportOnly = isSupport;
      EnabledState = state;
    }
    #endregion
    
    #region Method
    public void AddSubItem(UIItemViewModel subItem)
    {
      // Duplicate adds are ignored, so each child is kept once.
      if (!subItems.Contains(subItem))
      {
        subItems.Add(subItem);
        // A new child inherits the current viewer and is shown, subject to the support-only rule
        // in IsVisible.
        subItem.Viewer = Viewer;
        subItem.IsVisible = true;
        OnPropertyChanged(HasPopUpKey);
      }
    }

    #endregion

    #region private Method
    #region Helper methods
    private void setupCommands()
    {
      ApplyCommand = new RelayCommand(() => apply());
    }
    #endregion
    #endregion

    #region Abstract/Virtual Method
    protected virtual void apply() { }
    public override void RefreshProperties()
    {
      base.RefreshProperties();
      // Re-raises the state-related names so that bindings read them again; Name, Icon and ToolTip
      // are not included.
      OnPropertyChanged("IsEnabled", "IsVisible", PopUpKey, "IsPopUpOpen", HasPopUpKey);
    }
    #endregion
    
    #region Override Method
    public override string ToString()
    {
      return ID.ToString();
    }
    #endregion

    #region Command
    public RelayCommand ApplyCommand { get; private set; }
    #endregion

    #region Private Methods

    private void ViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only ViewMode matters; other viewer property changes are ignored.
      switch (e.PropertyName)
      {
        case "ViewMode":
            IsEnabled = EnabledState.IsEnabled(Viewer.ViewModel);
          break;
      }
    }

    #endregion

    #region IDisposable
    public void Dispose()
    {
      UnhookEvents();
    }
    #endregion

    private void UnhookEvents()
    {
      if (viewer != null)
        viewer.ViewModel.PropertyChanged -= ViewerPropertyChanged;
    }
  }
}
