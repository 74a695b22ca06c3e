/*
 * Each AutoEq option is its own bit, so any mix, such as IncludeMax | PerChannel (5), fits in one
 * value.
 */
using System;
namespace ValbeVio.MainGUI.Views.Imaging
{
    [Flags]
    public enum AutoEq
    {
        None = 0x00,
        IncludeMax = 0x01,
        IncludeMin = 0x02,
        PerChannel = 0x04,
        Rounded = 0x08
    };
}
