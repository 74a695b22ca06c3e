using System;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Which ends of an axis a rule applies to (Plot names them Min/Max, DundasUtil Minimum/Maximum).
    /// </summary>
    [Flags]
    public enum Ends
    {
        None = 0,
        Minimum = 1,
        Maximum = 2,
        Min = Minimum,
        Max = Maximum
    }
}
