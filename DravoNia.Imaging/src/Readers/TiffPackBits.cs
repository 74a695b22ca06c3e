using System;

namespace DravoNia.Imaging.Readers
{
    /// <summary>PackBits run-length coding (TIFF compression 32773).</summary>
    public static class TiffPackBits
    {
        /// <summary>
        /// Decodes src into dst. A count below zero means up to the end of the array. Decoding
        /// stops when either side is used up.
        /// </summary>
        public static void Decode(byte[] src, long srcOffsetL, int srcCount, byte[] dst, int dstOffset, int dstCount)
        {
            int s = (int)srcOffsetL;
            int sEnd = srcCount < 0 ? src.Length : Math.Min(src.Length, s + srcCount);
            int d = dstOffset;
            int dEnd = dstCount < 0 ? dst.Length : Math.Min(dst.Length, d + dstCount);
            while (s < sEnd && d < dEnd)
            {
                int n = (sbyte)src[s++];
                if (n >= 0)
                {
                    int len = Math.Min(n + 1, Math.Min(sEnd - s, dEnd - d));
                    Buffer.BlockCopy(src, s, dst, d, len);
                    s += n + 1;
                    d += len;
                }
                else if (n != -128)
                {
                    if (s >= sEnd) break;
                    byte b = src[s++];
                    for (int i = Math.Min(1 - n, dEnd - d); i > 0; i--) dst[d++] = b;
                }
            }
        }

        /// <summary>Encodes count bytes of src into dst at dstOffset; returns the encoded length.</summary>
        public static int Encode(byte[] src, int offset, int count, byte[] dst, int dstOffset)
        {
            int s = offset, end = offset + count, d = dstOffset;
            while (s < end)
            {
                int run = 1;
                while (s + run < end && run < 128 && src[s + run] == src[s]) run++;
                if (run >= 2)
                {
                    dst[d++] = (byte)(1 - run);
                    dst[d++] = src[s];
                    s += run;
                    continue;
                }
                // literal block up to the next run of two or more, at most 128 bytes
                int lit = 1;
                while (s + lit < end && lit < 128 && !(s + lit + 1 < end && src[s + lit] == src[s + lit + 1])) lit++;
                dst[d++] = (byte)(lit - 1);
                Buffer.BlockCopy(src, s, dst, d, lit);
                d += lit;
                s += lit;
            }
            return d - dstOffset;
        }
    }
}
