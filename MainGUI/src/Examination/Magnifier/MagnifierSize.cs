/*
 * Four magnifier sizes, in order from Small to Huge.
 */
namespace ValbeVio.MainGUI.Examination.Magnifier
{
    public enum MagnifierSize
    {
        Small,
        Medium,
        Big,
        Huge,
    }
}
