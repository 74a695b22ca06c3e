/*
 * Whether an overlay is drawn inside or outside the area it marks.
 */
namespace ValbeVio.Presentation.Enums
{
    public enum DisplayOverlayPlacement
    {
        Inside,
        Outside
    }
}
