/*
 * Round-trips a fixed binary payload through each compression type, encoding with StreamUtil or
 * Ionic.Zlib streams and decoding with StreamUtil.GetDecoder. It then checks header detection,
 * truncated LZMA, Range arrays, TryRead rewinding and a clipped stream window. Payload builds the
 * bytes, Encode picks the encoder for each type, and the readers take the values back in the order
 * they were written.
 */
using System;
using System.IO;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	public class StreamTests
	{
		class Sample : IBinarySerializable
		{
			public int Id;
			public string Name;
			public void Serialize(BinaryWriter writer) { writer.Write(Id); writer.Write(Name); }
			/// <summary>
			/// A negative Id makes Deserialize report failure, which the rewind test relies on.
			/// </summary>
			public bool Deserialize(BinaryReader reader) { Id = reader.ReadInt32(); Name = reader.ReadString(); return Id >= 0; }
		}

		static byte[] Payload()
		{
			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms))
			{
				// Seed 1 makes every call return identical bytes, which the detection test
				// compares against, and values from 0 to 9 repeat enough to compress.
				var rnd = new Random(1);
				var values = new double[2000];
				for (int i = 0; i < values.Length; i++) values[i] = rnd.Next(10);
				w.Write(values);
				w.Write(new[] { "one", "two" });
				w.Write(new[] { new Sample { Id = 7, Name = "seven" } });
			}
			return ms.ToArray();
		}

		static byte[] Encode(byte[] data, CompressionType type)
		{
			var ms = new MemoryStream();
			// LZMA goes through EncodeLzma because GetEncoder throws NotSupportedException for it.
			if (type == CompressionType.Lzma)
				StreamUtil.EncodeLzma(new MemoryStream(data), ms);
			else if (type == CompressionType.Zlib || type == CompressionType.Deflate)
			{
				// Passing true leaves ms open after z is disposed, and that disposal flushes the
				// compressed tail before ToArray runs.
				Stream z = type == CompressionType.Zlib
					? (Stream)new Ionic.Zlib.ZlibStream(ms, Ionic.Zlib.CompressionMode.Compress, true)
					: new Ionic.Zlib.DeflateStream(ms, Ionic.Zlib.CompressionMode.Compress, true);
				using (z) z.Write(data, 0, data.Length);
			}
			else
				using (var enc = StreamUtil.GetEncoder(ms, type)) enc.Write(data, 0, data.Length);
			return ms.ToArray();
		}

		[Theory]
		[InlineData(CompressionType.None)]
		[InlineData(CompressionType.Gzip)]
		[InlineData(CompressionType.Bzip2)]
		[InlineData(CompressionType.Zlib)]
		[InlineData(CompressionType.Deflate)]
		[InlineData(CompressionType.Lzma)]
		public void BinaryDataRoundTripsThroughEachCompression(CompressionType type)
		{
			byte[] encoded = Encode(Payload(), type);
			// None leaves the data unchanged, so only the real compressions are required to shrink
			// it.
			if (type != CompressionType.None) Assert.True(encoded.Length < Payload().Length);

			using (var r = new BinaryReader(StreamUtil.GetDecoder(new MemoryStream(encoded), type)))
			{
				var values = r.ReadDoubleArray();
				Assert.Equal(2000, values.Length);
				Assert.Equal(new[] { "one", "two" }, r.ReadStringArray());
				var samples = r.ReadArray<Sample>();
				Assert.Equal("seven", samples[0].Name);
			}
		}

		[Fact]
		public void AnyDetectsGzipAndBzip2ByTheirMarkers()
		{
			foreach (var type in new[] { CompressionType.Gzip, CompressionType.Bzip2 })
			{
				var output = new MemoryStream();
				// With no type given, Decode must recognise each format from its own header and
				// return true.
				Assert.True(StreamUtil.Decode(new MemoryStream(Encode(Payload(), type)), output));
				Assert.Equal(Payload(), output.ToArray());
			}
		}

		[Fact]
		public void EncoderRefusesTypesItCannotWrite()
		{
			Assert.Throws<NotSupportedException>(() => StreamUtil.GetEncoder(new MemoryStream(), CompressionType.Lzma));
		}

		[Fact]
		public void TruncatedLzmaIsNotDecoded()
		{
			byte[] encoded = Encode(Payload(), CompressionType.Lzma);
			var cut = new MemoryStream(encoded, 0, encoded.Length / 2);
			// Half of an LZMA stream yields null rather than partial data.
			Assert.Null(StreamUtil.DecodeLzma(cut));
		}

		[Fact]
		public void RangeArrayWithEmptyAndInfiniteRoundTrips()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			Range.Serialize(w, new[] { Range.Empty, new Range(2, 8, 3), Range.Infinite });
			ms.Position = 0;
			Range[] back = Range.Deserialize(new BinaryReader(ms));
			// Empty and Infinite come back as the same shared instances, not copies.
			Assert.Same(Range.Empty, back[0]);
			Assert.Equal(new Range(2, 8, 3), back[1]);
			Assert.Same(Range.Infinite, back[2]);
		}

		[Fact]
		public void TryReadRewindsWhenTheRecordIsInvalid()
		{
			var ms = new MemoryStream();
			// Passing true keeps ms usable after the writer is disposed.
			using (var w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true)) new Sample { Id = -1, Name = "bad" }.Serialize(w);
			ms.Position = 0;
			var r = new BinaryReader(ms);
			Assert.False(r.TryRead(out Sample s));
			// A failed read must leave the position where it began.
			Assert.Equal(0, ms.Position);
		}

		[Fact]
		public void AsyncReadAndWriteStayInsideAFixedSection()
		{
			var data = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			// The window covers underlying bytes 2 to 5, so window position 2 is byte 4 and only 4
			// and 5 remain.
			var section = new ClippedStreamWrapper(new MemoryStream(data), 2, 4);
			section.Position = 2;
			var buf = new byte[8];
			Assert.Equal(2, section.EndRead(section.BeginRead(buf, 0, 8, null, null)));
			Assert.Equal(new byte[] { 4, 5 }, new[] { buf[0], buf[1] });
			Assert.Equal(0, section.ReadAsync(buf, 0, 8).Result);
			section.Position = 1;
			// From window position 1, three bytes remain before the window ends.
			Assert.Equal(3, section.ReadAsync(buf, 0, 8).Result);
			section.Position = 3;
			Assert.Throws<NotSupportedException>(() => section.BeginWrite(buf, 0, 2, null, null));
			// The refused write leaves byte 6, just past the window, unchanged.
			Assert.Equal(6, data[6]);
		}
	}
}
