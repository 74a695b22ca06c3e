// Stands in for the LZMA SDK's SevenZip.Compression.LZMA encoder and decoder under the names
// DravoNia.Utility uses (LzmaEncoder, LzmaDecoder). The coding is real LZMA, done by the NuGet
// package SharpCompress (SharpCompress.Compressors.LZMA.LzmaStream): the 5 property bytes and the
// raw stream are those of the .lzma format.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	/// <summary>Raw LZMA encoder; the 5 property bytes are written apart (WriteCoderProperties).</summary>
	public class LzmaEncoder
	{
		int dictionarySize = 1 << 22;
		int numFastBytes = 32;
		bool endMarker;

		/// <summary>
		/// Takes the settings by name. Literal context bits, literal position bits and position
		/// state bits can only be 3, 0 and 2 (the LZMA defaults); the algorithm and match finder
		/// are accepted as given.
		/// </summary>
		public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
		{
			if (propIDs == null) throw new ArgumentNullException("propIDs");
			if (properties == null || properties.Length != propIDs.Length) throw new InvalidParamException("One value per property is needed.");
			for (int i = 0; i < propIDs.Length; i++)
			{
				object v = properties[i];
				switch (propIDs[i])
				{
					case CoderPropID.DictionarySize:
						dictionarySize = (int)v;
						if (dictionarySize < 1 || dictionarySize > (1 << 30)) throw new InvalidParamException("Dictionary size out of range.");
						break;
					case CoderPropID.NumFastBytes:
						numFastBytes = (int)v;
						if (numFastBytes < 5 || numFastBytes > 273) throw new InvalidParamException("Fast bytes out of range.");
						break;
					case CoderPropID.EndMarker:
						endMarker = (bool)v;
						break;
					case CoderPropID.LitContextBits:
						if ((int)v != 3) throw new InvalidParamException("Only 3 literal context bits are supported.");
						break;
					case CoderPropID.LitPosBits:
						if ((int)v != 0) throw new InvalidParamException("Only 0 literal position bits are supported.");
						break;
					case CoderPropID.PosStateBits:
						if ((int)v != 2) throw new InvalidParamException("Only 2 position state bits are supported.");
						break;
					case CoderPropID.Algorithm:
					case CoderPropID.MatchFinder:
						break;
					default:
						throw new InvalidParamException("Unknown property " + propIDs[i]);
				}
			}
		}

		LzmaEncoderProperties Settings { get { return new LzmaEncoderProperties(endMarker, dictionarySize, numFastBytes); } }

		/// <summary>Writes the 5 property bytes: lc/lp/pb, then the dictionary size (little-endian).</summary>
		public void WriteCoderProperties(Stream outStream)
		{
			byte[] props = new byte[5];
			props[0] = (byte)((2 * 5 + 0) * 9 + 3);
			for (int i = 0; i < 4; i++) props[1 + i] = (byte)(dictionarySize >> (8 * i));
			outStream.Write(props, 0, 5);
		}

		/// <summary>
		/// Encodes inStream from its position (inSize bytes, or to its end when negative) onto
		/// outStream as raw LZMA, without the property bytes.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			var target = new KeepOpenStream(outStream);
			using (var lzma = new LzmaStream(Settings, false, target))
			{
				byte[] buf = new byte[1 << 16];
				long done = 0;
				while (inSize < 0 || done < inSize)
				{
					int want = inSize < 0 ? buf.Length : (int)Math.Min(buf.Length, inSize - done);
					int n = inStream.Read(buf, 0, want);
					if (n <= 0) break;
					lzma.Write(buf, 0, n);
					done += n;
					if (progress != null) progress.SetProgress(done, -1);
				}
			}
		}
	}

	/// <summary>Raw LZMA decoder, set up from the 5 property bytes.</summary>
	public class LzmaDecoder
	{
		byte[] properties;

		public void SetDecoderProperties(byte[] properties)
		{
			if (properties == null || properties.Length < 5) throw new InvalidParamException("5 property bytes are needed.");
			if (properties[0] >= 9 * 5 * 5) throw new InvalidParamException("Bad lc/lp/pb byte.");
			this.properties = (byte[])properties.Clone();
		}

		/// <summary>
		/// Decodes inSize bytes of inStream onto outStream until outSize bytes are written (or,
		/// when outSize is negative, to the end marker). Throws DataErrorException on bad data.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			if (properties == null) throw new InvalidOperationException("SetDecoderProperties was not called.");
			long written = 0;
			try
			{
				using (var lzma = new LzmaStream(properties, new KeepOpenStream(inStream), inSize, outSize))
				{
					byte[] buf = new byte[1 << 16];
					int n;
					while ((outSize < 0 || written < outSize) && (n = lzma.Read(buf, 0, outSize < 0 ? buf.Length : (int)Math.Min(buf.Length, outSize - written))) > 0)
					{
						outStream.Write(buf, 0, n);
						written += n;
						if (progress != null) progress.SetProgress(-1, written);
					}
				}
			}
			catch (Exception e) when (!(e is DataErrorException))
			{
				throw new DataErrorException(e.Message, e);
			}
			if (outSize >= 0 && written != outSize) throw new DataErrorException();
		}
	}

	/// <summary>Passes through to a stream that the LZMA stream must not close.</summary>
	class KeepOpenStream : Stream
	{
		readonly Stream inner;
		public KeepOpenStream(Stream inner) { this.inner = inner; }
		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return inner.CanWrite; } }
		public override long Length { get { return inner.Length; } }
		public override long Position { get { return inner.Position; } set { throw new NotSupportedException(); } }
		public override void Flush() { inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
		protected override void Dispose(bool disposing) { }
	}
}
