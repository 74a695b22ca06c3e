/*
 * Chooses which frames of a sequence show the overlay, from none to all.
 */
namespace ValbeVio.Presentation.Enums
{
    public enum DisplayOverlayFrames
    {
        None,
        All,
        First,
        Last,
        FirstAndLast,
    }
}
