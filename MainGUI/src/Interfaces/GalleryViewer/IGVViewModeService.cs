/*
 * Reports the gallery's current view mode once set up with a field viewer through Init, with
 * events for view mode changes and preview changes.
 */
using System;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVViewModeService
	{
		void Init(FieldViewer fieldViewer);
		ViewMode ViewMode { get; }

		event EventHandler<EventArg<ViewMode>> ViewModeChanged;
		event EventHandler<EventArg<ViewMode>> PreivewViewModeChanged;
	}
}
