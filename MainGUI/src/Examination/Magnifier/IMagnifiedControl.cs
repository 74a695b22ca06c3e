using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ValbeVio.MainGUI.Examination.Magnifier
{
    /// <summary>
    /// Control whose mouse events drive the magnifier. The event names and PointToScreen match
    /// members of a Windows Forms Control, so a Control subclass can satisfy them without new code.
    /// </summary>
    public interface IMagnifiedControl
    {
        /// <summary>
        /// Mouse coordinates arrive as client points and must go through PointToScreen before
        /// PointInMagnifyRegion.
        /// </summary>
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseUp;
        event MouseEventHandler MouseClick;
        event MouseEventHandler MouseMove;

        /// <summary>
        /// Converting from client point to screen point.
        /// </summary>
        /// <param name="clientPoint">The client point.</param>
        /// <returns>Returns the screen point.</returns>
        Point PointToScreen(Point clientPoint);

        /// <summary>
        /// Whether the screen point is within the magnifyable region.
        /// </summary>
        /// <param name="screenPoint">The screen point.</param>
        /// <returns>Returns true if screen point is in magnify region. False otherwise.</returns>
        bool PointInMagnifyRegion(Point screenPoint);

    }
}
