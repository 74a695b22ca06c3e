/*
 * Names the eight grips on a rectangle's edges and corners, plus None for no grip.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public enum RectangleGripLoc
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        Left,
        Right,
        BottomLeft,
        BottomRight,
        None
    }
}
