using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using LZ4mm;

using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded
{
	/// <summary>
	/// Notes:
	///   * All values are in image pixel coordinates
	///   * The bounding box is half open:  0 couunts but 2 doesn't
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 52)]
	public struct MaskChunk : IComparable<MaskChunk>
	{
		[FieldOffset(0)] public int X0;          /// First valid index in x dimension (inclusive)
		[FieldOffset(4)] public int X1;          /// Bounding box limit in x dimension (exclusive)

		[FieldOffset(8)]  public int Y0;         /// First valid index in y dimension (inclusive)
		[FieldOffset(12)] public int Y1;         /// Bounding box limit in y dimension (exclusive)

		[FieldOffset(16)] public int Z0;         /// First valid index in z dimension (inclusive)
		[FieldOffset(20)] public int Z1;         /// Bounding box limit in z dimension (exclusive)

		[FieldOffset(24)] public int T0;         /// First valid index in t (time) dimension (inclusive)
		[FieldOffset(28)] public int T1;         /// Bounding box limit in t (time) dimension (exclusive)

	  [FieldOffset(32)] public ushort Bits;    /// Pixel bit depth: 1, 8, or 16
	  [FieldOffset(34)] public MaskCompression Compression;    /// Compression scheme for mask data in file

		[FieldOffset(36)] public long Offset;    /// File byte offset to mask data
		[FieldOffset(44)] public int Size;       /// Size of data in file (bytes)

		[FieldOffset(48)] public int RawSize;    /// Uncompressed size of mask data (bytes)

		public int Width  { get { return X1 - X0; } }
		public int Height { get { return Y1 - Y0; } }
		public int Depth { get { return Z1 - Z0; } }
		public int Span { get { return T1 - T0; } }

		public Rectangle Bounds { get { return new Rectangle(X0, Y0, Width, Height); } }
		public Size4D Volume { get { return new Size4D(Width, Height, Depth, Span); } }

		public override string ToString()
		{
			return
				Size == RawSize ?
					string.Format("{0}×{1}×{2}×{3}×{4}bpp [{5:N0} bytes] @{6:x8}", Width, Height, Depth, Span, Bits, RawSize, Offset) :
					string.Format("{0}×{1}×{2}×{3}×{4}bpp [{5:N0} bytes] [{6}: {7:N0} bytes] @{8:x8}", Width, Height, Depth, Span, Bits, RawSize, Compression, Size, Offset);
		}

		public void Set4D(int x0, int x1, int y0, int y1, int z0, int z1, int t0, int t1)
		{
			this.X0 = x0;
			this.X1 = x1;
			this.Y0 = y0;
			this.Y1 = y1;
			this.Z0 = z0;
			this.Z1 = z1;
			this.T0 = t0;
			this.T1 = t1;
		}

		public bool Contains(int z, int t) { return t >= T0 && t < T1 && z >= Z0 && z < Z1; }

		public int CompareTo(MaskChunk other)
		{
			// Order is t, then z, then y, then x, matching the plane order used by GetOffset.
			if (T0 != other.T0) return T0.CompareTo(other.T0);
			if (Z0 != other.Z0) return Z0.CompareTo(other.Z0);
			if (Y0 != other.Y0) return Y0.CompareTo(other.Y0);
			return X0.CompareTo(other.X0);
		}

		public static MaskChunk Target(int x, int y, int z, int t)
		{
			// Unit box at one voxel, usable as a search key since CompareTo uses only the lower
			// corners.
			return new MaskChunk { X0 = x, X1 = x + 1, Y0 = y, Y1 = y + 1, Z0 = z, Z1 = z + 1, T0 = t, T1 = t + 1, Bits = 0, Compression = MaskCompression.NoCompression, Offset = 0, Size = 0, RawSize = 0 };
		}

		public int Read4D(Stream stream, byte[] dst)
		{
			stream.Position = Offset;
			int n;
			if (Compression == MaskCompression.LZ4HC || Compression == MaskCompression.LZ4)
			{
				// RawSize must fit dst, or decoding would write past the buffer.
				if (Size < 0 || RawSize < 0 || RawSize > dst.Length)
					throw new InvalidDataException("Invalid mask chunk size");
				var avail = AvailableBytes(stream);
				// Returns minus the bytes left so callers can tell a truncated file from a decoded
				// count.
				if (Size > avail)
					return -avail; //must have hit an end of stream
				var src = new byte[Size];
				n = stream.Read(src, 0, Size);
				if (n == Size)
					return LZ4Codec.Decode64(src, 0, Size, dst, 0, RawSize, true);
			}
			else if (Compression == MaskCompression.NoCompression)
			{
				// Reads a full dst; success only if that matches the stored Size.
				n = stream.Read(dst, 0, Math.Min(Size, dst.Length));
				if (n == Size)
					return n;
			}
			else
				throw new NotImplementedException("Unknown mask compression");
			return -n;//must have hit an end of stream
		}

		public int Read2D(Stream stream, Rectangle roi, int z, int t, byte[] dst, Rectangle dstBounds)
		{
			var bounds = Bounds;
			roi.Intersect(bounds);
			roi.Intersect(dstBounds);
			if (roi.Width <= 0 || roi.Height <= 0)
				return 0;

			// Whole single-plane block into a matching destination takes the direct path with no
			// row copies.
			if (roi == bounds && roi == dstBounds && t == T1 - 1 && t == T0 && z == Z1 - 1 && z == Z0)
				return Read4D(stream, dst);

			// Rectangles are widened to byte units so offsets and strides below count bytes, not
			// pixels.
			var bs = (Bits + 7) / 8;
			roi = roi.ToBytes(bs);
			bounds = bounds.ToBytes(bs);
			dstBounds = dstBounds.ToBytes(bs);
			// Coordinates become relative to the block origin, making roi.Y and roi.X offsets into
			// its planes.
			roi.Offset(-X0 * bs, -Y0);
			bounds.Offset(-X0 * bs, -Y0);
			dstBounds.Offset(-X0 * bs, -Y0);

			var srcIndex = GetOffset(z, t) + roi.Y * bounds.Width + roi.X;
			var dstIndex = (roi.Y - dstBounds.Y) * dstBounds.Width + (roi.X - dstBounds.X);
			// Row gaps in source and destination; both zero means rows are contiguous and one copy
			// suffices.
			var skip1 = bounds.Width - roi.Width;
			var skip2 = dstBounds.Width - roi.Width;

			int n, sum = 0;
			if (Compression == MaskCompression.NoCompression)
			{
				if (skip1 == 0 && skip2 == 0)
				{
					// Contiguous case reads the whole region in one call.
					stream.Position = Offset + srcIndex;
					n = stream.Read(dst, dstIndex, roi.Width * roi.Height);
					sum += n;
				}
				else
				{
					for (int y = 0; y < roi.Height; y++)
					{
						stream.Position = Offset + srcIndex;
						n = stream.Read(dst, dstIndex, roi.Width);
						sum += n;
						// A short row read means the stream ended; the remaining rows are not
						// attempted.
						if (n != roi.Width)
							break;
						srcIndex += roi.Width + skip1;
						dstIndex += roi.Width + skip2;
					}
				}

				// A negative total signals a partial read.
				if (sum != roi.Width * roi.Height)
					return -sum; //unexpected end of stream

				return sum;
			}
			else if (Compression == MaskCompression.LZ4 || Compression == MaskCompression.LZ4HC)
			{
				// RawSize may not exceed the full 4D block in bytes; the long product avoids int
				// overflow.
				if (Size < 0 || RawSize < 0 || RawSize > (long)bounds.Width * bounds.Height * Depth * Span)
					throw new InvalidDataException("Invalid mask chunk size");
				stream.Position = Offset;
				var avail = AvailableBytes(stream);
				if (Size > avail)
					return -avail; //unexpected end of stream

				var src = new byte[Size];
				// The whole block is decoded even when only a small region is wanted.
				var raw = new byte[RawSize];
				n = stream.Read(src, 0, Size);

				if (n != Size)
					return -n; //unexpected end of stream

				n = LZ4Codec.Decode64(src, 0, Size, raw, 0, RawSize, true);

				if (n > 0)
				{
					// Checks the last byte of the region lies within the decoded data before
					// copying.
					var srcEnd = srcIndex + (long)(roi.Height - 1) * bounds.Width + roi.Width;
					if (srcIndex < 0 || srcEnd > n)
						throw new InvalidDataException("Invalid mask chunk size");
					if (skip1 == 0 && skip2 == 0)
					{
						Buffer.BlockCopy(raw, srcIndex, dst, dstIndex, roi.Width * roi.Height);
					}
					else
					{
						for (int y = 0; y < roi.Height; y++)
						{
							Buffer.BlockCopy(raw, srcIndex, dst, dstIndex, roi.Width);
							srcIndex += roi.Width + skip1;
							dstIndex += roi.Width + skip2;
						}
					}
				}
				// Returns the decoded length, not the bytes copied to dst; zero or negative skips
				// the copy.
				return n;
			}
			else
				throw new NotImplementedException("Unknown mask compression");
		}

		public int GetOffset(int z, int t)
		{
			// Byte offset of plane (z, t) inside the decoded block, planes ordered t-major; e.g.
			// 10×4 at 16 bits, T0=Z0=0, Depth 3: (1*3+2)*4*10*2 = 400.
			return ((t - T0) * Depth + (z - Z0)) * Height * Width * ((Bits + 7) / 8);
		}

		private int AvailableBytes(Stream stream)
		{
			// An offset at or past the end gives zero; large remainders are capped at
			// int.MaxValue.
			long avail = stream.Length - Offset;
			return avail <= 0 ? 0 : (int)Math.Min(avail, int.MaxValue);
		}
	}
}
