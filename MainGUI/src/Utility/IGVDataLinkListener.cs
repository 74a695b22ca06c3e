/*
 * Gallery-mode counterpart of IDataLinkListener, whose handler types match the
 * IGVDataLinkBroadcaster events GVDataRemoved, GVSelectionChanged, GVExmainedChanged and
 * GVDataSorted.
 */
using System;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Utility
{
    public interface IGVDataLinkListener : IDataLinkListener
    {
        bool GVModeLinkListeningEnabled { get; set; }

        DataLinkEventHandler GVDataRemovedHandler { get; }
        DataLinkEventHandler GVSelectionChangedHandler { get; }
        DataLinkEventHandler GVExmainedChangedHandler { get; }
        EventHandler GVDataSortedHandler { get; }
	}
}
