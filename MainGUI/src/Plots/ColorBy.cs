/*
 * Bit flags that choose plot coloring by measure, group or object, and can be combined.
 */
using System;

namespace ValbeVio.MainGUI.Plots
{
	[Flags]
    public enum ColorBy
    {
        None = 0,
        Measure = 1,
        Group = 2,
        Object = 4
    }
}
