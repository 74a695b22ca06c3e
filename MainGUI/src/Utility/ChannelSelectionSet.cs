/*
 * Holds a per-channel selection for a Field, one Boolean in selectedChannels for each channel
 * index. Setting FOV first classifies the current selection as all, RGB, none or mixed. It then
 * swaps the field and has ReInitFOV rebuild the list to the new channel count in that same
 * pattern, then raises TargetFOVChanged. The query methods test the list against these patterns,
 * and ImagingUtility decides for each index whether a channel of the current field is an RGB
 * member. GetSelectedChannelName turns the selection into one channel's name or one of the four
 * constants. Indexes past the end of the list read as unselected, and writes to them are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Utility
{
    public class ChannelSelectionSet
    {
        /// <summary>
        /// These strings are both the states ReInitFOV accepts and the names GetSelectedChannelName
        /// can return.
        /// </summary>
        public const string CHANNELS_NONE = "None";
        public const string CHANNELS_ALL = "All";
        public const string CHANNELS_RGB = "RGB";
        public const string CHANNELS_MIXED = "Mixed";

        public event EventHandler TargetFOVChanged;

        private Field fov;
        public Field FOV 
        {
            get { return this.fov; }
            set
            {
                if (this.fov != value)
                {
                    // The checks run in order: all, then RGB, then none. An empty list passes all
                    // three, so it counts as all. This is why the first field assigned after
                    // construction gets every channel selected. With nothing selected in a field
                    // that has no RGB channels, RGB wins over none.
                    string prevSelectionState = CHANNELS_MIXED;

                    // The classification reads IsRGBChannel against the old field, because fov is
                    // still unchanged at this point.
                    if (IsAllSelected())
                    {
                        prevSelectionState = CHANNELS_ALL;
                    }
                    else if (IsRGBSelected())
                    {
                        prevSelectionState = CHANNELS_RGB;
                    }
                    else if (IsNoneSelected())
                    {
                        prevSelectionState = CHANNELS_NONE;
                    }

                    // The field must be replaced before ReInitFOV, which reads FOV's channel count
                    // and, in the RGB case, checks membership in the new field.
                    this.fov = value;

                    this.ReInitFOV(prevSelectionState);

                    // The handler is copied to a local, so the null check and the call see the
                    // same delegate.
                    EventHandler evt = this.TargetFOVChanged;
                    if (evt != null)
                    {
                        evt.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        private List<Boolean> selectedChannels;
        public int ChannelCount
        {
            get { return this.selectedChannels.Count; }
            private set { }
        }

        public ChannelSelectionSet()
        {
            this.fov = null;
            this.selectedChannels = new List<bool>();

            // The list is empty here, so the selection starts with no entries until a field is
            // assigned.
            this.DeselectAll();
        }

        // maintain previous fov selection state
        public void ReInitFOV(string selectionState = CHANNELS_MIXED)
        {
            // Without a field, the selection is emptied whatever state was passed.
            if (this.FOV == null)
            {
                this.selectedChannels = new List<bool>();
                return;
            }

            // For all, RGB and none, a fresh list sized to the new channel count replaces the old
            // one.
            int count = this.FOV.Channels.Count;
            switch (selectionState)
            {
                case CHANNELS_ALL:
                    this.selectedChannels = new List<bool>(count);
                    for (int i = 0; i < count; i++)
                    {
                        this.selectedChannels.Add(true);
                    }
                    break;
                case CHANNELS_RGB:
                    this.selectedChannels = new List<bool>(count);
                    for (int i = 0; i < count; i++)
                    {
                        this.selectedChannels.Add(this.IsRGBChannel(i));
                    }
                    break;
                case CHANNELS_NONE:
                    this.selectedChannels = new List<bool>(count);
                    for (int i = 0; i < count; i++)
                    {
                        this.selectedChannels.Add(false);
                    }
                    break;
                // Mixed keeps the existing flags by index. New channels are added unselected, and
                // surplus trailing flags are dropped. For example, [T,F,T] becomes [T,F,T,F,F] for
                // 5 channels and [T,F] for 2. A state string other than the four constants leaves
                // the list unchanged.
                case CHANNELS_MIXED:
                    if (count > this.selectedChannels.Count)
                    {
                        for (int i = this.selectedChannels.Count; i < count; i++)
                        {
                            this.selectedChannels.Add(false);
                        }
                    }
                    else if (count < this.selectedChannels.Count)
                    {
                        this.selectedChannels.RemoveRange(count, this.selectedChannels.Count - count);
                    }
                    break;
            }
        }

        public bool IsSelected(int channelIndex)
        {
            // An index at or past the end returns false instead of throwing.
            return this.selectedChannels.Count > channelIndex && this.selectedChannels[channelIndex];
        }

        public bool IsAllSelected()
        {
            bool allSelected = true;

            // The loop stops at the first unselected channel. An empty list returns true.
            for (int i=0; i<this.selectedChannels.Count && allSelected != false; i++)
            {
                allSelected &= this.selectedChannels[i];
            }

            return allSelected;
        }

        public bool IsRGBSelected()
        {
            bool rgbSelected = true;

            // True only when the selection is exactly the RGB set: RGB members selected and every
            // other channel unselected.
            for (int i = 0; i < this.selectedChannels.Count && rgbSelected != false; i++)
            {
                if (this.IsRGBChannel(i))
                {
                    rgbSelected &= this.selectedChannels[i];
                }
                else
                {
                    rgbSelected &= !this.selectedChannels[i];
                }
            }

            return rgbSelected;
        }

        public bool IsNoneSelected()
        {
            bool noneSelected = true;

            for (int i = 0; i < this.selectedChannels.Count && noneSelected != false; i++)
            {
                noneSelected &= !this.selectedChannels[i];
            }

            return noneSelected;
        }

        public bool IsRGBChannel(int channelIndex)
        {
            return ImagingUtility.IsCombinedChannelMember(this.fov, channelIndex);
        }

        public string GetSelectedChannelName()
        {
            if (this.FOV == null || this.FOV.Channels.Count == 0)
            {
                return CHANNELS_NONE;
            }

            // rgbSelected applies the same exact-RGB-set rule as IsRGBSelected, and selectionCount
            // counts the selected flags.
            bool rgbSelected = true;
            int selectionCount = 0;
            string channelName = null;
            for (int i = 0; i < this.selectedChannels.Count; i++)
            {
                if (this.selectedChannels[i])
                {
                    ++selectionCount;
                    rgbSelected &= this.IsRGBChannel(i);
                    // The first selected channel that is an Image supplies the name. If that
                    // channel isn't an Image, a later selected one is used.
                    if (channelName == null && this.FOV.Channels.Count > i)
                    {
                        Image image = this.fov.Channels[i] as Image;
                        if (image != null)
                        {
                            channelName = image.Name;
                        }
                    }
                }
                else
                {
                    rgbSelected &= !this.IsRGBChannel(i);
                }
            }

            // The order of checks is none, then all, RGB and mixed. The last three apply only when
            // the field has more than one channel. For example, with 4 channels and only a non-RGB
            // channel 2 selected, the result is channel 2's name. A single-channel field yields
            // that channel's name or None. The result can be null when no selected channel is an
            // Image.
            if (selectionCount == 0)
            {
                channelName = CHANNELS_NONE;
            }
            else if (this.FOV.Channels.Count > 1)
            {
                if (selectionCount == this.FOV.Channels.Count)
                {
                    channelName = CHANNELS_ALL;
                }
                else if (rgbSelected)
                {
                    channelName = CHANNELS_RGB;
                }
                else if (selectionCount > 1)
                {
                    channelName = CHANNELS_MIXED;
                }
            }

            return channelName;
        }

        /// <summary>
        /// Indexes are returned in ascending order.
        /// </summary>
        public List<int> GetSelectedChannelIndexes()
        {
            List<int> selectedIndexes = new List<int>();

            for (int i = 0; i < this.selectedChannels.Count; i++)
            {
                if (this.selectedChannels[i])
                {
                    selectedIndexes.Add(i);
                }
            }

            return selectedIndexes;
        }

        /// <summary>
        /// This counts the field's channels, not the selection list, and returns an empty list when
        /// there is no field.
        /// </summary>
        public List<int> GetAllChannelIndexes()
        {
            List<int> indexes = new List<int>();

            if (this.FOV != null)
            {
                for (int i = 0; i < this.FOV.Channels.Count; i++)
                {
                    indexes.Add(i);
                }
            }

            return indexes;
        }

        /// <summary>
        /// An index at or past the end is ignored silently.
        /// </summary>
        public void SetSelected(int channelIndex, bool selected)
        {
            if (this.selectedChannels.Count > channelIndex)
            {
                this.selectedChannels[channelIndex] = selected;
            }
        }

        public void SelectAll()
        {
            for (int i = 0; i < this.selectedChannels.Count; i++)
            {
                this.selectedChannels[i] = true;
            }
        }

        public void SelectRGB()
        {
            for (int i = 0; i < this.selectedChannels.Count; i++)
            {
                // Selects exactly the channels IsRGBChannel reports and clears all others.
                this.selectedChannels[i] = this.IsRGBChannel(i);
            }
        }

        public void DeselectAll()
        {
            for (int i = 0; i < this.selectedChannels.Count; i++)
            {
                this.selectedChannels[i] = false;
            }
        }

    } // ChannelSelectionSet
}
