/*
 * Orientation of a range bar: horizontal or vertical.
 */
namespace ValbeVio.MainGUI.Utility
{
    public enum RangeBarOrientation
    {
        Horizontal,
        Vertical
    }
}
