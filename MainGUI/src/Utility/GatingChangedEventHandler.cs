namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Used when an bound to a GatingChanged event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Sender arguments for the GatingChanged event.</param>
    public delegate void GatingChangedEventHandler(
        object sender, 
        GatingChangedEventArgs e);
}
