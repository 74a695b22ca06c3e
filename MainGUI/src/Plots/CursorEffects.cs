/*
 * Per-axis cursor flags for marking, zooming and selecting; each combined name sets both axes, for
 * example Zoom is 0x4 | 0x8 = 0xC.
 */
using System;

namespace ValbeVio.MainGUI.Plots
{
    [Flags]
    public enum CursorEffects
    {
        None = 0x0,
        MarkX = 0x1,
        MarkY = 0x2,
        Mark = MarkX | MarkY,
        ZoomX = 0x4,
        ZoomY = 0x8,
        Zoom = ZoomX | ZoomY,
        SelectX = 0x10,
        SelectY = 0x20,
        Select = SelectX | SelectY
    }
}
