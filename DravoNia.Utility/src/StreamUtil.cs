using System;
using System.IO;
using System.IO.Compression;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace DravoNia.Utility {
	/// <summary>
	/// Helpers for aligning, reading, copying, compressing and detecting compressed streams;
	/// seeking helpers change the caller's stream position.
	/// </summary>
	public static class StreamUtil {
		static LogMessenger Msg = new LogMessenger("StreamUtil");

		public static int DefaultBufSize = 8192;

		#region alignment

		/// <summary>
		/// Moves the stream forward to the next multiple of blockSize and returns that position; a
		/// non-positive blockSize leaves the position unchanged.
		/// </summary>
		public static long Align(Stream stream, long blockSize) {
			long pos = stream.Position;
			long aligned = Align(pos, blockSize);
			if (aligned != pos) stream.Position = aligned; // seek Position to chunck when chunk length set larger
			return aligned;
		}

		/// <summary>
		/// Like Align, but skips the seek when writeSize would fit without it, so the returned
		/// value can equal the current position.
		/// </summary>
		public static long Align(Stream stream, long blockSize, long writeSize) {
			long pos = stream.Position;
			long aligned = Align(pos, blockSize, writeSize);
			if (aligned != pos) stream.Position = aligned; // seek Position to chunck when chunk length set larger
			return aligned;
		}

		/// <summary>
		/// Rounds pos up to a multiple of blockSize, e.g. pos 10 with blockSize 8 gives 16, and pos
		/// 16 stays 16.
		/// </summary>
		public static long Align(long pos, long blockSize) {
			if (blockSize <= 0) return pos;
			long r = pos % blockSize;
			return r==0 ? pos : pos + blockSize - r;
		}

		/// <summary>
		/// With pos 10, blockSize 8 and writeSize 4, the 6 bytes left in the block hold the write,
		/// so pos stays 10; with writeSize 7 it becomes 16. A writeSize below 1 always aligns.
		/// </summary>
		public static long Align(long pos, long blockSize, long writeSize) {
			if (blockSize <= 0) return pos;
			long r = pos % blockSize;
			if (r != 0) {
				r = blockSize - r;
				// see if writeSize will fit within the block seeked to
				// otherwise a separate write operation is needed to seek to the block
				if (writeSize >= 1) {
					// Both checks must fail the fit before padding, so a write larger than the
					// rest of the block can still stay unaligned when its remainder modulo
					// blockSize fits.
					if (writeSize > r) // fit in first block check
						if (writeSize % blockSize > r) // fit in last block check
							pos += r;
				} else pos += r;
			}
			return pos;
		}
		#endregion alignment

		#region reading

		/// <summary>
		/// Returns null instead of throwing for a null, unreadable or unseekable stream; the
		/// position is put back after the read, but not if the read throws.
		/// </summary>
		public static byte[] Peek(Stream stream, SeekOrigin origin, long offset, int count) {
			if (stream==null || !stream.CanRead || !stream.CanSeek) return null;
			long save = stream.Position;
			stream.Seek(offset, origin);
			byte[] bytes = new byte[count];
			// Throws EndOfStreamException when fewer than count bytes are available past offset.
			ReadAll(stream, bytes);
			stream.Position = save;
			return bytes;
		}

		public static void ReadAll(Stream stream, byte[] buffer) { ReadAll(stream, buffer, 0, buffer.Length); }
		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked for; a short stream throws
		/// rather than leaving part of the buffer unfilled.
		/// </summary>
		public static void ReadAll(Stream stream, byte[] buffer, int offset, int count) {
			if (stream == null) throw new ArgumentNullException("stream");
			if (buffer == null) throw new ArgumentNullException("buffer");
			if (offset < 0 || offset > buffer.Length) throw new ArgumentOutOfRangeException("offset");
			if (count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException("count");
			int read;
			while (count > 0) { // this keeps requesting reads from the buffer until count bytes have been read (or exception(EOF) is thrown)
				read = stream.Read(buffer, offset, count); // read returns amount actually read; 0 means EOF
				if (read <= 0) throw new EndOfStreamException();
				offset += read;
				count -= read;
			}
		}

		/// <summary>
		/// Read all remaining bytes into a new byte array
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static byte[] ReadAll(Stream stream) {
			MemoryStream ms;
			// A MemoryStream at position 0 has nothing before the read point, so ToArray holds
			// exactly the remaining bytes.
			if ((ms = stream as MemoryStream) != null && ms.Position == 0) { // fastest case of direct cast; Position set condition works for ShortMemoryStream
				return ms.ToArray();
			}

			byte[] rets;
			if (stream.CanSeek) {
				// Presizes to the remaining length, clamped to 0..int.MaxValue so a large or
				// already-passed stream doesn't overflow the capacity.
				using (ms = new MemoryStream((int)Math.Max(0, Math.Min(stream.Length - stream.Position, int.MaxValue)))) {
					Copy(stream, ms);
					// GetBuffer avoids a second copy, but only when the buffer is exactly full;
					// otherwise it would return trailing unused bytes.
					rets = ms.Capacity == ms.Length ? ms.GetBuffer() : ms.ToArray();
				}
			} else {
				using (ms = new MemoryStream()) {
					Copy(stream, ms);
					rets = ms.ToArray();
				}
			}
			return rets;
		}

		/// <summary>
		/// Returns a new MemoryStream positioned at 0 holding the source's remaining bytes; the
		/// source is read to its end.
		/// </summary>
		public static MemoryStream Copy(this Stream source) {
			MemoryStream ms;
			if ((ms = source as MemoryStream) != null && ms.Position == 0) { // if MemoryStream at position 0, just copy its contents
				return new MemoryStream(ms.ToArray());
			}
			if (source.CanSeek) {
				// This cast is not clamped, so more than int.MaxValue remaining bytes overflows
				// the capacity.
				ms = new MemoryStream((int)(source.Length - source.Position));
			} else {
				ms = new MemoryStream();
			}
			Copy(source, ms);
			ms.Position = 0;
			return ms;
		}

		/// <summary>
		/// Copies one stream to another and returns number of bytes.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		/// <returns></returns>
		public static long Copy(Stream source, Stream destination) { return Copy(source, destination, null); } // new byte[size] is too slow for file, so only pass here if intend to reuse

		/// <summary>
		/// Copies at most count bytes.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		/// <param name="count"></param>
		/// <returns>Actual number written.</returns>
		public static long Copy(Stream source, Stream destination, long count) { return Copy(source, destination, count, null); } // new byte[size] is too slow for file, so only pass here if intend to reuse

		/// <summary>
		/// Copies until Read returns 0 and flushes the destination; a null or empty buffer is
		/// replaced by one of DefaultBufSize.
		/// </summary>
		public static long Copy(Stream source, Stream destination, byte[] buffer) {
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			if (ArrayUtil.IsNullOrEmpty(buffer)) buffer = new byte[DefaultBufSize];
			long total = 0;
			for (; ; ) {
				int read = source.Read(buffer, 0, buffer.Length);
				if (read <= 0) break;
				destination.Write(buffer, 0, read);
				total += read;
			}
			destination.Flush();
			return total;
		}

		/// <summary>
		/// Stops at count bytes or at end of source, whichever comes first; a zero or negative
		/// count copies nothing.
		/// </summary>
		public static long Copy(Stream source, Stream destination, long count, byte[] buffer) {
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");
			// The default buffer is no larger than count, so a small copy doesn't allocate the
			// full 8192 bytes.
			if (ArrayUtil.IsNullOrEmpty(buffer)) buffer = new byte[Math.Min(Math.Max(count, 0), DefaultBufSize)];
			long total = 0;
			while (total < count) {
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count - total));
				if (read <= 0) break;
				destination.Write(buffer, 0, read);
				total += read;
			}
			destination.Flush();
			return total;
		}
		#endregion reading

		#region encoding

		/// <summary>
		/// Any means Gzip. The wrapper keeps disposal of the returned encoder from closing the
		/// caller's stream.
		/// </summary>
		public static Stream GetEncoder(this Stream stream, CompressionType compression = CompressionType.Any) {
			stream = new NonClosingStreamWrapper(stream);
			if (compression == CompressionType.Any) compression = CompressionType.Gzip;
			switch (compression) {
			case CompressionType.None: return stream;
			case CompressionType.Gzip: return new GZipStream(stream, CompressionMode.Compress, true);
			case CompressionType.Bzip2: return new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(stream);
			case CompressionType.Lz4: return K4os.Compression.LZ4.Streams.LZ4Stream.Encode(stream);
			default: throw new NotSupportedException(compression + " not supported.");
			}
		}

		#endregion encoding

		#region decoding

		/// <summary>
		/// Gets a decoded stream, defaulting to Any. Returns the input when compression is not detected.
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static Stream GetDecoder(Stream input) { return GetDecoder(input, CompressionType.Any); }

		/// <summary>
		/// Gets a decoded stream, optionally trying a specific encoder first.
		/// Returns the input when it cannot be decoded by a known type.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="tryFirst">First type to try, then runs normal order if not that type.</param>
		/// <returns></returns>
		public static Stream GetDecoder(Stream input, CompressionType tryFirst) { return GetDecoder(input, tryFirst, false); }

		/// <summary>
		/// Returns the wrapped input undecoded when no format is detected. A non-seekable input is
		/// forced into failFast, since nothing can be rewound after a failed attempt.
		/// </summary>
		public static Stream GetDecoder(Stream input, CompressionType tryFirst, bool failFast) {
			if (input == null) throw new ArgumentNullException("input");
			if (!input.CanRead) throw new NotSupportedException("Unable to read from input.");
			input = new NonClosingStreamWrapper(input);
			failFast = failFast || !input.CanSeek;
#pragma warning disable 219
			long pos = -1;
			// The start position is saved so each failed attempt below can seek back before the
			// next format is tried.
			if (!failFast) pos = input.Position;
			else if (tryFirst == CompressionType.Any) return new ICSharpCode.SharpZipLib.GZip.GZipInputStream(input); // betting on GZip and dont want decoder to swallow stuff; also Pickled object streams are regularly passed through here as non-seekable... so default to GZip when failFast and Any
#pragma warning restore 219
			try {
				Stream tested;
				switch (tryFirst) {
				case CompressionType.None: return input;
				case CompressionType.Gzip:
					// A seekable stream without the gzip marker falls through to the detection
					// order instead of failing in the decoder.
					if (input.CanSeek && !IsGzip(input, true)) break; // dont trust it, try all, return stream if fail; default seek position
					return new ICSharpCode.SharpZipLib.GZip.GZipInputStream(input);
				case CompressionType.Zlib:
					tested = GetTested(new Ionic.Zlib.ZlibStream(input, Ionic.Zlib.CompressionMode.Decompress));
					if (tested != null) return tested;
					throw new InvalidDataException("Input is not " + tryFirst + ".");
				case CompressionType.Deflate:
					tested = GetTested(new Ionic.Zlib.DeflateStream(input, Ionic.Zlib.CompressionMode.Decompress));
					if (tested != null) return tested;
					throw new InvalidDataException("Input is not " + tryFirst + ".");
				case CompressionType.Bzip2:
					if (input.CanSeek && !IsBzip2(input, true)) break;
					return new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(input);
				case CompressionType.Lz4:
					if (input.CanSeek && !IsLz4(input, true)) break;
					return K4os.Compression.LZ4.Streams.LZ4Stream.Decode(input);
				case CompressionType.Lzma:
					tested = DecodeLzma(input); //uses a MemoryStream internally
					if (tested != null) return tested;
					throw new InvalidDataException("Input is not " + tryFirst + ".");
				case CompressionType.Any:
					break;
				default:
					throw new NotImplementedException(tryFirst + " is not handled.");
				}
			}
			catch (Exception e) {
				// With failFast, or for an unhandled type, the error reaches the caller; otherwise
				// the position is restored and detection continues.
				if (failFast || e is NotImplementedException) throw;
				Msg.Debug(e);
				input.Seek(pos, SeekOrigin.Begin); // restore position
			}

			// try encodings, trusting flags
			if (tryFirst != CompressionType.Gzip && IsGzip(input, true))
				try { return new ICSharpCode.SharpZipLib.GZip.GZipInputStream(input); } // not a good candidate until populated, no peek
				catch { input.Seek(pos, SeekOrigin.Begin); } // restore position
			// Formats with magic markers are tried before Zlib, Deflate and LZMA, which have none
			// and can only be checked by attempting a decode.
			if (tryFirst != CompressionType.Bzip2 && IsBzip2(input, true))
				try { return new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(input); } // not a good candidate until populated, no peek
				catch { input.Seek(pos, SeekOrigin.Begin); } // restore position
			if (tryFirst != CompressionType.Lz4 && IsLz4(input, true))
				try { return K4os.Compression.LZ4.Streams.LZ4Stream.Decode(input); }
				catch { input.Seek(pos, SeekOrigin.Begin); } // restore position

			// try Zlib, no flags
			Stream zlib = null;
			// Each attempt is skipped when it matches tryFirst, since that type was already tried
			// above.
			if (tryFirst != CompressionType.Zlib) {
				zlib = GetTested(new Ionic.Zlib.ZlibStream(input, Ionic.Zlib.CompressionMode.Decompress));
				if (zlib != null) return zlib;
				input.Seek(pos, SeekOrigin.Begin); // restore position
			}

			// try Deflate, no flags; a DeflateStream exception destroys the main input stream! so leave last
			if (tryFirst != CompressionType.Deflate) {
				zlib = GetTested(new Ionic.Zlib.DeflateStream(input, Ionic.Zlib.CompressionMode.Decompress));
				if (zlib != null) return zlib;
				input.Seek(pos, SeekOrigin.Begin); // restore position
			}

			// try Lzma, no flags; MemoryStream copied internally as new object than input; so above stream issue not present
			if (tryFirst != CompressionType.Lzma) try { zlib = DecodeLzma(input);  if (zlib != null) return zlib; input.Seek(pos, SeekOrigin.Begin); } // restore position
			catch { input.Seek(pos, SeekOrigin.Begin); } // restore position

			// Returns the input itself when nothing matched; Decode relies on this to report that
			// nothing was decoded.
			return input;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		private static Stream GetTested(Stream s) { // reads a first block to see if stream is bad
			// Reads one 1024-byte block so decoders that fail on bad data do so here; the block is
			// handed back in front of the rest of the stream. Returns null on any error.
			try { byte[] b = new byte[1024]; int read = s.Read(b, 0, b.Length); return new ContinuedStreamWrapper(b, read, s); } // some streams fail immediately, others not
			catch { return null; }
		}

		/// <summary>
		/// Decodes input to output, defaulting to Any type. Copies the input as-is when compression is not detected.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		public static bool Decode(Stream input, Stream output) { return Decode(input, output, CompressionType.Any, false); }

		/// <summary>
		/// Decodes input to output, optionally trying a specific encoder first.
		/// Returns false if input was not decoded (could not trust peek), true otherwise.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		/// <param name="tryFirst">First type to try, then runs normal order if not that type.</param>
		public static bool Decode(Stream input, Stream output, CompressionType tryFirst) { return Decode(input, output, tryFirst, false); }

		/// <summary>
		/// Copies the decoded stream to output. Returns false when the input went through
		/// undecoded, by checking for the undecoded wrapper.
		/// </summary>
		public static bool Decode(Stream input, Stream output, CompressionType tryFirst, bool failFast) {
			if (output == null) throw new ArgumentNullException("output");
			if (!output.CanWrite) throw new NotSupportedException("Unable to write to output.");
			Stream source = GetDecoder(input, tryFirst, failFast);
			Copy(source, output);
			// GetDecoder always wraps input, so an undecoded result is the wrapper itself.
			return !(source is NonClosingStreamWrapper); // did decode
		}

		#endregion decoding

		#region specific: GZip

		public static bool IsGzip(Stream s) { return IsGzip(s, true); }
		/// <summary>
		/// Reads the two gzip magic bytes 1F 8B. With peek, the position is restored even when the
		/// read throws, so the stream must be seekable.
		/// </summary>
		public static bool IsGzip(Stream s, bool peek) { // 2-byte magic marker
			if (s == null || !s.CanRead) return false;
			long pos = peek ? s.Position : -1;
			try {
				return s.ReadByte() == 0x1f && s.ReadByte() == 0x8b;
			} finally {
				if (peek) s.Seek(pos, SeekOrigin.Begin);
			}
		}

		#endregion specific: GZip

		#region specific: Bzip2

		public static bool IsBzip2(Stream s) { return IsBzip2(s, true); }
		/// <summary>
		/// Checks the three-byte bzip2 marker "BZh". With peek, the position is restored
		/// afterwards.
		/// </summary>
		public static bool IsBzip2(Stream s, bool peek) { // 3-byte magic marker: https://sources.debian.net/data/single/b/bzip2/1.0.6-8/bzip2.trid.txt https://en.wikipedia.org/wiki/Bzip2
			if (s == null || !s.CanRead) return false;
			long pos = peek ? s.Position : -1;
			try {
				return s.ReadByte() == 'B' && s.ReadByte() == 'Z' && s.ReadByte() == 'h';
			} finally {
				if (peek) s.Seek(pos, SeekOrigin.Begin);
			}
		}
		#endregion specific: Bzip2

		#region specific: LZ4

		/// <summary>
		/// Checks the four-byte LZ4 frame magic number 0x184D2204, stored little-endian. With peek,
		/// the position is restored afterwards.
		/// </summary>
		public static bool IsLz4(Stream s, bool peek) {
			if (s == null || !s.CanRead) return false;
			long pos = peek ? s.Position : -1;
			try {
				return s.ReadByte() == 0x04 && s.ReadByte() == 0x22 && s.ReadByte() == 0x4d && s.ReadByte() == 0x18;
			} finally {
				if (peek) s.Seek(pos, SeekOrigin.Begin);
			}
		}
		#endregion specific: LZ4

		#region specific: LZMA

		/// <summary>
		/// Capacity guesses 75% of the input length; a failing guess, such as a negative size,
		/// falls back to a growable stream.
		/// </summary>
		public static Stream EncodeLzma(Stream input) {
			if (input == null) throw new ArgumentNullException("input");
			MemoryStream ms = null;
			try { ms = new MemoryStream(input.CanSeek ? (int)(input.Length * 0.75) : DefaultBufSize); }
			catch { ms = new MemoryStream(); }
			EncodeLzma(input, ms);
			ms.Position = 0;
			return ms;
		}

		/// <summary>
		/// Writes the 13-byte header that GetLzmaDecoder reads: 5 property bytes, then the
		/// uncompressed length as 8 little-endian bytes. The input must support Length.
		/// </summary>
		public static void EncodeLzma(this Stream input, Stream output) {
			if (input == null) throw new ArgumentNullException("input");
			if (output == null) throw new ArgumentNullException("output");

			LzmaEncoder encoder = GetLzmaEncoder();
			encoder.WriteCoderProperties(output); // needed to encode; 5 bytes
			long outSize = input.Length;
			// Takes the low byte first, e.g. length 0x0102 gives 02 01 00 00 00 00 00 00.
			for (int i = 0; i < 8; ++i) output.WriteByte((byte)(outSize >> (8 * i))); // writes the outsize
			encoder.Code(input, output, -1, -1, null);
		}

		/// <summary>
		/// Returns null rather than throwing when the decode fails, so GetDecoder can move on to
		/// its next attempt.
		/// </summary>
		public static Stream DecodeLzma(Stream input) {
			if (input == null) throw new ArgumentNullException("input");
			MemoryStream ms = null;

			try { ms = new MemoryStream(input.CanSeek ? (int)(input.Length * 1.5) : DefaultBufSize); }
			catch { ms = new MemoryStream(); }
			bool trueD = DecodeLzma(input, ms);

			if (trueD) ms.Position = 0;
			else { ms = null; }
			return ms;
		}

		/// <summary>
		/// Attempts LZMA decode on input, testing input and output position to ensure successful parse for continued processing.
		/// </summary>
		/// <remarks>NOTE: The entire input stream will get decoded (to output), not just the encoded content (so no bytes can appear after the encoded content within the input stream bounds)</remarks>
		/// <param name="input">Typically this stream has been consumed through the already-encoded marker.</param>
		/// <param name="output"></param>
		public static bool DecodeLzma(Stream input, Stream output) {
			if (input == null) throw new ArgumentNullException("input");
			if (output == null) throw new ArgumentNullException("output");

			long outSize;
			LzmaDecoder decoder = GetLzmaDecoder(input, false, out outSize);
			// All bytes from the current position to the end are treated as compressed data.
			bool trueD = TryDecodeLzma(decoder, input, output, input.Length - input.Position, outSize);
			// A decode that succeeds but gives the wrong length throws instead of returning false,
			// so the mismatch reaches the caller.
			if (trueD && output.CanSeek && output.Length != outSize) { // super helpful debugging
				throw new Exception(string.Format("Output length {0} does not match expected length {1}.", output.Length, outSize));
			}

			return trueD;
		}

		/// <summary>
		/// Returns false if the input is not LZMA.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		/// <param name="decoder"></param>
		public static bool DecodeLzma(Stream input, Stream output, long outSize, bool skipHeader, LzmaDecoder decoder) {
			if (input == null) throw new ArgumentNullException("input");
			if (output == null) throw new ArgumentNullException("output");
			if (decoder == null) throw new ArgumentNullException("decoder");
			if (outSize == 0) throw new ArgumentException("Zero length expected output.");
			// Skips the header for callers that already have a decoder and length; the input must
			// be seekable.
			if (skipHeader) input.Position += 13; // 5 props + 8 length
			bool trueD = TryDecodeLzma(decoder, input, output, input.Length - input.Position, outSize);
			if (trueD && output.CanSeek && output.Length != outSize) { // super helpful debugging (unusually long exception messages)
				throw new Exception(string.Format("Output length {0} does not match expected length {1}.", output.Length, outSize));
			}
			return trueD;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		static bool TryDecodeLzma(LzmaDecoder decoder, Stream input, Stream output, long inSize, long outSize) {
			try {
				decoder.Code(input, output, inSize, outSize, null);
				return true;
			}
			catch {
			}
			return false;
		}

		/// <summary>
		/// The property values pair up with propIDs by index, so both arrays must keep the same
		/// order and length.
		/// </summary>
		public static LzmaEncoder GetLzmaEncoder() {
			LzmaEncoder encoder = new LzmaEncoder();
			CoderPropID[] propIDs = new[] {
				CoderPropID.DictionarySize,
				CoderPropID.PosStateBits,
				CoderPropID.LitContextBits,
				CoderPropID.LitPosBits,

				CoderPropID.Algorithm,
				CoderPropID.NumFastBytes,
				CoderPropID.MatchFinder,
				CoderPropID.EndMarker
			};
			object[] properties = new object[] {
				8 << 20,
				2,
				3,
				0,

				2,
				128,
				"bt4",
				false
			};
			encoder.SetCoderProperties(propIDs, properties);
			return encoder;
		}

		/// <summary>
		/// Returns an LZMA decoder within a certain uncompressed stream size.
		/// </summary>
		/// <param name="header">Input stream with 5-byte properties header and 8-byte length.</param>
		/// <param name="preservePos">True preserves header stream position.</param>
		public static LzmaDecoder GetLzmaDecoder(Stream header, bool preservePos, out long outSize) {
			if (header == null) throw new ArgumentNullException("header");
			long pos = preservePos ? header.Position : -1;

			// reads stream sizes and decoder properties and position at content offset
			byte[] properties = new byte[5];
			// A single Read may legally return fewer than 5 bytes, which is reported here as input
			// too short.
			if (header.Read(properties, 0, 5) != 5) throw new Exception("Input is too short for lzma.");

			LzmaDecoder decoder = new LzmaDecoder();
			decoder.SetDecoderProperties(properties); // lc lp pb

			outSize = 0;  // 8-byte length of uncompressed data
			for (int i = 0; i < 8; i++) {
				int v = header.ReadByte();
				if (v < 0) throw new Exception("Input is too short for lzma.");
				outSize |= ((long)(byte)v) << (8 * i);
			}

			// A zero length is rejected so empty output can't pass as a successful LZMA decode.
			if (outSize == 0) throw new Exception("Zero length expected output.");
			if (preservePos) header.Position = pos;
			return decoder; // not null
		}

		#endregion lzma specific
	}
}
