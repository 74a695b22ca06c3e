/*
 * Two shapes for the magnifying cursor: square or circle.
 */
namespace ValbeVio.MainGUI.Examination.Magnifier
{
    public enum MagnifyingCursorType
    {
        Square, 
        Circle,
    }
}
