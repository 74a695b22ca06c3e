using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using HelixToolkit.Wpf;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	/// <summary>
	/// Base view model for one tile in the gallery viewer, wrapping the source data in SrcObject.
	/// RequestDraw asks the viewer to redraw this tile.
	/// </summary>
	public interface IGVBasicModel : INotifyPropertyChanged
	{
		DisplayObjectTimeType FrameType { get; }
		double DisplaySize { get; set; }
        bool IsSelected { get; set; }
		bool IsViewVisibleToUser { get; set; }
		/// <summary>
		/// When true, the tile refreshes as IsViewVisibleToUser changes.
		/// </summary>
		bool ShouldUpdateWhenViewerVisiblityChanged { get; set; }
		event EventHandler RequestDraw;

		IGVData SrcObject { get; }

		/// <summary>
		/// Retrieves/Sets the RGB layer for the image.
		/// </summary>
		BitmapSource ImgSrc { get; set; }

		/// <summary>
		/// Retrieves/Sets the zoom level for the selected samples.
		/// </summary>
		double ZoomLv { get; set; }

		/// <summary>
		/// Retrieves/Sets the time frame for this model.
		/// </summary>
		int TFrame { get; set; }

		/// <summary>
		/// Retrieves/Sets the depth frame for this model.
		/// </summary>
		int ZFrame { get; set; }

		/// <summary>
		/// Retrieves/Sets the time unit for time resolution.
		/// </summary>
		TimeUnit TUnit { get; set; }

		/// <summary>
		/// Retrieves the sample ID for this model.
		/// </summary>
		int SampleID { get; }

		/// <summary>
		/// Retrieves/Sets the XY unit for spatial resolution.
		/// </summary>
		DistanceUnit XYUnit { get; set; }

		/// <summary>
		/// Retrieves/Sets the time resolution.
		/// </summary>
		double TRes { get; set; }

        /// <summary>
        /// Gets the margin to draw feature.
        /// </summary>
        double Margin { get; set; }

		/// <summary>
		/// Retrieves/Sets the XY resolution.
		/// </summary>
		double XYRes { get; set; }
	}
}
