/*
 * Contract for one gallery item: a feature or trajectory point with location, color, outline,
 * frame range, event frames, microscope resolutions and attached measurement models. Events report
 * changes to zoom, measurement models and event frames.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using DravoNia.Imaging;
using DravoNia.Imaging.Measurements.Intensity;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Imaging.Measurements;
using DravoNia.Mathematics.Transforms;
using DravoNia.Utility;
using DravoNia.Imaging.Interfaces;
using Color = System.Drawing.Color;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVData
	{
		Color ObjColor { get; }

		/// <summary>
		/// Returns another IGVData for time frame t, so callers can move from one item to the same
		/// trajectory at another frame.
		/// </summary>
		IGVData GetTrajectoryPointAt(int t);

        FourCoord Location { get; }
		Color Color { get; }
		string Name { get; }
		Feature Src { get; }
        PointF[] GetOutline();

		Size ShowingSize { get; set; }
		Size FeatureSize { get; }

        int SampleID { get; }
		int T { get; }

        double ZoomLv { get; set; } //units/pixel
		bool IsTrajectory { get; }
		bool IsTrajectoryHead { get; }

		/// <summary>
		/// FirstFrame and LastFrame bound the frame range that DisplayObjectTimeType's first,
		/// middle and last choices refer to.
		/// </summary>
		int FirstFrame { get; }
		int LastFrame { get; }

        List<int> EventFrames { get; } 

        //Microscope properties
        double TRes { get; set; }
        TimeUnit TUnit { get; set; }
		DistanceUnit XYUnit { get; set; }
		double XYRes { get; set; }

		/// <summary>
		/// Takes a series of doubles, while EventFrames exposes ints; the implementer decides how
		/// the series becomes frame numbers.
		/// </summary>
		void SetEventFrames(double[] series);

		List<IGVMeasurementModel> MeasurementModels { get; }
		/// <summary>
		/// Both take a list, so several regions can be added or removed in one call;
		/// MeasurementModelsAdded and MeasurementModelsDeleted are the events named for these
		/// changes.
		/// </summary>
		void AddMeasurementAnnotation(IList<IMeasurementAnnotationRegion> annotations);
		void DeleteMeasurementAnnotation(IList<IMeasurementAnnotationRegion> annotations);

		event EventHandler ZoomLvChanged;
        event EventHandler MeasurementModelsAdded;
        event EventHandler MeasurementModelsDeleted;
        event EventHandler EventFramesChanged;
	}
}
