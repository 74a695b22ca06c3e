/*
 * Extends the thumbnail drawing view model with a source data object, a list of frame indices to
 * preview and a required data-linking service. Only the frame list raises a change notification,
 * and it rejects null.
 */
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using System;
using System.Collections.Generic;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
  public class PreviewVM : ThumbnailDrawingVM
  {
    #region Const Variables
    public const string TimeFramesToPreviewPropertyName = "TimeFramesToPreview";
    #endregion

    #region Instance Variables

    protected IGVData _gData = null;
    protected IList<int> _tFramesToPreview;

    #endregion

    #region Constructors

    /// <summary>
    /// The base constructor checks the visual and frame services; this one adds the check for the
    /// data-linking service.
    /// </summary>
    protected PreviewVM(IGVVisualService visualService, IGVFrameService frameService, IGVDataLinkingService dataLinkingService)
      : base(visualService, frameService)
    {
      if (dataLinkingService == null)
        throw new ArgumentNullException("dataLinkService");

      DataLinkingService = dataLinkingService;
    }


    #endregion Constructors

    #region Properties
    public virtual IGVData SrcGVData
    {
      get { return _gData; }
      set
      {
        // The same reference is ignored, and no property-changed notification is raised here.
        if (_gData == value)
          return;

        _gData = value;
      }
    }

    public virtual IList<int> TimeFramesToPreview
    {
      get { return _tFramesToPreview; }
      set
      {
        // Null throws, but an empty list is accepted.
        if (value == null)
          throw new InvalidOperationException("Time Frames to Preview shouldn't be null.");

        _tFramesToPreview = value;
        RaisePropertyChanged(TimeFramesToPreviewPropertyName);
      }
    }
    public IGVDataLinkingService DataLinkingService { get; private set; }

    #endregion
  }
}
