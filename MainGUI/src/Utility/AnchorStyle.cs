/*
 * Anchor marker shapes, from none to diamond, with explicit values 0 to 3.
 */
namespace ValbeVio.MainGUI.Utility
{
    public enum AnchorStyle
    {
        None = 0,
        Square = 1,
        Circle = 2,
        Diamond = 3
    }
}
