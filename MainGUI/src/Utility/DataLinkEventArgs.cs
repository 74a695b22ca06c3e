using System;
using System.Collections.Generic;
using System.Linq;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Data link event: the sample IDs of the data concerned (none when the event names no data).
    /// </summary>
    public class DataLinkEventArgs : EventArgs
    {
        public IList<int> DataIDs { get; private set; }

        public DataLinkEventArgs()
            : this(new int[0])
        {
        }

        public DataLinkEventArgs(IList<int> dataIDs)
        {
            DataIDs = dataIDs;
        }

        public int[] GetIdArray()
        {
            return DataIDs == null ? new int[0] : DataIDs.ToArray();
        }
    }

    /// <summary>
    /// Data link selection change: the sample IDs added to and removed from the selection.
    /// </summary>
    public class DataLinkEventArgs2 : EventArgs
    {
        public IList<int> AddedDataIDs { get; private set; }
        public IList<int> RemovedDataIDs { get; private set; }

        public DataLinkEventArgs2(IList<int> addedDataIDs, IList<int> removedDataIDs)
        {
            AddedDataIDs = addedDataIDs;
            RemovedDataIDs = removedDataIDs;
        }

        public int[] GetAddedIdArray()
        {
            return AddedDataIDs == null ? new int[0] : AddedDataIDs.ToArray();
        }

        public int[] GetRemovedIdArray()
        {
            return RemovedDataIDs == null ? new int[0] : RemovedDataIDs.ToArray();
        }
    }
}
