using ValbeVio.MainGUI.ContainerInterfaces;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Interface ensuring objects broadcast selection changes medium agnostically.
    /// </summary>
    public interface IDataLinkBroadcaster
    {
        /// <summary>
        /// Determines whether or not the container broadcasts.
        /// </summary>
        bool DataLinkBroadcastingEnabled { get; set; }

        /// <summary>
        /// Fired when the selection is about to change.
        /// </summary>
        event DataLinkEventHandler2 DataSelectionChanged;

        /// <summary>
        /// Event fired when data is updated.
        /// </summary>
        event DataLinkEventHandler DataUpdated;

        /// <summary>
        /// Event fired when data is removed.
        /// </summary>
        event DataLinkEventHandler DataRemoved;

        /// <summary>
        /// The current listing of sample Ids.
        /// </summary>
        int[] Samples { get; }

        /// <summary>
        /// The currently selected set of sample Ids.
        /// </summary>
        int[] SelectedSamples { get; }
    }
}
