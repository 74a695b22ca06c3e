using ValbeVio.MainGUI.ContainerInterfaces;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents a delegate for handling the gating range changed event.
    /// </summary>
    /// <param name="sender">The gating rule handling the event.</param>
    /// <param name="e">Event data for the GatingChanged event.</param>
    public delegate void GatingRangeChangedEventHandler(
        object sender,
        GatingChangedEventArgs e);
}
