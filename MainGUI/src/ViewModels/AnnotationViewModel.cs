using DravoNia.Modeling;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using SVCell;
using System.Linq.Expressions;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Controls;
using DravoNia.Imaging.Measurements.Intensity;
using DravoNia.Imaging.Displayers;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Used to Create IAnnotationViewModels.
    /// </summary>
    /// <param name="region">The annotation that we are trying to convert to an IAnnotationViewModel.</param>
    /// <returns>A new IAnnotationViewModel.</returns>
    public delegate IAnnotationViewModel CreateAnnotationViewModel(IAnnotationRegion region);
}
