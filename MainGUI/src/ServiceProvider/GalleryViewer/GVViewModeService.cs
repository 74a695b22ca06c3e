/*
 * Forwards view-mode changes from a FieldViewer to listeners of this service and reports that
 * viewer's current view mode. Init must be called first: it stores the viewer and hooks both of
 * its events, and ViewMode reads straight from that viewer on each access.
 */
using System;

using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
    public class GVViewModeService : IGVViewModeService
    {
        #region Private Fields
        private FieldViewer _fieldViewer;
        #endregion Private Fields

        #region Supportive Methods
        public void Init(FieldViewer fieldViewer)
        {
            if (fieldViewer == null)
                throw new ArgumentNullException("fieldViewer");

            _fieldViewer = fieldViewer;

            // Both handlers re-raise with this service as sender and pass the viewer's argument
            // through unchanged; a second Init call would add a second pair of handlers.
            _fieldViewer.ViewModeChanged +=
                (s, e) =>
                {
                    if (ViewModeChanged != null)
                        ViewModeChanged(this, e);
                };

            _fieldViewer.PreviewViewModeChanged +=
                (s, e) =>
                {
                    if (PreivewViewModeChanged != null)
                        PreivewViewModeChanged(this, e);
                };
        }
        #endregion Supportive Methods

        #region Public Properties
        public ViewMode ViewMode
        {
            get
            {
                return _fieldViewer.CurrentViewMode;
            }
        }
        #endregion Public Properties

        #region Event Handlers
        public event EventHandler<EventArg<ViewMode>> ViewModeChanged;
        public event EventHandler<EventArg<ViewMode>> PreivewViewModeChanged;
        #endregion Event Handlers
    }
}
