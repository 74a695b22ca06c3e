/*
 * Writes and reads a minimal uncompressed single-strip TIFF. The layout is an 8-byte header, the
 * raw pixel data starting at byte 8, then one fixed 11-entry IFD. Write patches the size fields
 * into a per-thread IFD template before emitting it. The two Read overloads accept only files in
 * this exact layout and return null on any mismatch.
 */
namespace DravoNia.Imaging.Readers
{
    using System;
    using System.IO;
    using DravoNia.Utility;

    public static class QuickTiff
    {
        internal static byte[] QuickHeader = new byte[] {
			// little-endian TIFF header
			0x49, 0x49, 0x2a, 0x00
		};

        /// <summary>
        /// The template is patched on every write, so each thread gets its own copy. The getter
        /// builds it lazily because a ThreadStatic field initializer would not run on other
        /// threads.
        /// </summary>
        [ThreadStatic]
        internal static byte[] quickIfd = null;
        internal static byte[] QuickIfd
        {
            get
            {
                if (quickIfd == null)
                    quickIfd = new byte[] {
			        // beginning of single-entry IFD
			        0x0b, 0x00, // 2 bytes: number of TIFF tags (11)
			        // NewSubfileType       - Single, Flags = 0
			        0xfe, 0x00, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			        // ImageWidth           - Long , Width  = (value)
			        0x00, 0x01, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff,
			        // ImageLength          - Long , Height = (value)
			        0x01, 0x01, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff,
			        // BitsPerSample        - Short, Format = (value)
			        0x02, 0x01, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff,
			        // Compression          - Short, Format = 1
			        0x03, 0x01, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00,
			        // PhotometricInterp    - Short, Format = 1
			        0x06, 0x01, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00,
			        // StripOffsets         - Long , Offset = 8
			        0x11, 0x01, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00,
			        // SamplesPerPixel      - Short, Samples = 1
			        0x15, 0x01, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00,
			        // RowsPerStrip         - Short, Height = (value)
			        0x16, 0x01, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff,
			        // StripByteCounts      - Long , Bytes  = (value)
			        0x17, 0x01, 0x04, 0x00, 0x01, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff,
			        // MaxSampleValue       - Short, Max    = (value)
			        0x41, 0x01, 0x03, 0x00, 0x02, 0x00, 0x00, 0x00, 0xff, 0x00, 0x00, 0x00,
			        // end of IFD
			        0x00, 0x00, 0x00, 0x00
                };
                return quickIfd;
            }
        }

        /// <summary>
        /// Height is derived as data.Length / width for 8-bit data with a maximum of 255. For
        /// example, 1,000 bytes at width 40 gives 25 rows.
        /// </summary>
        public static void Write(byte[] data, int width, Stream stream)
        {
            Write(data, width, data.Length / width, 8, 255, stream);
        }

        public static void Write(byte[] data, int width, int height, int bpp, Stream stream)
        {
            // The maximum value is the full range for the bit depth, for example (1 << 16) - 1 =
            // 65535 for 16 bits.
            Write(data, width, height, bpp, (1 << bpp) - 1, stream);
        }

        public static void Write(byte[] data, int width, int height, int bpp, int max, Stream stream)
        {
            // A negative product is rejected as overflow, and the data must match the computed
            // size exactly.
            int size = width * height * (bpp / 8);
            if (size < 0)
                throw new OverflowException("Size of image has overflowed on export");
            if (data == null || data.Length != size)
                throw new ArgumentException("data");

            stream.Write(QuickHeader, 0, 4);
            // The IFD offset is written as size + 8 because the IFD follows the 8-byte header and
            // the pixel data.
            ByteUtil.Write32(stream, size + 8);

            stream.Write(data, 0, data.Length);
            // some fields use the special 4N+2 offset to hold their values directly
            ByteUtil.Write32(QuickIfd, 18 + 4, width);
            // IFD entry k starts at 2 + 12k and its value sits 8 bytes later. So height (k=2) is
            // at 34, and RowsPerStrip, StripByteCounts and MaxSampleValue (k=8, 9, 10) are at 106,
            // 118 and 130.
            ByteUtil.Write32(QuickIfd, 30 + 4, height);
            ByteUtil.Write32(QuickIfd, 42 + 4, bpp);
            ByteUtil.Write32(QuickIfd, 94 + 12, height);
            ByteUtil.Write32(QuickIfd, 106 + 12, size);
            ByteUtil.Write16(QuickIfd, 118 + 12, max);

            stream.Write(QuickIfd, 0, QuickIfd.Length);
        }

        /// <summary>
        /// The total file size is the 8-byte header, the pixel bytes, and the IFD (2 + 11*12 + 4 =
        /// 138 bytes).
        /// </summary>
        public static int GetLength(int width, int height, int bpp)
        {
            return width * height * (bpp / 8) + QuickIfd.Length + 8;
        }

        public static byte[] Read(Stream stream, int width, int height, int bpp)
        {
            int size = width * height * (bpp / 8);
            if (size < 0)
                throw new OverflowException("Size of image has overflowed on export");
            if (stream == null || !stream.CanRead)
                throw new ArgumentException("stream");
            // The caller supplies the dimensions, and the stream must have exactly the length this
            // writer would produce. The IFD itself is not parsed.
            if (stream.Length != QuickIfd.Length + size + 8)
                return null;

            if (ByteUtil.Read32(stream) != ByteUtil.Read32(QuickHeader, 0))
                return null;

            if (ByteUtil.Read32(stream) != size + 8)
                return null;

            byte[] data = new byte[size];
            if (stream.Read(data, 0, size) != size)
                return null;

            return data;
        }

        public static byte[] Read(Stream stream, out int width, out int height, out int bpp, out int max)
        {
            width = height = bpp = max = 0;

            if (stream == null || !stream.CanRead)
                throw new ArgumentException("stream");

            if (ByteUtil.Read32(stream) != ByteUtil.Read32(QuickHeader, 0))
                return null;

            long ifd_position = ByteUtil.Read32L(stream);
            // Records the data start, which is byte 8 once the header and offset have been read.
            long data_position = stream.Position;
            stream.Seek(ifd_position, SeekOrigin.Begin);
            if (ByteUtil.Read16(stream) != 11)
                return null;

            // From just after the 2-byte count at IFD+2, skipping 20 reaches width at IFD+22. Each
            // 4-byte read plus an 8-byte skip advances 12 to the next value (34, 46), and skipping
            // 80 from 50 reaches the maximum at 130.
            stream.Seek(18 + 2, SeekOrigin.Current);
            width = ByteUtil.Read32(stream);
            stream.Seek(8, SeekOrigin.Current);
            height = ByteUtil.Read32(stream);
            stream.Seek(8, SeekOrigin.Current);
            bpp = ByteUtil.Read32(stream);
            stream.Seek(80, SeekOrigin.Current);
            max = ByteUtil.Read16(stream);

            if (width < 0 || height < 0 || bpp < 0)
                return null;

            long length;
            try
            {
                // Checked arithmetic on longs turns a huge width*height*bpp into a null result
                // instead of a wrapped size.
                length = checked((long)width * height * bpp / 8);
            }
            catch (OverflowException)
            {
                return null;
            }
            if (length > int.MaxValue || length > stream.Length - data_position)
                return null;

            int size = (int)length;
            // The file must follow this writer's layout, with the IFD directly after the pixel
            // data.
            if (ifd_position != 8 + size)
                return null;

            byte[] data = new byte[size];
            stream.Seek(data_position, SeekOrigin.Begin);
            if (stream.Read(data, 0, size) != size)
                return null;

            return data;
        }
    }
}
