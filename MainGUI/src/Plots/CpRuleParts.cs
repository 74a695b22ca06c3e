/*
 * Flags for the parts of a rule; All is 15, with all four bits set.
 */
using System;

namespace ValbeVio.MainGUI.Plots
{
    [Flags]
    public enum CpRuleParts
    {
        None = 0,
        Segment = 1,
        Marks = 2,
        Labels = 4,
        Crossings = 8,
        All = 15
    }
}
