/*
 * Builds one FrameCollectionViewModel for each channel image of a sample field, keyed by channel
 * name, and exposes their completion state. The constructor reads the color, focus-teach,
 * focus-type and offset tags of each channel, filling per-frame defaults when a tag is absent. It
 * then adds one FrameDataViewModel per time point, and a channel counts as Complete unless some
 * frame lacks data. Extend raises a channel's MaxT to a channel group's value and downgrades it to
 * Partial. Update re-reads channel colors from the model's display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ValbeVio.Presentation.Support;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class SampleChannelsViewModel : ViewModelBase
    {
        #region fields

        private Dictionary<string, FrameCollectionViewModel> frames;

        private SampleFieldViewModel field;

        #endregion

        #region properties

        /// <summary>
        /// Unknown channel names report Missing instead of throwing.
        /// </summary>
        public ChannelCompletionType this[string channelName]
        {
            get
            {
                if (this.frames.ContainsKey(channelName))
                    return this.frames[channelName].Type;
                else
                    return ChannelCompletionType.Missing;
            }
        }

        public IEnumerable<FrameCollectionViewModel> Channels
        {
            get
            {
                // ToArray returns a snapshot, so the caller's sequence does not track later
                // changes to the dictionary.
                return this.frames.Values.ToArray();
            }
        }

        public int Count
        {
            get
            {
                return this.frames.Count;
            }
        }

        #endregion

        #region constructors

        public SampleChannelsViewModel(SampleFieldViewModel field)
        {
            this.field = field;
            this.frames = new Dictionary<string, FrameCollectionViewModel>();

            foreach (Image channel in field.Model.Channels)
            {
                FrameCollectionViewModel channelVM = new FrameCollectionViewModel(channel.ID);
                channelVM.Name = channel.Name;
                channelVM.MaxT = channel.Span;
                // The Color tag is read as a System.Drawing color and converted to a WPF color.
                var col = TagUtil.GetTagStruct<System.Drawing.Color>(channel, "Color");
                var col2 = WPFUtil.ColorTranslate(col);
                col2.A = (byte)255;
                // for some reason the alpha is always zero so we just force opaque
                channelVM.Color = col2;

                string[] focusTeach = TagUtil.GetTag<string[]>(channel, "focus teach");
                if (focusTeach == null)
                {
                    // A missing tag falls back to one entry per frame, e.g. Span 3 gives
                    // {"no","no","no"}, so the indexing in the loop below stays in range.
                    focusTeach = Enumerable.Repeat("no", channel.Span).ToArray();
                }

                string[] teachedFocuses = TagUtil.GetTag<string[]>(channel, "focus type");
                if (teachedFocuses == null)
                {
                    teachedFocuses = Enumerable.Repeat("Normal", channel.Span).ToArray();
                }

                double[] offsets = TagUtil.GetTag<double[]>(channel, "offsets");
                if (offsets == null)
                {
                    offsets = Enumerable.Repeat(0.0, channel.Span).ToArray();
                }

                for (int t = 0; t < channel.Span; t++)
                {
                    // Frame t has data when block (0, t) is not empty. It counts as taught for any
                    // focus-teach value other than "no".
                    channelVM.AddFrame(new FrameDataViewModel(!channel.IsEmptyBlock(0, t), teachedFocuses[t], focusTeach[t] != "no", offsets[t]));
                }
                channelVM.Type = ChannelCompletionType.Complete;
                if (channelVM.Frames.Any(frame => !frame.HasData))
                {
                    channelVM.Type = ChannelCompletionType.Partial;
                }
                // Assigning through the indexer lets a later channel with the same name replace an
                // earlier one.
                this.frames[channel.Name] = channelVM;
            }
        }

        #endregion

        #region methods

        public void Extend(ChannelGroupViewModel group)
        {
            foreach (string channelName in group.Channels)
            {
                if (this.frames.ContainsKey(channelName))
                {
                    FrameCollectionViewModel channel = this.frames[channelName];
                    // Only extends, never shrinks. Example: MaxT 5 against a group value of 8
                    // becomes 8, and a Complete channel becomes Partial, since no frames are added
                    // for the new range.
                    if (channel.MaxT >= group.MaxTFrame(channelName))
                        continue;

                    channel.MaxT = group.MaxTFrame(channelName);

                    // Partial or Missing channels keep their state; only Complete is downgraded.
                    if (channel.Type == ChannelCompletionType.Complete)
                        channel.Type = ChannelCompletionType.Partial;
                }
            }
        }

        public void Update()
        {
            foreach (Image channel in this.field.Model.Channels)
            {
                // Matched by channel ID rather than by the name used as the dictionary key.
                // Channels with no view model are skipped.
                FrameCollectionViewModel channelPresence = this.frames.Values.Where(frame => frame.ChannelID == channel.ID).FirstOrDefault();

                if (channelPresence != null)
                {
                    var col = WPFUtil.ColorTranslate(channel.DisplaySettings.Color);
                    // Forced opaque, as in the constructor.
                    col.A = (byte)255;
                    channelPresence.Color = col;
                }
            }
        }

        #endregion
    }
}
