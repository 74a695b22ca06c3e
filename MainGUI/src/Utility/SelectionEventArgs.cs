using System;
using System.Drawing;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A rubber band selection: the selected rectangle and the point where the mouse was released.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        public Rectangle SelectionRect { get; private set; }
        public Point EndPoint { get; private set; }

        public SelectionEventArgs(Rectangle selectionRect, Point endPoint)
        {
            SelectionRect = selectionRect;
            EndPoint = endPoint;
        }
    }
}
