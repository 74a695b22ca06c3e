using System;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Flag set of the XY, XZ and YZ slice views; All is 0x7.
    /// </summary>
    [Flags]
    public enum Viewports
    {
        None = 0x00,
        XY = 0x1,
        XZ = 0x2,
        YZ = 0x4,
        All = XY | XZ | YZ,
        Full = None // no single slice view (SVRecognition)
    }
}
