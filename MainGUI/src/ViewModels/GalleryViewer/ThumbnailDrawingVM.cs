/*
 * Base view model that renders gallery models into bitmaps through the visual service, using
 * shared padding, scale mode and a center-sphere flag. Changing any of those settings calls
 * Refresh, and so does a VisualChanged event from the service. Refresh here only returns true;
 * subclasses can override it. A model asks to be drawn by raising an event that
 * HandleModelRequestDraw passes on to drawModel. drawModel skips models not visible to the user,
 * fetches the bitmap, optionally overlays the center circle, and stores the image and its showing
 * size on the model.
 */
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility.WPF;
using System;
using System.Drawing;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
  #region Thumbnail Drawing VM
  public class ThumbnailDrawingVM : GalaSoft.MvvmLight.ViewModelBase
  {
    #region Const Variables
    public const string PaddingPropertyName = "Padding";
    public const string ScaleModePropertyName = "ScaleMode";
    public const string ShowCenterSpherePropertyName = "ShowCenterSphere";
    #endregion

    #region Instance Variables
    protected int _padding = 0;
    protected bool _showCenterSphere = false;
    protected ScaleMode _scaleMode = ScaleMode.FitToWindow;
    #endregion

    #region Constructors

    protected ThumbnailDrawingVM(IGVVisualService visualService, IGVFrameService frameService)
    {
      if (visualService == null)
        throw new ArgumentNullException("visualService");
      if (frameService == null)
        throw new ArgumentNullException("frameService");
      
      VisualService = visualService;
      // Subscribed once at construction, so each visual change calls Refresh.
      VisualService.VisualChanged += HandleVisualChanged;
      FrameService = frameService;
    }


    #endregion Constructors

    #region Properties
    public IGVVisualService VisualService { get; private set; }

    public IGVFrameService FrameService { get; private set; }

    public bool ShowCenterSphere
    {
      get { return _showCenterSphere; }
      set
      {
        if (_showCenterSphere == value)
          return;
        _showCenterSphere = value;
        Refresh();
        RaisePropertyChanged(ShowCenterSpherePropertyName);
      }
    }
    
    public virtual int Padding
    {
      get { return _padding; }
      set
      {
        // There is no equality check, so every assignment refreshes and notifies. Negative values
        // clamp to zero, so assigning -5 stores 0.
        _padding = Math.Max(0, value);
        Refresh();
        RaisePropertyChanged(PaddingPropertyName);
      }
    }

    public virtual ScaleMode ScaleMode
    {
      get { return _scaleMode; }
      set
      {
        if (_scaleMode == value)
          return;
        _scaleMode = value;
        Refresh();
        
        RaisePropertyChanged(ScaleModePropertyName);
      }
    }
    #endregion

    #region Public Method
    public void HandleVisualChanged(object sender, EventArgs e)
    {
      Refresh();
    }

    #endregion

    #region Protected Method
    protected virtual void drawModel(IGVBasicModel gm)
    {
      if (!gm.IsViewVisibleToUser)
        return;
    
      Size retSize;
      // The padding value is passed for both padding arguments, and retSize receives the size that
      // the service reports for the drawn image.
      Bitmap bmSrc = VisualService.GetBitmapSrc(
              gm,
              out retSize,
              _padding, _padding,
              ScaleMode);

      if (_showCenterSphere)
        VisualService.AddCenterCircle(bmSrc, gm, _padding, _padding, ScaleMode);
      
      // A null bitmap clears the model's image, but ShowingSize is still set from retSize.
      gm.ImgSrc = (bmSrc != null) ? bmSrc.ToBitmapSource() : null;
      gm.SrcObject.ShowingSize = retSize;

    }
    #endregion

    #region Virtual Method

    public virtual bool Refresh()
    {
      return true;
    }
    
    #endregion Virtual Method


    #region Handlers

    public virtual void HandleModelRequestDraw(object sender, System.EventArgs e)
    {
      IGVBasicModel gm = sender as IGVBasicModel;
      if (gm != null)
        drawModel(gm);
    }


    #endregion Handlers
  }
  #endregion Thumbnail Drawing VM
}
