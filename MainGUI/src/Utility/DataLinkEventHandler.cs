using ValbeVio.MainGUI.ContainerInterfaces;


namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Used to handle DataLink events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments for the event.</param>
    public delegate void DataLinkEventHandler(
        object sender, 
        DataLinkEventArgs e);

	/// <summary>
	/// Used to handle DataLink events.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">Event arguments for the event.</param>
	public delegate void DataLinkEventHandler2(
		object sender,
		DataLinkEventArgs2 e);
}
