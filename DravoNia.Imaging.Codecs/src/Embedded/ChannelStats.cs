/*
 * Writes and reads a versioned binary block of per-channel PixelStats. The block holds a header,
 * an index of absolute (offset, length) pairs, and the total block length, followed by each
 * channel's serialized stats. Encode writes the index and length as placeholders and patches them
 * after each channel. Decode follows the index and leaves the stream just past the block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded
{
	/// <summary>
	/// Utilities specifically for embedded stats.
	/// </summary>
	public static class ChannelStats
	{
#region Constants	
		public const int Magic = unchecked((int)0xC5157A75);
		public const int CurrentMajorVersion = 1;
		public const int CurrentMinorVersion = 0;
#endregion
		public static void Encode(Stream stream, Image[] channels) {
			if (stream == null || !stream.CanWrite)
				throw new Exception("Invalid stream");
			if (channels == null || Array.IndexOf(channels, null) != -1)
				throw new Exception("Invalid channels image list");
			var writer = new BinaryWriter(new NonClosingStreamWrapper(stream), Encoding.UTF8);
			long at0 = stream.Position;
			writer.Write(Magic);
			BinarySerializationUtil.WriteVersion32(writer, CurrentMajorVersion, CurrentMinorVersion);
			// Length of extra header bytes, which is zero here. Decode skips this many bytes
			// before reading the channel count.
			writer.Write(0); // length
			writer.Write(channels.Length);
			// Start of the index. The -1 pairs reserve 16 bytes per channel to be overwritten
			// later.
			long eat = stream.Position;
			for (int i = 0; i < channels.Length; ++i) {
				writer.Write(-1L);
				writer.Write(-1L);
			}
			// Position of the total-length field, which is rewritten after each channel.
			long eatlen = stream.Position;
			writer.Write(-1L);
			writer.Write(0);
			foreach (var ch in channels) {
				long si = stream.Position;
				var ps = DataManager.Instance.GetPixelStats(ch);
				ps.Serialize(writer);
				long se = stream.Position;

				// update index
				stream.Position = eat;
				writer.Write(si);
				writer.Write(se - si);
				eat = stream.Position;
				stream.Position = eatlen;
				// The total is measured from the block start to the end of the latest channel. The
				// length therefore stays consistent after every channel is written.
				writer.Write(se - at0); // length
				stream.Position = se;
			}
		}
		public static PixelStats[] Decode(Stream stream) {
			if (stream == null || !stream.CanRead)
				throw new Exception("Invalid stream");
			var stats = new List<PixelStats>();
			var reader = new BinaryReader(new NonClosingStreamWrapper(stream), Encoding.UTF8);
			long at0 = stream.Position;
			int magic = reader.ReadInt32();
			// On a foreign magic or major version, an empty array is returned and the stream is
			// left where reading stopped.
			if (magic != Magic)
				return stats.ToArray();
			int maj, min;
			BinarySerializationUtil.ReadVersion32(reader, out maj, out min);
			if (maj != CurrentMajorVersion)
				return stats.ToArray();
			int hlen = reader.ReadInt32();
			stream.Position += hlen;
			int channelCount = reader.ReadInt32();
			if (channelCount < 1)
				return stats.ToArray();
			// each index entry is a pair of 64-bit values
			if (channelCount > (stream.Length - stream.Position) / (2 * sizeof(long)))
				return stats.ToArray();
			var seek = new long[channelCount];
			var leng = new long[channelCount];
			for (int i = 0; i < channelCount; ++i) {
				seek[i] = reader.ReadInt64();
				leng[i] = reader.ReadInt64();
			}
			long flen = reader.ReadInt64();
			int nerr = 0;
			PixelStats ps = default(PixelStats);
			for (int i = 0; i < channelCount; ++i) {
				// Index offsets are absolute stream positions, as recorded in Encode, not offsets
				// relative to the block start.
				stream.Position = seek[i];
				if (BinarySerializationUtil.TryRead(reader, out ps))
					stats.Add(ps);
				else
					++nerr;
			}
			if (nerr > 0)
				DraremexTiff.Msg.Debug("Unable to read stats of {0} out of {1} channels", nerr, channelCount);
			// Moves the stream past the whole block, whatever the per-channel reads consumed.
			stream.Position = at0 + flen;
			return stats.ToArray();
		}
	}
}
