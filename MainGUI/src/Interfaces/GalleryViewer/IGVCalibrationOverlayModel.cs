/*
 * Extends the gallery model with settings for two overlays, a time stamp and a calibration marker.
 * Each has a margin, grid row, color, visibility and location. The model also holds the original
 * image resolution.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ValbeVio.MainGUI.Enums.GalleryViewer;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVCalibrationOverlayModel : IGVBasicModel, INotifyPropertyChanged
	{
		Thickness TimeMargin { get; set; }
		int TimeGridRow { get; set; }
		Color TimeFrameColor { get; set; }
		Visibility TimeVisibility { get; set; }
		DisplayOverlayLocation TimeLocation { get; set; }

		Thickness CalibrationMargin { get; set; }
		int CalibrationGridRow { get; set; }
		Visibility CalibrationVisibility { get; set; }
		Color CalibrationColor { get; set; }
		DisplayOverlayLocation CalibrationLocation { get; set; }

		Size OriginalImageRes { get; set; }
	}
}
