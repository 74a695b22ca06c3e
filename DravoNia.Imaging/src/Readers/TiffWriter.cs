using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
	public class TiffWriter : DisposableBase
	{
		private bool tf8;
		private long blockAlign;

		private static readonly byte[] zeroes = new byte[8];

		private Stream stream;
		private bool ownsStream = true;

		long begin = -1;
		long firstIfdPos = -1;
		long lastIfdPtr = -1;
		long lastIfdPtr64 = -1;

		int pageNumber;
		int expectedPages = -1;

		/// <summary>When WritePage is called without specifying the RowsPerStrip, this determines the default.</summary>
		public int DefaultRowsPerStrip = 1024;
		/// <summary>When WritePage is called without specifying the TiffCompression, this determines the default.</summary>
		public TiffCompression DefaultCompression = TiffCompression.None;
		/// <summary>When WritePage is called without specifying the TiffPredictor, this determines the default.</summary>
		public TiffPredictor DefaultPredictor = TiffPredictor.None;

		/// <summary>
		/// Gets or sets a value indicating whether BigTIFF format is used.
		/// </summary>
		/// <value>
		/// <c>true</c> if the TIFF is in BigTIFF format; otherwise, <c>false</c>.
		/// </value>
		public bool BigTIFF
		{
			get { return tf8; }
			set
			{
				if (value == tf8) return;
				tf8 = value;
				if (begin < 0) return; // not started yet
				long p = stream.Position;
				// Rewrites only the header from begin+2. The 64-bit first-IFD pointer at begin+8
				// is already correct for both layouts, because every page carries both a classic
				// and a BigTIFF IFD.
				stream.Position = begin + 2;
				if (tf8)
				{
					ByteUtil.Write16(stream, 43);
					ByteUtil.Write16(stream, 8);
					stream.Write(zeroes, 0, 2);
				}
				else
				{
					ByteUtil.Write16(stream, 42);
					// Restores the 32-bit pointer that the BigTIFF header overwrote with its
					// offset-size and padding bytes.
					ByteUtil.Write32(stream, (int)firstIfdPos);
				}
				stream.Position = p;
			}
		}

		/// <summary>
		/// Gets or sets the block size images are aligned to when written.
		/// </summary>
		/// <value>
		/// The block size in bytes, which should correspond to a disk cluster or SAN block size. If 0,
		/// no alignment is performed. The default is 0.
		/// </value>
		public long BlockAlign
		{
			get { return blockAlign; }
			set { blockAlign = value; }
		}

		/// <summary>
		/// Gets the underlying stream.
		/// </summary>
		/// <value>
		/// The base stream.
		/// </value>
		public Stream BaseStream
		{
			get { return stream; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the underlying stream should be closed when this object is disposed.
		/// </summary>
		/// <value>
		/// <c>true</c> if the underlying stream should be closed; otherwise, <c>false</c>.
		/// </value>
		public bool OwnsStream
		{
			get { return ownsStream; }
			set { ownsStream = value; }
		}

		/// <summary>
		/// Gets or sets the number of expected pages. If 1, subfiletype is not set; otherwise, set.
		/// </summary>
		/// <value>
		/// The expected pages.
		/// </value>
		public int ExpectedPages
		{
			get { return expectedPages; }
			set { expectedPages = value; }
		}

		/// <summary>
		/// Gets the count of pages written.
		/// </summary>
		/// <value>
		/// The page number.
		/// </value>
		public int PageNumber
		{
			get { return pageNumber; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TiffWriter"/> class.
		/// </summary>
		/// <param name="path">The path.</param>
		public TiffWriter(string path)
			: this(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write), true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TiffWriter"/> class.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="ownsStream">if set to <c>true</c>, the stream will be disposed when this instance is disposed.</param>
		public TiffWriter(Stream stream, bool ownsStream)
		{
			if (stream == null || !stream.CanWrite) throw new ArgumentException("Null or unwritable stream.");
			this.stream = stream;
			this.ownsStream = ownsStream;

		}
		#region Final Code

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		protected override void Cleanup()
		{
			if (stream != null)
			{
				// Finish flushes before the stream is closed. Once stream is null, a second
				// dispose does nothing.
				Finish();
				if (ownsStream)
				{
					stream.Close();
				}
			}
			stream = null;
		}

		public Dictionary<TiffTag, Tuple<long, long>> GetSuperBlockInfo()
		{
			var dict = new Dictionary<TiffTag, Tuple<long, long>>();
			if (superTags != null)
			{
				foreach (var tag in superTags)
					dict[(TiffTag)tag.Tag] = new Tuple<long, long>(tag.OffsetField, tag.OffsetField2);
			}
			return dict;
		}



		/// <summary>
		/// Finishes this instance. Call this after you write the last page.
		/// </summary>
		public void Finish()
		{
			// Resets the link pointers, so a page written after this is not chained to the
			// previous IFD.
			UpdateBigTiff();
			lastIfdPtr = -1;
			lastIfdPtr64 = -1;
			if (stream != null && stream.CanWrite) stream.Flush();
		}

		#region Writer Methods

		/// <summary>
		/// Writes the file header.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Stream not writable.</exception>
		public void WriteFileHeader()
		{
			if (stream == null || !stream.CanWrite) throw new InvalidOperationException("Stream not writable.");
			begin = stream.Position;
			// 18761 is 0x4949, the "II" little-endian byte-order mark; every later multi-byte
			// write assumes little-endian.
			ByteUtil.Write16(stream, 18761);
			if (tf8)
			{
				// BigTIFF header: version 43, offset size 8, two zero bytes, then the 8-byte
				// first-IFD pointer at begin+8.
				ByteUtil.Write16(stream, 43);
				ByteUtil.Write16(stream, 8);
				stream.Write(zeroes, 0, 2);
				lastIfdPtr64 = stream.Position;
				stream.Write(zeroes, 0, 8);
			}
			else
			{
				// The classic header keeps a 4-byte pointer at begin+4 and also reserves an 8-byte
				// pointer at begin+8. The BigTIFF layout reads its first-IFD pointer from that
				// same slot, so the header can be flipped later without moving anything.
				ByteUtil.Write16(stream, 42);
				lastIfdPtr = stream.Position;
				stream.Write(zeroes, 0, 4);
				lastIfdPtr64 = stream.Position;
				stream.Write(zeroes, 0, 8);
			}
			pageNumber = 0;
		}

		/// <summary>
		/// Writes one page of data.
		/// </summary>
		/// <param name="data">The image data.</param>
		/// <param name="rowData">The image data, as asynchronously supplied rows.</param>
		/// <param name="width">The width of the image in pixels (readout size).</param>
		/// <param name="height">The height of the image in pixels (readout size).</param>
		/// <param name="components">The number of components per pixel.</param>
		/// <param name="precision">The bits per pixel per component.</param>
		/// <param name="customEntries">The custom entries.</param>
		public void WritePage(byte[] data, IEnumerator<byte[]> rowData, int width, int height, int components,
			int precision, TagEntry[] customEntries, IJobController pv = null)
		{
			WritePage(data, rowData, width, height, components, precision,
				-1, DefaultCompression, DefaultPredictor, customEntries, pv);
		}

		/// <summary>
		/// Writes one page of data.
		/// </summary>
		/// <param name="data">The image data.</param>
		/// <param name="rowData">The image data, as asynchronously supplied rows.</param>
		/// <param name="width">The width of the image in pixels (readout size).</param>
		/// <param name="height">The height of the image in pixels (readout size).</param>
		/// <param name="components">The number of components per pixel.</param>
		/// <param name="precision">The bits per pixel per component.</param>
		/// <param name="rowsPerStrip">The rows per strip.</param>
		/// <param name="compression">The compression type.</param>
		/// <param name="predictor">The predictor type.</param>
		/// <param name="customEntries">The custom entries.</param>
		/// <exception cref="System.InvalidOperationException">Stream is not writable.</exception>
		/// <exception cref="System.ArgumentException">Image data length does not match metadata.</exception>
		/// <exception cref="System.NotSupportedException">Arbitrary resampling fixup not supported.</exception>
		public void WritePage(byte[] data, IEnumerator<byte[]> rowData, int width, int height, int components,
			int precision, int rowsPerStrip, TiffCompression compression, TiffPredictor predictor, TagEntry[] customEntries, IJobController pv)
		{
			if (stream == null || !stream.CanWrite) throw new InvalidOperationException("Stream is not writable.");
			int precInBytes = precision / 8;
			int nTotalBytes = width * height * components * precInBytes;

			if (rowData == null)
			{
				if (ArrayUtil.IsNullOrEmpty(data)) width = height = 0;
				else if (data.Length != nTotalBytes)
				{
					// try to correct for ancient ST bug wherein 12-bit data was being stored as 8:4, 16:0
					try
					{
						byte[] msb = null;
						byte[] lsb = null;
						// Declared 8-bit but twice the expected length: only the low bytes are
						// kept.
						if (precInBytes == 1 && data.Length == width * height * components * 2)
						{
							ByteUtil.Split(data, ref msb, ref lsb);
							data = lsb;
						}
						else if (precInBytes == 2 && data.Length == width * height * components)
						{
							data = ByteUtil.SpliceInNullMsb(data);
						}
						else
						{
							throw new NotSupportedException("Arbitrary resampling fixup not supported.");
						}
					}
					catch (Exception x)
					{
						throw new ArgumentException("Image data length does not match metadata.", x);
					}
				}
			}

			AdjustRowsPerStrip(ref rowsPerStrip, height);
			StreamUtil.Align(stream, blockAlign, nTotalBytes);

			long[] stripOffsets;
			long[] stripByteCounts;
			WritePageData(stream, data, rowData, width, height, components, precInBytes
				, rowsPerStrip, compression, predictor,
				out stripOffsets, out stripByteCounts, pv);

			int emSizeEst;
			var entries = GetPageHeader(width, height, components, precision, rowsPerStrip,
				stripOffsets, stripByteCounts, compression, predictor, customEntries, out emSizeEst);
			// Each page gets two IFDs back to back, classic then BigTIFF, plus their external
			// data. The header flag decides which chain a reader follows.
			int ifdSize = GetIfdSize(entries.Count, false);
			int ifdSize64 = GetIfdSize(entries.Count, true);

			long ifdPtr = StreamUtil.Align(stream, blockAlign, ifdSize + ifdSize64 + emSizeEst);
			if (firstIfdPos == -1) firstIfdPos = ifdPtr;
			long emPos = ifdPtr + ifdSize + ifdSize64;
			// The classic IFD must be written before the BigTIFF one. The BigTIFF pass reuses the
			// external data offsets the classic pass stored in each entry.Offset, so both IFDs
			// point at one copy.
			WritePageHeader(stream, pageNumber, false, entries, ref emPos);
			WritePageHeader(stream, pageNumber, true, entries, ref emPos);

			// Patches the previous page's next-IFD pointers, or the header pointers for the first
			// page, to point at this page's two IFDs.
			LinkIfd(ifdPtr, ifdSize, ifdPtr + ifdSize, ifdSize64);

			stream.Position = emPos;
			pageNumber++;

			UpdateBigTiff();
		}

		private void UpdateBigTiff()
		{
			// Only ever turns BigTIFF on, once the position comes within 16 MiB (2 << 23) of 4 GiB
			// (2L << 31). That margin leaves room for the next page's IFDs before 32-bit offsets
			// overflow.
			BigTIFF |= stream.Position + (2 << 23) > (2L << 31) - 1;
		}

		private void AdjustRowsPerStrip(ref int rowsPerStrip, int height)
		{
			// design choice #0: the TIFF specification allows non-uniform strip sizes.
			// I can foresee wanting to have multiple threads compress multiple different strips,
			// but unless this is done in multiple files or - even more complicated - a TiffWriter
			// class that can write TIFF information asynchronously, most of the time
			// this will not be needed.
			// Design choice #1: for an image with an unsavory (large prime?) number of rows, 
			// try to find a slightly larger number of rows per strip that reduces the number of strips,
			// but also reduces the count of rows in the last strip.
			if (rowsPerStrip < 1)
			{
				// Example with default 1024 and height 3100: excess 28, so 1024 +
				// ceil(28*1024/3100) = 1034. This gives 3 strips (last 1032 rows) instead of 4
				// with a 28-row tail. The larger value is dropped if it leaves a smaller tail than
				// before.
				int excess = height % DefaultRowsPerStrip;
				if (excess != 0 && excess < DefaultRowsPerStrip / 2)
				{
					rowsPerStrip = DefaultRowsPerStrip
					+ (int)Math.Ceiling((double)(excess * DefaultRowsPerStrip) / (double)height);
					if (height % rowsPerStrip != 0 && height % rowsPerStrip < excess)
						rowsPerStrip = DefaultRowsPerStrip;
				}
				else rowsPerStrip = DefaultRowsPerStrip;
			}

			// A strip never exceeds the image. A height of 0 gives 0 rows per strip.
			if (rowsPerStrip > height) rowsPerStrip = height;
		}
		private List<TagEntry> superTags;

		private List<TagEntry> GetPageHeader(int width, int height, int components,
			int precision, int rowsPerStrip, long[] stripOffsets, long[] stripByteCounts,
			TiffCompression compression, TiffPredictor predictor, TagEntry[] customEntries, out int emSizeEst)
		{
			// Each strip costs 4+4 bytes of offset and count in the classic IFD and 8+8 in the
			// BigTIFF IFD, giving 24. The strip arrays are always written twice, never shared.
			emSizeEst = stripOffsets.Length * 24;
			var entries = new List<TagEntry>(11 + (customEntries == null ? 0 : customEntries.Length));

			entries.AddRange(new[]{
				new TagEntry(TiffTag.SubFileType, TiffDataType.Long, expectedPages == 1 ? 0 : 2), // mask
				new TagEntry(TiffTag.ImageWidth, TiffDataType.Long, width),
				new TagEntry(TiffTag.ImageLength, TiffDataType.Long, height),
				new TagEntry(TiffTag.BitsPerSample, TiffDataType.Short, precision),
				new TagEntry(TiffTag.Compression, TiffDataType.Short, (int)compression),
				new TagEntry(TiffTag.PhotometricInterpretation, TiffDataType.Short,1),
				new TagEntry(TiffTag.StripOffsets, TiffDataType.Long, stripOffsets),
				new TagEntry(TiffTag.SamplesPerPixel, TiffDataType.Short, components),
				new TagEntry(TiffTag.RowsPerStrip, TiffDataType.Short, rowsPerStrip),
				new TagEntry(TiffTag.StripByteCounts, TiffDataType.Long, stripByteCounts),
				new TagEntry(TiffTag.WriterVersion, TiffDataType.Long, tf8 ? 4 : 3),
			});
			if (compression == TiffCompression.Lzw && predictor == TiffPredictor.HorizontalDifferencing)
				entries.Add(new TagEntry(TiffTag.Predictor, TiffDataType.Short, (int)predictor));

			if (customEntries != null)
				for (int i = 0; i < customEntries.Length; i++)
				{
					TagEntry customEntry = customEntries[i];
					for (int j = 0; j < entries.Count; j++)
					{
						if (entries[j].Tag == customEntry.Tag)
						{
							entries[j] = customEntry;
							emSizeEst += Math.Max(GetEmSize(customEntry, false), GetEmSize(customEntry, true));
							customEntry = TagEntry.Empty;
							break;
						}
					}
					if (!customEntry.IsEmpty)
					{
						entries.Add(customEntry);
						emSizeEst += Math.Max(GetEmSize(customEntry, false), GetEmSize(customEntry, true));
					}
				}
			const int CK_MAX_SUPER_BLOCK_DEPTH = 8;
			// TIFF requires IFD entries in ascending tag order. A custom entry with a built-in tag
			// replaces the default.
			entries.Sort((a, b) => a.Tag.CompareTo(b.Tag));
			SaveSuperTags(entries, CK_MAX_SUPER_BLOCK_DEPTH);
			return entries;
		}

		private void SaveSuperTags(IList<TagEntry> entries, int limit)
		{
			// Nesting depth is capped, so a table that contains itself cannot recurse forever.
			if (limit <= 0) return;
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].SuperBlock)
				{
					if (superTags == null) superTags = new List<TagEntry>();
					superTags.Add(entries[i]);
				}
				else if (entries[i].Table != null)
					SaveSuperTags(entries[i].Table, limit - 1);
			}
		}

		private void LinkIfd(long ifdPtr, int ifdSize, long ifdPtr64, int ifdSize64)
		{
			if (lastIfdPtr != -1 && !(tf8 && lastIfdPtr == begin + 4))
			{
				stream.Position = lastIfdPtr;
				ByteUtil.Write32(stream, (int)ifdPtr);
			}
			if (lastIfdPtr64 != -1)
			{
				stream.Position = lastIfdPtr64;
				ByteUtil.Write64(stream, ifdPtr64);
			}
			// The next-IFD pointer is the last field of an IFD. Example: 11 classic entries give
			// 11*12+6 = 138 bytes, so the pointer sits at ifdPtr+134.
			lastIfdPtr = ifdPtr + ifdSize - 4;
			lastIfdPtr64 = ifdPtr64 + ifdSize64 - 8;
		}

		private static void WritePageHeader(Stream stream, int pageNumber, bool tf8, IList<TagEntry> entries, ref long emPos)
		{
			if (tf8)
				ByteUtil.Write64(stream, entries.Count);
			else
				ByteUtil.Write16(stream, entries.Count);

			TiffDataType dataType = tf8 ? TiffDataType.Long8 : TiffDataType.Long;
			for (int j = 0; j < entries.Count; j++)
			{
				TagEntry entry = entries[j];
				// The strip arrays are retyped per flavour (Long or Long8), and Offset is reset so
				// each pass writes its own array. Entries are shared objects, so this change
				// persists into the next pass.
				if (entry.Tag == (int)TiffTag.StripOffsets || entry.Tag == (int)TiffTag.StripByteCounts)
				{
					entry.Type = dataType;
					entry.Offset = -1;
				}

				if (entry.Values != null) WriteArrayField(stream, entry, tf8, ref emPos);
				else if (entry.Data != null) WriteBufferField(stream, entry, tf8, ref emPos);
				else if (entry.SuperBlock)
				{
					// Writes a zero placeholder value. Its file position is recorded so the caller
					// can patch it later through GetSuperBlockInfo.
					WriteField(stream, entry.Tag, dataType, 1, 0, tf8);
					entry.Page = pageNumber;
					if (tf8)
						// position of the 8 bytes of the nominal Strip tag data storage
						entry.OffsetField2 = stream.Position - 8;
					else // TF
						entry.OffsetField = stream.Position - 4;
				}
				// last case is nested TIFFs
				else if (entry.Table != null && entry.Table.Count > 0)
					WriteIfdField(stream, pageNumber, entry, tf8, ref emPos);
			}
			stream.Write(zeroes, 0, tf8 ? 8 : 4);
		}

		private static void WriteField(Stream stream, int tag, TiffDataType type, long count, long offset, bool tf8)
		{
			ByteUtil.Write16(stream, tag);
			ByteUtil.Write16(stream, (int)type);
			if (tf8)
			{
				ByteUtil.Write64(stream, count);
				ByteUtil.Write64(stream, offset);
			}
			else
			{
				ByteUtil.Write32(stream, (int)count);
				ByteUtil.Write32(stream, (int)offset);
			}
		}

		private static void WriteArrayField(Stream stream, TagEntry entry, bool tf8, ref long emPos)
		{
			long[] vals = entry.Values;
			if (vals == null) vals = new long[1];
			int byteCount = TiffReader.LookupByteCount(entry.Type);
			// Number of values that fit inline in the 4- or 8-byte value field. Example: Short in
			// classic gives 4/2 = 2.
			int bufferSize = (tf8 ? 8 : 4) / byteCount;
			int viaBuffer = vals.Length;
			int viaStream = Math.Max(viaBuffer, bufferSize);
			// Pads short arrays so an inline value always fills the whole field.
			if (viaStream > viaBuffer)
			{
				long[] prior = vals;
				vals = new long[viaStream];
				for (int i = 0; i < viaBuffer; i++) vals[i] = prior[i];
			}

			ByteUtil.Write16(stream, entry.Tag);
			ByteUtil.Write16(stream, (int)entry.Type);
			long bb = stream.Position;
			if (tf8)
			{
				ByteUtil.Write64(stream, viaBuffer);
				if (viaBuffer > bufferSize)
				{
					// Data already written to external storage by the classic pass is referenced,
					// not duplicated.
					if (entry.Offset != -1)
					{
						ByteUtil.Write64(stream, entry.Offset);
						return;
					}
					entry.Offset = emPos;
					ByteUtil.Write64(stream, emPos);
					stream.Position = emPos;
				}
			}
			else
			{
				ByteUtil.Write32(stream, viaBuffer);
				if (viaBuffer > bufferSize)
				{
					entry.Offset = emPos;
					ByteUtil.Write32(stream, (int)emPos);
					stream.Position = emPos;
				}
			}
			int j = 0;
			switch (byteCount)
			{
				case 1: while (j < viaStream) stream.WriteByte((byte)(vals[j++] & 0xff)); break;
				case 2: while (j < viaStream) ByteUtil.Write16(stream, (int)vals[j++]); break;
				case 4: while (j < viaStream) ByteUtil.Write32(stream, (int)vals[j++]); break;
				case 8: while (j < viaStream) ByteUtil.Write64(stream, vals[j++]); break;
				default:
                    if (tf8) while (j < viaStream) ByteUtil.Write64(stream, vals[j++]);
                    else while (j < viaStream) ByteUtil.Write32(stream, (int)vals[j++]);
					break;
			}
			if (viaBuffer > bufferSize)
			{
				emPos = stream.Position;
				// Returns to the end of this entry so the next entry follows it, and advances
				// emPos past the external data.
				stream.Position = bb + (tf8 ? 16 : 8);
			}
		}

		private static void WriteBufferField(Stream stream, TagEntry entry, bool tf8, ref long emPos)
		{
			byte[] buffer = entry.Data;
			if (buffer == null) buffer = new byte[1];
			int bufferSize = tf8 ? 8 : 4;
			int viaBuffer = buffer.Length;
			int viaStream = Math.Max(viaBuffer, bufferSize);
			if (viaStream > viaBuffer)
			{
				byte[] prior = buffer;
				buffer = new byte[viaStream];
				for (int i = 0; i < viaBuffer; i++) buffer[i] = prior[i];
			}

			ByteUtil.Write16(stream, entry.Tag);
			ByteUtil.Write16(stream, (int)entry.Type);
			long bb = stream.Position;
			if (tf8)
			{
				ByteUtil.Write64(stream, viaBuffer);
				if (viaBuffer > bufferSize)
				{
					if (entry.Offset != -1)
					{
						ByteUtil.Write64(stream, entry.Offset);
						return;
					}
					entry.Offset = emPos;
					ByteUtil.Write64(stream, emPos);
					stream.Position = emPos;
				}
			}
			else
			{
				ByteUtil.Write32(stream, viaBuffer);
				if (viaBuffer > bufferSize)
				{
					entry.Offset = emPos;
					ByteUtil.Write32(stream, (int)emPos);
					stream.Position = emPos;
				}
			}
			stream.Write(buffer, 0, viaStream);
			if (viaBuffer > bufferSize)
			{
				emPos = stream.Position;
				stream.Position = bb + (tf8 ? 16 : 8);
			}
		}

		private static void WriteIfdField(Stream stream, int pageNumber, TagEntry entry, bool tf8, ref long emPos)
		{
			if (entry.Offset != -1)
			{
				WriteField(stream, entry.Tag, entry.Type, 1, entry.Offset, tf8);
				return;
			}

			entry.Offset = emPos;
			WriteField(stream, entry.Tag, entry.Type, 1, emPos, tf8);
			long finalPosition = stream.Position;

			stream.Position = emPos;
			// A nested table typed Ifd is written in classic layout; any other type is written as
			// BigTIFF.
			bool isTF8NestedTiff = entry.Type != TiffDataType.Ifd;
			// Reserves the nested IFD's own size first, so its external data lands after it.
			emPos += GetIfdSize(entry.Table.Count, isTF8NestedTiff);
			WritePageHeader(stream, pageNumber, isTF8NestedTiff, entry.Table, ref emPos);

			stream.Position = finalPosition;
		}

		private static int WritePageData(Stream stream, byte[] data, IEnumerator<byte[]> rowData,
			int width, int height, int components, int precInBytes,
			int rowsPerStrip, TiffCompression compression, TiffPredictor predictor,
			out long[] stripOffsets, out long[] stripByteCounts, IJobController pv)
		{
			int imageSize = width * height * components * precInBytes;

			if (rowsPerStrip < height)
			{
				// Strip count rounds up. Example: 3100 rows at 1024 per strip gives 4 strips.
				stripOffsets = new long[(height + rowsPerStrip - 1) / rowsPerStrip];
				stripByteCounts = new long[stripOffsets.Length];
			}
			else
			{
				rowsPerStrip = height;
				stripOffsets = new long[] { 0 };
				stripByteCounts = new long[] { imageSize };
			}
			// Empty pages write no data. The strip arrays are left at their defaults.
			if (imageSize == 0 || (data != null && data.Length == 0)) return 0;
			long pos = stream.Position;

			int rowSize = imageSize / height;
			int rowBytes = rowsPerStrip * rowSize;
			if (compression == TiffCompression.Lzw || compression == TiffCompression.LZ4)
			{
				Func<byte[], int, int, Stream, int> encode = compression == TiffCompression.Lzw ? TiffLzw.Encode : (Func<byte[], int, int, Stream, int>)EncodeLZ4;
				if (data == null) data = Assemble(rowData, rowSize, imageSize);
				else if (predictor == TiffPredictor.HorizontalDifferencing) data = (byte[])data.Clone();
				if (predictor == TiffPredictor.HorizontalDifferencing)
					ImageUtil.EncodeHorizontalDifference(data, width * components, height, precInBytes * 8);
				// Extra capacity of up to half a strip (capped at 1 MiB) allows for LZW output
				// growing on incompressible data.
				using (var buffer = new MemoryStream(rowBytes + (Math.Min(rowBytes / 2, 0x100000))))
				{
					stripOffsets[0] = pos;
					stripByteCounts[0] = encode(data, 0, rowBytes, buffer);
					// GetBuffer avoids copying. Only the encoded byte count is written, since the
					// buffer may hold stale bytes from earlier strips.
					stream.Write(buffer.GetBuffer(), 0, (int)stripByteCounts[0]);
					for (int i = 1; i < stripOffsets.Length; i++)
					{
						// Compressed strips are packed back to back, so each offset is the
						// previous offset plus its size.
						stripOffsets[i] = stripOffsets[i - 1] + stripByteCounts[i - 1];
						int cbRows = Math.Min(rowBytes, imageSize - rowBytes * i);
						buffer.Position = 0;
						stripByteCounts[i] = encode(data, rowBytes * i, cbRows, buffer);
						stream.Write(buffer.GetBuffer(), 0, (int)stripByteCounts[i]);
					}
				}
			}
			else
			{   // no compression
				if (data != null)
					stream.Write(data, 0, imageSize);
				else
				{
					// 'Immediate' fork for small/inexpensive latency-sensitive async jobs sync jobs
					if (pv != null && height >= 4000)
					{
						using (var job = pv.StartNestedJob(1.0))
						{
							while (rowData.MoveNext())
							{
								data = rowData.Current;
								if (data == null || data.Length != rowSize)
								{
									// On a missing or wrongly sized row, the stream is moved to
									// the end of the full image extent. Strip offsets and counts
									// then still describe imageSize bytes.
									stream.Seek(pos + imageSize, SeekOrigin.Begin);
									break;
								}
								stream.Write(data, 0, data.Length);
								job.AbortThrow();
							}
						}
					}
					else
					{
						while (rowData.MoveNext())
						{
							data = rowData.Current;
							if (data == null || data.Length != rowSize)
							{
								stream.Seek(pos + imageSize, SeekOrigin.Begin);
								break;
							}
							stream.Write(data, 0, data.Length);
						}
					}
					stream.Seek(pos + imageSize, SeekOrigin.Begin);
				}
				stripOffsets[0] = pos;
				stripByteCounts[0] = rowBytes;
				for (int i = 1; i < stripOffsets.Length; i++)
				{
					stripOffsets[i] = stripOffsets[i - 1] + rowBytes;
					stripByteCounts[i] = rowBytes;
				}

				// The last strip holds only the remaining rows. Example: 3100 rows at 1024 per
				// strip leaves a 28-row final strip.
				rowBytes = imageSize % rowBytes;
				if (rowBytes != 0) stripByteCounts[stripByteCounts.Length - 1] = rowBytes;
			}

			return (int)(stream.Position - pos);
		}

		/// <summary>Writes one strip as an LZ4 block (LZ4mm); TiffReader decodes it to the strip's size.</summary>
		private static int EncodeLZ4(byte[] src, int offset, int count, Stream dst)
		{
			byte[] block = LZ4mm.LZ4Codec.Encode64(src, offset, count);
			dst.Write(block, 0, block.Length);
			return block.Length;
		}

		private static int GetIfdSize(int entryCount, bool tf8)
		{
			// Classic: 2-byte count, 12 bytes per entry, 4-byte next pointer. BigTIFF: 8-byte
			// count, 20 bytes per entry, 8-byte next pointer.
			return tf8 ? (entryCount * 20 + 16) : (entryCount * 12 + 6);
		}

		private static int GetEmSize(TagEntry entry, bool tf8)
		{
			int bytes = TiffReader.LookupByteCount(entry.Type) * entry.Count;
			if (entry.Table == null)
				return bytes <= (tf8 ? 8 : 4) ? 0 : bytes;

			// Nested tables are sized in the layout they will be written in, with their external
			// data counted recursively.
			bool subTf8 = entry.Type == TiffDataType.Ifd8;
			bytes = GetIfdSize(entry.Table.Count, subTf8);
			for (int i = 0; i < entry.Table.Count; i++)
				bytes += GetEmSize(entry.Table[i], subTf8);
			return bytes;
		}

		private static byte[] Assemble(IEnumerator<byte[]> data, int rowSize, int size)
		{
			byte[] buffer = new byte[size];
			int pos = 0;
			while (data.MoveNext())
			{
				byte[] row = data.Current;
				// Rows after a missing or wrongly sized one are dropped, and the rest of the
				// buffer stays zero.
				if (row == null || row.Length != rowSize) break; // probably shouldn't happen, but even if it does
				Buffer.BlockCopy(row, 0, buffer, pos, rowSize);
				pos += rowSize;
			}
			return buffer;
		}

		#endregion
		#endregion
	}

	public class TagEntry
	{
		public bool IsEmpty
		{
			// Tag values below 1 mark an entry as empty. GetPageHeader uses this to mean an entry
			// has already been merged.
			get { return Tag < 1; }
		}
		public bool SuperBlock;
		public int Tag;
		public TiffDataType Type;
		public long[] Values;
		public byte[] Data;
		public IList<TagEntry> Table;
		public int Page = -1;
		public long OffsetField = -1;
		public long OffsetField2 = -1;
		public long Offset = -1;
		public int Count = -1;

		public static TagEntry Empty { get { return new TagEntry(); } }

		public TagEntry()
		{
		}

		public TagEntry(int tag, TiffDataType type, long val)
		: this(tag, type, new[] { val })
		{
		}

		public TagEntry(int tag, TiffDataType type, long[] values)
		{
			Tag = tag;
			Type = type;
			Count = values.Length;
			Values = values;
		}

		public TagEntry(int tag, double[] values)
		{
			Tag = tag;
			Type = TiffDataType.Double;
			Count = values.Length;

			Values = Array.ConvertAll(values,
				delegate(double d) { return BitConverter.DoubleToInt64Bits(d); });
		}

		public TagEntry(int tag, string text)
		{
			Tag = tag;
			Type = TiffDataType.Ascii;
			if (string.IsNullOrEmpty(text))
			{
				// An empty or null string is stored as a single NUL.
				Data = new byte[1];
				Count = 1;
				return;
			}
			// The text is encoded as UTF-8, so a "utf-16" label inside it is rewritten to match.
			if (text.Contains("utf-16")) text = text.Replace("utf-16", "utf-8");
			var utf8EncWithNulls = new UTF8Encoding(false, false);
			// The extra byte is the NUL terminator that TIFF ASCII values require, and Count
			// includes it.
			Data = new byte[utf8EncWithNulls.GetByteCount(text) + 1];
			utf8EncWithNulls.GetBytes(text, 0, text.Length, Data, 0);
			Count = Data.Length;
		}

		public TagEntry(int tag, byte[] data)
		{
			Tag = tag;
			Type = TiffDataType.Undefined;
			Count = data.Length;
			Data = data;
		}

		/// <summary>
		/// A SuperBlock entry carries no value. Its field is written as a zero placeholder whose
		/// position is recorded for later patching.
		/// </summary>
		public TagEntry(int tag)
		{
			SuperBlock = true;
			Tag = tag;
			Type = TiffDataType.NoType;
			Count = 1;
		}

		public TagEntry(int tag, bool tf8, IList<TagEntry> table)
		{
			Tag = tag;
			Type = tf8 ? TiffDataType.Ifd8 : TiffDataType.Ifd;
			Count = 1;
			Table = table;
		}

		public TagEntry(TiffTag tag, TiffDataType type, long val)
			: this((int)tag, type, val)
		{
		}

		public TagEntry(TiffTag tag, TiffDataType type, long[] vals)
			: this((int)tag, type, vals)
		{
		}

		public TagEntry(TiffTag tag, double[] vals)
			: this((int)tag, vals)
		{
		}

		public TagEntry(TiffTag tag, string text)
			: this((int)tag, text)
		{
		}

		public TagEntry(TiffTag tag, byte[] data)
			: this((int)tag, data)
		{
		}

		public TagEntry(TiffTag tag)
			: this((int)tag)
		{
		}

		public TagEntry(TiffTag tag, bool tf8, IList<TagEntry> table)
			: this((int)tag, tf8, table)
		{
		}

		public override string ToString()
		{
			return string.Format("TagEntry: {0} {1} x{2}", (TiffTag)Tag, Type, Count);
		}
	}

}
