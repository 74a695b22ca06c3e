using System;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Delegate that is used when an ellipse is modified.
    /// </summary>
    /// <param name="args">The event args.</param>
    public delegate void EllipseModifiedEventHandler(EllipseModifiedEvent args);
}
