using System.Drawing;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A control that shows a world (image) plane at a scale: its Z and T slice, the scale, and the
    /// mapping between its pixels and world coordinates.
    /// </summary>
    public interface IRenderer
    {
        int Z { get; }
        int T { get; }
        float ScaleFactor { get; }

        PointF MapToWorld(Point pixel);
        RectangleF MapToWorld(Rectangle pixels);

        /// <summary>
        /// Invalidates the pixels that show the world area.
        /// </summary>
        void InvalidateWorld(RectangleF area);
    }
}
