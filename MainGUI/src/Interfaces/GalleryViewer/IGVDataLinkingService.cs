/*
 * Joins gallery data-link broadcasting and listening with cleanup. It adds setup from a field,
 * access to gallery, measurement-tool and time-lapse models, selection and sorting updates by
 * sample ID, and the examined item.
 */
using System;
using System.Collections.Generic;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVDataLinkingService :
		IGVDataLinkBroadcaster,
		IGVDataLinkListener,
		ICleanupObject
	{
		void Init(Field field);
		IList<IGVMeasurementTimelessModel> GetMeasurementToolModels();
		IList<IGVModel> GetGVModels();
		IList<IGVBasicModel> GetTimeLapsedModels(IGVData srcData, IList<int> frames);
        void UpdateGVSelection(List<int> selectedIDs);
        void UpdateGVSorting(List<int> sortedIDs);
		void RemoveGVModel(IGVData data);

		IGVData ExmainedData { get; set; }

		event EventHandler SelectionChanged;
	}
}
