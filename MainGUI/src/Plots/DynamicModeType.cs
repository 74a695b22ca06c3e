/*
 * Two numeric modes: decimal or integer.
 */
using System;

namespace ValbeVio.MainGUI.Plots
{
    public enum DynamicModeType
    {
        Decimal,
        Integer
    }
}
