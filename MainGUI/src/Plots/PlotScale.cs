/*
 * Axis scale: linear, or logarithm to base e, 2 or 10.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum PlotScale
    {
        Linear,
        LogE,
        Log2,
        Log10
    }
}
