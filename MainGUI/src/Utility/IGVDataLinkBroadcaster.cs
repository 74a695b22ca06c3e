/*
 * Adds gallery-mode broadcasting to IDataLinkBroadcaster: a switch, lists of selected and all
 * sample IDs, a nullable examined sample, and events for removal, sorting, selection and examined
 * changes.
 */
using System;
using System.Collections.Generic;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Utility
{
    public interface IGVDataLinkBroadcaster : IDataLinkBroadcaster
    {
        bool GVModeBroadcastingEnabled { get; set; }

        IList<int> GVSelectedSamples { get; }
        IList<int> GVSampleIDs { get; }

        int? GVExmainedSample { get; }

        event DataLinkEventHandler GVDataRemoved;
        event EventHandler GVDataSorted;

        event DataLinkEventHandler GVSelectionChanged;
        event DataLinkEventHandler GVExmainedChanged;
    }
}
