/*
 * Identifies a mask by channel index and mask index, with optional names, and resolves it against
 * a Field through ImagingUtility.GetMask, falling back to a lookup by names when the index lookup
 * returns null.
 */
using System;

namespace DravoNia.Imaging
{
	[Serializable]
	public class ChannelMaskPair
	{
		public int Channel = -1;
		public string ChannelName;
		public int Mask = -1;
		public string MaskName;

		public bool IsValid
		{
			// Only Mask is checked, so a pair whose Channel is still -1 counts as valid.
			get { return (Mask != -1); }
		}

		public ChannelMaskPair(int chan, int mask)
		{
			Channel = chan;
			Mask = mask;
		}

		public ChannelMaskPair(int chan, int mask, string chanName, string maskName)
			: this(chan, mask)
		{
			ChannelName = chanName;
			MaskName = maskName;
		}

		public ChannelMaskPair(Image chan, int mask)
		{
			Channel = chan.Field.Channels.IndexOf(chan);
			ChannelName = chan.Name;
			Mask = mask;

			Image m = ImagingUtility.GetMask(chan.Field, Channel, mask);
			if (m != null)
				MaskName = m.Name;
		}

		public Image GetMask(Field fov)
		{
			Image mask = ImagingUtility.GetMask(fov, Channel, Mask);
			if (mask == null && ChannelName != null && MaskName != null)
				mask = ImagingUtility.GetMask(fov, ChannelName, MaskName);
			return mask;
		}
	}
}
