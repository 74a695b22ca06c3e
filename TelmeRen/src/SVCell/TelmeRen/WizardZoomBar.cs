using System;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using ValbeVio.MainGUI;

using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
  public partial class WizardZoomBar : UserControl
  {
    public event EventHandler ShowImageClick;
    public event EventHandler ShowConfidenceClick;
    public event EventHandler LUTToggled;

    /// <summary>
    /// Gets or sets the visibility state of the toggle mask show button
    /// </summary>
    public bool ToggleMaskVisible
    {
        get { return toggleMask.Visible; }
        set
        {
            // The requested value is ANDed with whether the parent can show masks, so setting true
            // can still leave the button hidden; when it is hidden, mask drawing is switched off
            // so no overlay stays on screen without a way to turn it off.
            toggleMask.Visible = value && IsToggleMaskVisibilityPossible(this);

            if (!toggleMask.Visible) SetMaskDraw(false);

            Refresh();
        }

    }

    /// <summary>
    /// Gets or sets the visibility state of the confidence show button
    /// </summary>
    public bool ToggleConfidenceVisible
    {
        get { return btnConfidence.Visible; }
        set
        {
            if (btnConfidence != null)
               btnConfidence.Visible = value;
            Refresh();
        }

    }


    /// <summary>
    /// Gets or sets the checked state of the Confidence button
    /// </summary>
    public bool ToggleConfidenceOn
    {
        get { return btnConfidence.Checked; }
        set { btnConfidence.Checked = value; }
    }
    /// <summary>
    /// Forces the visibility state of the toggle mask show button
    /// </summary>
    public void ForceToggleMaskVisible(bool value)
    {
        // Unlike ToggleMaskVisible, this skips the parent check, so the button can be shown even
        // when the parent has no masks or the wizard disallows mask viewing.
        toggleMask.Visible = value;

        if (toggleMask.Visible) Refresh();
        else SetMaskDraw(false);
    }

   
    /// <summary>
    /// Gets or sets the checked state of the Toggle mask show button
    /// </summary>
    public bool ToggleMaskOn
    {
        get { return toggleMask.Checked; }
        set { toggleMask.Checked = value; }
    }

    /// <summary>
    /// Gets or sets the visibility state of the show image button
    /// </summary>
    public bool ShowImageVisible
    {
      get { return showImage.Visible; }
      set { 
        showImage.Visible = value;
        Refresh();
      }
    }

    /// <summary>
    /// Gets or sets the checked state of the Show Image button
    /// </summary>
    public bool ShowImage
    {
      get { return showImage.Checked; }
      set { showImage.Checked = value; }
    }

    /// <summary>
    /// Gets or sets the enabled state of the zoom buttons
    /// </summary>
    public bool ZoomControlsEnabled
    {
      get
      {
        return ZoomActualPixels.Enabled &&
          ZoomBestFit.Enabled &&
          ZoomFitToWindow.Enabled &&
          ZoomIn.Enabled &&
          ZoomOut.Enabled;
      }
      set
      {
        ZoomActualPixels.Enabled = ZoomBestFit.Enabled =
          ZoomFitToWindow.Enabled = ZoomIn.Enabled = ZoomOut.Enabled = value;
      }
    }

    /// <summary>
    /// Gets or set the visibility state of the view controls
    /// </summary>
    public bool ViewControlsVisible
    {
      get
      {
        return standardViewButton.Visible &&
          multiViewButton.Visible &&
          volumeViewButton.Visible;
      }
      set
      {
        standardViewButton.Visible = value;
        multiViewButton.Visible = value;
        volumeViewButton.Visible = value;
      }
    }

    /// <summary>
    /// Gets or sets whether the LUT transformation should be enabled
    /// </summary>
    public bool LUTOn
    {
        get { return toggleLUT.Checked; }
        set
        {
            toggleLUT.Checked = value;

            // Fires on every set, even when the value is unchanged, and passes null rather than
            // EventArgs.Empty as the event args.
            if (LUTToggled != null)
                LUTToggled(this, null);
        }

    }

    /// <summary>
    /// Gets the IViewerForm that is this controls' parent. If this control does not have
    /// such a parent, returns null.
    /// </summary>
    private IViewerForm ParentViewer
    {
      get { return ParentForm as IViewerForm; }
    }

    public WizardZoomBar()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Only the toolbar is redrawn, not the whole user control.
    /// </summary>
    override public void Refresh()
    {
      bar.Refresh();
    }

    /// <summary>
    /// Whether or not the ToggleMaskButton is visibile whether or not the it has been pressed by the user.
    /// </summary>
    /// <param name="zoomBar">The Zoom Bar that is trying to perform this check</param>
    /// <returns>true if this zoom bar's parent is a wizard and it supports showing of the mask, or if this zoom bar is parented
    /// to a viewer that contains contains images with masks, false otherwise</returns>
    private static bool IsToggleMaskVisibilityPossible(WizardZoomBar zoomBar)
    {
        // Stays false unless some field has at least one mask; with no parent viewer the result is
        // always false.
        var valid = false;

        var viewerForm = zoomBar.ParentViewer;

        if (viewerForm == null) return false;

        var viewer = viewerForm.Viewer;
       
        // Defer to the wizard if and only if parent is a wizard
        if (viewerForm is TelmeRenForm)
            valid = ((TelmeRenForm)viewerForm).ContainedWizard.AllowMaskViewing;       
        else if (viewer != null && viewer.FList != null)
            viewer.FList.ForEach(f => { if (f.Masks.Count > 0) valid = true; });        

        return valid;
    }

    private void HandleZoomBarClick(object sender, EventArgs e)
    {
      ButtonItem zoomButton = sender as ButtonItem;
      IViewerForm parentViewer = ParentViewer;

      // don't crash if there's no parent, because... it's possible it's not hooked up
      if (parentViewer == null) return;

      FieldViewer viewer = parentViewer.Viewer;

      // Only one of the three fit modes is shown checked at a time; zoom in, zoom out and the
      // view-mode buttons clear all three.
      ZoomFitToWindow.Checked = (zoomButton == ZoomFitToWindow);
      ZoomBestFit.Checked = (zoomButton == ZoomBestFit);
      ZoomActualPixels.Checked = (zoomButton == ZoomActualPixels);

      // Actions are matched on the button's Name string, so renaming a designer item silently
      // turns its click into a no-op through the default branch.
      parseZoomAction(zoomButton.Name, viewer);

      viewer.Refresh();
    }

    private static void parseZoomAction(string zoomName, FieldViewer viewer)
    {
      switch (zoomName)
      {
        case "ZoomOut":
          viewer.ZoomOut();
          break;

        case "ZoomIn":
          viewer.ZoomIn();
          break;

        case "ZoomFitToWindow":
          viewer.Gallery.ZoomFitToWindow();
          break;

        case "ZoomBestFit":
          viewer.Gallery.ZoomBestFit();
          break;

        case "ZoomActualPixels":
          // A scale factor of 1.0 means one image pixel per screen pixel, the 1:1 view.
          viewer.Gallery.ScaleFactor = 1.0f;
          break;

        case "standardViewButton":
          viewer.CurrentViewMode = ViewMode.Standard;
          break;

        case "volumeViewButton":
          viewer.CurrentViewMode = ViewMode.Volume;
          break;

        case "multiViewButton":
          viewer.CurrentViewMode = ViewMode.Multi;
          break;

        default:
          break;
      }
    }

    private void SetMaskDraw(bool enabled)
    {
      IViewerForm myViewer = ParentViewer;

      if (myViewer == null) return;

      FieldViewer viewer = myViewer.Viewer;

      // Only a real change triggers a gallery redraw, so repeated calls with the same value cost
      // nothing.
      if (viewer.Gallery.MaskDrawEnabled != enabled)
      {
        viewer.Gallery.MaskDrawEnabled = enabled;
        viewer.Gallery.Refresh();
      }
    }

    private void HandleToggleConfidence(object sender, EventArgs e)
    {
        if (ShowConfidenceClick != null)
        {
            ShowConfidenceClick(sender, e);

            // The viewer's LUT settings are reapplied only when someone handles the confidence
            // click.
            WizardBeacon.SetViewerLUTSettings(ParentViewer.Viewer, LUTOn);
        }
    }
    private void HandleToggleMask(object sender, EventArgs e)
    {
      ButtonItem item = sender as ButtonItem;

      FieldViewer viewer = ParentViewer.Viewer;

      // The checked state is taken from the gallery, not from the button, so the two stay in step
      // even if the gallery was changed elsewhere.
      item.Checked = !viewer.Gallery.MaskDrawEnabled;
      SetMaskDraw(!viewer.Gallery.MaskDrawEnabled);
    }

    private void HandleShowImageClick(object sender, EventArgs e)
    {
      ButtonItem item = sender as ButtonItem;

      if (item != null)
      {
        // The show-image check state is flipped by hand before subscribers are told.
        item.Checked = !showImage.Checked;

        if (ShowImageClick != null)
          ShowImageClick(sender, EventArgs.Empty);
      }
    }

    private void HandleToggleLUT_Click(object sender, EventArgs e)
    {
        // The check state is flipped by hand, and subscribers get the click's own sender and args
        // rather than this control.
        toggleLUT.Checked = !toggleLUT.Checked;

        if (LUTToggled != null)
            LUTToggled(sender, e);
    }
  }
}
