/*
 * Holds the channel behaviors, channel names and mask behaviors for a compact viewing frame, and
 * lets the owner tell listeners to reload them through RefreshEvent.
 */
using System;
using System.Collections.Generic;
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels
{
    public class CompactViewingFrameViewModel : ViewModelBase
    {
        /// <summary>
        /// Takes an index and returns, through the out parameter, a map from string keys to
        /// delegates.
        /// </summary>
        public delegate void MaskGroupLoad(Int32 i, out Dictionary<String, Delegate> behavior);

        #region Properties

        public List<Delegate>               ChannelBehavior                { get; set; }
        public List<String>                 ChannelNames                   { get; set; }
        public List<Delegate>               MaskBehavior                   { get; set; }

        #endregion

        #region "Handles the refresh of controls if incoming otherChan and new behavior have changed"
        public event EventHandler RefreshEvent;
        #endregion

        /// <summary>
        /// Stores the caller's list references, so later edits to those lists show through these
        /// properties.
        /// </summary>
        public CompactViewingFrameViewModel(List<Delegate> chanBehavior,
                                            List<String> chanNames,
                                            List<Delegate> maskBehavior)
        {
            ChannelBehavior      = chanBehavior;
            ChannelNames         = chanNames;
            MaskBehavior         = maskBehavior;
        }

        /// <summary>
        /// Replacing or editing the lists raises no property notification; call this afterwards so
        /// listeners reload. The event args are null.
        /// </summary>
        public void NotifyChange()
        {
            if (this.RefreshEvent != null)
            {
                this.RefreshEvent(this, null);
            }
        }
    }
}
