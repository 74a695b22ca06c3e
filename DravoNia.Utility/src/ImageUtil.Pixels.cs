using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DravoNia.Utility
{
    // Pixel-buffer members of ImageUtil that its callers use: channel extraction, resampling,
    // region copy and min/max search.
    public static partial class ImageUtil
    {
        /// <summary>
        /// Reads one component of every pixel of rect (clipped to the bitmap) into buffer, one byte
        /// per pixel, row by row. offset is the byte of the component in a BGRA pixel (see RGB);
        /// -1 gives the luminance. Gray bitmaps give their gray level for any colour offset, and
        /// 16-bit components give their high byte. buffer is replaced when its size is wrong.
        /// </summary>
        public static unsafe void GetChannel(Bitmap bmp, Rectangle rect, int offset, ref byte[] buffer)
        {
            if (bmp == null) throw new ArgumentNullException("bmp");
            rect.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
            int n = rect.Width * rect.Height;
            if (buffer == null || buffer.Length != n) buffer = new byte[n];
            if (n == 0) return;

            PaletteType pt = GetPaletteType(bmp.Palette);
            int channels, precision;
            bool alpha;
            int bits = DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha);
            if (offset < -1 || offset > 3) throw new ArgumentOutOfRangeException("offset");

            if (bits < 8)
            {
                using (Bitmap full = bmp.Clone(rect, PixelFormat.Format32bppArgb))
                    GetChannel(full, new Rectangle(0, 0, rect.Width, rect.Height), offset, ref buffer);
                return;
            }

            byte[] lut = null;
            int Bpp = bits / 8, idx = 0;
            bool luminance = false;
            if ((bmp.PixelFormat & PixelFormat.Indexed) != 0)
            {
                // Indexed: each index goes through the palette.
                Color[] pal = bmp.Palette.Entries;
                lut = new byte[256];
                for (int i = 0; i < 256; i++)
                {
                    Color c = i < pal.Length ? pal[i] : Color.FromArgb(i, i, i);
                    lut[i] = offset == -1 ? (byte)Math.Round(0.2125 * c.R + 0.7154 * c.G + 0.0721 * c.B)
                        : offset == 0 ? c.B : offset == 1 ? c.G : offset == 2 ? c.R : c.A;
                }
                Bpp = 1;
            }
            else
            {
                int bytesPer = precision / 8;
                if (channels == 1) idx = bytesPer - 1;
                else if (offset == -1) luminance = true;
                else if (offset >= channels + (alpha ? 1 : 0)) throw new ArgumentException("The bitmap has no component at offset " + offset + ".");
                else idx = offset * bytesPer + bytesPer - 1;
            }

            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int hi = precision / 8 - 1;
                for (int y = 0; y < rect.Height; y++)
                {
                    byte* row = (byte*)data.Scan0.ToPointer() + (long)y * data.Stride;
                    int o = y * rect.Width;
                    for (int x = 0; x < rect.Width; x++, row += Bpp)
                    {
                        if (lut != null) buffer[o + x] = lut[*row];
                        else if (luminance)
                            buffer[o + x] = (byte)Math.Round(0.0721 * row[hi] + 0.7154 * row[precision / 8 + hi] + 0.2125 * row[2 * precision / 8 + hi]);
                        else buffer[o + x] = row[idx];
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        /// <summary>
        /// Nearest-neighbour resampling of a src-sized image of Bpp bytes per pixel into the
        /// dst-sized output: each output pixel takes the input pixel under its centre.
        /// </summary>
        private static void resample(byte[] input, Size src, byte[] output, Size dst, int Bpp)
        {
            int[] xs = new int[dst.Width];
            for (int x = 0; x < dst.Width; x++)
                xs[x] = Math.Min(src.Width - 1, (int)((x + 0.5) * src.Width / dst.Width)) * Bpp;
            for (int y = 0; y < dst.Height; y++)
            {
                int sy = Math.Min(src.Height - 1, (int)((y + 0.5) * src.Height / dst.Height));
                int srow = sy * src.Width * Bpp, drow = y * dst.Width * Bpp;
                for (int x = 0; x < dst.Width; x++)
                    for (int b = 0; b < Bpp; b++)
                        output[drow + x * Bpp + b] = input[srow + xs[x] + b];
            }
        }

        /// <summary>
        /// Copies the srcRect part of a srcW x srcH image into a dstW x dstH image with its
        /// top-left corner at (x, y); both are clipped to the images (GetClip). The bytes per pixel
        /// come from src's length. With a stencil (one byte per src pixel), only pixels where it is
        /// not zero are copied.
        /// </summary>
        public static void Copy(byte[] src, int srcW, int srcH, Rectangle srcRect, byte[] dst, int dstW, int dstH, int x = 0, int y = 0, byte[] stencil = null)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");
            if (srcW < 1 || srcH < 1 || dstW < 1 || dstH < 1) return;
            int Bpp = src.Length / (srcW * srcH);
            if (Bpp < 1 || Bpp * srcW * srcH != src.Length)
                throw new ArgumentException("Source size does not match its dimensions.");
            if (dst.Length < dstW * dstH * Bpp)
                throw new ArgumentException("Destination is smaller than its dimensions.");
            if (stencil != null && stencil.Length < srcW * srcH)
                throw new ArgumentException("Stencil is smaller than the source.");
            if (!GetClip(ref srcRect, srcW, srcH, ref x, ref y, dstW, dstH)) return;

            for (int r = 0; r < srcRect.Height; r++)
            {
                int s = ((srcRect.Y + r) * srcW + srcRect.X) * Bpp;
                int d = ((y + r) * dstW + x) * Bpp;
                if (stencil == null)
                {
                    Buffer.BlockCopy(src, s, dst, d, srcRect.Width * Bpp);
                    continue;
                }
                int st = (srcRect.Y + r) * srcW + srcRect.X;
                for (int c = 0; c < srcRect.Width; c++)
                    if (stencil[st + c] != 0)
                        Buffer.BlockCopy(src, s + c * Bpp, dst, d + c * Bpp, Bpp);
            }
        }

        /// <summary>
        /// Widens min and max to the values in buffer, read as 8-bit or 16-bit (little-endian)
        /// values as bits says; min and max are not reset first.
        /// </summary>
        public static void FindMinMax(byte[] buffer, int bits, ref int min, ref int max)
        {
            if (buffer == null) return;
            if (bits == 8)
            {
                foreach (byte b in buffer)
                {
                    if (b < min) min = b;
                    if (b > max) max = b;
                }
            }
            else if (bits == 16)
            {
                for (int i = 0; i + 1 < buffer.Length; i += 2)
                {
                    int v = buffer[i] | (buffer[i + 1] << 8);
                    if (v < min) min = v;
                    if (v > max) max = v;
                }
            }
            else throw new ArgumentException("Only 8 and 16 bit values are supported.", "bits");
        }
    }
}
