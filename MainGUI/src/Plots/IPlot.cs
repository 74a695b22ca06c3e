using System;
using System.Drawing;
using DravoNia.Imaging;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Represents a plot that hosts some object and that may be assigned scales
    /// and populated with data.
    /// </summary>
    public interface IPlot : IDisposable, IFrameSynced
    {
        /// <summary>
        /// The bounds of the plot (in the container).
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Indicates whether or not the plot contains a dataset.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Scales for XY plots -- could also be used for X-Scatter plots.
        /// </summary>
        double ScaleBy { get; set; }

        /// <summary>
        /// Scale for Z dimension.
        /// </summary>
        double ZScaleBy { get; set; }

        /// <summary>
        /// Scale for map (T) dimension.
        /// </summary>
        double TimeScaleBy { get; set; }

        /// <summary>
        /// Sets whether to show time cursor.
        /// </summary>
        bool ShowTimeCursor { get; set; }

        /// <summary>
        /// Populates the plot with values to map.
        /// </summary>
        /// <param name="z">The z frame.</param>
        /// <param name="t">The t frame.</param>
        /// <param name="samples">The sample IDs.</param>
        /// <param name="groups">The groups.</param>
        /// <param name="measures">The measures.</param>
        void Populate(int z, int t, int[][] samples, object[] groups, params Measure[][] measures);

        /// <summary>
        /// Capture the plot as a bitmap.
        /// </summary>
        Bitmap CaptureImage();
    }
}
