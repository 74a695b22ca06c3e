/*
 * How many items can be selected: many, one or none.
 */
using System;

namespace ValbeVio.MainGUI.Plots
{
    public enum SelectionMode
    {
        Multiple,
        Single,
        None
    }
}
