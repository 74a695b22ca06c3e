using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Support;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Utility;
using System.Windows;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;


namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    /// <summary>
    /// Exposes the field view as a WinForms host for WPF binding and refreshes it when the examined
    /// field changes.
    /// </summary>
    public class WholeImageVM : ViewModelBase
    {
        #region Properties
            #region View
                /// <summary>
                /// The <see cref="View" /> property's name.
                /// </summary>
                public const string ViewPropertyName = "View";

                private WindowsFormsHost _view;

                /// <summary>
                /// Sets and gets the View property.
                /// Changes to that property's value raise the PropertyChanged event. 
                /// </summary>
                public WindowsFormsHost View
                {
                    get
                    {
                        return _view;
                    }

                    set
                    {
                        // Raises PropertyChanged even when the same value is set again.
                        _view = value;
                        // Notify that the value of this property has changed
                        RaisePropertyChanged(ViewPropertyName);
                    }
                }
            #endregion

            #region VisualService
                /// <summary>
                /// Gets the <see cref="VisualService"/> of the visual mode.
                /// </summary>
                public IGVVisualService VisualService
                {
                    get;
                    private set;
                }
            #endregion

            #region DataLinkingService
                /// <summary>
                /// Gets the linking service to retrieve and link the view with viewmodel. (Dependency Injection)
                /// </summary>
                public IGVDataLinkingService DataLinkingService
                {
                    get;
                    private set;
                }
            #endregion
        #endregion

        #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="WholeImageVM"/> class.
            /// </summary>
        public WholeImageVM(IGVVisualService visualService,IGVDataLinkingService dataLinkingService)
        {
            // Both services are required; missing ones fail here rather than later in the
            // handlers.
            if(visualService == null)
            {
                throw new ArgumentNullException("visualService");
            }

            if(dataLinkingService == null)
            {
                throw new ArgumentNullException("dataLinkingService");
            }

            VisualService = visualService;
            // The view comes from the visual service once, at construction.
            View = visualService.GetFieldView();
            DataLinkingService = dataLinkingService;

            // This subscription is never removed here, so the service keeps this view model alive
            // as long as it lives.
            dataLinkingService.GVExmainedChanged += HandleGVExmainedChanged;

        }
        #endregion

        #region Methods
            /// <summary>
            /// Fits the image to screen.
            /// </summary>
            public void FitToScreen()
            {
                if (View == null)
                    return;
                // Zooming only works when the hosted child is a FieldGallery; other children are
                // left alone.
                var galleryintop = (View.Child as FieldGallery);
                if (galleryintop == null) return;
                galleryintop.ZoomFitToWindow();
            }
        #endregion

        #region EventHandlers
            /// <summary>
            /// Handles the GVExmained changed AKA change of field.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
            public void HandleGVExmainedChanged(object sender, EventArgs e)
            {
                // The event can arrive before a view exists, so a missing host or child is
                // skipped.
                if(View == null || View.Child == null)
                {
                    return;
                }
                View.Child.Refresh();
            }
        #endregion
    }
}
