using System.ComponentModel;
using DravoNia.Modeling;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using System.Drawing;
using SVCell;
using System.Linq.Expressions;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Controls;
using DravoNia.Imaging.Measurements.Intensity;
using DravoNia.Imaging.Displayers;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Interfaces
{
    /// <summary>
    /// This interface represents an annotation tied to a known UI element.
    /// </summary>
    public interface IAnnotationViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Determines if the annotation string will be visible.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Determines if the annotation is in editing state.
        /// </summary>
        bool IsEditing { get; set; }

        /// <summary>
        /// Retrieves the edited annotation text.
        /// </summary>
        string AnnotationText { get; }

        /// <summary>
        /// Determines spatial resolution of underlying pixels.
        /// </summary>
        FourRes PixelResolution { get; set; }

        /// <summary>
        /// Gets the measurement unit.
        /// </summary>
        string MeasurementUnit { get; }

        /// <summary>
        /// Gets or sets the display unit.
        /// </summary>
        DistanceDisplayUnit DisplayUnit { get; set; }

        /// <summary>
        /// Retrieves the scale used to scale resolution.
        /// </summary>
        double DisplayScale { get; set; }

        /// <summary>
        /// Retrieves the time frame the annotation was drawn on.
        /// </summary>
        int TFrame { get; set; }

        /// <summary>
        /// Retrieves the depth frame the annotation was drawn on.
        /// </summary>
        int ZFrame { get; set; }

        /// <summary>
        /// Retrieves the locale frame the annotation was drawn on.
        /// </summary>
        int Locale { get; set; }

        /// <summary>
        /// Retrieves the bounding box.
        /// </summary>
        RectangleF BoundingBox { get; }

        /// <summary>
        /// Retrieves the approximate center of the annotation.
        /// </summary>
        PointF Center { get; }

        /// <summary>
        /// The annotation region this view model wraps and draws.
        /// </summary>
        IAnnotationRegion Annotation { get; set; }

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Draw annotation in the graphics context clipped to the rect specified.
        /// </summary>
        /// <param name="g">The graphics context.</param>
        /// <param name="clip">The clip rectangle.</param>
        /// <param name="z">Z frame.</param>
        /// <param name="t">T frame.</param>
        /// <param name="locale">Locale frame.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Returns true when successfully drawn. False otherwise.</returns>
        bool Draw(Graphics g, RectangleF clip, int z, int t, int locale, float scale);

        /// <summary>
        /// Determines whether or not the annotation occurs in a time slice.
        /// </summary>
        /// <param name="timeFrame">The time frame.</param>
        /// <param name="depth">The depth frame.</param>
        /// <param name="locale">The locale frame.</param>
        /// <returns>True if time frame is visible. False otherwise.</returns>
        bool IsInFrame(int timeFrame, int depth, int locale);

        /// <summary>
        /// Sets the time for the annotation.
        /// </summary>
        /// <param name="timeFrame">The time frame.</param>
        /// <param name="depth">The depth frame.</param>
        /// <param name="locale">The locale frame.</param>
        void SetFrame(int timeFrame, int depth, int locale);

        #endregion Methods
    }
}
