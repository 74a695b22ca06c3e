/*
 * Kinds of shape transform: move, rotate, resize, or None.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public enum TransformType {
        Move,
        Rotate,
        Resize,
        None
    }
}
