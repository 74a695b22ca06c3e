/*
 * Gallery drawing tool that manages measurement annotation regions for each gallery item. It
 * prepares a region at a time frame from a tool model, removes a region, or extends an existing
 * measurement over more frames. It reports additions and removals through RegionAdded and
 * RegionRemoved.
 */
using System;
using ValbeVio.MainGUI.Models.GalleryViewer;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Examination.Thresholding;
using DravoNia.Imaging.Displayers;
using DravoNia.Imaging.Measurements;
using DravoNia.Imaging.Preference;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVGalleryTool : IGalleryTool, IDisposable
	{
		event EventHandler<EventArg<IMeasurementAnnotationRegion>> RegionAdded;
		event EventHandler<EventArg<IMeasurementAnnotationRegion>> RegionRemoved;
		void PrepRegion(IGVData gvModel, int time, IGVMeasurementTimelessModel model);
		void RemoveRegion(IGVData gvModel, IGVMeasurementTimelessModel toolModel);
		void ExtendRegion(IGVData gvModel, IGVMeasurementModel modelToExtend, int framesToExtend);
	}
}
