namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Event handler used to handle Selection events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments for the event.</param>
    public delegate void SelectionEventHandler(
        object sender, 
        SelectionEventArgs e);
}
