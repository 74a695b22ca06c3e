/*
 * Whether to show all items or only the selected ones.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum MedusaViewModel
    {
        All,
        Selected
    }
}
