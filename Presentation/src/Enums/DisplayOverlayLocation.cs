/*
 * Six overlay anchor positions, three along the top and three along the bottom.
 */
namespace ValbeVio.Presentation.Enums
{
    public enum DisplayOverlayLocation
    {
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight,
    };
}
