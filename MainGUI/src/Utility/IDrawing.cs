using System;
using System.Windows.Forms;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Interface for controller-driven drawings.
    /// </summary>
    public interface IDrawing : IDisposable
    {
        #region Events.
        /// <summary>
        /// Event raised when the drawing is disposed.
        /// </summary>
        event EventHandler Disposed;
        #endregion Events.

        #region Properties.
        /// <summary>
        /// Determines whether the drawing has been disposed -- can be used to verify state
        /// periodically on a background thread.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Whether or not the drawing is visible. Used to efficiently turn off rendering.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// The opacity of the drawing (0.0f is transparent (not drawn) and 1.0f solid).
        /// </summary>
        float Opacity { get; set; }
        
        /// <summary>
        /// The drawing controller.
        /// </summary>
        IController Controller { get; set; }

        /// <summary>
        /// The tag of the drawing.
        /// </summary>
        object Tag { get; set; }
        #endregion Properties.

        #region Methods.
        /// <summary>
        /// Draws the actual contents of the drawing.
        /// </summary>
        /// <param name="g">The graphics context.</param>
        /// <param name="clip">The clip rectangle.</param>
        /// <param name="z">The z frame.</param>
        /// <param name="t">The t frame.</param>
        /// <param name="scale">The scale.</param>
        bool Draw(Graphics g, RectangleF clip, int z, int t, float scale);

        /// <summary>
        /// Determines whether or not an IDrawing is picked on a down-click.
        /// </summary>
        /// <param name="pt">A screen point.</param>
        /// <param name="z">Z frame.</param>
        /// <param name="t">T frame.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="minTarget">The minimum target in pixels.</param>
        /// <returns>True if drawing is hit. False otherwise.</returns>
        bool HitTest(PointF pt, int z, int t, float scale, float minTarget);

        /// <summary>
        /// Retrieves the bounding rect of the IDrawing.
        /// </summary>
        /// <param name="z">Z Frame.</param>
        /// <param name="t">T Frame.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>A region.</returns>
        Region GetRegion(int z, int t, float scale);

        /// <summary>
        /// Returns the bounding rect of the drawing.
        /// </summary>
        /// <param name="z">Z frame.</param>
        /// <param name="t">T frame.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>The bounding rect of the IDrawing.</returns>
        RectangleF GetBounds(int z, int t, float scale);

        /// <summary>
        /// Sets the flag to say the underlying form has been replaced. UpdateDrawings then reinstantiates this model.
        /// </summary>
        void Resurrect();

        /// <summary>
        /// Invoke prior to updating several attributes in this class.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Invoke after calling BeginUpdate to update several attributes and invalidate the drawing all at once.
        /// </summary>
        /// <param name="update">The update boolean.</param>
        void EndUpdate(bool update);
        #endregion Methods
    }
}
