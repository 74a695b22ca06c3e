/*
 * Gives a minimap the content size, camera position and view size, plus a repaint request.
 */
using System.Drawing;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public interface IMiniMapContext
    {
        Size ContextExtent { get; }
        Point CameraTopLeft { get; set; }
        Size CameraViewExtent { get; }

        void Invalidate();
    }
}
