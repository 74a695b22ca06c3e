/*
 * Ways to merge colors: cutoff, normal, or one of the best-fit variants.
 */
namespace ValbeVio.MainGUI.Utility
{
    public enum ColorMergeMode
    {
        Cutoff,
        BestFit,
        Normal,
        NormalBestFit,
		SaturationBestFit
    }
}
