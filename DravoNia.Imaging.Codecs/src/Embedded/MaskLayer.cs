using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded
{
		/// <summary>
		/// Encapsulates the metadata on each SVIM-owned TIFF tag.
		/// </summary>
		public class MaskLayer: IBinarySerializable
		{
#region Constants	
			/// <summary>
			/// The major (backward-incompatible) version of this file format.
			/// </summary>
			public const int CurrentMajorVersion = 1;
			/// <summary>
			/// The minor (backward-compatible) version of this file format.
			/// </summary>
			public const int CurrentMinorVersion = 1;
#endregion
#region Fields/Properties
			/// <summary>
			/// Whether this version was saved with the <see cref="CurrentMajorVersion"/>
			/// and <see cref="CurrentMinorVersion"/>.
			/// </summary>
			public bool IsCurrent
			{
				get
				{
					return (SavedMajorVersion == CurrentMajorVersion &&
						SavedMinorVersion == CurrentMinorVersion);
				}
			}
		/// <summary>
		/// Whether this version of the mask layer was originally saved using given version
		/// numbers.
		/// </summary>
		public int SavedMajorVersion = CurrentMajorVersion;
		public int SavedMinorVersion = CurrentMinorVersion;
		/// <summary>
		/// Unique ID that matches this mask to an <see cref="Image"/> channel.
		/// </summary>
		public Guid ID;
		/// <summary>
		/// Only a shallow (and not serialized) check is performed: whether or not this layer
		/// is self-consistent w.r.t. the various sizes stored within it.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return (Name != null && MathUtil.Between(MinBits, 8, 32) && MathUtil.Between(MaxBits, 8, 32) && !Size4D.IsNullOrEmpty(Dims));
			}
		}
		/// <summary>
		/// Whether or not the chunks are of a uniform size.
		/// </summary>
		public bool IsRegular
		{
			get
			{
				return !Size4D.IsNullOrEmpty(ChunkDims);
			}
		}
		/// <summary>
		/// A user-defined name describing the mask purpose (optional).
		/// </summary>
		public string Name;
		/// <summary>
		/// The initial display color of the mask at 100% opacity on a black background (optional).
		/// </summary>
		public Color Color = Color.Blue;
		/// <summary>
		/// Whether the mask should be rendered beneath the image with the rendered Z-T
		/// position rather than atop the image (optional).
		/// </summary>
		public bool IsOverlayOn;
		/// <summary>
		/// The display opacity of the mask which overrides the default user overlay opacity (optional).
		/// </summary>
		public float Opacity = 0.5f;
		/// <summary>
		/// Whether or not the mask should be displayed using colors derived from its labels (if present) in
		/// lieu of its <see cref="Color"/> (optional).
		/// </summary>
		public bool IsColorByLabel;
		const int IsColorByLabelKey = 1;
		const int OpacityKey = 2;
		const int IsOverlayOnKey = 3;
		/// <summary>
		/// Lowest precision in bits.
		/// </summary>
		public int MinBits = 8;
		/// <summary>
		/// Highest precision in bits.
		/// </summary>
		public int MaxBits = 8;
		/// <summary>
		/// Overall dimensions of the mask.
		/// </summary>
		public Size4D Dims = Size4D.Empty;
		/// <summary>
		/// Length of Z range covered by the image.
		/// </summary>
		public int ZLen { get { return IsFixedZ ? 1 : Dims.Depth; } }
		/// <summary>
		/// Length of T range covered by the image.
		/// </summary>
		public int TLen { get { return IsFixedT ? 1 : Dims.Span; } }
		/// <summary>
		/// Whether or not the mask varies in Z.
		/// </summary>
		public bool IsFixedZ;
		/// <summary>
		/// Whether or not the mask varies in T.
		/// </summary>
		public bool IsFixedT;
		/// <summary>
		/// Dimensions of each chunk if they are uniform (use zero for non-uniform sizes).
		/// </summary>
		public Size4D ChunkDims = Size4D.Empty;
		/// <summary>
		/// How the bitmap data in chunks is compressed (if at all).
		/// </summary>
		public MaskCompression ChunkCompression;
		/// <summary>
		/// Chunk framework that generally mirrors an <see cref="Image"/>: scan order
		/// is Z, then T, and each frame is broken into an "overhang" grid of zero or
		/// more sub-chunks in X (row major), then Y (regardless of <see cref="Dims"/>
		/// and <see cref="ChunkDims"/>).
		/// </summary>
		public MaskChunk[] Chunks;
		/// <summary>
		/// If the chunk data is loaded, then this is the byte offset where it is located
		/// in the source, how long in bytes it is, and how they are read/written.
		/// If this is -1, then the chunk definitions have not yet been written and this
		/// content is not valid.
		/// </summary>
		[NonSerialized]
		public long ChunkSite;
		/// <summary>
		/// An accelerator map of chunk indexes by the Z and T plane bounds they cover
		/// (allocated lazily upon use).
		/// </summary>
		[NonSerialized]
		public int[,] ChunkMap;
		#endregion
#region Methods
		/// <summary>
		/// Initializes a new instance of the <see cref="MaskLayer"/> class
		/// (which has equivalently empty metadata).
		/// </summary>
		public MaskLayer() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="MaskLayer"/> class.
		/// </summary>
		/// <param name="mask">The mask.</param>
		public MaskLayer(Image mask)
		{
			ID = mask.ID;
			Name = mask.Name ?? "";
			var ovls = ImagingUtility.GetChannelMaskOverlaySettings(mask);
			Color = ovls.Color;
			Opacity = ovls.Opacity;
			IsColorByLabel = mask.IsColorByLabel;
			IsOverlayOn = mask.DisplaySettings.IsOverlayShowing;
			MinBits = mask.Precision;
			MaxBits = mask.Precision;
			IsFixedZ = mask.IsFixedZ;
			IsFixedT = mask.IsFixedT;
			Dims = new Size4D(mask.Width, mask.Height, mask.Depth, mask.Span);
			ChunkDims = new Size4D(mask.Width, mask.Height, 1, 1);
			ChunkCompression = MaskCompression.NoCompression;
			Chunks = null;
			ChunkSite = -1;
			ChunkMap = null;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			if (!IsValid)
				sb.Append("[Invalid] ");
			if (ID != Guid.Empty)
				sb.AppendFormat("#{0:x4}: ", PrettyPrinter.GetLast16(ID));
			if (!string.IsNullOrWhiteSpace(Name))
				sb.AppendFormat("\"{0}\" ", Name);
			if (!Color.IsEmpty)
				sb.AppendFormat("Color={0} ", StringUtil.ToHexRgb(Color));
			sb.AppendFormat("{0}×{1}×{2}×{3}", Dims.Width, Dims.Height, Dims.Depth, Dims.Span);
			if (MinBits == MaxBits)
				sb.AppendFormat("×{0}bpp [{1:N0} bytes] ", MinBits, Dims.Volume * (MinBits / 8));
			else
				sb.AppendFormat(" [{0}-{1}bpp] [{2:N0} pixels] ", MinBits, MaxBits, Dims.Volume);
			if (IsFixedZ)
				sb.Append("[FixedZ] ");
			if (IsFixedT)
				sb.Append("[FixedT] ");
			if (Chunks != null && Chunks.Length > 1)
			{
				Func<int, string> fmt = (v) => v < 1 ? "_" : v.ToString();
				sb.AppendFormat("in {0} chunks ({1}×{2}×{3}×{4}×{5}bpp) ",
					Chunks.Length,
					fmt(ChunkDims.Width), fmt(ChunkDims.Height),
					fmt(ChunkDims.Depth), fmt(ChunkDims.Span),
					MinBits == MaxBits ? MinBits.ToString() : "_");
				if (ChunkCompression != MaskCompression.NoCompression)
					sb.AppendFormat("[{0}] ", ChunkCompression);
			}
			if (!IsCurrent)
				sb.AppendFormat("Saved=v{0}.{1} (Current=v{2}.{3})",
					SavedMajorVersion, SavedMinorVersion, CurrentMajorVersion, CurrentMinorVersion);
			return sb.ToString();
		}

		/// <summary>
		/// Serializes the state of the object into a low-level
		/// binary buffer in a well-defined, documentable way.
		/// </summary>
		/// <param name="writer">The stream to write into.</param>
		public void Serialize(BinaryWriter writer) { Serialize(writer, false); }
		/// <summary>
		/// Serializes the state of the object into a low-level, binary buffer.
		/// </summary>
		/// <param name="writer">The stream to write into.</param>
		/// <param name="skipChunks">Whether or not the chunk list should be omitted and saved for later call to
		/// <see cref="UpdateChunks"/> (to defer saving the footprint until multiple chunks are written
		/// to the output).  This mostly useful for SVIMs not using the TIFF framework.</param>
		public void Serialize(BinaryWriter writer, bool skipChunks)
		{
			SavedMajorVersion = CurrentMajorVersion;
			SavedMinorVersion = CurrentMinorVersion;
			BinarySerializationUtil.WriteVersion32(writer, SavedMajorVersion, SavedMinorVersion);
			// minor tags
			WriteMinorTags(writer);
			// major tags
			writer.Write(ID.ToByteArray());
			writer.Write(Name);
			writer.Write(Color.ToArgb());
			writer.Write((byte)MinBits);
			writer.Write((byte)MaxBits);
			BinarySerializationUtil.WriteFlags8(writer, IsFixedZ, IsFixedT);
			WriteSize4D(writer, Dims);
			WriteSize4D(writer, ChunkDims);
			writer.Write((ushort)ChunkCompression);
			if (skipChunks)
				ChunkSite = BinarySerializationUtil.Shift(writer, GetChunksWriteLength());
			else
				WriteChunks(writer, Chunks);
		}
		/// <summary>
		/// Updates <see cref="Chunks"/> in an output buffer for which all prior writes
		/// have been flushed (otherwise overwrites file blocks).  See also <see cref="Serialize(System.IO.BinaryWriter,bool)"/>.
		/// </summary>
		/// <param name="writer">The stream to update.</param>
		public void UpdateChunks(BinaryWriter writer)
		{
			long cp = writer.BaseStream.Position;
			writer.BaseStream.Position = ChunkSite;
			WriteChunks(writer, Chunks);
			writer.BaseStream.Position = cp;
		}

		/// <summary>
		/// Deserializes the state of this object from a low-level, binary buffer.
		/// </summary>
		/// <param name="reader">The stream to read from.</param>
		/// <returns></returns>
		public bool Deserialize(BinaryReader reader)
		{
			// version header
			BinarySerializationUtil.ReadVersion32(reader, out SavedMajorVersion, out SavedMinorVersion);
			if (SavedMajorVersion != CurrentMajorVersion)
				return false; // unsupported version
			// minor header -- tagged and versioned by MaskLayer, not MinorVer
			ReadMinorTags(reader);
			// major tags
			ID = new Guid(reader.ReadBytes(16));
			Name = reader.ReadString();
			Color = Color.FromArgb(reader.ReadInt32());
			MinBits = reader.ReadByte();
			MaxBits = reader.ReadByte();
			var flags = BinarySerializationUtil.ReadFlags8(reader);
			IsFixedZ = flags[0];
			IsFixedT = flags[1];
			Dims = ReadSize4D(reader);
			ChunkDims = ReadSize4D(reader);
			ChunkCompression = (MaskCompression)reader.ReadUInt16();
			Chunks = ReadChunks(reader);
			return true;
		}
		void WriteMinorTags(BinaryWriter writer)
		{
			long it = writer.BaseStream.Position;
			writer.Write(0); // length (placeholder)
			BinarySerializationUtil.WriteHeader(writer, 0, 0, new[]{IsColorByLabelKey, OpacityKey, IsOverlayOnKey},
				(w, k) => {
					switch (k)
					{
					case IsColorByLabelKey:
						w.Write(IsColorByLabel);
						break;
					case OpacityKey:
						w.Write((double)Opacity);
						break;
					case IsOverlayOnKey:
						w.Write(IsOverlayOn);
						break;
				}});
			long end = writer.BaseStream.Position;
			writer.BaseStream.Position = it;
			writer.Write((int)(end - it) - sizeof(int)); // length value
			writer.BaseStream.Position = end;
		}
		void ReadMinorTags(BinaryReader reader)
		{
			var len = reader.ReadInt32(); // length
			if (len <= 0)
				return;
			BinarySerializationUtil.ReadHeader(reader, 0, (r, k, ignored1, ignored2) => {
				switch (k)
				{
					case IsColorByLabelKey:
						IsColorByLabel = r.ReadBoolean();
						break;
					case OpacityKey:
						Opacity = (float)r.ReadDouble();
						break;
					case IsOverlayOnKey:
						IsOverlayOn = r.ReadBoolean();
						break;
				}});
		}

		/// <summary>
		/// Writes the size 4 D.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="sz">The sz.</param>
		public static void WriteSize4D(BinaryWriter writer, Size4D sz)
		{
			if (sz == null)
				sz = Size4D.Empty;
			writer.Write(sz.Width);
			writer.Write(sz.Height);
			writer.Write(sz.Depth);
			writer.Write(sz.Span);
		}

		/// <summary>
		/// Reads the size 4 D.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public static Size4D ReadSize4D(BinaryReader reader)
		{
			var width = reader.ReadInt32();
			var height = reader.ReadInt32();
			var depth = reader.ReadInt32();
			var span = reader.ReadInt32();
			return new Size4D(width, height, depth, span);
		}

		/// <summary>
		/// Writes the chunks.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="chunks">The chunks.</param>
		public unsafe static void WriteChunks(BinaryWriter writer, MaskChunk[] chunks)
		{
			if (chunks == null)
			{
				writer.Write(0); // length
				return;
			}
			writer.Write(chunks.Length);
			byte[] buf = new byte[chunks.Length * sizeof(MaskChunk)];
			fixed (byte* p = buf)
			{
				MaskChunk* fixp = (MaskChunk*)p;
				for (int i = 0; i < chunks.Length; ++i)
					*fixp++ = chunks[i];
			}
			writer.Write(buf);
		}
		/// <summary>
		/// Reads the chunks.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public unsafe static MaskChunk[] ReadChunks(BinaryReader reader)
		{
			var length = reader.ReadInt32();
			if (length < 1)
				return new MaskChunk[0];
			if ((long)length * sizeof(MaskChunk) > 1e9)
				throw new NotSupportedException(
					string.Format("Mask chunk count exceeds buffer limit ({0:N0} > 1 GB / {1} bytes)",
						length, sizeof(MaskChunk)));
			var buf = new byte[length * sizeof(MaskChunk)];
			reader.Read(buf, 0, buf.Length);
			var chunks = new MaskChunk[length];
			fixed (byte* p = buf)
			{
				MaskChunk* fixp = (MaskChunk*)p;
				for (int i = 0; i < length; ++i)
					chunks[i] = *fixp++;
			}
			return chunks;
		}
		/// <summary>
		/// Returns the number of bytes needed to write the current <see cref="Chunks"/>.
		/// </summary>
		/// <returns>The number of bytes needed to write out the chunks.</returns>
		unsafe int GetChunksWriteLength()
		{
			return sizeof(int) + (Chunks == null ? 0 : Chunks.Length) * sizeof(MaskChunk);
		}
		/// <summary>
		/// Gets an entire frame of a mask chunk.
		/// </summary>
		/// <param name="stream">A stream opened to the same underlying file/data block
		/// that this mask's description was read from.</param>
		/// <param name="z">The Z coordinate of the frame.</param>
		/// <param name="t">The T coordinate of the frame.</param>
		/// <param name="frameData">A buffer to read the frame data into.  If null or
		/// too small, it will be (re)allocated (upon return its length will contain
		/// the size of the frame and its contents will define at least the bounding
		/// box of the data returned).  The filled are follows the image raster
		/// convention (top-down interpretation of the bottom-up storage framework,
		/// all data bit-packed and aligned to byte boundaries at the start of each
		/// row).</param>
		/// <returns>The size in bytes of the frame, -1 if there was an error, or 0
		/// if there was no mask data in the given plane.</returns>
		public int GetFrame(Stream stream, int z, int t, ref byte[] frameData)
		{
			// find the first spanning chunk
			int ci = GetChunkIndex(z, t);
			if (ci == -1)
				return 0;
			int frameLength = Dims.Width * Dims.Height * (MaxBits / 8);
			if (frameData == null || frameData.Length < frameLength)
				frameData = new byte[frameLength];
			// read through them as needed
			Rectangle roi = new Rectangle(0, 0, Dims.Width, Dims.Height);
			int read = 0;
			int fails = 0;
			for (; ci < Chunks.Length && Chunks[ci].Contains(z, t); ++ci)
			{
				var chunk = Chunks[ci];
				if (chunk.Bits == MaxBits)
				{
					int got = chunk.Read2D(stream, chunk.Bounds, z, t, frameData, roi);
					if (got < 0)
						++fails;
					read += Math.Abs(got);
				}
				else
					++fails;
			}
			return fails <= 0 ? read : -read;
		}
		/// <summary>
		/// Allocates and reads the smallest rectangle that encloses all data in a plane and region of the mask.
		/// This is useful/efficient only when the chunks are super-verticals.
		/// </summary>
		/// <param name="stream">A stream opened to the same underlying file/data block
		/// that this mask's description was read from.</param>
		/// <param name="roi">The ROI to extract using bounding box logic.</param>
		/// <param name="z">The Z coordinate of the frame.</param>
		/// <param name="t">The T coordinate of the frame.</param>
		/// <param name="fieldData">A buffer to read the field data into.  If null,
		/// too small, it will be (re)allocated (upon return its length will contain
		/// the size of the chunk field and its contents will define at least the bounding
		/// box of the data returned).  The filled area is aligned with <see cref="Bounds"/>
		/// and follows the image raster convention (top-down interpretation of the bottom-up
		/// storage framework, all data bit-packed and aligned to byte boundaries at the start
		/// of each row).  If the <see cref="Rectangle.Height"/> or <see cref="Rectangle.Width"/>
		/// of the return value are zero (and the <see cref="Location"/> the origin) then
		/// there was no data in the given ROI.</param>
		/// <returns>The rectangle containing the valid mask data within <paramref name="roi"/>.</returns>
		public Rectangle GetChunkField(Stream stream, Rectangle roi, int z, int t, ref byte[] fieldData)
		{
			// find the first spanning chunk
			int ci = GetChunkIndex(roi.X, roi.Y, z, t);
			if (ci == -1)
				return Rectangle.Empty;
			var chunk = Chunks[ci];
			Rectangle frf = chunk.Bounds; // field rectangle (may grow)
			int ce = ci + 1; // last spanning chunk
			// since the chunks are sorted by (x, y) order, we can, at worse, expect
			// a chunk which is the entire ROI width and exactly one height of chunk
			while (ce < Chunks.Length && Chunks[ce].Contains(z, t) && !frf.Contains(roi.Right - 1, roi.Bottom - 1))
			{
				var cr = Chunks[ce++].Bounds;
				if (cr.X < roi.Right)
					frf = Rectangle.Union(frf, cr);
			}
			// allocate the smallest rectangle that will get all the chunks including the
			// overhang sliver
			int frameLength = frf.Width * frf.Height * (MaxBits / 8);
			if (fieldData == null || fieldData.Length < frameLength)
				fieldData = new byte[frameLength];
			// read through them as needed
			bool hit = false;
			for (; ci < ce; ++ci)
			{
				chunk = Chunks[ci];
				if (chunk.Bits != MaxBits)
					continue;
				hit |= chunk.Read2D(stream, frf, z, t, fieldData, frf) > 0;
			}
			return hit ? frf : Rectangle.Empty;
		}
		/// <summary>
		/// Gets the chunk index.
		/// </summary>
		/// <param name="x">X coordinate of target chunk.</param>
		/// <param name="y">Y coordinate of target chunk.</param>
		/// <param name="z">Z coordinate of target chunk.</param>
		/// <param name="t">T coordinate of target chunk.</param>
		/// <returns></returns>
		int GetChunkIndex(int x, int y, int z, int t)
		{
			int ci = GetChunkIndex(z, t);
			if (ci == -1)
				return -1;
			if (ChunkDims.Area != 0)
			{
				// regular mask -- just divvy up the quotient
				int cols = MathUtil.DivUp(Dims.Width, ChunkDims.Width);
				int ci0 = (y / ChunkDims.Height) * cols + x / ChunkDims.Width;
				ci += ci0;
			}
			else if (x != 0 || y != 0)
			{
				// irregular mask -- binary search in this plane then work back to get lowest
				ci = FindFirstChunk(ci, x, y, z, t);
			}
			return ci;
		}
		/// <summary>
		/// Gets the chunk index.
		/// </summary>
		/// <param name="z">Z coordinate of target chunk.</param>
		/// <param name="t">T coordinate of target chunk.</param>
		/// <returns></returns>
		int GetChunkIndex(int z, int t)
		{
			int iz = Dims.Depth, jt = Dims.Span;
			if (IsFixedZ)
			{
				iz = 1;
				z = 0;
			}
			if (IsFixedT)
			{
				jt = 1;
				t = 0;
			}
			if (!(MathUtil.Between(z, 0, iz - 1) && MathUtil.Between(t, 0, jt - 1)))
				throw new ArgumentException(StringUtil.With(
					"Mask plane coordinates ({}, {}) are out of bounds of ({}, {}).", z, t, iz, jt));
			int ci = -1;
			if (ChunkMap == null)
			{
				if (iz * (long)jt > 100000)
					ci = FindFirstChunk(0, 0, 0, z, t);
				else if (IsRegular && ChunkDims.Planes == 1)
				{
					ChunkMap = new int[0, 0];
				}
				else
					ChunkMap = GetChunkMap(iz, jt, Chunks);
			}
			if (ChunkMap != null)
			{
				if (ChunkMap.Length == 0)
				{
					int div = (int)(MathUtil.DivUp(Dims.Width, ChunkDims.Width) * MathUtil.DivUp(Dims.Height, ChunkDims.Height));
					ci = (t * iz + z) * div;
				}
				else
					ci = ChunkMap[z, t];
			}
			return CollUtil.CanIndex(ci, Chunks) ? ci : -1;
		}
		/// <summary>
		/// Computes an index of ordinal chunk positions at (z, t) coordinates.
		/// </summary>
		/// <param name="zLen">Length of the Z coordinate range.</param>
		/// <param name="tLen">Length of the T coordinate range.</param>
		/// <param name="chunks">The chunks to map (must be sorted in scan order).</param>
		/// <returns></returns>
		static int[,] GetChunkMap(int zLen, int tLen, MaskChunk[] chunks)
		{
			var map = new int[zLen, tLen];
			int z = 0, t = 0;
			for (t = 0; t < tLen; ++t)
			for (z = 0; z < zLen; ++z)
				map[z, t] = -1;
			for (int i = 0; i < chunks.Length; ++i)
			{
				var ck = chunks[i];
				if (ck.Z0 < 0 || ck.Z0 >= zLen || ck.T0 < 0 || ck.T0 >= tLen)
					continue;
				if (map[ck.Z0, ck.T0] == -1)
					for (t = ck.T0; t < Math.Min(ck.T1, tLen); ++t)
					for (z = ck.Z0; z < Math.Min(ck.Z1, zLen); ++z)
						map[z, t] = i;
			}
			return map;
		}
		/// <summary>
		/// Locates the first chunk spanning (x, y, z, t) and returns its index (or -1).
		/// </summary>
		/// <param name="ci">Chunk index to start backward scan.</param>
		/// <param name="x">The x value.</param>
		/// <param name="y">The y value.</param>
		/// <param name="z">The z value.</param>
		/// <param name="t">The t value.</param>
		/// <returns></returns>
		int FindFirstChunk(int ci, int x, int y, int z, int t)
		{
			ci = Array.BinarySearch(Chunks, ci, Chunks.Length - ci, MaskChunk.Target(x, y, z, t));
			if (ci < 0)
				ci = ~ci;
			while (CollUtil.CanIndex(--ci, Chunks) && Chunks[ci].Contains(z, t))
			{
				// NOP
			}
			return ++ci;
		}
#endregion
 }
}
