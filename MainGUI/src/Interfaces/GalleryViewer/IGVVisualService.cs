/*
 * Visual side of the gallery. It holds the active tool view model, switches tools by UI item ID,
 * returns the hosted field view, toggles highlights, renders bitmaps for a model with optional
 * padding, handles annotations and zooms to a model. It is set up from a field gallery, a mask
 * display controller and an optional frame.
 */
using System;
using System.Windows.Media;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Examination.Thresholding;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVVisualService :
        ICleanupObject
    {
        #region Properties
		ToolViewModel ActiveToolVm { get; }
		#endregion Properties

        #region Methods
        void Init(FieldGallery fieldGallery, ChannelMaskDisplayController channelMaskDisplayController, int mFrame = 0);
        ToolViewModel GetGalleryTool(UIItemID itemID);
		void SetGalleryTool(UIItemID itemID);
		System.Windows.Forms.Integration.WindowsFormsHost GetFieldView();
		void ToggleHighlight(bool state, IGVData feature);
		void AddCenterCircle(System.Drawing.Bitmap bmp, IGVBasicModel igvBasicModel, int verticlePadding = 0, int horizeontalPadding = 0, ScaleMode sMode = ScaleMode.ActualSize);
		/// <summary>
		/// Unlike AddCenterCircle, whose scale mode defaults to ActualSize, this defaults to
		/// FitToWindow; the bitmap size comes back through sz.
		/// </summary>
		System.Drawing.Bitmap GetBitmapSrc(IGVBasicModel targetModel, out System.Drawing.Size sz, int verticlePadding = 0, int horizeontalPadding = 0, ScaleMode sMode = ScaleMode.FitToWindow);
		string GetAnnotation(IGVData targetModel);
		void AddAnnotation(IGVData targetModel, string annotation);
		void ZoomToModel(IGVModel model, int vertPadding, int horizPadding);
        #endregion Methods

        #region Events
        event EventHandler VisualChanged;
        event EventHandler GalleryToolChanged;
		#endregion Events
	}
}
