/*
 * Selects how objects are colored: not at all, ByFov or BySubset.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public enum ObjectColoringMode
    {
        None,
        ByFov,
        BySubset
    }
}
