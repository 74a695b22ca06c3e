using System;
using System.IO;

namespace DravoNia.Utility
{
	/// <summary>
	/// A read-only stream that gives the first count bytes of head, then the rest of stream: it
	/// puts back a block that was read ahead.
	/// </summary>
	public class ContinuedStreamWrapper : Stream
	{
		readonly byte[] head;
		readonly int headCount;
		int headPos;
		readonly Stream rest;
		long position;

		public ContinuedStreamWrapper(byte[] head, int count, Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			this.head = head ?? new byte[0];
			// count is clamped to 0..head.Length: a 10-byte head with count 15 serves 10 bytes,
			// count -1 serves none. A null head counts as empty.
			this.headCount = Math.Max(0, Math.Min(count, this.head.Length));
			this.rest = stream;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { return position; } set { throw new NotSupportedException(); } }
		public override void Flush() { }

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n;
			// A read never spans both sources. While head bytes remain it returns at most those,
			// even if count asks for more, so callers must loop until Read returns 0.
			if (headPos < headCount)
			{
				n = Math.Min(count, headCount - headPos);
				Buffer.BlockCopy(head, headPos, buffer, offset, n);
				headPos += n;
			}
			else n = rest.Read(buffer, offset, count);
			// Counts only bytes handed out; setting Position is not supported.
			position += n;
			return n;
		}

		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			// The wrapper owns stream and disposes it with itself.
			if (disposing) rest.Dispose();
			base.Dispose(disposing);
		}
	}
}
