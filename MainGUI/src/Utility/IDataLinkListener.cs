/*
 * The handlers' delegate types match IDataLinkBroadcaster's three events, so each can be
 * subscribed to its event directly; the flag switches listening.
 */
namespace ValbeVio.MainGUI.Utility
{
    public interface IDataLinkListener
    {
        bool DataLinkListeningEnabled { get; set; }

        DataLinkEventHandler2 DataSelectionChangedHandler { get; }

        DataLinkEventHandler DataUpdatedHandler { get; }

        DataLinkEventHandler DataRemovedHandler { get; }
    }
}
