/*
 * Groups five gallery services, for measurement, visuals, frames, data linking and view mode,
 * behind one object that is itself an ICleanupObject.
 */
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Model.GalleryViewer;
using DravoNia.Utility;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	/// <summary>
	/// Manages all of the gallery viewer services.
	/// </summary>
	public interface IGVServiceManger : ICleanupObject
	{
		IGVMeasurementService MeasurementServiceProvider { get; }
		IGVVisualService VisualServiceProvider { get; }
		IGVFrameService FrameServiceProvider { get; }
		IGVDataLinkingService DataLinkService { get; }
		IGVViewModeService ViewModeService { get; }
	}
}
