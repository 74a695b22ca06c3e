/*
 * A measurement tied to one time frame T and its annotation region. It can recompute itself and
 * request an extension whose int argument has the same type as ExtendRegion's framesToExtend.
 */
using System;
using ValbeVio.MainGUI.Model;
using ValbeVio.MainGUI.Model.GalleryViewer;
using DravoNia.Imaging;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVMeasurementModel : IGVMeasurementTimelessModel
	{
		int T { get; }
		IMeasurementAnnotationRegion AnnotationRegion { get; }
		void UpdateMeasurement();

        event EventHandler<EventArg<int>> RequestExtention;
	}
}
