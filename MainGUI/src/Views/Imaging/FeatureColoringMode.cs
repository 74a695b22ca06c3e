/*
 * Chooses whether features are colored not at all or by their label.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public enum FeatureColoringMode
    {
        None,
        ByLabel
    }
}
