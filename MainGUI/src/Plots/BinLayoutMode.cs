/*
 * Chosen through IHistogramPlot.BinMode: bins laid out dynamically or statically.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum BinLayoutMode
    {
        Dynamic,
        Static
    }
}
