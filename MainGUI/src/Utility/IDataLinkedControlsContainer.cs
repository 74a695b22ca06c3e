namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Implemented by mediator container presenters.
    /// </summary>
    public interface IDataLinkedControlsContainer
    {
        /// <summary>
        /// The collection of listener controls.
        /// </summary>
        IDataLinkListener[] Listeners { get; }

        /// <summary>
        /// The collection of broadcaster controls.
        /// </summary>
        IDataLinkBroadcaster[] Broadcasters { get; }
    }
}
