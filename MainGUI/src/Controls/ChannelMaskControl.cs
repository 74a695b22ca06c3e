using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Holds a Channel Tab and a collection of Mask Tabs for each
    /// Channel
    /// </summary>
    public partial class ChannelMaskControl : UserControl
    {
        /// <summary>
        /// Maps a channel Tab to a collection of Mask TabItems
        /// </summary>
        Dictionary<TabItem, List<TabItem>> maskTabMap;
        //index of the previously selected channel
        private int previousChannelIndex = -1;
        //index of the previously selected mask
        private int previousMaskIndex = -1;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ChannelMaskControl()
        {
            InitializeComponent();
            maskTabMap = new Dictionary<TabItem, List<TabItem>>();
            //initialize a default Channel tab
            addChannelToolStripMenuItem1_Click(null, null);
        }

        /// <summary>
        /// Gets the Mask Tabs associated with the currently selected chan tab
        /// </summary>
        private List<TabItem> ChannelMaskTabs
        {
            get
            {
                // This throws if no channel tab is selected or the selected tab has no map entry.
                // Callers depend on a channel being selected.
                return maskTabMap[chanTabStrip.SelectedTab];
            }
        }

        /// <summary>
        /// Gets or sets the action that will be
        /// invoked when a new channel gets selected
        /// </summary>
        public ChannelMaskEvent SelectedChannelChanged { get; set; }

        /// <summary>
        /// Gets or sets the action that will be
        /// invoked when a new mask gets selected
        /// </summary>
        public ChannelMaskEvent SelectedMaskChanged { get; set; }

        /// <summary>
        /// gets or sets the action that will be invoked after a new channel tab is added
        /// </summary>
        public ChannelMaskEvent ChannelAdded { get; set; }

        /// <summary>
        /// gets or sets the action that will be invoked after a new channel tab is deleted
        /// </summary>
        public ChannelMaskEvent ChannelDeleted { get; set; }

        /// <summary>
        /// gets or sets the action that will be invoked after a new mask tab is added
        /// </summary>
        public ChannelMaskEvent MaskAdded { get; set; }

        /// <summary>
        /// gets or sets the action that will be invoked after a new mask tab is deleted
        /// </summary>
        public ChannelMaskEvent MaskDeleted { get; set; }

        /// <summary>
        /// The event handler for renaming a channel tab
        /// </summary>
        public ChannelMaskEvent ChannelRenamed { get; set; }

        /// <summary>
        /// the event handler for renaming a mask tab
        /// </summary>
        public ChannelMaskEvent MaskRenamed { get; set; }

        /// <summary>
        /// The index of the currently selected mask
        /// </summary>
        public int SelectedMaskIndex
        {
            get
            {
                return maskTabStrip.SelectedTabIndex;
            }
        }

        /// <summary>
        /// Gets the index of the currently selected channel
        /// </summary>
        public int SelectedChannelIndex
        {
            get
            {
                return chanTabStrip.SelectedChanTabIndex;
            }
        }

        /// <summary>
        /// Gets the number of mask tabs associated with the selected channel
        /// </summary>
        public int MaskTabCount
        {
            get
            {
                return maskTabStrip.Tabs.Count;
            }
        }

        /// <summary>
        /// gets the total number of channels
        /// </summary>
        public int ChannelTabCount
        {
            get
            {
                return chanTabStrip.Tabs.Count;
            }
        }

        /// <summary>
        /// Creates and inserts a new channel tab into position insertIndex
        /// </summary>
        /// <param name="insertIndex">position to insert the channel tab</param>
        /// <returns></returns>
        private TabItem insertChanTab(int insertIndex)
        {
            TabItem item = new TabItem();
            // The name comes from the count before insertion, so with 3 channels the new tab is
            // named "Channel 4".
            item.Text = "Channel " + (ChannelTabCount + 1).ToString();
            // The map entry has to exist before the tab becomes selected, because the selection
            // handlers read ChannelMaskTabs for whichever tab is selected.
            maskTabMap.Add(item, new List<TabItem>());
            chanTabStrip.Tabs.Insert(insertIndex, item);

            if (ChannelAdded != null)
            {
                ChannelMaskEventArg args =
                    getChannelMaskEventArgs(ChannelMaskEventArg.ChannelEventType.Added);

                // The tab is not selected yet when ChannelAdded fires, so the current index would
                // still point at the old selection. It is overwritten with the position of the new
                // tab.
                args.CurrentChannelIndex = insertIndex;
                ChannelAdded(this, args);
            }
            // Selecting the new tab fires SelectedTabChanged, which calls replaceMaskTabs and
            // looks the tab up in maskTabMap. The map entry is added before this point so that
            // lookup finds an empty mask list for the new channel.
            chanTabStrip.SelectedTab = item;
            chanTabStrip.Invalidate();
            return item;
        }

        /// <summary>
        /// Deletes the channel tab at position deleteIndex,
        /// and all associated mask tabs
        /// </summary>
        /// <param name="deleteIndex">The chan tab to delete</param>
        private void deleteChanTab(int deleteIndex)
        {
            // ChannelDeleted is raised after removal, so the indices in its args reflect the strip
            // without the deleted tab.
            chanTabStrip.Tabs.RemoveAt(deleteIndex);
            if (ChannelDeleted != null)
            {
                ChannelDeleted(this, getChannelMaskEventArgs(ChannelMaskEventArg.ChannelEventType.Deleted));
            }
            chanTabStrip.Invalidate();
        }

        /// <summary>
        /// Inserts a mask tab into the specified location
        /// </summary>
        /// <param name="insertIndex">The position to insert the mask tab</param>
        /// <returns></returns>
        private TabItem insertMaskTab(int insertIndex)
        {
            TabItem item = new TabItem();
            // The name is based on the current mask count, so with 2 masks the new tab is named
            // "Mask 3".
            item.Text = "Mask " + (MaskTabCount + 1).ToString();

            // The per-channel list and the visible strip must stay parallel, index for index. Both
            // are inserted at the same position, and the list is updated first so any selection
            // handler triggered by the strip insert already sees the new item.
            ChannelMaskTabs.Insert(insertIndex, item);
            maskTabStrip.Tabs.Insert(insertIndex, item);

            if (MaskAdded != null)
            {
                ChannelMaskEventArg args =
                getChannelMaskEventArgs(ChannelMaskEventArg.ChannelEventType.Added);

                // As with channels, the new mask is selected only after MaskAdded fires, so the
                // current mask index is set to the insert position here.
                args.CurrentMaskIndex = insertIndex;
                MaskAdded(this, args);
            }
            maskTabStrip.SelectedTab = item;
            maskTabStrip.Invalidate();
            return item;
        }

        /// <summary>
        /// Deletes a mask tab from the specified location (if it exists)
        /// </summary>
        /// <param name="deleteIndex">The index of the mask tab to delete</param>
        private void deleteMaskTab(int deleteIndex)
        {
            // The strip and the selected channel's list are removed at the same index to keep them
            // parallel. The event args are built after both removals, so they describe the state
            // after deletion.
            maskTabStrip.Tabs.RemoveAt(deleteIndex);
            ChannelMaskTabs.RemoveAt(deleteIndex);
            if (MaskDeleted != null)
            {
                MaskDeleted(this, getChannelMaskEventArgs(ChannelMaskEventArg.ChannelEventType.Deleted));
            }
            maskTabStrip.Invalidate();
        }

        /// <summary>
        /// replaces the build Mask tabs with those meant for the currently
        /// selected channel
        /// </summary>
        private void replaceMaskTabs()
        {
            // Layout is suspended while all mask tabs are swapped, so the strip is not laid out
            // again for every single Add.
            maskTabStrip.SuspendLayout();

            // Only the visible strip is cleared. The TabItem objects stay in the channel's list in
            // maskTabMap, so each channel keeps its own masks and their names when the user
            // switches channels.
            maskTabStrip.Tabs.Clear();
            foreach (var item in ChannelMaskTabs)
            {
                maskTabStrip.Tabs.Add(item);
            }

            maskTabStrip.Invalidate();
            maskTabStrip.ResumeLayout();
        }

        /// <summary>
        /// Creates a mask and channel event arg for channel/mask selection changed, mask/channel added,
        /// and mask/channel deleted
        /// </summary>
        /// <param name="eventReason">The reason to the event</param>
        /// <returns></returns>
        private ChannelMaskEventArg getChannelMaskEventArgs(ChannelMaskEventArg.ChannelEventType eventReason)
        {
            // previousChannelIndex and previousMaskIndex are fields updated by the Changing
            // handlers, so they hold the values from the most recent selection change, whatever
            // the event reason.
            return new ChannelMaskEventArg(previousChannelIndex, chanTabStrip.SelectedChanTabIndex, previousMaskIndex,
                        maskTabStrip.SelectedTabIndex, eventReason);
        }

        private void addChannelToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Adding appends after the last channel. The index equals the count, so Insert places
            // the tab at the end.
            insertChanTab(ChannelTabCount);
        }

        private void insertChannelToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Inserting at the selected index puts the new channel in front of the selected one.
            // With channels 0..2 and 1 selected, the new tab takes index 1 and the old one moves
            // to 2.
            insertChanTab(SelectedChannelIndex);
        }

        private void deleteChannelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            deleteChanTab(SelectedChannelIndex);
        }

        private void chanTabStrip_TabItemRightClick(object sender, MouseEventArgs e)
        {
            // The clicked tab is selected first, so the insert and delete menu items act on the
            // tab under the cursor and not on the one that was selected before.
            chanTabStrip.SelectedTab = sender as TabItem;
            // e.X and e.Y are in strip coordinates, so they are converted to screen coordinates
            // before showing the menu.
            chanTabsMenu.Show(chanTabStrip.PointToScreen(new Point(e.X, e.Y)));
        }

        private void chanTabStrip_TabStripRightClick(object sender, MouseEventArgs e)
        {
            // A click on the empty strip area offers only Add, which appends at the end and does
            // not depend on a selected tab.
            chanTabStripMenu.Show(chanTabStrip.PointToScreen(new Point(e.X, e.Y)));
        }

        private void addMaskToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The index equals the mask count, so the new mask is appended at the end.
            insertMaskTab(MaskTabCount);
        }

        private void insertMaskToolStripMenuItem_Click(object sender, EventArgs e)
        {
            insertMaskTab(SelectedMaskIndex);
        }

        private void deleteMaskToolStripMenuItem_Click(object sender, EventArgs e)
        {
            deleteMaskTab(SelectedMaskIndex);
        }

        private void maskTabStrip_TabItemRightClick(object sender, MouseEventArgs e)
        {
            maskTabStrip.SelectedTab = sender as TabItem;
            maskTabsMenu.Show(maskTabStrip.PointToScreen(new Point(e.X, e.Y)));
        }

        private void maskTabStrip_TabStripRightClick(object sender, MouseEventArgs e)
        {
            maskTabStripMenu.Show(maskTabStrip.PointToScreen(new Point(e.X, e.Y)));
        }

        private void chanTabsMenu_Opening(object sender, CancelEventArgs e)
        {
            // The constructor always creates one channel, and delete is only enabled when more
            // than one exists. This keeps at least one channel, so ChannelMaskTabs always has a
            // selected tab to look up.
            deleteChannelToolStripMenuItem.Enabled = ChannelTabCount > 1;
        }

        private void chanTabStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // The mask strip is rebuilt before listeners are told, so the mask index in the args
            // belongs to the newly selected channel.
            replaceMaskTabs();
            // A mask index from the previous channel means nothing for the new one, so the
            // previous mask index is reset to -1.
            previousMaskIndex = -1;
            if (SelectedChannelChanged != null)
            {
                SelectedChannelChanged(sender, getChannelMaskEventArgs(
                    ChannelMaskEventArg.ChannelEventType.SelectionChanged));
            }
    }

        private void maskTabStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            if (SelectedMaskChanged != null)
            {
                SelectedMaskChanged(sender, getChannelMaskEventArgs(
                    ChannelMaskEventArg.ChannelEventType.SelectionChanged));
            }
}

        private void maskTabStrip_SelectedTabChanging(object sender, TabStripTabChangingEventArgs e)
        {
            // The index of the outgoing tab is recorded before the change, because by the time
            // SelectedTabChanged fires it is no longer the selected tab.
            previousMaskIndex = maskTabStrip.Tabs.IndexOf(e.OldTab);


        }

        private void chanTabStrip_SelectedTabChanging(object sender, TabStripTabChangingEventArgs e)
        {
            // The outgoing channel index is captured here, so the SelectedChannelChanged args can
            // report it as the previous channel.
            previousChannelIndex = chanTabStrip.IndexOfChan(e.OldTab);
        }

        /// <summary>
        /// if renaming is allowed, this function will be called after the name has been renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chanTabStrip_TabItemRenamed(object sender, EventArgs e)
        {
            if (ChannelRenamed != null)
            {
                ChannelMaskEventArg args = getChannelMaskEventArgs(
                    ChannelMaskEventArg.ChannelEventType.Rename);
                // The name is read from the selected tab, so this relies on the renamed tab being
                // the selected one.
                args.Name = chanTabStrip.SelectedTab.Text;
                ChannelRenamed(this, args);
            }
        }

        /// <summary>
        /// if renaming is allowed, this function will be called after the mask has been renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void maskTabStrip_TabItemRenamed(object sender, EventArgs e)
        {
            if (MaskRenamed != null)
            {
                ChannelMaskEventArg args = getChannelMaskEventArgs(
                    ChannelMaskEventArg.ChannelEventType.Rename);
                // The name is taken from the selected mask tab, in the same way as for channels.
                args.Name = maskTabStrip.SelectedTab.Text;
                MaskRenamed(this, args);
            }
        }

        /// <summary>
        /// Holds information about a channel mask event.
        /// Held information:
        /// 1. Previously selected mask index
        /// 2. Currently selected mask index
        /// 3. Previously selected channel index
        /// 4. Currently selected channel index
        /// 5. The event reason (selected, added, deleted)
        /// </summary>
        public class ChannelMaskEventArg : EventArgs
        {
            public enum ChannelEventType
            {
                /// <summary>
                /// The event reason tells listeners which of the shared events caused the
                /// notification.
                /// </summary>
                Deleted, Added, SelectionChanged,
                Rename
            };

            /// <summary>
            /// The previously selected mask index
            /// </summary>
            private int previousMaskIndex = -1;

            /// <summary>
            /// The currently selected mask index
            /// </summary>
            private int currentMaskIndex = -1;

            /// <summary>
            /// The previously selected channel index
            /// </summary>
            private int previousChannelIndex = -1;

            /// <summary>
            /// the currently selected channel index
            /// </summary>
            private int currentChannelIndex = -1;

            /// <summary>
            /// The reason to the event
            /// </summary>
            private ChannelEventType eventReason;

            /// <summary>
            /// Gets the previously selected mask index
            /// </summary>
            public int PreviousMaskIndex
            {
                get
                {
                    return previousMaskIndex;
                }
            }

            /// <summary>
            /// Gets or sets the currently selected mask index
            /// </summary>
            public int CurrentMaskIndex
            {
                get
                {
                    return currentMaskIndex;
                }
                set
                {
                    currentMaskIndex = value;
                }
            }

            /// <summary>
            /// Gets the previously selected channel index
            /// </summary>
            public int PreviousChannelIndex
            {
                get
                {
                    return previousChannelIndex;
                }
            }

            /// <summary>
            /// Gets or sets the currently selected channel index
            /// </summary>
            public int CurrentChannelIndex
            {
                get
                {
                    return currentChannelIndex;
                }
                set
                {
                    currentChannelIndex = value;
                }
            }

            /// <summary>
            /// Gets the reason to the event
            /// </summary>
            public ChannelEventType EventReason
            {
                get
                {
                    return eventReason;
                }
            }

            /// <summary>
            /// The new channel/mask name if rename event
            /// </summary>
            public string Name
            {
                get;
                set;
            }

            /// <summary>
            /// Creates the channel mask event argument
            /// </summary>
            /// <param name="previousChannelIndex">previoulsy selected channel index</param>
            /// <param name="currentChannelIndex">currently selecte channel index</param>
            /// <param name="previousMaskIndex">previously selected mask index</param>
            /// <param name="currentMaskIndex">currently selected mask index</param>
            /// <param name="reason">event reason</param>
            public ChannelMaskEventArg(int previousChannelIndex, int currentChannelIndex, int previousMaskIndex,
                int currentMaskIndex, ChannelEventType reason)
            {
                this.previousChannelIndex = previousChannelIndex;
                this.currentChannelIndex = currentChannelIndex;

                this.previousMaskIndex = previousMaskIndex;
                this.currentMaskIndex = currentMaskIndex;

                this.eventReason = reason;
            }

            /// <summary>
            /// Represents the channel mask eventarg as a string
            /// </summary>
            /// <returns>The chan/mask event argument in string format</returns>
            public override string ToString()
            {
                // Fields left at their defaults show as -1, meaning no index was set.
                return string.Format("Type: {0}, Name{1}, CurrC:{2} PrevC:{3} CurrM:{4} PrevM:{5}",
                    eventReason.ToString(),
                    Name,
                    CurrentChannelIndex, PreviousChannelIndex, currentMaskIndex, previousMaskIndex);
            }
        }

        /// <summary>
        /// Event listener for a channel/mask event
        /// </summary>
        /// <param name="sender">The sender of the event argument</param>
        /// <param name="args">the channel mask event argument</param>
        public delegate void ChannelMaskEvent(object sender, ChannelMaskEventArg args);


}
}
