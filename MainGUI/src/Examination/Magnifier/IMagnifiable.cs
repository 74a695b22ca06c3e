using System.Drawing;

namespace ValbeVio.MainGUI.Examination.Magnifier
{
    /// <summary>
    /// Implemented by a view that can supply magnified images of itself. All points and rectangles
    /// are in screen coordinates, so callers convert client points first, for example with
    /// IMagnifiedControl.PointToScreen.
    /// </summary>
    public interface IMagnifiable
    {
        /// <summary>
        /// Test whether or not a screen point is in the magnification region.
        /// </summary>
        /// <param name="screenPoint">The screen point.</param>
        /// <returns>Returns true if point is in magnification region.</returns>
        bool PointInMagnifyRegion(Point screenPoint);

        /// <summary>
        /// Returns the magnified screen region.
        /// </summary>
        /// <param name="screenRect">The screen rect.</param>
        /// <param name="actualMagnifyImageScreenRect">The resulting magnification screen region.</param>
        Bitmap GetMagnifyImage(Rectangle screenRect, ref Rectangle actualMagnifyImageScreenRect);

        /// <summary>
        /// Returns a magnified screen region.
        /// </summary>
        /// <param name="screenPoint">The screen point.</param>
        /// <param name="actualMagnifyImageScreenRect">The resulting magnification screen region.</param>
        Bitmap GetMagnifyImageUnscaled(Point screenPoint, Size imageSize, ref Rectangle actualMagnifyImageScreenRect);

        /// <summary>
        /// The Scale Factor for magnifying or demagnifying image.
        /// </summary>
        float ScaleFactor { get;}
    }
}
