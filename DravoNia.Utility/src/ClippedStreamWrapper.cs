using System;
using System.IO;
using System.Runtime.Remoting;

namespace DravoNia.Utility
{

	/// <summary>
	/// Constrains a <see cref="Stream"/> instance to a certain section
	/// of the underlying stream. The section is defined by its begin
	/// position and length. The <c>Length</c> and <c>Position</c> properties
	/// of the wrapper are then relative to the begin position.
	/// </summary>
	/// <remarks>
	/// This class effectively transforms an arbitrary stream to read and
	/// write behave as if the underlying stream only consists of the
	/// section of the stream intended for wrapping, as if the content
	/// were avaliable at the begining of the underlying stream.
	/// </remarks>
	public sealed class ClippedStreamWrapper : Stream
	{
		/// <summary>
		/// Exposes a new instance of the wrapper stream for a sub-section
		/// of a stream, which itself is barred from modifications.
		/// </summary>
		/// <param name="stream">
		/// The underlying stream; all access is forwarded to it.
		/// The position and length of the underlying stream are
		/// changed if the wrapper is written to.
		/// </param>
		/// <param name="zeroPosition">
		/// The begin position of the wrapped section in the stream.
		/// This position is read as the position 0 of the wrapper.
		/// </param>
		/// <param name="length">
		/// Specifies the length of the wrapped stream. Reading a the
		/// wrapper stops at this position even if the stream ends. This
		/// does not guarantee that Write calls do not write beyond the
		/// end; can be checked by reading the <see cref="End"/>
		/// afterwards or via <see cref="Length"/>. If <b>length</b> is
		/// less than zero, the wrapper may grow from the given zero position.
		/// A length of zero represents an empty stream that cannot be expanded.
		/// </param>
		public ClippedStreamWrapper(Stream stream, long zeroPosition, long length)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			this.stream = stream;
			this.shift = zeroPosition;
			// end is an absolute position in the underlying stream, with -1 meaning the section
			// grows with the stream. For example, zeroPosition 100 and length 50 give end 150.
			this.end = length < 0 ? -1 : (zeroPosition + length);
		}

		public Stream BaseStream
		{
			get { return stream; }
		}

		/// <summary>
		/// Provides the index of the first byte after the wrapper stream.
		/// This index is >= zero and greater than or equal to <see cref="Length"/>.
		/// </summary>
		public long End
		{
			// An open-ended wrapper follows the current length of the underlying stream.
			get { return (end >= 0 ? end : this.stream.Length); }
		}

		private void CheckClosed()
		{
			if (closed) throw new InvalidOperationException("Wrapper has been closed or disposed");
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			CheckClosed();
			// Clipped to the section the same way as Read.
			if (stream.Position < shift || stream.Position >= End) count = 0;
			else if (stream.Position + count > End) count = (int)(End - stream.Position);
			return stream.BeginRead(buffer, offset, count, callback, state);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			CheckClosed();
			// Bounded to the section the same way as Write.
			if (stream.Position < shift) throw new NotSupportedException(
				"Writing before the start of an AliasedStreamWrapper is not supported"
				);
			if (end >= 0 && stream.Position + count > End) throw new NotSupportedException(
				"Writing beyond the end of a fixed AliasedStreamWrapper is not supported"
				);
			return stream.BeginWrite(buffer, offset, count, callback, state);
		}

		public override bool CanRead
		{
			get { return !closed && stream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return !closed && stream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return !closed && stream.CanWrite; }
		}

		public override void Close()
		{
			// Closing only flushes and marks the wrapper. The underlying stream stays open and
			// remains owned by the caller.
			if (!closed) stream.Flush();
			closed = true;
		}

		protected override void Dispose(bool disposing)
		{
			Close();
		}

		public override ObjRef CreateObjRef(Type requestedType)
		{
			throw new NotSupportedException();
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			CheckClosed();
			return stream.EndRead(asyncResult);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			CheckClosed();
			stream.EndWrite(asyncResult);
		}

		public override void Flush()
		{
			CheckClosed();
			stream.Flush();
		}

		public override object InitializeLifetimeService()
		{
			throw new NotSupportedException();
		}

		public override long Length
		{
			get
			{
				CheckClosed();
				return End - shift;
			}
		}

		public override long Position
		{
			get
			{
				CheckClosed();
				// This can be negative when the underlying stream sits before the section.
				return stream.Position - shift; 
			}
			set
			{
				CheckClosed();
				stream.Position = value + shift;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// A position outside the section reads as end of stream instead of throwing.
			if (stream.Position < shift || stream.Position >= End) return 0;

			// Clips the request to the section. For example, at position 140 with End 150, a count
			// of 30 gives an excess of 20, so only 10 bytes are read.
			int excess = (int)(stream.Position + count - End);
			if (excess > 0) count -= excess;

			return stream.Read(buffer, offset, count);
		}

		public override int ReadByte()
		{
			if (stream.Position < shift || stream.Position >= End) return -1;
			return stream.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckClosed();

			switch (origin)
			{
				case SeekOrigin.Current:
					// Every origin is turned into an absolute position in the underlying stream,
					// then converted back to a position relative to the section.
					offset += stream.Position;
					break;
				case SeekOrigin.Begin:
					offset += shift;
					break;
				case SeekOrigin.End:
					offset += End;
					break;
			}
					
			return stream.Seek(offset, SeekOrigin.Begin) - shift;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("AliasedStreamWrapper does not support SetLength");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (stream.Position < shift) throw new NotSupportedException(
				"Writing before the start of an AliasedStreamWrapper is not supported"
				);

			// Only fixed-length sections reject writes past End. Open-ended ones let the
			// underlying stream grow.
			if (end >= 0 && stream.Position + count > End) throw new NotSupportedException(
				"Writing beyond the end of a fixed AliasedStreamWrapper is not supported"
				);

			stream.Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			if (stream.Position < shift) throw new NotSupportedException(
				"Writing before the start of an AliasedStreamWrapper is not supported"
				);

			if (end >= 0 && stream.Position >= End) throw new NotSupportedException(
				"Writing beyond the end of a fixed AliasedStreamWrapper is not supported"
				);

			stream.WriteByte(value);
		}

		private Stream stream;
		/// <summary>
		/// A value of -1 means open-ended, and any other value is an absolute position in the
		/// underlying stream.
		/// </summary>
		private long end = -1;
		private long shift;
		private bool closed = false;
	}
}
