using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DravoNia.Recipe;
using System.Windows.Input;
using DravoNia.Utility;
using System.Windows;
using DravoNia.Modeling;
using DravoNia.UI.WPF;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using Cursor = System.Windows.Input.Cursor;
using Point = System.Drawing.Point;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// How to fill an image in relation to its enclosing PropertiesScreen view.
    /// </summary>
    public enum ZoomFill
    {
        /// <summary>
        /// Use the value in ZoomLevel to determine the zoom factor of the image.
        /// </summary>
        Custom,

        /// <summary>
        /// Fit the image entirely into the visible screen area (constraint).
        /// </summary>
        FitToScreen,

        /// <summary>
        /// Fit the image to the height or width of the screen based upon the greatest constraint (constraint).
        /// </summary>
        BestFit,

        /// <summary>
        /// Don't adjust the zoom at all such that 1 image scaled pixel = 1 screen pixel.
        /// </summary>
        OneToOne
    }
}
