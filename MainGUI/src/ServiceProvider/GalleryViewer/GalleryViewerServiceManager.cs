/*
 * Builds one object per gallery-viewer service (measurement, visual, frame, data link, view mode)
 * in the constructor, so the service properties are set before Init runs. Init takes a
 * RecognitionFrame, keeps it, and gives each service only the frame parts it needs. A service
 * whose inputs are null is skipped. Cleanup releases the frame and cleans the services, and the
 * shared base then raises Cleaned, so listeners hear of it after the services are torn down. The
 * expected call order is construct, Init, then Cleanup.
 */
using System;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
    /// <remarks>
    ///              IGVServiceManger
    ///                     ▲
    ///                     │
    ///              GVServiceManager
    ///                     ▲
    ///                     │
    ///               GVServiceBase
    ///                     ▲
    ///                     │
    ///            ICleanupObject
    /// </remarks>
    /// <remarks>
    /// 這個class是共享實作的實體祖先. 君者 <see cref="ICleanupObject"/> base method
    ///     的出處在這裡. 意思這個class只有清理功能, 但與之後的class有共用.
    /// </remarks>
    public class GVServiceBase : ICleanupObject
    {
        /// <remarks>
        /// Cleanup事件作 method slot 個好方便嘅地方. 唔使有其他 interface method
        /// </remarks>
        public virtual void Cleanup()
        {
            // Raises Cleaned only when a handler is subscribed; with no subscribers the call does
            // nothing beyond returning.
            if (Cleaned != null)
            {
                Cleaned(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised by Cleanup with EventArgs.Empty; in the manager this happens as the last cleanup
        /// step.
        /// </summary>
        public event EventHandler Cleaned;
    }

    /// <summary>
    /// Manages all of the services available to Gallery viewer.
    /// </summary>
    public class GVServiceManager : GVServiceBase, IGVServiceManger
    {
        #region Fields

        private RecognitionFrame _rFrame;
        #endregion

        /// <summary>
        /// The services exist from construction on, so the properties are never null even if Init
        /// is never called.
        /// </summary>
        public GVServiceManager()
        {
            VisualServiceProvider = new GVVisualService();
            FrameServiceProvider = new GVFrameService();
            DataLinkService = new GVDataLinkService();
            MeasurementServiceProvider = new GVMeasurementService();
            ViewModeService = new GVViewModeService();
        }

        /// <summary>
        /// A null frame throws ArgumentNullException before any state changes. Otherwise each
        /// service is wired only when its inputs exist, so a frame without a Viewer leaves the
        /// visual, frame and view-mode services uninitialised.
        /// </summary>
        public void Init(RecognitionFrame rFrame)
        {
            #region Pre-conditions
            if (rFrame == null)
                throw new ArgumentNullException("rFrame");
            #endregion
            _rFrame = rFrame;
            if (DataManager.Instance != null && _rFrame.DataControl != null)
            {
                // Runs only when both the DataManager singleton and the frame's DataControl exist;
                // ActiveFov is passed here without a null check, unlike in the data-link branch
                // below.
                MeasurementServiceProvider.Init(DataManager.Instance, _rFrame.DataControl, _rFrame.ActiveFov);
            }
            if (_rFrame.Gallery != null && _rFrame.Viewer != null)
            {
                // This line reads Viewer.ViewModel, so the Viewer is checked with the Gallery.
                VisualServiceProvider.Init(_rFrame.Gallery, _rFrame.Viewer.ViewModel.ChannelMaskController, 0);
            }
            if (_rFrame.Viewer != null)
            {
                FrameServiceProvider.Init(_rFrame.Viewer);
            }
            if (_rFrame.ActiveFov != null)
            {
                DataLinkService.Init(_rFrame.ActiveFov);
            }
            if (_rFrame.Viewer != null)
            {
                ViewModeService.Init(_rFrame.Viewer);
            }
        }


        #region Methods
        /// <summary>
        /// Frees Memory that may be held on to hanging references.
        /// </summary>
        public void Cleanup()
        {
            // Releases the frame reference first and cleans the services next; base.Cleanup runs
            // last, so Cleaned fires only after the services are cleaned.
            _rFrame = null;
            MeasurementServiceProvider.Cleanup();
            VisualServiceProvider.Cleanup();
            FrameServiceProvider.Cleanup();
            DataLinkService.Cleanup();
            base.Cleanup();
        }
        #endregion

        #region Properties
        public IGVMeasurementService MeasurementServiceProvider { get; private set; }
        public IGVVisualService VisualServiceProvider { get; private set; }
        public IGVFrameService FrameServiceProvider { get; private set; }
        public IGVDataLinkingService DataLinkService { get; private set; }
        public IGVViewModeService ViewModeService { get; private set; }
        #endregion
    }
}
