/*
 * Bit flags for drawing layers, one bit each from 0x01 to 0x40; All sets all seven bits, giving
 * 0x7F.
 */
using System;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Flags]
    public enum RenderLayers
    {
        None = 0x00,
        Intensities = 0x01,
        Masks = 0x02,

        Thresholding = 0x04,
        Objects = 0x08,
        Tracks = 0x10,

        Overlays = 0x20,
        Tools = 0x40,

        All = Intensities | Masks | Thresholding  | Objects | Tracks | Overlays | Tools 
    }
}
