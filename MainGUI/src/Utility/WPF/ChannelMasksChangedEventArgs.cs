/*
 * Describes a change to channels and masks: the old items with their indexes, and the new items.
 * Every argument is optional, and nulls become empty arrays so handlers can read all six
 * properties without null checks. The item sequences are copied into new arrays with ToArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection.Emit;

namespace ValbeVio.MainGUI.Utility.WPF {
    using ValbeVio.Presentation.ViewModels;

    public class ChannelMasksChangedEventArgs : EventArgs {
        public ChannelDataItem[] OldChannels { get; private set; }
        public int[] OldChannelIndexes { get; private set; }
        public ChannelDataItem[] NewChannels { get; private set; }
        public MaskDataItem[] OldMasks { get; private set; }
        public int[] OldMaskIndexes { get; private set; }
        public MaskDataItem[] NewMasks { get; private set; }

        public ChannelMasksChangedEventArgs(IEnumerable<ChannelDataItem> oldChannels = null, int[] oldChannelIndexes = null,
                                            IEnumerable<ChannelDataItem> newChannels = null,
                                            IEnumerable<MaskDataItem> oldMasks = null, int[] oldMaskIndexes = null, IEnumerable<MaskDataItem> newMasks = null) {
            //the event expects no nulls
            oldChannels = oldChannels ?? new ChannelDataItem[0];
            oldChannels = oldChannels ?? new ChannelDataItem[0];
            newChannels = newChannels ?? new ChannelDataItem[0];

            oldMasks = oldMasks ?? new MaskDataItem[0];
            newMasks = newMasks ?? new MaskDataItem[0];

            OldChannels = oldChannels.ToArray();
            // The index arrays are kept as the same instances that were passed in, unlike the item
            // sequences, which are copied.
            OldChannelIndexes = oldChannelIndexes ?? new int[0];
            NewChannels = newChannels.ToArray();

            OldMasks = oldMasks.ToArray();
            OldMaskIndexes = oldMaskIndexes ?? new int[0];
            NewMasks = newMasks.ToArray();
        }
    }
}
