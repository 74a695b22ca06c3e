using DravoNia.Modeling;
using System;
using System.Collections.Generic;
using DravoNia.Utility;
using SVImage = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// A source of channel display view items.
    /// </summary>
    public class ChannelGroupViewModel : ViewModelBase
    {
        public const string ChannelsKey = "Channels";

        /// <summary>
        /// A collection of channel values.
        /// </summary>
        public IEnumerable<string> Channels => channels.Keys;

        /// <summary>
        /// Gpet max T frame for the channel.
        /// </summary>
        /// <param name="channelName"></param>
        /// <returns></returns>
        public int MaxTFrame(string channelName)
        {
            // An unknown name gives 0 instead of throwing. A null name makes ContainsKey throw.
            if (!channels.ContainsKey(channelName))
            {
                return 0;
            }
            return channels[channelName].MaxTFrame;
        }

        /// <summary>
        /// Merges the specified image into a channel of contained.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void Extend(SVImage channel)
        {
            ChannelData channelData;
            // Channels lists only names, so it is raised only when a new name is added, not when
            // an existing channel grows.
            bool fireEvent = false;
            if(!channels.ContainsKey(channel.Name))
            {
                channelData = new ChannelData(channel.Name);
                channels[channel.Name] = channelData;
                fireEvent = true;
            }
            else
            {
                channelData = channels[channel.Name];
            }

            // The merge runs before the notification, so listeners already see the updated maxima.
            channelData.Extend(channel);
            if (fireEvent)
            {
                this.OnPropertyChanged(ChannelsKey);
            }
        }

        /// <summary>
        /// Keyed by image name with the default string comparer, so names that differ only in case
        /// are separate channels.
        /// </summary>
        private Dictionary<string, ChannelData> channels = new Dictionary<string, ChannelData>();

        public ChannelGroupViewModel()
        {}

        /// <summary>
        /// Holds information about a channel.
        /// </summary>
        private class ChannelData
        {
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the max t frame.
            /// </summary>
            /// <value>The max t frame.</value>
            public int MaxTFrame { get; private set; }

            /// <summary>
            /// Gets the max Z frame.
            /// </summary>
            /// <value>The max Z frame.</value>
            public int MaxZFrame { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ChannelData"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            public ChannelData(string name)
            {
                Name = name;
            }

            /// <summary>
            /// Extends the specified channel.
            /// </summary>
            /// <param name="channel">The channel.</param>
            public void Extend(SVImage channel)
            {
                // Keeps the largest Span and Depth seen for this name. For example, Spans 5 then 3
                // leave MaxTFrame at 5, and both start at 0.
                MaxTFrame = Math.Max(channel.Span, MaxTFrame);
                MaxZFrame = Math.Max(channel.Depth, MaxZFrame);
            }
        }
    }
}
