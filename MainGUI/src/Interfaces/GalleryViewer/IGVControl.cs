/*
 * Contract for a control that can switch gallery viewer mode on and off, report whether it is on,
 * and expose a view mode handler.
 */
using System;
using System.Windows.Forms.Integration;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Models.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Imaging.Displayers;
using DravoNia.Imaging.Preference;
using DravoNia.Utility;
using WindowsFormsHost = System.Windows.Forms.Integration.WindowsFormsHost;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVControl
	{
		bool IsInGVMode { get; }
		void TurnOnGVMode();
		void TurnOffGVMode();
		/// <summary>
		/// Has the same delegate type as IGVViewModeService.ViewModeChanged, so it can be
		/// subscribed to that event directly.
		/// </summary>
		EventHandler<EventArg<ViewMode>> GVViewModeChangedHandler { get; }
	}
}
