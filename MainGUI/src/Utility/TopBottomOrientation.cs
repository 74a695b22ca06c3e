/*
 * Placement choices: top, bottom, or both.
 */
namespace ValbeVio.MainGUI.Utility
{
    public enum TopBottomOrientation
    {
        Top,
        Bottom,
        Both
    }
}
