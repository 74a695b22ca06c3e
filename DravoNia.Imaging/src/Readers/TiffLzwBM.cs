using System.Collections.Generic;
using System.IO;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// TIFF LZW encoder: MSB-first codes of 9 to 12 bits, starting with a clear code and ending
    /// with end-of-information, widening one code early as TiffLzw.Decode expects.
    /// </summary>
    public static class TiffLzwBM
    {
        const int Clear = 256, Eoi = 257, First = 258, Limit = 4094;

        /// <summary>Encodes count bytes of src at offset into dst; returns the number of bytes written.</summary>
        public static int Encode(byte[] src, int offset, int count, Stream dst)
        {
            long start = dst.Position;
            int acc = 0, bits = 0, width = 9, next = First;
            var table = new Dictionary<int, int>();

            void Emit(int code)
            {
                acc = (acc << width) | code;
                bits += width;
                while (bits >= 8)
                {
                    bits -= 8;
                    dst.WriteByte((byte)(acc >> bits));
                }
                acc &= (1 << bits) - 1;
            }

            void Grow()
            {
                next++;
                if (next > 2047) width = 12; else if (next > 1023) width = 11; else if (next > 511) width = 10;
            }

            Emit(Clear);
            if (count > 0)
            {
                int w = src[offset];
                for (int i = offset + 1; i < offset + count; i++)
                {
                    int c = src[i];
                    int key = (w << 8) | c, code;
                    if (table.TryGetValue(key, out code)) { w = code; continue; }
                    Emit(w);
                    table[key] = next;
                    Grow();
                    if (next >= Limit)
                    {
                        Emit(Clear);
                        table.Clear();
                        next = First;
                        width = 9;
                    }
                    w = c;
                }
                Emit(w);
                Grow();
            }
            Emit(Eoi);
            if (bits > 0) dst.WriteByte((byte)(acc << (8 - bits)));
            return (int)(dst.Position - start);
        }
    }
}
