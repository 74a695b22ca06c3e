/*
 * Event data for channel and mask changes that turns itself into readable text. The base class
 * holds an event type, a channel index, a mask index (a negative mask index means the event
 * concerns the channel itself) and an optional string. It builds its text from those values; when
 * given a Field, it looks up the channel and mask through ImagingUtility and shows their quoted
 * names instead of indices. The rename and color-change subclasses replace that text with their
 * own fixed formats. Each color-change constructor sets Type to SetColor and picks the color event
 * kind according to which overload is called.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// The event args for any events where mask/channel number changes
    /// </summary>
    [Serializable]
    public class ChannelMaskEventArgs : EventArgs
    {
        /// <summary>
        /// In the base ToString(field), any value that the switch for the current mask-index branch
        /// does not handle adds nothing, so the result is an empty string.
        /// </summary>
        public enum ChannelMaskEventType
        {
            Add, Delete, Other, Insert, Load, Save, Rename, SetColor,
            SetActiveChannel, IncludeChannelRGB, ExcludeChannelRGB, ToggleMaskOn, ToggleMaskOff,
            ShowMaskLabels, HideMaskLabels, MoveMaskToTopDrawOrder,
            MASK_COLORBYLABEL, MASK_NOTCOLORBYLABEL
        };

        /// <summary>
        /// The default Other is not matched in either switch, so an event that never sets Type
        /// describes itself as an empty string.
        /// </summary>
        public ChannelMaskEventType Type = ChannelMaskEventType.Other;

        /// <summary>
        /// Both indices start at -1, so an instance whose MaskIndex is never set is described as a
        /// channel-level event.
        /// </summary>
        public int ChannelIndex = -1;
        public int MaskIndex = -1;
        /// <summary>
        /// OptionalField allows older serialized instances without this member to deserialize. The
        /// string is used as the source text in Load descriptions and as the target text in Save
        /// descriptions.
        /// </summary>
        [OptionalField]
        public string OptString = string.Empty;

        /// <summary>
        /// With no field, names fall back to index placeholders such as Channel 3 and Mask 2,
        /// without quotes.
        /// </summary>
        public override string ToString()
        {
            return ToString(null);
        }

        public virtual string ToString(DravoNia.Imaging.Field field)
        {
            string resultString = "";

            string channelName = string.Format("Channel {0}", ChannelIndex);
            string maskName = string.Format("Mask {0}", MaskIndex);

            // These stay null when no field is given, which changes the Insert wording further
            // down.
            DravoNia.Imaging.Image channel = null;
            DravoNia.Imaging.Image mask = null;
            if (field != null)
            {
                // A lookup that returns null, or an image with an empty name, is shown as Unnamed.
                channel = ImagingUtility.GetChannel(field, ChannelIndex);
                mask = ImagingUtility.GetMask(field, ChannelIndex, MaskIndex);

                channelName = (channel == null || string.IsNullOrEmpty(channel.Name)) ?
                    @"Unnamed" :
                    channel.Name;

                // The name is wrapped in double quotes, so a channel named Nuclei appears as
                // "Nuclei" with the quote marks.
                channelName = @"""" + channelName + @"""";

                maskName = (mask == null || string.IsNullOrEmpty(mask.Name)) ?
                        @"Unnamed" :
                        mask.Name;
                maskName = @"""" + maskName + @"""";
            }

            // A negative MaskIndex selects the channel wording, and any other value selects the
            // mask wording.
            if (MaskIndex < 0)
            {
                switch (Type)
                {
                    case ChannelMaskEventType.Add: resultString += Type.ToString() + " "; resultString += channelName; break;
                    case ChannelMaskEventType.Delete: resultString += Type.ToString() + " "; resultString += channelName; break;
                    // Whether " before " is written depends only on whether the channel lookup
                    // returned null. With no field this gives "Insert before Channel 2"; with a
                    // field and a found channel named Nuclei it gives Insert "Nuclei". A field
                    // whose lookup fails gives Insert before "Unnamed".
                    case ChannelMaskEventType.Insert:
                        resultString += Type.ToString();
                        resultString += channel == null ? " before " : " ";
                        resultString += channelName;
                        break;

                    case ChannelMaskEventType.Load:
                        resultString += string.Format("{0} {1} to channel {2}", Type.ToString(), OptString, channelName);
                        break;

                    case ChannelMaskEventType.Save:
                        resultString += string.Format("{0} channel {1} to {2}", Type.ToString(), channelName, OptString);
                        break;

                    case ChannelMaskEventType.SetActiveChannel:
                        resultString += string.Format("Set {0} as active channel", channelName);
                        break;
                    case ChannelMaskEventType.IncludeChannelRGB:
                        resultString += string.Format("Include {0} in RGB channel", channelName);
                        break;
                    case ChannelMaskEventType.ExcludeChannelRGB:
                        resultString += string.Format("Exclude {0} from RGB channel", channelName);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (Type)
                {
                    // Example: ChannelIndex 0, MaskIndex 1, Type Add and no field gives "Add Mask
                    // 1 to Channel 0".
                    case ChannelMaskEventType.Add: resultString += Type.ToString() + " "; resultString += maskName +
                        " to " + channelName; break;
                    case ChannelMaskEventType.Delete: resultString += Type.ToString() + " "; resultString += maskName + " from " + channelName; break;
                    case ChannelMaskEventType.Insert:
                        resultString += Type.ToString() + " before ";
                        resultString += maskName;
                        break;

                    case ChannelMaskEventType.Load:
                        resultString += string.Format("{0} {1} to mask {2}", Type.ToString(), OptString, maskName);
                        break;

                    case ChannelMaskEventType.Save:
                        resultString += string.Format("{0} mask {1} to {2}", Type.ToString(), maskName, OptString);
                        break;
                    case ChannelMaskEventType.ToggleMaskOn:
                        resultString += string.Format("Toggle {0} mask on", maskName);
                        break;
                    case ChannelMaskEventType.ToggleMaskOff:
                        resultString += string.Format("Toggle {0} mask off", maskName);
                        break;

                    default:
                        break;
                }
            }

            return resultString;
        }
    }

    /// <summary>
    /// An event for channel/mask rename
    /// </summary>
    [Serializable]
    public class ChannelMaskRenameEventArgs : ChannelMaskEventArgs
    {
        public string OldName;
        public string NewName;

        /// <summary>
        /// OldName is never used in the text, and only NewName is shown.
        /// </summary>
        public ChannelMaskRenameEventArgs()
        {
            Type = ChannelMaskEventArgs.ChannelMaskEventType.Rename;
        }

        /// <summary>
        /// Indices are always used here, not looked-up names. Example: ChannelIndex 2, MaskIndex 1
        /// and NewName Cells give Rename Mask 2:1 to "Cells".
        /// </summary>
        public override string ToString()
        {
            string resultString;
            if (MaskIndex < 0)
                resultString = string.Format(@"Rename Channel {0} to ""{1}""",
                       ChannelIndex, NewName);
            else
                resultString = string.Format(@"Rename Mask {0}:{1} to ""{2}""",
                       ChannelIndex, MaskIndex, NewName);
            return resultString;
        }

        /// <summary>
        /// The field is ignored, so a rename is described the same way whether or not names could
        /// be looked up.
        /// </summary>
        public override string ToString(DravoNia.Imaging.Field field)
        {
            return this.ToString();
        }
    }

    /// <summary>
    /// An event for channel color alterations
    /// </summary>
    [Serializable]
    public class ChannelMaskColorChangeEventArgs : ChannelMaskEventArgs
    {
        /// <summary>
        /// Indicates what type of event happened
        /// </summary>
        public enum ChannelMaskColorEventType
        {
            /// <summary>
            /// ToString renders only CustomColor, ColorByLUT and OpacityChanged, and it throws for
            /// BrightFieldColoring and PseudoColorSetting. The shown constructors set only the
            /// three rendered kinds.
            /// </summary>
            CustomColor, ColorByLUT, OpacityChanged, BrightFieldColoring, PseudoColorSetting
        };

        /// <summary>
        /// Indicates what type of an event for this object was
        /// </summary>
        private ChannelMaskColorEventType eventType;

        /// <summary>
        /// The color to which channel had been set
        /// </summary>
        private Color pickedColor = System.Drawing.Color.White;

        /// <summary>
        /// The opacity level to which channel had been set
        /// </summary>
        private float maskOpacity = 1;

        /// <summary>
        /// The color to which channel had been set
        /// </summary>
        public Color PickedColor
        {
            get { return pickedColor; }
        }

        /// <summary>
        /// The opacity level to which channel had been set
        /// </summary>
        public float MaskOpacity
        {
            get { return maskOpacity; }
        }

        /// <summary>
        /// Indicates what type of an event for this object was
        /// </summary>
        public ChannelMaskColorEventType EventType
        {
            get { return eventType; }
        }

        public override string ToString()
        {
            string resultString;
            // The subject is shown by index, never by name, using the same negative-mask-index
            // rule as the base class.
            if (MaskIndex < 0)
                resultString = string.Format(@"Channel {0}", ChannelIndex);
            else
                resultString = string.Format(@"Mask {0}:{1}", ChannelIndex, MaskIndex);

            switch (eventType)
            {
                case ChannelMaskColorEventType.ColorByLUT:
                    resultString = string.Format("Set {0} to color by label", resultString);
                    break;
                case ChannelMaskColorEventType.CustomColor:
                    resultString = string.Format(@"Set {0} to {1}", resultString,
                        pickedColor);
                    break;
                // Opacity is stored, but the text shows transparency as one minus opacity.
                // Example: 0.25 becomes (1 - 0.25) * 100 = 75, shown as "transparency to be 75%".
                // The ##0 format rounds to a whole number.
                case ChannelMaskColorEventType.OpacityChanged:
                    resultString = string.Format(@"Set {0} transparency to be {1:##0}%", 
                        resultString, (1 - (maskOpacity)) * 100);
                    break;
                default:
                    throw new Exception("Invalid channel recoloring event type");
            }

            return resultString;
        }

        /// <summary>
        /// Only the color is set, and maskOpacity keeps its default of 1.
        /// </summary>
        public ChannelMaskColorChangeEventArgs(int channelIndex, int maskIndex,
            Color newMaskColor)
        {
            ChannelIndex = channelIndex;
            MaskIndex = maskIndex;
            Type = ChannelMaskEventArgs.ChannelMaskEventType.SetColor;
            pickedColor = newMaskColor;
            eventType = ChannelMaskColorEventType.CustomColor;
        }

        /// <summary>
        /// A whole-number third argument converts to float and picks this overload, because an int
        /// has no conversion to Color. The picked color keeps its default of White.
        /// </summary>
        public ChannelMaskColorChangeEventArgs(int channelIndex, int maskIndex,
            float newOpacity)
        {
            ChannelIndex = channelIndex;
            MaskIndex = maskIndex;
            Type = ChannelMaskEventArgs.ChannelMaskEventType.SetColor;
            maskOpacity = newOpacity;
            eventType = ChannelMaskColorEventType.OpacityChanged;
        }

        /// <summary>
        /// Leaving out the third argument means coloring by label, and both the color and the
        /// opacity keep their defaults.
        /// </summary>
        public ChannelMaskColorChangeEventArgs(int channelIndex, int maskIndex)
        {
            ChannelIndex = channelIndex;
            MaskIndex = maskIndex;
            Type = ChannelMaskEventArgs.ChannelMaskEventType.SetColor;
            eventType = ChannelMaskColorEventType.ColorByLUT;
        }
    }
}
