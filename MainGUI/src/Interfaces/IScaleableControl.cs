/*
 * A control whose scale factor can be set and which can take focus, with a ScaleFactorChanged
 * event.
 */
using System;
using System.Windows;

using ValbeVio.MainGUI.Examination.Magnifier;

namespace ValbeVio.MainGUI.Interfaces
{
    public interface IScaleableControl
    {
        bool Focus();
        float ScaleFactor { get; set; }

        event EventHandler ScaleFactorChanged;
    }
}
