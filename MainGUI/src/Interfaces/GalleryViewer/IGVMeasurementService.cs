/*
 * Stores and reads gallery measurements by item, time and depth. It keeps lists of trajectory,
 * object and confocal measure names and tracks the property used for sorting. It is set up from a
 * data manager, a data viewer and a field. MeasurementChanged and SortingPropertyChanged report
 * changes.
 */
using System;
using System.Collections.Generic;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVMeasurementService :
		ICleanupObject
	{
		void Init(DataManager dataManager, ExpDataViewer expDataViewer, Field field);

        IList<string> TrajMeasures { get; }
        IList<string> ObjMeasures { get; }
        IList<string> ConfocalMeasures { get; }

		string SortingProperty { get; set; }
		double GetValueAt(string key, IGVData data, int t, int z);
		/// <summary>
		/// When omitted, defaultValue is default(double), which is 0.
		/// </summary>
		void SetMeasurement(string measurementName, IGVData gvData, int time, double value, DegreeCombo degreeCombo, double defaultValue = default(double));
        void RemoveMeasurement(string measurementName);
		void SetStat(IGVData gvData, string labelName, double labelValue, double defaultLabelValue, bool isRemoving);
		void SetAnnotation(IGVData gvData, string annotation);

        double[] GetMeasurement(string measurementName, int sampleID);

		event EventHandler SortingPropertyChanged;
		event EventHandler<EventArg<MeasurementArgs>> MeasurementChanged;
	}
}
