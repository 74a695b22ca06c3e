/*
 * Describes a measurement kind with no frame: its name, drawing type, measurement type and fill
 * color.
 */
using DravoNia.Imaging.Enums;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVMeasurementTimelessModel
	{
		string MeasurementName { get; }
		MeasurementDrawingType MeasurementDrawingType { get; }
		MeasurementType MeasurementType { get; }
		System.Drawing.Color FillColor { get; }
	}
}
