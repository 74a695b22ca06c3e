/*
 * Macro or batch mode; the names are lowercase, as ToString returns them.
 */
namespace ValbeVio.MainGUI.Utility
{
    public enum ImageJMode
    {
        macro,
        batch
    }
}
