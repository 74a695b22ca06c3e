/*
 * Reads, checks and writes single-plane RLE image files. IsRle probes a stream for the signature,
 * and DecodeHeader reads the three header words after it. Decode sizes the pixel buffer from the
 * header and then runs Unpack over the PackBits body. Encode builds the body with
 * TiffPackBits.Encode and writes the same header layout that DecodeHeader reads.
 */
using System;
using System.IO;
using System.Text;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// The single-plane RLE image file: an 8-byte signature, then width, height and precision as
    /// little-endian 32-bit words, then the PackBits-coded pixels.
    /// </summary>
    public static class Rle
    {
        static readonly byte[] Magic = Encoding.ASCII.GetBytes("SVRLE\u0001\0\0");
        /// <summary>
        /// The 8 signature bytes plus three 4-byte words (width at 8, height at 12, precision at
        /// 16) give 20.
        /// </summary>
        const int HeaderLength = 20;

        public static bool IsRle(Stream stream)
        {
            long pos = stream.Position;
            try
            {
                // The caller's stream position is put back in the finally block, even when the
                // read throws.
                stream.Seek(0, SeekOrigin.Begin);
                var head = new byte[Magic.Length];
                return stream.Read(head, 0, head.Length) == head.Length && StartsWithMagic(head);
            }
            finally { stream.Position = pos; }
        }

        static bool StartsWithMagic(byte[] b)
        {
            if (b.Length < Magic.Length) return false;
            for (int i = 0; i < Magic.Length; i++) if (b[i] != Magic[i]) return false;
            return true;
        }

        public static void DecodeHeader(byte[] buffer, out int precision, out int width, out int height)
        {
            if (buffer == null || buffer.Length < HeaderLength || !StartsWithMagic(buffer)) throw new ApplicationException("Invalid RLE header");
            width = BitConverter.ToInt32(buffer, 8);
            height = BitConverter.ToInt32(buffer, 12);
            precision = BitConverter.ToInt32(buffer, 16);
        }

        /// <summary>The decoded pixels, or null when the data does not fill the image.</summary>
        public static byte[] Decode(byte[] buffer)
        {
            int precision, width, height;
            DecodeHeader(buffer, out precision, out width, out height);
            // Precision is rounded up to whole bytes: a 3x2 image at 12 bits needs 3*2*2 = 12
            // bytes.
            long size = (long)width * height * ((precision + 7) / 8);
            if (size <= 0 || size > int.MaxValue) return null;
            var pixels = new byte[size];
            int filled = Unpack(buffer, pixels);
            // A short or truncated body leaves fewer bytes filled, and the whole decode then gives
            // null.
            return filled == pixels.Length ? pixels : null;
        }

        static int Unpack(byte[] src, byte[] dst)
        {
            int s = HeaderLength, d = 0;
            while (s < src.Length && d < dst.Length)
            {
                // A count of 0 to 127 copies the next n+1 bytes, clipped to both arrays. A count
                // of -1 to -127 repeats the next byte 1-n times. A count of -128 is skipped.
                int n = (sbyte)src[s++];
                if (n >= 0) { int len = Math.Min(n + 1, Math.Min(src.Length - s, dst.Length - d)); Buffer.BlockCopy(src, s, dst, d, len); s += n + 1; d += len; }
                else if (n != -128 && s < src.Length) { byte b = src[s++]; for (int i = 0; i < 1 - n && d < dst.Length; i++) dst[d++] = b; }
            }
            // The returned count of written bytes is what Decode compares with the expected size.
            return d;
        }

        /// <summary>Encodes one plane; the precision is taken from the bytes per pixel.</summary>
        public static byte[] Encode(byte[] pixels, int width, int height)
        {
            // Bytes per pixel come from the buffer length; 12 bytes for 3x2 gives 2, written as
            // precision 16.
            int bytesPerPixel = Math.Max(1, pixels.Length / Math.Max(1, width * height));
            // The extra room covers one count byte per literal block of up to 128 bytes, plus
            // slack.
            var body = new byte[pixels.Length + pixels.Length / 128 + 16];
            int n = TiffPackBits.Encode(pixels, 0, pixels.Length, body, 0);
            var result = new byte[HeaderLength + n];
            Buffer.BlockCopy(Magic, 0, result, 0, Magic.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(width), 0, result, 8, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(height), 0, result, 12, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(bytesPerPixel * 8), 0, result, 16, 4);
            Buffer.BlockCopy(body, 0, result, HeaderLength, n);
            return result;
        }
    }
}
