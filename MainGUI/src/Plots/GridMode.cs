/*
 * Grid layouts: a single column, a single row, or custom.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum GridMode
    {
        SingleCol,
        SingleRow,
        Custom
    }
}
