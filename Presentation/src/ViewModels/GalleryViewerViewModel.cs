/*
 * Holds a Windows Forms control as FViewer for the gallery viewer; the parameterless constructor
 * leaves FViewer null until it is set through the property.
 */
using ValbeVio.Presentation.Events;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Imaging.Interfaces;
using DravoNia.Recipe;
using DravoNia.Utility;
using System.Windows.Forms;

namespace ValbeVio.Presentation.ViewModels
{
    public class GalleryViewerViewModel
    {
        public Control FViewer { get; set; }

        #region constructors

        public GalleryViewerViewModel()
        {
        }

        public GalleryViewerViewModel(Control viewer)
        {
            FViewer = viewer;
        }

        #endregion constructors

    }
}
