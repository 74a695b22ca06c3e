/*
 * Reads whole planes, single rows and strip-sized row bundles of an experiment from a CQDist node,
 * one strip per request. Convert lists raw channels before masks, so the channel reader uses layer
 * indices directly while the mask reader subtracts the channel count. Every read takes Height /
 * Strip as the even strip height, gives the leftover rows to the last strip, requests a buffer
 * sized for that strip, then normalizes it (CheckBuffer for channels, Decode for masks) before
 * copying rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DravoNia.Imaging.Readers;
using CQDistWrapper;
using DravoNia.Utility;
using ValbeVio.MainGUI;

namespace ValbeVio.SVRecipeExecutor
{
	public abstract class CQDistReader : ImageReader
	{
		protected CQDistWrapper.CQDistNode node;
		protected string source;
		protected Experiment exp;
		/// <summary>
		/// M coordinate sent with each channel request; mask requests use the mask's own Pos.M
		/// instead.
		/// </summary>
		protected int m = -1;

		protected CQDistReader() { } // For clones only

		public CQDistReader(CQDistWrapper.CQDistNode node, string source, CQDistWrapper.Experiment exp, int m, ImageMetaData meta)
		{
			this.node = node;
			this.source = source;
			this.exp = exp;
			this.m = m;
			this.info = meta;
		}

		protected override void Cleanup()
		{
		}

		/// <summary>
		/// True when there are fewer strips than plane rows, so a strip holds more than one row.
		/// </summary>
		public override bool IsRowBundled(int layer)
		{
			return exp.Counts.Strip < exp.PlaneSize.Height;
		}

		/// <summary>
		/// Metadata takes its bit depth from the first channel, or -1 when there are none, then
		/// gets one layer per channel followed by one per mask; mask layers report 16 bits when
		/// deep, else 8.
		/// </summary>
		public static ImageMetaData Convert(CQDistWrapper.Experiment exp)
		{
			ImageMetaData d = new ImageMetaData(exp.PlaneSize.Width, exp.PlaneSize.Height, exp.Counts.Z, exp.Counts.T, exp.Counts.C,
				exp.Chans.Length > 0 ? exp.Chans[0].Bits : -1);

			d.LayerDims = new List<int[]>();
			d.LayerPrecisions = new List<int>();
			d.LayerTypes = new List<int>();
			d.LayerNames = new List<string>();
			d.LayerColors = new List<System.Drawing.Color>();
			// Every layer gets this same array instance, so changing one entry changes the
			// dimensions of all layers.
			int[] planeDims = new int[] { d.Width, d.Height, d.Depth, d.Span };
			foreach (ChanInfo ch in exp.Chans)
			{
				d.LayerDims.Add(planeDims);
				d.LayerPrecisions.Add(ch.Bits);
				d.LayerTypes.Add((int)SharedTiffTags.ChannelType.RawChannel);
				d.LayerNames.Add(ch.Name);
				d.LayerColors.Add(ch.Color);
			}
			foreach (MaskInfo mask in exp.Masks)
			{
				d.LayerDims.Add(planeDims);
				d.LayerPrecisions.Add(mask.Deep ? 16 : 8);
				d.LayerTypes.Add((int)SharedTiffTags.ChannelType.Mask);
				d.LayerNames.Add(mask.Name);
				d.LayerColors.Add(mask.Color);
			}

			return d;
		}

	}

	public class CQDistChannelReader : CQDistReader
	{
		protected CQDistChannelReader() { } // For clones only

		public CQDistChannelReader(CQDistWrapper.CQDistNode node, string source, Experiment exp, int m, ImageMetaData meta)
			: base(node, source, exp, m, meta) { }

		public override object Clone()
		{
			// Shallow copy: the clone shares the node, experiment and metadata with this reader.
			return new CQDistChannelReader() { node = this.node, source = this.source, exp = this.exp, m = this.m, info = this.info };
		}

		/// <summary>
		/// Returns exactly Width×Height×bytesPerPixel bytes; only 8 and 16 bpp are honoured and any
		/// other depth counts as 1 byte per pixel. Null input gives a zeroed buffer, input that is
		/// a whole multiple of the expected size is reduced by taking every ratio-th byte, and any
		/// other size gives a zeroed buffer.
		/// </summary>
		public static byte[] CheckBuffer(byte[] data, System.Drawing.Size sz, int bpp)
		{
			int bytesPerPixel = bpp / 8;
			switch (bpp)
			{
				case 8:
					break;
				case 16:
					break;
				default:
					bytesPerPixel = 1;
					break;
			}
			int realSize = (sz.Width * sz.Height) * bytesPerPixel;
			if (data == null)
			{
				SVRecipeExecutor.Msg.Note("Received null channel buffer");
				return new byte[realSize];
			}
			if (data.Length == realSize)
			{
				return data;
			}
			else
			{
				byte[] output = new byte[realSize];
				int ratio = data.Length / realSize;
				// Example: a 4×2 8-bit plane expects 8 bytes; 24 received bytes give ratio 3, and
				// bytes 0, 3, 6 … become the 8 pixels.
				if (ratio * realSize == data.Length) // Normal case: we got RGB data for a 8-bit buffer (for example), make it grayscale
				{
					SVRecipeExecutor.Msg.Note("Extracting 8-bit component from channel buffer of unexpected size ({3} bytes, {0}×{1}×{2} reported).", sz.Width, sz.Height, bpp, data.Length);
					for (int i = 0, o = 0; i < data.Length; i += ratio)
					{
						output[o++] = data[i];
					}
				}
				return output;
			}
		}

		/// <summary>
		/// A single-strip plane is returned straight from CheckBuffer; otherwise each strip is
		/// copied to its row offset, strips that come back empty stay zero, and null is returned if
		/// no strip had data.
		/// </summary>
		public override byte[] GetFrame(int z, int t, int c)
		{
			if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			byte[] allFrame = null;
			ChanData data = new ChanData(this.exp.ID); //1 channel
			// Example: Height 10 with 3 strips gives stripSize 3 and a last strip of 10 − 2×3 = 4
			// rows.
			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			int adjSize = stripSize;
			int scanLineSize = exp.PlaneSize.Width * (this.exp.Chans[c].Bits / 8);

			for (int y = 0; y < this.exp.Counts.Strip; y++)
			{
				if (y == exp.Counts.Strip - 1) // Last
				{
					// Adjust for uneven strips
					adjSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
				}

				data.Pos = new YZTCM(y, z, t, c, this.m);
				data.Data = new byte[adjSize * scanLineSize];

				node.Request(this.source, ref data);

				if (data.Data != null && data.Data.Length > 0)
				{
					if (stripSize == exp.PlaneSize.Height) // Single strip
						return CheckBuffer(data.Data, exp.PlaneSize, this.exp.Chans[c].Bits);

					if (allFrame == null)
						allFrame = new byte[scanLineSize * exp.PlaneSize.Height];

					byte[] strip = CheckBuffer(data.Data, new System.Drawing.Size(exp.PlaneSize.Width, adjSize), this.exp.Chans[c].Bits);
					// Offsets use the even strip height, so the longer last strip still starts at
					// row (Strip − 1)×stripSize, row 6 in the example above.
					Buffer.BlockCopy(strip, 0, allFrame, y * scanLineSize * stripSize, strip.Length);
				}
			}

			return allFrame;
		}

		/// <summary>
		/// Fetches the strip holding row y and copies that one row out; returns null when the node
		/// delivers no data. The strip is not passed through CheckBuffer.
		/// </summary>
		public byte[] GetRow(long y, int z, int t, int c)
		{
			if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			// The row offset is taken from the start of the strip, found with the even strip size;
			// the extra rows of uneven strips belong to the last strip.
			int stripNum = Math.Min((int)(y / stripSize), exp.Counts.Strip - 1);
			// Example: Height 10, 3 strips, y = 9 gives stripNum min(3, 2) = 2, stripStart 6, a
			// 4-row strip and row 3 within it.
			int stripStart = stripNum * stripSize;
			if (stripNum == exp.Counts.Strip - 1) // Last
			{
				// Adjust for uneven strips
				stripSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
			}
			int scanLineSize = exp.PlaneSize.Width * (this.exp.Chans[c].Bits / 8);
			ChanData data = new ChanData(this.exp.ID); // 1 channel
			data.Pos = new YZTCM(stripNum, z, t, c, this.m);
			data.Data = new byte[stripSize * scanLineSize];

			node.Request(this.source, ref data);

			if (data.Data == null || data.Data.Length == 0)
				return null;

			if (exp.Counts.Strip == exp.PlaneSize.Height) // One row per strip
				return data.Data;

			// Multiple strips
			byte[] row = new byte[scanLineSize];
			Buffer.BlockCopy(data.Data, ((int)y - stripStart) * row.Length, row, 0, row.Length);
			return row;
		}

		/// <summary>
		/// Yields every row of the strip containing y, numbered from the strip's first row, so rows
		/// before y may come back. Being an iterator, its bounds and node checks run only once
		/// enumeration starts. With no data, each row is yielded with null bytes.
		/// </summary>
		public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c)
		{
			if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			int stripNum = Math.Min(y / stripSize, exp.Counts.Strip - 1);
			y = stripNum * stripSize; // Now align to multiple of strip size
			if (stripNum == exp.Counts.Strip - 1) // Last
			{
				// Adjust for uneven strips
				stripSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
			}
			int scanLineSize = exp.PlaneSize.Width * (this.exp.Chans[c].Bits / 8);

			ChanData data = new ChanData(this.exp.ID); // 1 channel
			data.Pos = new YZTCM(stripNum, z, t, c, m);
			data.Data = new byte[stripSize * scanLineSize];

			node.Request(this.source, ref data);

			if (data.Data == null || data.Data.Length == 0)
			{
				for (int i = 0; i < stripSize; i++)
					yield return new RowData(y + i, null);
				yield break;
			}

			for (int i = 0; i < stripSize; i++)
			{
				byte[] row = new byte[scanLineSize];
				Buffer.BlockCopy(data.Data, i * row.Length, row, 0, row.Length);
				yield return new RowData(y + i, row);
			}
		}
	}

	public class CQDistMaskReader : CQDistReader
	{
		protected CQDistMaskReader() { } // For clones only

		public CQDistMaskReader(CQDistWrapper.CQDistNode node, string source, Experiment exp, int m, ImageMetaData meta)
			: base(node, source, exp, m, meta) { }

		public override object Clone()
		{
			return new CQDistMaskReader() { node = this.node, source = this.source, exp = this.exp, m = this.m, info = this.info };
		}

		/// <summary>
		/// Masks follow the channels in layer order, so with 3 channels index 4 is mask 1;
		/// out-of-range input or missing metadata gives false rather than an exception.
		/// </summary>
		public override bool IsFrameAvailable(int z, int t, int index)
		{
			if (info == null)
				return false;
			index -= info.Channels;
			return index < exp.Masks.Length && t < info.Span && z < info.Depth && index >= 0 && t >= 0 && z >= 0;
		}

		/// <summary>
		/// RLE masks are PackBits-decoded into a stripSize buffer, others are used as received.
		/// Deep masks carry 4 bytes per pixel and come out with 2: a pixel keeps its first two
		/// bytes only when the last two are zero, otherwise it becomes 0, so deep output is half of
		/// stripSize.
		/// </summary>
		public static byte[] Decode(byte[] data, MaskInfo mask, int stripSize)
		{
			byte[] rawData = null;
			if (mask.Rle)
			{
				rawData = new byte[stripSize];
				DravoNia.Imaging.Readers.TiffPackBits.Decode(data, 0, -1, rawData, 0, -1);
			}
			else
			{
				rawData = data;
				data = null; // May not be needed
			}

			if (mask.Deep)
			{
				// Drop DC components, newer tracker has a discrepency between PM and DC
				if (data == null || data.Length < stripSize / 2)
					data = new byte[stripSize / 2];
				// Example: a 2-pixel strip of 8 raw bytes becomes 4 bytes, pixel 0 from raw bytes
				// 0–1 and pixel 1 from raw bytes 4–5.
				for (int i = 0, o = 0; i < rawData.Length; i += 4, o += 2)
				{
					if (rawData[i + 2] == 0 && rawData[i + 3] == 0)
					{
						data[o] = rawData[i];
						data[o + 1] = rawData[i + 1];
					}
					else
					{
						// Replace garbage channel values
						data[o] = 0;
						data[o + 1] = 0;
					}
				}
				rawData = data;
			}
			return rawData;
		}

		/// <summary>
		/// Same strip loop as the channel GetFrame, but each strip is decoded first and deep masks
		/// shrink from 4 to 2 bytes per pixel, so the frame buffer and offsets use half the raw
		/// scan line.
		/// </summary>
		public override byte[] GetFrame(int z, int t, int index)
		{
			index -= info.Channels;
			if (z < 0 || t < 0 || index < 0 || z >= info.Depth || t >= info.Span || index >= exp.Masks.Length)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			byte[] allFrame = null;
			MaskInfo mask = exp.Masks[index];
			MaskData data = new MaskData(this.exp.ID); // 1 mask
			data.Index = index;
			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			int adjSize = stripSize;
			// Raw scan line, 4 bytes per pixel when deep and 1 otherwise; it sizes the request,
			// not the decoded output.
			int scanLineSize = exp.PlaneSize.Width * (mask.Deep ? 4 : 1);

			for (int y = 0; y < exp.Counts.Strip; y++)
			{
				if (y == exp.Counts.Strip - 1) // Last
				{
					// Adjust for uneven strips
					adjSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
				}

				data.Pos = new YZTCM(y, z, t, mask.Pos.C, mask.Pos.M);
				data.Data = new byte[adjSize * scanLineSize];

				node.Request(this.source, ref data);

				if (data.Data != null && data.Data.Length > 0)
				{
					data.Data = Decode(data.Data, mask, adjSize * scanLineSize);

					if (stripSize == exp.PlaneSize.Height) // Single strip
						return data.Data;

					if (allFrame == null)
						allFrame = new byte[scanLineSize / (mask.Deep ? 2 : 1) * exp.PlaneSize.Height];

					// Example: width 100, deep, stripSize 3, strip 2 gives (2×400/2)×3 = 1200, the
					// start of row 6 at 200 decoded bytes per row.
					Buffer.BlockCopy(data.Data, 0, allFrame, y * scanLineSize / (mask.Deep ? 2 : 1) * stripSize, data.Data.Length);
				}
			}

			return allFrame;
		}

		/// <summary>
		/// Strip and row arithmetic match the channel GetRow; the strip is decoded before the row
		/// is cut out, and null means the node sent nothing.
		/// </summary>
		public override byte[] GetRow(long y, int z, int t, int index)
		{
			index -= info.Channels;
			if (z < 0 || t < 0 || index < 0 || z >= info.Depth || t >= info.Span || index >= exp.Masks.Length)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			int stripNum = Math.Min((int)(y / stripSize), exp.Counts.Strip - 1);
			int stripStart = stripNum * stripSize;
			if (stripNum == exp.Counts.Strip - 1) // Last
			{
				// Adjust for uneven strips
				stripSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
			}

			MaskInfo mask = exp.Masks[index];
			int scanLineSize = exp.PlaneSize.Width * (mask.Deep ? 4 : 1);
			MaskData data = new MaskData(this.exp.ID); // 1 mask
			data.Pos = new YZTCM(stripNum, z, t, mask.Pos.C, mask.Pos.M);
			data.Data = new byte[stripSize * scanLineSize];
			
			node.Request(this.source, ref data);

			if (data.Data == null || data.Data.Length == 0)
				return null;

			data.Data = Decode(data.Data, mask, stripSize * scanLineSize);

			if (exp.Counts.Strip == exp.PlaneSize.Height) // One row per strip
				return data.Data;

			if (mask.Deep)
				scanLineSize /= 2; // Drop DC volume

			// Multiple strips
			byte[] row = new byte[scanLineSize];
			Buffer.BlockCopy(data.Data, ((int)y - stripStart) * row.Length, row, 0, scanLineSize);
			return row;
		}

		/// <summary>
		/// Strip alignment and null rows on empty data match the channel version; here the strip is
		/// decoded and deep rows are halved before splitting.
		/// </summary>
		public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int index)
		{
			index -= info.Channels;
			if (z < 0 || t < 0 || index < 0 || z >= info.Depth || t >= info.Span || index >= exp.Masks.Length)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (this.node == null)
				throw new InvalidOperationException("Uninitialized cqdist node.");

			int stripSize = exp.PlaneSize.Height / exp.Counts.Strip;
			int stripNum = Math.Min(y / stripSize, exp.Counts.Strip - 1);
			y = stripNum * stripSize; // Now align to multiple of strip size
			if (stripNum == exp.Counts.Strip - 1) // Last
			{
				// Adjust for uneven strips
				stripSize = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * stripSize;
			}

			MaskInfo mask = exp.Masks[index];
			int scanLineSize = exp.PlaneSize.Width * (mask.Deep ? 4 : 1);
			MaskData data = new MaskData(this.exp.ID); // 1 mask
			data.Pos = new YZTCM(stripNum, z, t, mask.Pos.C, mask.Pos.M);
			data.Data = new byte[stripSize * scanLineSize];

			node.Request(this.source, ref data);

			if (data.Data == null || data.Data.Length == 0)
			{
				for (int i = 0; i < stripSize; i++)
					yield return new RowData(y + i, null);
				yield break;
			}

			data.Data = Decode(data.Data, mask, stripSize * scanLineSize);

			if (mask.Deep)
				scanLineSize /= 2; // Drop DC volume

			for (int i = 0; i < stripSize; i++)
			{
				byte[] row = new byte[scanLineSize];
				Buffer.BlockCopy(data.Data, i * row.Length, row, 0, row.Length);
				yield return new RowData(y + i, row);
			}
		}
	}
}
