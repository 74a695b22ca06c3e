/*
 * Settings a magnifiable control exposes: scale factor, cursor shape and magnifier size, all
 * settable.
 */
using System.Windows;

using ValbeVio.MainGUI.Examination.Magnifier;

namespace ValbeVio.MainGUI.Interfaces
{
    public interface IMagnifyableControl
    {
        float ScaleFactor { get; set; }
        MagnifyingCursorType MagType { get; set; }
        MagnifierSize MagSize { get; set; }
    }
}
