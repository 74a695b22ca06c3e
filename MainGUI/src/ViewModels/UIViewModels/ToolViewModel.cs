/*
 * Exposes a gallery tool as a checkable UI item whose checked state is the tool's Active flag. The
 * base ApplyCommand calls apply, which toggles that flag. Turning the tool on first raises
 * IsActivatedPreview.
 */
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Support;
using System;
using System.Drawing;


namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
  public class ToolViewModel : UIItemViewModel
  {
    #region Properties and Events
    public event EventHandler IsActivatedPreview;
    public IGalleryTool Tool { get { return tool; } }
    public bool IsActive
    {
      get
      {
        return tool.Active;
      }
      set
      {
        if (tool.Active != value)
        {
          // Raised only on activation and before tool.Active changes, so handlers still see the
          // previous state.
          if (value && IsActivatedPreview != null)
            IsActivatedPreview(this, new EventArgs());

          tool.Active = value;
          // IsChecked reads IsActive, so both names are notified together.
          OnPropertyChanged("IsActive", "IsChecked");
        }
      }
    }

    public override bool IsChecked
    {
      get
      {
        return IsActive;
      }
      set
      {
        IsActive = value;
      }
    }
    #endregion

    #region Fields
    private IGalleryTool tool;
    #endregion

    #region Constructors
    public ToolViewModel(IGalleryTool tool, UIItemID id, UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes, bool isSupport = false)
      : base(id, enabledFlags, isSupport)
    {
      this.tool = tool;
    }

    public ToolViewModel(IGalleryTool tool, UIItemID id, Bitmap icon, UIItemEnabledState enabledFlags = UIItemEnabledState.AllViewModes, bool isSupport = false)
      : this(tool, id, enabledFlags, isSupport)
    {
      // A null icon leaves Icon unset.
      if (icon != null)
        Icon = WPFUtil.CreateBitmapSource(icon);
    }
    #endregion

    #region Virtual & Override Method
    public override void RefreshProperties()
    {
      // Adds IsActive to the base refresh list; IsChecked is not re-raised here.
      base.RefreshProperties();  
      OnPropertyChanged("IsActive");
    }

    public override string ToString()
    {
      // The display text comes from the tool, not from the item ID used by the base class.
      return tool.Name;
    }
    #endregion

    #region Helper methods
    protected override void apply()
    {
      IsActive = !IsActive;
    }

    #endregion
  }
}
