/*
 * Flags selecting the Hud elements to show; All combines Minimap, Metadata and Scale into 7.
 */
using System;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Flags]
    public enum HudElements : int
    {
        None     = 0x0,
        Minimap  = 0x1,
        Metadata = 0x2,
        Scale    = 0x4,
        All      = Minimap | Metadata | Scale,
    }
}
