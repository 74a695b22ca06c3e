using System;
using System.IO;

namespace DravoNia.Utility
{
	/// <summary>
	/// Passes every call to the wrapped stream except closing: disposing the wrapper (or a reader,
	/// writer or codec stream built on it) flushes and leaves the wrapped stream open.
	/// </summary>
	public class NonClosingStreamWrapper : Stream
	{
		public NonClosingStreamWrapper(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			BaseStream = stream;
		}

		public Stream BaseStream { get; private set; }

		public override bool CanRead { get { return BaseStream.CanRead; } }
		public override bool CanSeek { get { return BaseStream.CanSeek; } }
		public override bool CanWrite { get { return BaseStream.CanWrite; } }
		public override long Length { get { return BaseStream.Length; } }
		public override long Position { get { return BaseStream.Position; } set { BaseStream.Position = value; } }
		public override void Flush() { BaseStream.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return BaseStream.Read(buffer, offset, count); }
		public override int ReadByte() { return BaseStream.ReadByte(); }
		public override long Seek(long offset, SeekOrigin origin) { return BaseStream.Seek(offset, origin); }
		public override void SetLength(long value) { BaseStream.SetLength(value); }
		public override void Write(byte[] buffer, int offset, int count) { BaseStream.Write(buffer, offset, count); }
		public override void WriteByte(byte value) { BaseStream.WriteByte(value); }

		protected override void Dispose(bool disposing)
		{
			if (disposing && BaseStream.CanWrite) BaseStream.Flush();
		}
	}
}
