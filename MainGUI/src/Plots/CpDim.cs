/*
 * Names the three plot axes: X, Y and Z.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum CpDim
    {
        X,
        Y,
        Z
    }
}
