/*
 * Frame service for the gallery, set up from a field viewer, with a total frame count, time-bar
 * range selection and a frame position event.
 */
using System;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
    public interface IGVFrameService :
        IFrameSynced,
        ICleanupObject
    {
        void Init(FieldViewer fieldViewer);

        /// <summary>
        /// new redeclares these IFrameSynced members here with both get and set.
        /// </summary>
        new int CurrentTFrame { get; set; }
        new int CurrentZFrame { get; set; }

		int TotFrameCounts { get; }

        void SelectTBarRange(int start, int end);
        event EventHandler FramePositionChanged;
    }
}
