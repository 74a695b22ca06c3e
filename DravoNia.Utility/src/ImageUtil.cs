/*
 * Converts between raw pixel planes and System.Drawing bitmaps. Buffers of 8- or 16-bit samples
 * become 8bpp gray-palette or 32bpp PArgb bitmaps, and bitmaps are read back into per-channel,
 * interleaved, binary or gray byte arrays, mostly through LockBits and pointer loops that skip
 * stride padding at each row end. Intensity remapping is driven by tone maps, flat int arrays of
 * (input, output) pairs that GetLut and GetLut16 expand into lookup tables; IsZeroMapping and
 * IsSimpleMapping let callers skip the table when a map blanks the image or is the plain identity.
 * By default those tables live in per-thread cached arrays, so a table returned with useStatic
 * true is overwritten by the next such call on the same thread, while the gray palette and the
 * label fold table are shared by all threads. Further helpers resample row streams by nearest
 * neighbour, apply horizontal differencing, convert bit depths, decode PixelFormat values,
 * classify palettes and convert between RGB, HSV and HSL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

namespace DravoNia.Utility
{
    public static partial class ImageUtil
    {
        #region Private fields

        /// <summary>
        /// Logger created once for the class and labelled with the class name.
        /// </summary>
        static LogMessenger Msg = new LogMessenger(typeof(ImageUtil).Name);

        #endregion // Private fields

        #region Package fields

        /// <summary>
        /// Stopwatch reused by TraceStart and TraceStop for each timed span.
        /// </summary>
        private static Stopwatch timer = null;

        /// <summary>
        /// Running total of Stopwatch ticks added by TraceStop; it only grows until a caller resets
        /// it, and TimeUsageStr formats it for display.
        /// </summary>
        public static long TimeUsage = 0;
        public static string TimeUsageStr { get { return PrettyPrinter.FormatStopwatch(ImageUtil.TimeUsage); } }

        /// <summary>
        /// Conditional("TRACING") removes every call to this method from callers compiled without
        /// the TRACING symbol, so timing costs nothing in ordinary builds; when compiled in, it
        /// restarts the shared stopwatch from zero.
        /// </summary>
        [Conditional("TRACING")]
        private static void TraceStart()
        {
            ImageUtil.timer.Reset();
            ImageUtil.timer.Start();
        }

        /// <summary>
        /// Stops the stopwatch and adds the ticks of the span since the last TraceStart to
        /// TimeUsage; like TraceStart, calls disappear unless TRACING is defined.
        /// </summary>
        [Conditional("TRACING")]
        private static void TraceStop(string method)
        {
            ImageUtil.timer.Stop();
	       ImageUtil.TimeUsage += ImageUtil.timer.ElapsedTicks;	
        }

        #endregion // Package fields

        #region Constants

        /// <summary>
        /// Entry n is the largest value n bits can hold, 2^n − 1, for n from 0 to 30; index 12
        /// holds 4095. FitBitDepth searches this table to find the fewest bits that can represent a
        /// value.
        /// </summary>
        public static int[] BpcMaxValues = new int[]
        {
            /*  0 */ 0,
            /*  1 */ 1,
            /*  2 */ 3,
            /*  3 */ 7,
            /*  4 */ 15,
            /*  5 */ 31,
            /*  6 */ 63,
            /*  7 */ 127,
            /*  8 */ 255,
            /*  9 */ 511,
            /* 10 */ 1023,
            /* 11 */ 2047,
            /* 12 */ 4095,
            /* 13 */ 8191,
            /* 14 */ 16383,
            /* 15 */ 32767,
            /* 16 */ 65535,
            /* 17 */ 131071,
            /* 18 */ 262143,
            /* 19 */ 524287,
            /* 20 */ 1048575,
            /* 21 */ 2097151,
            /* 22 */ 4194303,
            /* 23 */ 8388607,
            /* 24 */ 16777215,
            /* 25 */ 33554431,
            /* 26 */ 67108863,
            /* 27 */ 134217727,
            /* 28 */ 268435455,
            /* 29 */ 536870911,
            /* 30 */ 1073741823
        };
        
        #endregion // Constants

        #region Cached data

        /// <summary>
        /// Gray palette built once and shared by every thread (it is not thread-static), then
        /// handed to each 8bpp bitmap this class creates.
        /// </summary>
        private static ColorPalette grayPal = null;

        /// <summary>
        /// Per-thread byte table reused by GetLut when useStatic is true; [ThreadStatic] gives each
        /// thread its own array, so threads never overwrite each other's table, but successive
        /// calls on one thread do.
        /// </summary>
        [ThreadStatic]
        private static byte[] lut = null;
        /// <summary>
        /// Per-thread 16-bit counterpart, filled by GetLut16.
        /// </summary>
        [ThreadStatic]
        private static ushort[] lut16 = null;
        /// <summary>
        /// Per-thread ARGB table filled by GetColorLut.
        /// </summary>
        [ThreadStatic]
        private static int[] lut32 = null;
        /// <summary>
        /// Per-thread table of contrast colors whose alpha bytes GetContrast1Lut rewrites.
        /// </summary>
        [ThreadStatic]
        private static int[] lut32c1 = null;
        /// <summary>
        /// maxIndex of the last GetColorLut fill on this thread; -1 means nothing is cached yet, so
        /// the cache test cannot match.
        /// </summary>
        [ThreadStatic]
        private static int lut32Prev = -1;
        /// <summary>
        /// Same role for GetContrast1Lut.
        /// </summary>
        [ThreadStatic]
        private static int lut32c1Prev = -1;

        /// <summary>
        /// 65536-entry table that folds 16-bit label values into 8 bits, built lazily by
        /// LabelSeries and shared across threads.
        /// </summary>
        private static byte[] labels = null;
        
        /// <summary>
        /// Drops cached tables and palettes so they are rebuilt on next use. The lut fields are
        /// [ThreadStatic], so only the calling thread's copies are reset, whereas grayPal and
        /// labels are shared and are reset for every thread; the ColorScale LUT cache is cleared as
        /// well.
        /// </summary>
        public static void ClearCached()
        {
            ImageUtil.grayPal = null;
            ImageUtil.lut = null;
            ImageUtil.lut16 = null;
            ImageUtil.lut32 = null;
            ImageUtil.lut32c1 = null;
            ImageUtil.lut32Prev = -1;
            ImageUtil.lut32c1Prev = -1;
            ImageUtil.labels = null;
            ColorScale.LutCacheInstance.Clear();
        }

        /// <summary>
        /// Builds the label fold table: entry 0 stays 0 and entries 1..65535 cycle through 1..255,
        /// so a nonzero 16-bit label never becomes 0. For example 255 maps to 255, 256 to 1 and 300
        /// to 45.
        /// </summary>
        private static byte[] LabelSeries
        {
            get
            {
                if (ImageUtil.labels == null)
                {
                    ImageUtil.labels = new byte[65536];
                    // The outer loop restarts the 1..255 run each time the inner loop finishes
                    // one; the inner k < 65536 test stops the last partial run at the array end.
                    for (int k = 1; k < 65536; )
                    {
                        for (int i = 1; i < 256 && k < 65536; i++, k++)
                            ImageUtil.labels[k] = (byte)i;
                    }
                }
                return ImageUtil.labels;
            }
        }

        /// <summary>
        /// Lazily allocated 65536-entry byte table for the calling thread; it holds whatever the
        /// last writer left, so a caller must fill the range it reads.
        /// </summary>
        public static byte[] LUT
        {
            get
            {
                // Contains indexed color information.  Length 65536 accommodates all source pixel variations.
                if (ImageUtil.lut == null)
                    ImageUtil.lut = new byte[65536];
                return ImageUtil.lut;
            }
        }

        /// <summary>
        /// Same lazy per-thread allocation, with 16-bit entries.
        /// </summary>
        public static ushort[] LUT16
        {
            get
            {
                // Contains indexed color information.  Length 65536 accommodates all source pixel variations.
                if (ImageUtil.lut16 == null)
                    ImageUtil.lut16 = new ushort[65536];
                return ImageUtil.lut16;
            }
        }

        /// <summary>
        /// Per-thread ARGB table; GetColorLut fills it up to the requested maxIndex and leaves
        /// higher entries as they were.
        /// </summary>
        public static int[] LUT32
        {
            get
            {
                // Contains bitmap color information (ARGB).  Length 65536 accommodates all source pixel variations.
                if (ImageUtil.lut32 == null)
                    ImageUtil.lut32 = new int[65536];
                return ImageUtil.lut32;
            }
        }
        /// <summary>
        /// On first use on a thread, entry i is filled with DrawUtil.GetContrastColor(i, true) as
        /// ARGB; GetContrast1Lut later changes only the alpha byte of entries, so the RGB part
        /// always comes from this fill.
        /// </summary>
        public static int[] LUT32_Contrast1
        {
            get
            {
                // Contains bitmap color information (ARGB).  Length 65536 accommodates all source pixel variations.
                if (ImageUtil.lut32c1 == null)
                {
                    ImageUtil.lut32c1 = new int[65536];
                    for (int i = 0; i < ImageUtil.lut32c1.Length; i++) 
                        ImageUtil.lut32c1[i] = DrawUtil.GetContrastColor(i, true).ToArgb();
                }
                return ImageUtil.lut32c1;
            }
        }

        /// <summary>
        /// Builds a 256-entry identity gray ramp, entry i = (i, i, i), once. MakePalette creates it
        /// by reflection on non-public ColorPalette members; if that throws for any reason, the
        /// palette is taken from an embedded grayscale image resource instead. GetPaletteType
        /// classifies this palette as Regular.
        /// </summary>
        public static ColorPalette GrayPalette
        {
            get
            {
                if (ImageUtil.grayPal == null)
                {
                    Color[] entries = new Color[256];
                    for (int i = 0; i < 256; i++)
                        entries[i] = Color.FromArgb(i, i, i);
                    try
                    {
                        ImageUtil.grayPal = ImageUtil.MakePalette(entries, 2);    // Indexed and Grayscale flags set
                    }
                    catch (Exception)
                    {
                        ImageUtil.grayPal = DravoNia.Utility.Properties.Resources.GrayscalePaletteImage.Palette;    // This will take time!
                    }
                }
                return ImageUtil.grayPal;
            }
        }
        #endregion // Cached data

        /// <summary>
        /// Chooses a builder by plane count: one plane gives an 8bpp gray bitmap using toneMap[0]
        /// when any map is given, three or more give a 32bpp color bitmap from the first three
        /// planes, and zero or two planes throw.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, byte[][] pixelData, int[][] toneMap)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            if (pixelData.Length == 1)
                return ImageUtil.MakeBitmap(width, height, pixelData[0], ArrayUtil.IsNullOrEmpty(toneMap) ? null : toneMap[0]);

            if (pixelData.Length < 3)
                throw new ArgumentException("pixelData");

            // With no tone maps each plane is copied without remapping; when maps are given there
            // must be at least three, applied to R, G and B in that order.
            if (toneMap == null)
                return ImageUtil.MakeBitmap(width, height, pixelData[0], pixelData[1], pixelData[2], null, null, null);

            if (toneMap.Length < 3)
                throw new ArgumentException("toneMap");

            return ImageUtil.MakeBitmap(width, height, pixelData[0], pixelData[1], pixelData[2], toneMap[0], toneMap[1], toneMap[2]);
        }

        /// <summary>
        /// Whole image, no tone map.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, byte[] pixelData)
        {
            return ImageUtil.MakeBitmap(width, height, pixelData, (int[])null);
        }

        /// <summary>
        /// Converts the whole buffer by passing a rectangle that covers its full width and height.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, byte[] pixelData, int[] toneMap)
        {
            return ImageUtil.MakeBitmap(width, height, pixelData, new Rectangle(0, 0, width, height), toneMap);
        }

        /// <summary>
        /// Derives bytes per pixel from the buffer length and returns the depth in bits. Width 100,
        /// height 50 and length 10000 give 2 bytes, so 16; length 7500 fails the exact-factor
        /// check, and 15000 (3 bytes) is rejected as 24-bit. A zero width or height makes the long
        /// division throw DivideByZeroException.
        /// </summary>
        private static int CheckDepth(long width, long height, long len)
        {
            long bytes = len / (width * height);
            if (bytes * width * height != len)
                throw new ArgumentException("The width and height do not evenly factor the buffer length.");
            if (bytes != 1 && bytes != 2)
                throw new ArgumentException($"{bytes * 8}-bit data is not supported.");

            return ((int)bytes) * 8;
        }

        /// <summary>
        /// Clips src to the image, then converts that region to an 8bpp gray bitmap. Missing data
        /// or an all-zero tone map yields a blank bitmap of the clipped size. A table is built only
        /// when the map differs from the identity line from 0..2^bits−1 onto 0..255; otherwise
        /// makeBitmap copies 8-bit samples directly or keeps the high byte of 16-bit ones.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, byte[] pixelData, Rectangle src, int[] toneMap)
        {
            src.Intersect(new Rectangle(0, 0, width, height));

            // IsZeroMapping throws for a malformed map, so a bad toneMap fails here before the
            // depth is checked or anything is allocated.
            if (pixelData == null || pixelData.Length == 0 || ImageUtil.IsZeroMapping(toneMap))
                return ImageUtil.MakeGrayscale(src.Width, src.Height);  // Toned to uniform dark field

            // Depth is checked against the full width × height, not against src, so the buffer
            // must hold the entire image.
            int dstBits = ImageUtil.CheckDepth(width, height, pixelData.Length);

            byte[] lut = null;

            if (!ImageUtil.IsSimpleMapping(toneMap, dstBits, 8))
                lut = ImageUtil.GetLut(toneMap, (1 << dstBits) - 1);

            return makeBitmap(pixelData, width, dstBits, src, lut);
        }

        /// <summary>
        /// Same as the tone-map overload but takes a ready-made table; for 16-bit data lut must be
        /// indexable by every sample value up to 65535, and a null lut means direct copy or
        /// high-byte truncation.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, byte[] pixelData, Rectangle src, byte[] lut)
        {
            src.Intersect(new Rectangle(0, 0, width, height));

            if (pixelData == null || pixelData.Length == 0)
                return ImageUtil.MakeGrayscale(src.Width, src.Height);  // Toned to uniform dark field

            int dstBits = ImageUtil.CheckDepth(width, height, pixelData.Length);

            return makeBitmap(pixelData, width, dstBits, src, lut);
        }

        /// <summary>
        /// Copies the src region of a row-major buffer that is width pixels wide into a new 8bpp
        /// indexed bitmap. Each destination row is followed by stride padding, skipped with
        /// dstSkip, and each source row continues with pixels outside src, skipped with srcSkip;
        /// src width 10 in a 4-byte-aligned stride of 12 gives dstSkip 2.
        /// </summary>
        private static unsafe Bitmap makeBitmap(byte[] pixelData, int width, int bits, Rectangle src, byte[] lut)
        {
            // The bitmap is sized to the clipped region, so src.Width and src.Height are the
            // pixels written per row and the number of rows.
            Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format8bppIndexed);

            BitmapData dst = bmp.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                // Stride is the padded row length in bytes; subtracting the pixels written leaves
                // the bytes to jump at each row end.
                int dstSkip = Math.Abs(dst.Stride) - src.Width;
                // srcSkip counts pixels, not bytes; the 16-bit branches scale it where needed.
                int srcSkip = width - src.Width;

                fixed (byte* srcBase = pixelData)
                {
                    byte* srcPtr = srcBase;
                    byte* dstPtr = (byte*)dst.Scan0.ToPointer();
                    if (bits == 8)
                    {
                        // Starting offset of src in 8-bit samples: row src.Y times width, plus
                        // column src.X.
                        srcPtr += width * src.Y + src.X;
                        if (lut == null)
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + src.Width; dstPtr < xEnd; )
                                    *dstPtr++ = *srcPtr++;
                                // After each row, skip the destination padding and the source
                                // pixels that lie outside src before the next row's src starts.
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                        else
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + src.Width; dstPtr < xEnd; )
                                    *dstPtr++ = lut[*srcPtr++];
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                    }
                    else if (bits == 16)
                    {
                        // Same offset doubled, since each 16-bit sample takes two bytes.
                        srcPtr += (width * src.Y + src.X) * 2;
                        if (lut == null)
                        {
                            // Starting on the odd byte of each little-endian sample reads its high
                            // byte, so 0xABCD becomes 0xAB; the loop then steps two bytes per
                            // pixel.
                            srcPtr++;   // Just take the high order byte
                            // Doubled because srcPtr is a byte pointer walking two-byte samples.
                            srcSkip *= 2;
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + src.Width; dstPtr < xEnd; )
                                {
                                    *dstPtr++ = *srcPtr;
                                    srcPtr += 2;
                                }
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                        }
                        else
                        {
                            // In the table branch the pointer is reinterpreted as ushort, so
                            // srcSkip stays in pixels and each full 16-bit value indexes the
                            // 65536-entry table.
                            ushort* srcPtr16 = (ushort*)srcPtr;
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + src.Width; dstPtr < xEnd; )
                                    *dstPtr++ = lut[*srcPtr16++];
                                dstPtr += dstSkip;
                                srcPtr16 += srcSkip;
                            }
                        }
                    }
                }
            }
            finally
            {
                // UnlockBits runs in finally, so the bitmap is unlocked even if a copy loop
                // throws.
                bmp.UnlockBits(dst);
                dst = null;
            }
            // The palette is assigned after unlocking; the indices written above read as gray
            // levels only with this identity ramp.
            bmp.Palette = ImageUtil.GrayPalette;
            return bmp;
        }

        // Produces a 32-bit bitmap
        public static Bitmap MakeBitmap(int width, int height, byte[] red, byte[] green, byte[] blue)
        {
            // Copies the three planes with no remapping.
            return MakeBitmap(width, height, red, green, blue, null, null, null);
        }

        // Produces a 32-bit bitmap
        public static unsafe Bitmap MakeBitmap(int width, int height, byte[] r, byte[] g, byte[] b, int[] rMap, int[] gMap, int[] bMap)
        {
            // nullChannels counts absent planes; a channel's bit count stays 0 when it is absent,
            // which later decides which plane is replaced by zeros.
            int nullChannels = 0;
            int rBits = 0, gBits = 0, bBits = 0;
            if (r == null || r.Length == 0 || ImageUtil.IsZeroMapping(rMap))
            {
                nullChannels++;
                rMap = null;
            }
            else
            {
                rBits = ImageUtil.CheckDepth(width, height, r.Length);
                if (ImageUtil.IsSimpleMapping(rMap, rBits, 8))
                    rMap = null;
            }
            if (g == null || g.Length == 0 || ImageUtil.IsZeroMapping(gMap))
            {
                nullChannels++;
                gMap = null;
            }
            else
            {
                gBits = ImageUtil.CheckDepth(width, height, g.Length);
                if (ImageUtil.IsSimpleMapping(gMap, gBits, 8))
                    gMap = null;
            }
            if (b == null || b.Length == 0 || ImageUtil.IsZeroMapping(bMap))
            {
                nullChannels++;
                bMap = null;
            }
            else
            {
                bBits = ImageUtil.CheckDepth(width, height, b.Length);
                if (ImageUtil.IsSimpleMapping(bMap, bBits, 8))
                    bMap = null;
            }

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

            // All three absent: SetAlpha writes alpha 255 and the color bytes are left as
            // allocated.
            if (nullChannels == 3)
            {
                ImageUtil.SetAlpha(bmp);
                return bmp;
            }

            // SetChannel handles 16-bit samples and writes one color byte at a time, so it serves
            // when any plane is deeper than 8 bits or when only one plane exists; alpha is set
            // first because SetChannel writes only the named color byte.
            if (nullChannels == 2 || rBits > 8 || gBits > 8 || bBits > 8)
            {
                ImageUtil.SetAlpha(bmp);
                if (rBits != 0)
                    ImageUtil.SetChannel(bmp, RGB.Red, r, rMap);
                if (gBits != 0)
                    ImageUtil.SetChannel(bmp, RGB.Green, g, gMap);
                if (bBits != 0)
                    ImageUtil.SetChannel(bmp, RGB.Blue, b, bMap);
                return bmp;
            }

            byte[] rLut = null;
            byte[] gLut = null;
            byte[] bLut = null;

            // Tables are built only if some map survived. rLut uses this thread's shared LUT, so
            // gLut and bLut are built in separate arrays (useStatic false) to keep them from
            // overwriting it; a map that is the same array as rMap reuses rLut. A null map yields
            // the identity 0..255 table, so unmapped channels pass through unchanged.
            if (rMap != null || gMap != null || bMap != null)
            {
                rLut = ImageUtil.GetLut(rMap, 255, true);
                gLut = gMap == rMap ? rLut : ImageUtil.GetLut(gMap, 255, false);
                bLut = bMap == rMap ? rLut : ImageUtil.GetLut(bMap, 255, false);
            }

            // At most one plane can be absent here, so this chain replaces it with a zero plane
            // and the interleave loop can read three sources without null checks.
            if (rBits == 0)
                r = new byte[width * height];
            else if (gBits == 0)
                g = new byte[width * height];
            else if (bBits == 0)
                b = new byte[width * height];

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            try
            {
                // Bytes written per row, four per pixel; stride below is the padding after them.
                int Bpp = width * 4;
                int stride = Math.Abs(data.Stride) - Bpp;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                fixed (byte* rBase = r, gBase = g, bBase = b)
                {
                    byte* rPtr = rBase, gPtr = gBase, bPtr = bBase;
                    if (rLut == null)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // Format32bppPArgb stores each pixel as B, G, R, A in memory; alpha
                            // 255 makes premultiplied and straight values identical.
                            for (byte* xEnd = ptr + Bpp; ptr < xEnd;)
                            {
                                *ptr++ = *bPtr++;
                                *ptr++ = *gPtr++;
                                *ptr++ = *rPtr++;
                                *ptr++ = 255;
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (byte* xEnd = ptr + Bpp; ptr < xEnd; )
                            {
                                *ptr++ = bLut[*bPtr++];
                                *ptr++ = gLut[*gPtr++];
                                *ptr++ = rLut[*rPtr++];
                                *ptr++ = 255;
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return bmp;
        }

        /// <summary>
        /// Fills a new 32bpp PArgb bitmap with one opaque color. ToArgb packs R in bits 16–23 and B
        /// in bits 0–7, so the local named b holds red and r holds blue; writing r, g, b, 255
        /// therefore lays the bytes out in B, G, R, A memory order. The color's own alpha is not
        /// used.
        /// </summary>
        public static unsafe Bitmap MakeBitmap(Color color, int width, int height)
        {
            int argb = color.ToArgb();
            byte b = (byte)((argb >> 16) & 0xff);
            byte g = (byte)((argb >> 8) & 0xff);
            byte r = (byte)((argb >> 0) & 0xff);

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            {
                int Bpp = width * 4;
                int stride = Math.Abs(data.Stride) - Bpp;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                for (int y = 0; y < height; y++)
                {
                    for (byte* xEnd = ptr + Bpp; ptr < xEnd; )
                    {
                        *ptr++ = r;
                        *ptr++ = g;
                        *ptr++ = b;
                        *ptr++ = 255;
                    }
                    ptr += stride;
                }
            }
            bmp.UnlockBits(data);
            data = null;
            return bmp;
        }

        /// <summary>
        /// Copies label data into a new 8bpp indexed bitmap with the gray palette. One byte per
        /// pixel is copied as is; two bytes per pixel are folded through LabelSeries so nonzero
        /// labels stay nonzero, and label 300 shows as 45. The source is read contiguously, so data
        /// must be exactly width × height × 1 or 2 bytes.
        /// </summary>
        public static unsafe Bitmap MakeLabelBitmap(byte[] data, int width, int height)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentException("data is null or empty.");

            // Bytes per pixel from length: 200 × 100 with 40000 bytes gives 2; 30000 bytes gives 1
            // with a remainder and throws.
            int Bpp = data.Length / (width * height);
            if (Bpp * width * height != data.Length)
                throw new ArgumentException("The width and height do not evenly factor the data length.");

            if (Bpp != 1 && Bpp != 2)
                throw new ArgumentException("Bit depth not supported.");

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            BitmapData bData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                int dstSkip = Math.Abs(bData.Stride) - width;

                fixed (byte* srcBase = data)
                {
                    byte* dstPtr = (byte*)bData.Scan0.ToPointer();
                    byte* endPtr, srcPtr;
                    if (Bpp == 1)
                    {
                        srcPtr = srcBase;
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = dstPtr + width; dstPtr < endPtr;)
                                *dstPtr++ = *srcPtr++;
                            // Only the destination pads rows; the source has no padding, so srcPtr
                            // simply keeps advancing.
                            dstPtr += dstSkip;
                        }
                    }
                    else
                    {
                        // The fold table is built once and only read here.
                        byte[] lut = LabelSeries;
                        var srcPtr16 = (ushort*)srcBase;
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = dstPtr + width; dstPtr < endPtr;)
                                *dstPtr++ = lut[*srcPtr16++];
                            dstPtr += dstSkip;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bData);
                bData = null;
            }
            bmp.Palette = ImageUtil.GrayPalette;
            return bmp;
        }

        /// <summary>
        /// Copies label data into a bitmap.  The label data must match the bitmap dimensions
        /// exactly and be either 8 or 16 bits per pixel.  If the label data is 16 bit,
        /// any value greater than 255 will result in improper results and color swapping.
        /// </summary>
        public static unsafe void OverwriteLabelBitmap(Bitmap bmp, byte[] data)
        {
            // Writes into the existing bitmap's pixels without touching its palette, using the
            // same 8-bit copy and LabelSeries folding as MakeLabelBitmap, so a 16-bit label 256 is
            // written as 1; the bitmap must already be 8bpp indexed and match the data size
            // exactly.
            if (data == null || data.Length == 0)
                throw new ArgumentException("data is null or empty.");

            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new ArgumentException("bmp is not 8bit");

            int Bpp = data.Length / (bmp.Width * bmp.Height);
            if (Bpp * bmp.Width * bmp.Height != data.Length)
                throw new ArgumentException("The width and height do not evenly factor the data length.");

            if (Bpp != 1 && Bpp != 2)
                throw new ArgumentException("Bit depth not supported.");

            BitmapData bData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                int dstSkip = Math.Abs(bData.Stride) - bmp.Width;

                fixed (byte* srcBase = data)
                {
                    byte* dstPtr = (byte*)bData.Scan0.ToPointer();
                    byte* endPtr, srcPtr;
                    if (Bpp == 1)
                    {
                        srcPtr = srcBase;
                        for (int y = 0; y < bmp.Height; y++)
                        {
                            for (endPtr = dstPtr + bmp.Width; dstPtr < endPtr; )
                                *dstPtr++ = *srcPtr++;
                            dstPtr += dstSkip;
                        }
                    }
                    else
                    {
                        byte[] lut = LabelSeries;
                        var srcPtr16 = (ushort*)srcBase;
                        for (int y = 0; y < bmp.Height; y++)
                        {
                            for (endPtr = dstPtr + bmp.Width; dstPtr < endPtr; )
                                *dstPtr++ = lut[*srcPtr16++];
                            dstPtr += dstSkip;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bData);
                bData = null;
            }
        }

        /// <summary>
        /// Zeroes every pixel byte of the bitmap row by row, leaving row padding untouched, then
        /// assigns the gray palette. Bytes per pixel come from DecodeFormat, for example 4 for
        /// 32bpp.
        /// </summary>
        public static unsafe void ClearBitmap(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;

            BitmapData bData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                int rowSize = bmp.Width * Bpp;
                int dstSkip = Math.Abs(bData.Stride) - rowSize;

                byte* ptr = (byte*)bData.Scan0.ToPointer();
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (byte* xEnd = ptr + rowSize; ptr < xEnd; )
                        *ptr++ = 0;
                    ptr += dstSkip;
                }
            }
            finally
            {
                bmp.UnlockBits(bData);
                bData = null;
            }
            bmp.Palette = ImageUtil.GrayPalette;
        }

        /// <summary>
        /// Remaps an 8bpp bitmap's indices in place through a table built from toneMap over 0..255,
        /// then resets the gray palette. A null or empty map leaves the bitmap unchanged; an
        /// all-zero map clears it instead of building a table.
        /// </summary>
        public static unsafe void AdjustBitmap(Bitmap bmp, int[] toneMap)
        {
            if (bmp == null)
                throw new ArgumentNullException();

            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new ArgumentException("Bitmap is not 8bpp.");

            if (toneMap == null || toneMap.Length == 0)
                return;

            if (ImageUtil.IsZeroMapping(toneMap))
            {
                ImageUtil.ClearBitmap(bmp);
                return;
            }

            BitmapData bData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                int stride = Math.Abs(bData.Stride) - bmp.Width;

                byte* ptr = (byte*)bData.Scan0.ToPointer();
                byte* endPtr;
                // Built once before the loop; the table is this thread's shared LUT and is only
                // read while the bits are locked.
                byte[] lut = ImageUtil.GetLut(toneMap, 255);
                for (int y = 0; y < bmp.Height; y++)
                {
                    // Each index byte is read and replaced in place, so ptr advances in the loop
                    // header rather than in the assignment.
                    for (endPtr = ptr + bmp.Width; ptr < endPtr; ptr++)
                        *ptr = lut[*ptr];
                    ptr += stride;
                }
            }
            finally
            {
                bmp.UnlockBits(bData);
                bData = null;
            }
            bmp.Palette = ImageUtil.GrayPalette;
        }

        /// <summary>
        /// Remaps B, G and R of each pixel in place through one table per channel, skipping alpha
        /// or other extra bytes with Bpp − 3. Only 3-channel bitmaps whose palette is Regular or
        /// absent are accepted. As in MakeBitmap, gLut and bLut are separate arrays unless their
        /// map is the same array as rMap, so they do not overwrite rLut, which lives in the
        /// thread's shared LUT.
        /// </summary>
        public static unsafe void AdjustBitmap(Bitmap bmp, int[] rMap, int[] gMap, int[] bMap)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;
            if (channels != 3)
                throw new ArgumentException("Bitmap is not RGB.");
            if (pt == PaletteType.Color || pt == PaletteType.Grayscale)
                throw new ArgumentException("Bitmap is indexed RGB or out-of-order Grayscale.");

            byte[] rLut;
            rLut = rLut = GetLut(rMap, 255, true);
            byte[] gLut = gMap == rMap ? rLut : GetLut(gMap, 255, false);
            byte[] bLut = bMap == rMap ? rLut : GetLut(bMap, 255, false);

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                int rowSize = bmp.Width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (endPtr = ptr + rowSize; ptr < endPtr;)
                    {
                        *ptr = bLut[*ptr]; ptr++;
                        *ptr = gLut[*ptr]; ptr++;
                        *ptr = rLut[*ptr]; ptr++;
                        ptr += Bpp - 3;
                    }
                    ptr += stride;
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            bmp.Palette = ImageUtil.GrayPalette;
        }

        #region GetChannel methods

        /// <summary>
        /// Extracts one channel and wraps it in an 8bpp gray bitmap of the same size.
        /// </summary>
        public static Bitmap GetChannelBitmap(Bitmap bmp, RGB channel)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetChannel(bmp, channel));
        }

        public static byte[] GetChannel(Bitmap bmp, RGB rgb)
        {
            return ImageUtil.GetChannel(bmp, (int)rgb);
        }

        public static byte[] GetAlpha(Bitmap bmp)
        {
            return ImageUtil.GetChannel(bmp, 3);
        }

        /// <summary>
        /// Reads the byte at position offset within each pixel over the full bitmap; the rectangle
        /// overload receives a null buffer by ref, and whatever array it assigns is returned.
        /// </summary>
        public static byte[] GetChannel(Bitmap bmp, int offset = 0)
        {
            byte[] buffer = null;
            ImageUtil.GetChannel(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), offset, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Splits an 8-bit-per-channel RGB bitmap into separate R, G and B planes. Single-channel
        /// formats return one plane read at the RGB.Red offset; 8bpp color-indexed bitmaps are
        /// resolved through their palette; 24bpp and 32bpp are read directly, with the alpha byte
        /// skipped.
        /// </summary>
        public static unsafe byte[][] GetChannels(Bitmap bmp)
        {
            byte[][] channels;
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int bitChannels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out bitChannels, out precision, out alpha) / 8;
            if (bitChannels == 1)
                return new byte[][] { ImageUtil.GetChannel(bmp, RGB.Red) };
            if (bitChannels != 3 || precision != 8)
                throw new ArgumentException("Bitmap not 8-bit per channel RGB.");

            int width = bmp.Width;
            int height = bmp.Height;
            // precision is 8 here, so each plane is width × height bytes.
            int innerlen = width * height * precision / 8;  // 3 channel, 8-bit precision in here
            byte[] r = new byte[innerlen];
            byte[] g = new byte[innerlen];
            byte[] b = new byte[innerlen];

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr;
                fixed (byte* rBase = r, gBase = g, bBase = b)
                {
                    byte* rPtr = rBase, gPtr = gBase, bPtr = bBase;
                    if (Bpp == 1)
                    {
                        // Bpp 1 with three channels means an 8bpp bitmap whose palette is
                        // classified Color; each index is looked up in per-component tables built
                        // from the palette entries, and slots beyond the palette stay 0.
                        if (bmp.Palette == null)
                            throw new ArgumentException("Bitmap not RGB.");
                        Color[] entries = bmp.Palette.Entries;
                        byte[] lutR = new byte[256];
                        byte[] lutG = new byte[256];
                        byte[] lutB = new byte[256];
                        for (int z = 0; z < entries.Length; z++)
                        {
                            lutR[z] = entries[z].R;
                            lutG[z] = entries[z].G;
                            lutB[z] = entries[z].B;
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                int z = *ptr++;
                                *rPtr++ = lutR[z];
                                *gPtr++ = lutG[z];
                                *bPtr++ = lutB[z];
                            }
                            ptr += stride;
                        }
                    }
                    else if (alpha)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // The body advances ptr twice and leaves it on R; the header's += 2
                            // then moves past R and alpha, four bytes per pixel in all.
                            for (endPtr = ptr + rowSize; ptr < endPtr; ptr += 2)
                            {
                                *bPtr++ = *ptr++;
                                *gPtr++ = *ptr++;
                                *rPtr++ = *ptr;
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                *bPtr++ = *ptr++;
                                *gPtr++ = *ptr++;
                                *rPtr++ = *ptr++;
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            channels = new byte[][] { r, g, b };
            return channels;
        }

        /// <summary>
        /// Like GetChannels but returns one interleaved buffer ordered R, G, B per pixel, width ×
        /// height × 3 bytes. Single-channel bitmaps instead return one plane of width × height
        /// bytes, so callers must check the length.
        /// </summary>
        public static unsafe byte[] GetChannelsMixed(Bitmap bmp)
        {
            byte[] results;
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;
            if (channels == 1)
                return GetChannel(bmp, RGB.Red);
            if (channels != 3 || precision != 8)
                throw new ArgumentException("Bitmap not 8-bit per channel RGB.");

            int width = bmp.Width;
            int height = bmp.Height;
            int innerlen = width * height * channels * precision / 8;  // 3 channel, 8-bit precision in here
            results = new byte[innerlen];

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr, dstBase;
                fixed (byte* rBase = results)
                {
                    dstBase = rBase;
                    if (Bpp == 1)
                    {
                        if (bmp.Palette == null)
                            throw new ArgumentException("Bitmap not RGB.");
                        Color[] entries = bmp.Palette.Entries;
                        byte[] lutR = new byte[256];
                        byte[] lutG = new byte[256];
                        byte[] lutB = new byte[256];
                        for (int z = 0; z < entries.Length; z++)
                        {
                            lutR[z] = entries[z].R;
                            lutG[z] = entries[z].G;
                            lutB[z] = entries[z].B;
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                int z = *ptr++;
                                *dstBase++ = lutR[z];
                                *dstBase++ = lutG[z];
                                *dstBase++ = lutB[z];
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // Memory order is B, G, R, so offsets 2, 1 and 0 produce R, G, B;
                            // stepping by Bpp skips alpha in 32bpp.
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                *dstBase++ = *(ptr + 2);
                                *dstBase++ = *(ptr + 1);
                                *dstBase++ = *(ptr);
                                ptr += Bpp;
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return results;
        }

        #endregion // GetChannel methods

        #region SetChannel methods

        /// <summary>
        /// Writes data at the red position, or into the single channel of a gray bitmap, over the
        /// full image.
        /// </summary>
        public static void SetChannel(Bitmap bmp, byte[] data, int[] toneMap)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            ImageUtil.SetChannel(bmp, RGB.Red, data, bmp.Width, bmp.Height, new Rectangle(0, 0, bmp.Width, bmp.Height), toneMap);
        }

        public static void SetChannel(Bitmap bmp, RGB rgb, byte[] data, int[] toneMap)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            ImageUtil.SetChannel(bmp, rgb, data, bmp.Width, bmp.Height, new Rectangle(0, 0, bmp.Width, bmp.Height), toneMap);
        }

        /// <summary>
        /// Writes one plane into channel rgb of bmp, optionally through a tone map. Indexed bitmaps
        /// with Color or Grayscale palettes are rejected, and single-channel bitmaps always get rgb
        /// set to RGB.Blue. Empty data or an all-zero map turns the call into clearing that
        /// channel; otherwise the depth comes from CheckDepth and src is clipped, and an empty clip
        /// returns without touching the bitmap.
        /// </summary>
        public static void SetChannel(Bitmap bmp, RGB rgb, byte[] data, int width, int height, Rectangle src, int[] toneMap)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;
            if (pt == PaletteType.Color || pt == PaletteType.Grayscale)
                throw new ArgumentException("Bitmap is indexed RGB or out-of-order Grayscale.");
            if (channels == 1)
                rgb = RGB.Blue;

            // Default depth for the no-data case, so IsSimpleMapping and the table size below
            // still have a value.
            int bits = 8;

            if (data != null && (data.Length == 0 || ImageUtil.IsZeroMapping(toneMap)))
            {
                data = null;
                toneMap = null;
            }

            if (data != null)
            {
                bits = ImageUtil.CheckDepth(width, height, data.Length);
                // Clip src to the extents of the data
                src.Intersect(new Rectangle(0, 0, width, height));
                if (src.IsEmpty) return;    // Nothing left to do!
            }

            byte[] lut = null;

            // A non-identity map becomes a table over every sample value (255 or 65535); the null
            // toneMap of the clearing case counts as simple, so no table is built.
            if (!ImageUtil.IsSimpleMapping(toneMap, bits, 8))
                lut = ImageUtil.GetLut(toneMap, (1 << bits) - 1);

            setChannel(bmp, Bpp, rgb, data, bits, width, src, lut);
        }

        /// <summary>
        /// Same path as the tone-map overload with a caller-supplied table; null or empty data
        /// clears the channel, since setChannel zeroes it when data is missing.
        /// </summary>
        public static void SetChannel(Bitmap bmp, RGB rgb, byte[] data, int width, int height, Rectangle src, byte[] lut)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;
            if (pt == PaletteType.Color || pt == PaletteType.Grayscale)
                throw new ArgumentException("Bitmap is indexed RGB or out-of-order Grayscale.");
            if (channels == 1)
                rgb = RGB.Blue;

            int bits = 8;

            if (data != null && data.Length > 0)
            {
                bits = ImageUtil.CheckDepth(width, height, data.Length);
                // Clip src to the extents of the data
                src.Intersect(new Rectangle(0, 0, width, height));
                if (src.IsEmpty) return;    // Nothing left to do!
            }

            setChannel(bmp, Bpp, rgb, data, bits, width, src, lut);
        }

        /// <summary>
        /// Writes one byte per pixel at offset (int)rgb inside each Bpp-byte pixel. With no data it
        /// zeroes that byte across every row of the bitmap; otherwise it copies src rows from the
        /// width-wide buffer, directly, through lut, or by taking the high byte of 16-bit samples,
        /// as makeBitmap does.
        /// </summary>
        private static unsafe void setChannel(Bitmap bmp, int Bpp, RGB rgb, byte[] data, int bits, int width, Rectangle src, byte[] lut)
        {
            BitmapData dst = bmp.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                int channelOffset = (int)rgb;
                int rowSize = bmp.Width * Bpp;
                int dstSkip = Math.Abs(dst.Stride) - rowSize;

                byte* dstPtr = (byte*)dst.Scan0.ToPointer();
                dstPtr += channelOffset;    // Move to the red, green, or alpha channel offset
                // Trace with width 4, Bpp 4, offset 2: rowSize becomes 14, writes land at bytes 2,
                // 6, 10 and 14, the pointer stops at 18, and adding dstSkip (stride − 16) puts it
                // at stride + 2, the same channel in the next row.
                rowSize -= channelOffset;   // 3 to ignore alpha at the end of the row when changing blue

                if (data == null || data.Length == 0)
                {
                    // Clearing walks bmp.Height rows of the whole bitmap, not just src.
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (byte* xEnd = dstPtr + rowSize; dstPtr < xEnd; dstPtr += Bpp)
                            *dstPtr = 0;
                        dstPtr += dstSkip;
                    }
                    return;
                }
                fixed (byte* srcBase = data)
                {
                    int srcSkip = width - src.Width;
                    byte* srcPtr = srcBase;
                    // 8-bit source: srcPtr counts samples, so srcSkip is used unchanged.
                    if (bits == 8)
                    {
                        srcPtr += width * src.Y + src.X;
                        if (lut == null)
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + rowSize; dstPtr < xEnd; dstPtr += Bpp)
                                    *dstPtr = *srcPtr++;
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                        else
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + rowSize; dstPtr < xEnd; dstPtr += Bpp)
                                    *dstPtr = lut[*srcPtr++];
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                    }
                    else if (bits == 16)
                    {
                        // Byte offset of src in 16-bit data, two bytes per sample.
                        srcPtr += width * 2 * src.Y + src.X * 2;
                        if (lut == null)
                        {
                            srcPtr++;   // Just take the high order byte
                            srcSkip *= 2;
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + rowSize; dstPtr < xEnd; dstPtr += Bpp)
                                {
                                    *dstPtr = *srcPtr;
                                    srcPtr += 2;
                                }
                                dstPtr += dstSkip;
                                srcPtr += srcSkip;
                            }
                        }
                        else
                        {
                            // ushort pointer arithmetic counts samples, so srcSkip is not doubled
                            // on this path.
                            var srcPtr16 = (ushort*)srcPtr;
                            for (int y = 0; y < src.Height; y++)
                            {
                                for (byte* xEnd = dstPtr + rowSize; dstPtr < xEnd; dstPtr += Bpp)
                                    *dstPtr = lut[*srcPtr16++];
                                dstPtr += dstSkip;
                                srcPtr16 += srcSkip;
                            }
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(dst);
                dst = null;
            }
        }
        #endregion // SetChannel methods

        #region MakeBuffer methods

        /// <summary>
        /// Sets the alpha byte, offset 3 of each B, G, R, A pixel, to 255 across the bitmap without
        /// changing color bytes; only Format32bppPArgb bitmaps are accepted.
        /// </summary>
        public static unsafe void SetAlpha(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat != PixelFormat.Format32bppPArgb)
                throw new ArgumentException();

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            try
            {
                int rowSize = bmp.Width * 4;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();

                ptr += 3;   // Move to Alpha
                // Tracing width w: ptr starts at 3 and the end mark is 4w, so writes hit 3, 7, …,
                // 4w − 1 and ptr stops at 4w + 3; adding stride − 4w lands on stride + 3, the next
                // row's first alpha byte.
                rowSize -= 3;

                byte* endPtr;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (endPtr = ptr + rowSize; ptr < endPtr; ptr += 4)
                        *ptr = 255;
                    ptr += stride;
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
        }

        /// <summary>
        /// Same as SetAlpha but writes val; the color bytes are left as they were.
        /// </summary>
        public static unsafe void SetAlpha(Bitmap bmp, byte val)
        {
            if (bmp == null || bmp.PixelFormat != PixelFormat.Format32bppPArgb)
                throw new ArgumentException();

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            try
            {
                int rowSize = bmp.Width * 4;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();

                ptr += 3;   // Move to Alpha
                rowSize -= 3;

                byte* endPtr;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (endPtr = ptr + rowSize; ptr < endPtr; ptr += 4)
                        *ptr = val;
                    ptr += stride;
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
        }

        /// <summary>
        /// Allocates width × height × ((bpp + 7) / 8) bytes and fills each pixel with val; val 0
        /// returns the zeroed buffer at once. Depth 1 writes 255 bytes for any nonzero val (one
        /// byte per pixel, not packed), depth 4 repeats the low nibble in both halves (0xA gives
        /// 0xAA), and 16, 24 and 32 write the low 2, 3 or 4 bytes of val, low byte first. A bpp
        /// with no case, such as 12, returns the zero buffer.
        /// </summary>
        public static unsafe byte[] MakeBuffer(int val, int width, int height, int bpp)
        {
            int cbStream = width * height * ((bpp + 7) / 8);
            byte[] raw = new byte[cbStream];
            if (val == 0)
                return raw;

            fixed (byte* mem = raw)
            {
                byte* pb = mem, end = pb + raw.Length;
                // raw.Length is a whole number of pixels at each handled depth, so the wider
                // writes end exactly at end.
                switch (bpp)
                {
                    case 1:
                        while (pb < end)
                            *pb++ = (byte)255;
                        break;
                    case 4:
                        byte bval = (byte)((val << 4) | (val & 0xF));
                        while (pb < end)
                            *pb++ = bval;
                        break;
                    case 8:
                        bval = (byte)(val & 0xFF);
                        while (pb < end)
                            *pb++ = bval;
                        break;
                    case 16:
                        ushort usval = (ushort)(val & 0xFFFF);
                        var pw = (ushort*)pb;
                        while (pw < end)
                            *pw++ = usval;
                        break;
                    case 24:
                        byte lo = (byte)(val & 0xFF),
                             mi = (byte)((val >> 8) & 0xFF),
                             hi = (byte)((val >> 16) & 0xFF);
                        while (pb < end) {
                            *pb++ = lo;
                            *pb++ = mi;
                            *pb++ = hi;
                        }
                        break;
                    case 32:
                        var pi = (int*)pb;
                        while (pi < end)
                            *pi++ = val;
                        break;
                }
            }
            return raw;
        }

        /// <summary>
        /// Returns channels buffers holding the same fill; the first is the MakeBuffer array itself
        /// and the rest are copies, so no two share storage.
        /// </summary>
        public static byte[][] MakeBuffer(int val, int width, int height, int bpp, int channels)
        {
            byte[][] buffer = new byte[channels][];
            byte[] raw = ImageUtil.MakeBuffer(val, width, height, bpp);
            for (int i = 1; i < channels; i++)
            {
                buffer[i] = new byte[raw.Length];
                Buffer.BlockCopy(raw, 0, buffer[i], 0, raw.Length);
            }
            buffer[0] = raw;
            return buffer;
        }
        #endregion // MakeBuffer methods

        #region Get/Set Pixel buffers

        /// <summary>
        /// Gets a buffer of binary pixel data (0 or 255 per pixel) from a bitmap.
        /// </summary>
        public static unsafe byte[] GetBinary(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            // Output is one byte per pixel, 0 or 255, and starts all zero; only nonzero pixels are
            // written.
            PaletteType pt = ImageUtil.GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = ImageUtil.DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;

            int width = bmp.Width;
            int height = bmp.Height;
            byte[] raw = new byte[width * height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr, dstBase;
                fixed (byte* bi = raw)
                {
                    dstBase = bi;
                    byte val, clr;
                    if (Bpp == 1)
                    {
                        // For 8bpp with a Regular or absent palette, index 0 maps to 0 and every
                        // other index to 255; with a Color or Grayscale palette an index maps to
                        // 255 when its entry has any nonzero R, G or B, so a black entry at index
                        // 5 makes index 5 read as 0.
                        byte[] lut = new byte[256];
                        if (pt == PaletteType.None || pt == PaletteType.Regular)  // Regular (palette entries ignored/not present)
                            for (int i = 1; i < 256; i++)
                                lut[i] = 255;
                        else // Color or Grayscale palette:  set zeros to zero
                        {
                            Color[] entries = bmp.Palette.Entries;
                            for (int i = 0; i < entries.Length; i++) // BMP (and others)
                                if ((entries[i].R | entries[i].G | entries[i].B) != 0)
                                    lut[i] = 255;
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                                *dstBase++ = lut[*ptr++];
                            ptr += stride;
                        }
                    }
                    else if (alpha)
                    {
                        // For 32bpp a pixel counts as set when B, G or R is nonzero; the body
                        // reads three bytes and the header's ptr++ skips alpha, which never
                        // affects the result.
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr; ptr++)
                            {
                                val = *ptr++;
                                clr = *ptr++;
                                if ((val | clr | *ptr++) != 0)
                                    *dstBase = 255;
                                dstBase++;
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                val = *ptr++;
                                clr = *ptr++;
                                if ((val | clr | *ptr++) != 0)
                                    *dstBase = 255;
                                dstBase++;
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return raw;
        }

        /// <summary>
        /// Dispatches to the gray conversion named by method; Avg uses equal thirds, and Red, Green
        /// and Blue copy a single channel.
        /// </summary>
        public static byte[] GetGrayscale(Bitmap bmp, GrayscaleMethod method)
        {
            switch (method)
            {
                case GrayscaleMethod.ISO:
                    return ImageUtil.GetGrayscaleISO(bmp);
                case GrayscaleMethod.MinMax:
                    return ImageUtil.GetGrayscaleMinMax(bmp);
                case GrayscaleMethod.Avg:
                    return ImageUtil.GetGrayscale(bmp, 1f / 3f, 1f / 3f, 1f / 3f);
                case GrayscaleMethod.Max:
                    return ImageUtil.GetGrayscaleMax(bmp);
                case GrayscaleMethod.Red:
                    return ImageUtil.GetChannel(bmp, RGB.Red);
                case GrayscaleMethod.Green:
                    return ImageUtil.GetChannel(bmp, RGB.Green);
                case GrayscaleMethod.Blue:
                    return ImageUtil.GetChannel(bmp, RGB.Blue);
                default:
                    throw new NotImplementedException("Method " + method + " not implemented.");
            }
        }
        
        // rw + gw + bw = 1
        public static unsafe byte[] GetGrayscale(Bitmap bmp, float rw, float gw, float bw)
        {
            // Weighted sum of R, G and B per pixel into a width × height byte array;
            // single-channel bitmaps return the offset-0 byte unweighted. Each weight is
            // precomputed into a 256-entry table whose products are truncated before summing, so
            // ISO weights on white give 54 + 182 + 18 = 254.
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;

            if (channels == 1)
                return ImageUtil.GetChannel(bmp, 0);

            // Weights that do not sum to 1 are rescaled: (1, 1, 2) becomes (0.25, 0.25, 0.5).
            float sum = rw + gw + bw;
            if (sum != 1f)
            {
                rw = rw / sum;
                gw = gw / sum;
                bw = bw / sum;
            }

            byte[] rLut = new byte[256];
            byte[] gLut = new byte[256];
            byte[] bLut = new byte[256];
            int width = bmp.Width;
            int height = bmp.Height;
            // One output byte per pixel whatever the input depth.
            byte[] grays = new byte[width * height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr, dstBase;
                fixed (byte* u = grays)
                {
                    dstBase = u;
                    if (Bpp == 1)
                    {
                        // Palette path: each index's contribution is precomputed from its palette
                        // entry, so per pixel the work is three lookups and an add.
                        Color[] entries = bmp.Palette.Entries;
                        for (int i = 0; i < entries.Length; i++)
                        {
                            rLut[i] = (byte)(entries[i].R * rw);
                            gLut[i] = (byte)(entries[i].G * gw);
                            bLut[i] = (byte)(entries[i].B * bw);
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                int val = *ptr++;
                                *dstBase++ = (byte)(rLut[val] + gLut[val] + bLut[val]);
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 256; i++)
                        {
                            rLut[i] = (byte)((i * rw));
                            gLut[i] = (byte)((i * gw));
                            bLut[i] = (byte)((i * bw));
                        }
                        if (alpha)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                for (endPtr = ptr + rowSize; ptr < endPtr; ptr++)
                                    *dstBase++ = (byte)(bLut[*ptr++] + gLut[*ptr++] + rLut[*ptr++]);
                                ptr += stride;
                            }
                        }
                        else
                        {
                            for (int y = 0; y < height; y++)
                            {
                                for (endPtr = ptr + rowSize; ptr < endPtr;)
                                    *dstBase++ = (byte)(bLut[*ptr++] + gLut[*ptr++] + rLut[*ptr++]);
                                ptr += stride;
                            }
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return grays;
        }
        
        /// <summary>
        /// ISO weights 0.2125, 0.7154 and 0.0721 for R, G and B, passed to the weighted-sum
        /// conversion.
        /// </summary>
        public static byte[] GetGrayscaleISO(Bitmap bmp)
        {
            return ImageUtil.GetGrayscale(bmp, 0.2125f, 0.7154f, 0.0721f);
        }

        /// <summary>
        /// Per-pixel maximum of R, G and B, so (40, 200, 90) gives 200; single-channel bitmaps
        /// return their offset-0 byte.
        /// </summary>
        public static unsafe byte[] GetGrayscaleMax(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;

            if (channels == 1)
                return ImageUtil.GetChannel(bmp, 0);

            int width = bmp.Width;
            int height = bmp.Height;
            byte[] grays = new byte[width * height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr, dstBase;
                fixed (byte* u = grays)
                {
                    dstBase = u;
                    if (Bpp == 1)
                    {
                        Color[] entries = bmp.Palette.Entries;
                        byte[] rLut = new byte[256];
                        byte[] gLut = new byte[256];
                        byte[] bLut = new byte[256];
                        for (int i = 0; i < entries.Length; i++)
                        {
                            rLut[i] = entries[i].R;
                            gLut[i] = entries[i].G;
                            bLut[i] = entries[i].B;
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                int val = *ptr++;
                                byte max = rLut[val];
                                if (gLut[val] > max)
                                    max = gLut[val];
                                if (bLut[val] > max)
                                    max = bLut[val];
                                *dstBase++ = max;
                            }
                            ptr += stride;
                        }
                    }
                    else if (alpha)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                // Reads B, then G, then R, keeping the largest; ptr is left on R,
                                // so += 2 passes R and alpha.
                                byte max = *ptr++;
                                if (*ptr > max)
                                    max = *ptr;
                                ptr++;
                                if (*ptr > max)
                                    max = *ptr;
                                ptr += 2;
                                *dstBase++ = max;
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                byte max = *ptr++;
                                if (*ptr > max)
                                    max = *ptr;
                                ptr++;
                                if (*ptr > max)
                                    max = *ptr;
                                ptr++;
                                *dstBase++ = max;
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return grays;
        }

        /// <summary>
        /// Per-pixel (max + min) / 2 of R, G and B with integer truncation, which is HSL lightness;
        /// (255, 0, 0) gives 127.
        /// </summary>
        public static unsafe byte[] GetGrayscaleMinMax(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            PaletteType pt = GetPaletteType(bmp.Palette);
            int channels;
            int precision;
            bool alpha;
            int Bpp = DecodeFormat(bmp.PixelFormat, pt, out channels, out precision, out alpha) / 8;

            if (channels == 1)
                return ImageUtil.GetChannel(bmp, 0);

            int width = bmp.Width;
            int height = bmp.Height;
            byte[] grays = new byte[width * height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int rowSize = width * Bpp;
                int stride = Math.Abs(data.Stride) - rowSize;
                byte* ptr = (byte*)data.Scan0.ToPointer();
                byte* endPtr, dstBase;
                fixed (byte* u = grays)
                {
                    dstBase = u;
                    int r, g, b, min, max;
                    if (Bpp == 1)
                    {
                        Color[] entries = bmp.Palette.Entries;
                        int[] rLut = new int[256];
                        int[] gLut = new int[256];
                        int[] bLut = new int[256];
                        for (int i = 0; i < entries.Length; i++)
                        {
                            // ToArgb places R in bits 16–23, G in 8–15 and B in 0–7, which the
                            // shifts unpack.
                            int val = entries[i].ToArgb();
                            rLut[i] = (val >> 16) & 0xFF;
                            gLut[i] = (val >> 8) & 0xFF;
                            bLut[i] = (val >> 0) & 0xFF;
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                int val = *ptr++;
                                r = rLut[val];
                                g = gLut[val];
                                b = bLut[val];
                                max = r;
                                min = r;
                                if (g > max)
                                    max = g;
                                if (b > max)
                                    max = b;
                                if (g < min)
                                    min = g;
                                if (b < min)
                                    min = b;
                                *dstBase++ = (byte)((max + min) / 2);
                            }
                            ptr += stride;
                        }
                    }
                    else if (alpha)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr; ptr++)
                            {
                                b = *ptr++;
                                g = *ptr++;
                                r = *ptr++;
                                max = r;
                                min = r;
                                if (g > max)
                                    max = g;
                                if (b > max)
                                    max = b;
                                if (g < min)
                                    min = g;
                                if (b < min)
                                    min = b;
                                *dstBase++ = (byte)((max + min) / 2);
                            }
                            ptr += stride;
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (endPtr = ptr + rowSize; ptr < endPtr;)
                            {
                                b = *ptr++;
                                g = *ptr++;
                                r = *ptr++;
                                max = r;
                                min = r;
                                if (g > max)
                                    max = g;
                                if (b > max)
                                    max = b;
                                if (g < min)
                                    min = g;
                                if (b < min)
                                    min = b;
                                *dstBase++ = (byte)((max + min) / 2);
                            }
                            ptr += stride;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                data = null;
            }
            return grays;
        }

        /// <summary>
        /// Wraps the weighted gray values in an 8bpp gray bitmap with no tone map; the following
        /// three do the same for the ISO, max and min-max conversions.
        /// </summary>
        public static Bitmap ConvertGrayscale(Bitmap bmp, float rw, float gw, float bw)
        {
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetGrayscale(bmp, rw, gw, bw), (int[])null);
        }

        public static Bitmap ConvertGrayscaleISO(Bitmap bmp)
        {
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetGrayscaleISO(bmp), (int[])null);
        }

        public static Bitmap ConvertGrayscaleMax(Bitmap bmp)
        {
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetGrayscaleMax(bmp), (int[])null);
        }

        public static Bitmap ConvertGrayscaleMinMax(Bitmap bmp)
        {
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetGrayscaleMinMax(bmp), (int[])null);
        }

        /// <summary>
        /// Blank 8bpp indexed bitmap of the given size with the shared gray palette.
        /// </summary>
        public static Bitmap MakeGrayscale(int width, int height)
        {
            return new Bitmap(width, height, PixelFormat.Format8bppIndexed) { Palette = ImageUtil.GrayPalette };
        }
        /// <summary>
        /// Returns the same instance when it is already 8bpp indexed, whatever its palette, so the
        /// caller may get back its own bitmap; other formats yield a new bitmap built from the red
        /// position.
        /// </summary>
        public static Bitmap ForceGrayscale(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
                throw new ArgumentException("Bitmap is null or uninitialized.");

            if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                return bmp;
            return ImageUtil.GetChannelBitmap(bmp, RGB.Red);
        }

        /// <summary>
        /// Always returns a new bitmap built from the byte at the red position of each pixel.
        /// </summary>
        public static Bitmap CopyGrayscale(Bitmap bmp)
        {
            return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, ImageUtil.GetChannel(bmp, RGB.Red));
        }

        /// <summary>
        /// Copies by drawing onto a new bitmap of the same format; passing the width and height to
        /// DrawImage keeps the copy pixel for pixel even when the source resolution differs.
        /// Graphics.FromImage fails for indexed pixel formats, so indexed bitmaps cannot be cloned
        /// this way.
        /// </summary>
        public static Bitmap Clone(Bitmap bmp)
        {
            Bitmap clone = new Bitmap(bmp.Width, bmp.Height, bmp.PixelFormat);
            using (Graphics g = Graphics.FromImage(clone))
            {
                g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
            }
            return clone;
        }

        /// <summary>
        /// Fills this thread's LUT32 with one ARGB color for indices 0..maxIndex, optionally making
        /// index 0 fully transparent, and returns that shared array. maxIndex is capped at 65535
        /// and a negative value means 65535; entries above maxIndex keep whatever an earlier call
        /// left.
        /// </summary>
        public static unsafe int[] GetColorLut(Color color, int maxIndex, bool zeroIsTransparent)
        {
            maxIndex = Math.Min(maxIndex, 65535);
            if (maxIndex < 0)
                maxIndex = 65535;

            int argb = color.ToArgb();
            // The cache test compares only the stored maxIndex, the last entry and entry 0; a
            // second call with the same color, maxIndex and zeroIsTransparent returns at once
            // without rewriting.
            if (maxIndex == ImageUtil.lut32Prev && ImageUtil.LUT32[maxIndex] == argb && 
                zeroIsTransparent == (ImageUtil.LUT32[0] == 0))
                return ImageUtil.LUT32; // Already cached

            fixed (int* arrayBase = ImageUtil.LUT32)
            {
                int* destPtr = arrayBase;
                int writeCount = 0;

                if (zeroIsTransparent)
                {
                    *destPtr++ = 0; // Zero alpha
                    writeCount++;
                }

                while(writeCount <= maxIndex)
                {
                    *destPtr++ = argb;
                    writeCount++;
                }
            }
            ImageUtil.lut32Prev = maxIndex;
            return ImageUtil.LUT32;
        }

        /// <summary>
        /// Rewrites only the alpha byte of this thread's contrast-color table for indices
        /// 0..maxIndex, leaving the RGB part set when the table was created; index 0 gets alpha 0
        /// when zeroIsTransparent. The cache test reads the alpha of the last entry and of entry 0.
        /// </summary>
        public static unsafe int[] GetContrast1Lut(byte alpha, int maxIndex, bool zeroIsTransparent)
        {
            maxIndex = Math.Min(maxIndex, 65535);
            if (maxIndex < 0)
                maxIndex = 65535;

            if (maxIndex == ImageUtil.lut32c1Prev && (ImageUtil.LUT32_Contrast1[maxIndex] >> 24 & 0xFF) == alpha && 
                zeroIsTransparent == ((ImageUtil.LUT32_Contrast1[0] >> 24 & 0xFF) == 0))
                return ImageUtil.LUT32_Contrast1; // Already cached

            fixed (int* arrayBase = ImageUtil.LUT32_Contrast1)
            {
                byte* basePtr = (byte*)arrayBase;
                // Little-endian (ARGB as int/uint stored in memory is B G R A, so the alpha setting is the 4th byte)
                basePtr += 3;   // NOT platform-friendly!
                int writeCount = 0;

                if (zeroIsTransparent)
                {
                    *basePtr = 0;   // Zero alpha
                    basePtr += 4;
                    writeCount++;
                }
                // Each 4-byte step moves to the alpha byte of the next int entry.
                while (writeCount <= maxIndex)
                {
                    *basePtr = alpha;
                    basePtr += 4;
                    writeCount++;
                }
            }
            ImageUtil.lut32c1Prev = maxIndex;
            return ImageUtil.LUT32_Contrast1;
        }

        /// <summary>
        /// Normalizes the color so its largest component becomes 1 and tints an 8bpp gray image
        /// with it: (200, 100, 50) becomes (1, 0.5, 0.25), so intensity 200 becomes (200, 100, 50).
        /// Any gray color, black and white included, takes the first branch, where the image is
        /// copied into all three channels unscaled; that branch also keeps the divisions below from
        /// seeing a zero largest component.
        /// </summary>
        public static Bitmap Colorize(Bitmap bmp, Color c)
        {
            float r = c.R;
            float g = c.G;
            float b = c.B;
            if (r == g && g == b)
            {   // grayscale -->  color
                byte[] val = ImageUtil.GetChannel(bmp, 0);
                return ImageUtil.MakeBitmap(bmp.Width, bmp.Height, val, val, val);
            }
            if (r >= g && r >= b)
                return ImageUtil.Colorize(bmp, 1f, g / r, b / r);
            if (g >= r && g >= b)
                return ImageUtil.Colorize(bmp, r / g, 1f, b / g);
            return ImageUtil.Colorize(bmp, r / b, g / b, 1f);
        }

        /// <summary>
        /// Builds a 32bpp PArgb image from an 8bpp indexed one, treating each raw index as an
        /// intensity without consulting the palette and scaling it by r, g and b, each in 0..1.
        /// Products are truncated, so intensity 255 with g 0.5 gives 127.
        /// </summary>
        public static unsafe Bitmap Colorize(Bitmap bmp, float r, float g, float b)
        {
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new ArithmeticException("Input bitmap must be grayscale.");
            if (r < 0 || g < 0 || b < 0 || r > 1 || g > 1 || b > 1)
                throw new ArgumentOutOfRangeException("RGB scaling parameters must be in the range zero to one.");

            int width = bmp.Width;
            int height = bmp.Height;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int srcSkip = Math.Abs(data.Stride) - width;

            Bitmap rgb = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            BitmapData data2 = rgb.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            int dstSkip = Math.Abs(data2.Stride) - (width * 4);

            unsafe
            {
                byte* src = (byte*)data.Scan0.ToPointer();
                byte* dst = (byte*)data2.Scan0.ToPointer();
                byte[] rLut = new byte[256];
                byte[] gLut = new byte[256];
                byte[] bLut = new byte[256];
                // Starts at 1 because index 0 stays 0 from the arrays' zero initialization.
                for (int i = 1; i < 256; i++)
                {
                    rLut[i] = (byte)(i * r);
                    gLut[i] = (byte)(i * g);
                    bLut[i] = (byte)(i * b);
                }
                byte* srcEnd;
                int intensity;
                for (int y = 0; y < height; y++)
                {
                    for (srcEnd = src + width; src < srcEnd;)
                    {
                        intensity = *src++;
                        *dst++ = bLut[intensity];
                        *dst++ = gLut[intensity];
                        *dst++ = rLut[intensity];
                        *dst++ = 255;
                    }
                    src += srcSkip;
                    dst += dstSkip;
                }
            }
            bmp.UnlockBits(data);
            rgb.UnlockBits(data2);
            return rgb;
        }

        /// <summary>
        /// Tables with the default maxIndex of 255 and no pre-table.
        /// </summary>
        public static void GetColorizingLuts(Color c, out byte[] rLut, out byte[] gLut, out byte[] bLut)
        {
            ImageUtil.GetColorizingLuts(c, null, -1, out rLut, out gLut, out bLut);
        }
        /// <summary>
        /// Builds three 65536-entry tables that tint intensities with c, normalized as in Colorize
        /// (largest component 1, any gray gives 1, 1, 1). Only indices 0..maxIndex are filled;
        /// maxIndex below 0 becomes 255 and above 65535 becomes 65535. With preLut each index is
        /// first mapped through preLut and the result scaled, so preLut needs maxIndex + 1 entries.
        /// </summary>
        public static void GetColorizingLuts(Color c, byte[] preLut, int maxIndex, out byte[] rLut, out byte[] gLut, out byte[] bLut)
        {
            float r = c.R;
            float g = c.G;
            float b = c.B;
            if (r == g && g == b)
            {   // grayscale -->  color
                r = 1;
                g = 1;
                b = 1;
            }
            else if (r >= g && r >= b)
            {
                g = g / r;
                b = b / r;
                r = 1;
            }
            else if (g >= r && g >= b)
            {
                r = r / g;
                b = b / g;
                g = 1;
            }
            else
            {
                r = r / b;
                g = g / b;
                b = 1;
            }

            if (maxIndex < 0)
                maxIndex = 255;
            else if (maxIndex > 65535)
                maxIndex = 65535;

            int max = maxIndex + 1; // n + 1 entries (with zero, the new maxIndex is really the max intensity value)

            rLut = new byte[65536];
            gLut = new byte[65536];
            bLut = new byte[65536];

            // The preLut path writes from index 0, so a nonzero preLut[0] tints index 0 too; the
            // direct path leaves index 0 at 0.
            if (preLut != null)
            {
                for (int i = 0; i < max; i++)
                {
                    byte j = preLut[i];
                    rLut[i] = (byte)(j * r);
                    gLut[i] = (byte)(j * g);
                    bLut[i] = (byte)(j * b);
                }
                return;
            }
            for (int i = 1; i < max; i++)
            {
                rLut[i] = (byte)(i * r);
                gLut[i] = (byte)(i * g);
                bLut[i] = (byte)(i * b);
            }
        }

        /// <summary>
        /// Converts one 16-bit sample to 8 bits: the identity map keeps the high byte, so 0xABCD
        /// gives 0xAB; other maps go through convert with 255 as the limit.
        /// </summary>
        public static byte ConvertTo8Bit(ushort pixelValue, int[] map)
        {
            if (ImageUtil.IsSimpleMapping(map, 16, 8))
                return (byte)(pixelValue >> 8);
            return (byte)ImageUtil.convert(pixelValue, map, 255);
        }

        /// <summary>
        /// Converts one 8-bit sample to 16 bits: the identity map repeats the byte, v × 257, so
        /// 0x80 gives 0x8080 and 0xFF gives 0xFFFF; other maps go through convert limited to 65535.
        /// </summary>
        public static ushort ConvertTo16Bit(byte pixelValue, int[] map)
        {
            if (ImageUtil.IsSimpleMapping(map, 8, 16))
                return (ushort)((pixelValue << 8) + pixelValue);
            return (ushort)ImageUtil.convert(pixelValue, map, 65535);
        }

        /// <summary>
        /// Evaluates a pair map at one point without building a table. It scans for the first pair
        /// whose input equals x, returning that output, or exceeds x, interpolating from the
        /// previous pair and rounding up: map {0, 0, 1000, 255} at x 500 gives slope 0.255, 127.5,
        /// ceiling 128. Before the first pair, or when the next pair's output is 0, the first
        /// output is returned; past the last pair, the last output. Results pass through
        /// MathUtil.Clamp with max.
        /// </summary>
        private static int convert(int x, int[] map, int max)
        {
            double incline;
            int y;
            for (y = 0; y < map.Length; y += 2)
            {
                if (map[y] > x)
                {
                    if (map[y + 1] == 0 || y == 0)
                        return MathUtil.Clamp(map[1], max);
                    incline = ((double)(map[y + 1] - map[y - 1])) / ((double)(map[y] - map[y - 2]));
                    return MathUtil.Clamp((int)Math.Ceiling(((x - map[y - 2]) * incline) + map[y - 1]), max);
                }
                else if (map[y] == x)
                    return MathUtil.Clamp(map[y + 1], max);
            }
            return MathUtil.Clamp(map[map.Length - 1], max);
        }

        /// <summary>
        /// Applies the given bit depth mapping to the raw data in-place.
        /// </summary>
        public static void Convert(byte[] pixelData, int[] map)
        {
            // Identity maps leave the data untouched; otherwise each byte is replaced through a
            // 0..255 table held in this thread's shared LUT.
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            if (ImageUtil.IsSimpleMapping(map, 8, 8))
                return;

            byte[] lut = ImageUtil.GetLut(map, 0xFF);

            for (int i = 0; i < pixelData.Length; i++)
                pixelData[i] = lut[pixelData[i]];
        }

        /// <summary>
        /// Converts depth with no map, always returning a new array.
        /// </summary>
        public static byte[] Convert(byte[] pixelData, int inputBpp, int outputBpp) 
        {
            return ImageUtil.Convert(pixelData, inputBpp, outputBpp, null, true); 
        }

        /// <summary>
        /// Converts packed samples from inputBpp to outputBpp bits, optionally remapping; only 8→8,
        /// 16→16, 16→8 and 8→16 are implemented, and other accepted depths such as 12 throw
        /// NotImplementedException. Same depth with an identity map, or empty input, returns a copy
        /// or the input itself per copyIfNoChange; an all-zero map returns the zeroed output
        /// buffer.
        /// </summary>
        public static unsafe byte[] Convert(byte[] pixelData, int inputBpp, int outputBpp, int[] map, bool copyIfNoChange = true)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            if (inputBpp < 1 || inputBpp > 16)
                throw new ArgumentException("Precision outside of valid range.", "inputBpp");

            if (outputBpp < 1 || outputBpp > 16)
                throw new ArgumentException("Precision outside of valid range.", "outputBpp");

            byte[] conv = null;

            if (inputBpp == outputBpp && ImageUtil.IsSimpleMapping(map, inputBpp, outputBpp) || pixelData.Length == 0)
            {   // No data means no change, no data, no processing, and no false assumptions about bit depth.
                if (copyIfNoChange)
                {
                    conv = new byte[pixelData.Length];
                    Buffer.BlockCopy(pixelData, 0, conv, 0, pixelData.Length);
                }
                else
                    conv = pixelData;
                return conv;
            }

            // Allocate the output buffer
            int datalen = (pixelData.Length * 8) / inputBpp;
            // Sample count from bit count: 2000 bytes at 16 bits is 1000 samples, giving (1000 × 8
            // + 7) / 8 = 1000 output bytes at 8 bits; the + 7 rounds partial bytes up.
            conv = new byte[((datalen * outputBpp) + (7)) / 8];

            // Checked after sizing so the all-zero result already has the output length.
            if (ImageUtil.IsZeroMapping(map))
                return conv;// A zero mapping leaves every output value dark

            // We don't depend on 32 bit alignment:  we can go byte by byte
            fixed (byte* srcPtr = pixelData, dstPtr = conv)
            {
                byte *read8, write8, read8end;
                ushort *read16, write16, read16end;
                if (inputBpp == 8 && outputBpp == 8)
                {
                    // 8→8 with a non-identity map: one byte-table lookup per sample.
                    byte[] lut = ImageUtil.GetLut(map, (1 << outputBpp) - 1);
                    read8 = srcPtr;
                    write8 = dstPtr;
                    
                    read8end = read8 + datalen;
                    while (read8 < read8end)
                        *write8++ = lut[*read8++];
                }
                else if (inputBpp == 16 && outputBpp == 16)
                {
                    // 16→16 uses a 65536-entry ushort table; samples are read and written in
                    // machine byte order.
                    ushort[] lut = ImageUtil.GetLut16(map, (1 << outputBpp) - 1);
                    read16 = (ushort*)srcPtr;
                    write16 = (ushort*)dstPtr;

                    read16end = read16 + datalen;
                    while (read16 < read16end)
                        *write16++ = lut[*read16++];
                }
                else if (inputBpp == 16 && outputBpp == 8)
                {
                    // An odd length cannot hold whole 16-bit samples.
                    if (pixelData.Length % 2 != 0)
                        throw new ArgumentException("pixelData", "Source array is not 16bit pixel data.  The length must be even.");

                    // Identity 16→8 keeps the high (odd) byte of each little-endian sample; other
                    // maps use a 65536-entry table indexed by the whole sample.
                    if (ImageUtil.IsSimpleMapping(map, inputBpp, outputBpp))
                    {
                        read8 = srcPtr + 1; // Get high order bytes
                        write8 = dstPtr;
                        // The end mark is set from the output pointer because this loop counts
                        // output bytes, one per sample.
                        read8end = write8 + datalen;
                        while (write8 < read8end)
                        {
                            *write8++ = *read8;
                            read8 += 2;
                        }
                    }
                    else
                    {
                        byte[] lut = ImageUtil.GetLut(map, (1 << inputBpp) - 1);
                        read16 = (ushort*)srcPtr;
                        write8 = dstPtr;
                        read8end = write8 + datalen;
                        while (write8 < read8end)
                            *write8++ = lut[*read16++];
                    }
                }
                else if (inputBpp == 8 && outputBpp == 16)
                {
                    // Identity 8→16 writes each byte twice, giving v × 257 (0x80 becomes 0x8080);
                    // a map uses a 256-entry 16-bit table built by GetLut16.
                    if (ImageUtil.IsSimpleMapping(map, inputBpp, outputBpp))
                    {
                        read8 = srcPtr;
                        write8 = dstPtr;
                        read8end = read8 + datalen;
                        while (read8 < read8end)
                        {
                            *write8++ = *read8;
                            *write8++ = *read8;
                            read8++;
                        }
                    }
                    else
                    {
                        ushort[] lut = ImageUtil.GetLut16(map, (1 << inputBpp) - 1);
                        read8 = srcPtr;
                        write16 = (ushort*)dstPtr;
                        read8end = read8 + datalen;
                        while (read8 < read8end)
                            *write16++ = lut[*read8++];
                    }
                }
                else
                    throw new NotImplementedException($"{inputBpp} to {outputBpp}-bit mapping not supported.");
            }
            return conv;
        }

        /// <summary>
        /// Reduces three 8-bit planes to one by combining each pixel into a 24-bit value and
        /// scaling it linearly; output length is the shortest plane's. Without a 4-element mapping
        /// the whole 0..0xFFFFFF range maps onto 0..255. A mapping {x0, y0, x1, y1} maps x0 to y0
        /// and x1 to y1: {1000, 0, 2000, 255} gives scale 0.255 and offset −255, so 1500 becomes
        /// 127.5, rounded to 128. Results are clamped to 0..255.
        /// </summary>
        public static unsafe byte[] Convert24BitTo8Bit(byte[] rPixels, byte[] gPixels, byte[] bPixels, int[] mapping)
        {
            if (rPixels == null || gPixels == null || bPixels == null)
                throw new ArgumentNullException();

            int len = Math.Min(Math.Min(rPixels.Length, gPixels.Length), bPixels.Length);
            byte[] dPixels = new byte[len];

            double srcRange = (double)0xFFFFFF;
            double dstRange = (double)0xFF;
            double scale = dstRange / srcRange;
            double zero = 0;
            if (mapping != null && mapping.Length == 4)
            {
                srcRange = mapping[2] - mapping[0];
                dstRange = mapping[3] - mapping[1];
                scale = dstRange / srcRange;
                zero = mapping[1] - (((double)mapping[0]) * scale);
            }

            fixed (byte* rBase = rPixels, gBase = gPixels, bBase = bPixels, dBase = dPixels)
            {
                byte* rPtr = rBase, gPtr = gBase, bPtr = bBase, dPtr = dBase;
                double raw;
                for (int i = 0; i < len; i++)
                {
                    // An all-zero pixel bypasses scaling, so even with an offset mapping it stays
                    // 0.
                    if ((*rPtr) > 0 || (*gPtr) > 0 || (*bPtr) > 0)
                    {
                        // R is the most significant byte: (1, 2, 3) gives 65536 + 512 + 3 = 66051.
                        raw = ((*rPtr) << 16) + ((*gPtr) << 8) + (*bPtr);
                        raw = Math.Round(scale * raw + zero);
                        if (raw > 0xFF)
                            (*dPtr) = (byte)0xFF;
                        else if (raw < 0)
                            (*dPtr) = 0;
                        else
                            (*dPtr) = (byte)raw;
                    }
                    else
                        (*dPtr) = 0;
                    rPtr++;
                    gPtr++;
                    bPtr++;
                    dPtr++;
                }
            }
            return dPixels;
        }

        /// <summary>
        /// Packs each pixel's R, G and B into one 24-bit number stored as a double, over the
        /// shortest plane length. Parallel.For returns only after every iteration completes, so the
        /// arrays stay pinned by the fixed blocks for all writes; each iteration writes only its
        /// own index.
        /// </summary>
        public static unsafe double[] GetRGBValues(byte[] rPixels, byte[] gPixels, byte[] bPixels)
        {
            if (rPixels == null || gPixels == null || bPixels == null)
                throw new ArgumentNullException();

            int len = Math.Min(Math.Min(rPixels.Length, gPixels.Length), bPixels.Length);
            double[] dPixels = new double[len];

            fixed (byte* rBase = rPixels, gBase = gPixels, bBase = bPixels)
            fixed (double* destBase = dPixels)
            {
                byte* rPtr = rBase, gPtr = gBase, bPtr = bBase;
                double* destPtr = destBase;
                System.Threading.Tasks.Parallel.For(0, dPixels.Length, delegate(int i, System.Threading.Tasks.ParallelLoopState loopState)
                {
                    destPtr[i] = (rPtr[i] << 16) + (gPtr[i] << 8) + bPtr[i];
                });
            }
            return dPixels;
        }

        /// <summary>
        /// Scans the 24-bit values R × 65536 + G × 256 + B for the smallest and largest nonzero
        /// one; zero pixels are ignored. If every pixel is zero, min stays uint.MaxValue and max
        /// stays 0, which callers must test for since the return value is always true.
        /// </summary>
        public static unsafe bool Get24BitMinMax(byte[] rPixels, byte[] gPixels, byte[] bPixels, ref uint min, ref uint max)
        {
            if (rPixels == null || gPixels == null || bPixels == null)
                throw new ArgumentNullException();

            int len = Math.Min(Math.Min(rPixels.Length, gPixels.Length), bPixels.Length);

            min = uint.MaxValue;
            max = 0;

            fixed (byte* rBase = rPixels, gBase = gPixels, bBase = bPixels)
            {
                byte* rPtr = rBase, gPtr = gBase, bPtr = bBase;
                uint val;
                for (int i = 0; i < len; i++)
                {
                    val = (uint)(*rPtr << 16) + (uint)(*gPtr << 8) + *bPtr;
                    if (val > 0)
                    {
                        if (val < min)
                            min = val;
                        if (val > max)
                            max = val;
                    }
                    rPtr++;
                    gPtr++;
                    bPtr++;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a zeroed lookup table of byte precision using the given maximum intensity.
        /// </summary>
        /// <param name="useStatic">True to use shared static arrays (faster calls but not shared between threads).</param>
        public static byte[] GetLutZeroed(int maxIndex, bool useStatic)
        {
            // The map {0, 0, maxIndex, 0} is flat at zero, so entries 0..maxIndex come out 0.
            return ImageUtil.GetLut(new int[] { 0, 0, maxIndex, 0 }, maxIndex, useStatic);
        }

        /// <summary>
        /// Uses this thread's shared LUT; the next useStatic call on the same thread overwrites the
        /// returned array.
        /// </summary>
        public static byte[] GetLut(int[] map, int maxIndex) { return ImageUtil.GetLut(map, maxIndex, true); }
        /// <summary>
        /// Gets a lookup table of byte precision using the given maximum intensity and transformation.
        /// </summary>
        /// <param name="useStatic">True to use shared static arrays (faster calls but not shared between threads).</param>
        public static byte[] GetLut(int[] map, int maxIndex, bool useStatic)
        {
            // maxIndex outside 0..65535 falls back to 65535, so every 16-bit value can be looked
            // up.
            if (maxIndex < 0 || maxIndex > 65535)
                maxIndex = 65535;

            // The array is 65536 long whichever one is chosen, so any 16-bit sample indexes it in
            // bounds; only entries 0..maxIndex are written.
            byte[] lut = useStatic && maxIndex < ImageUtil.LUT.Length ? ImageUtil.LUT : new byte[65536];

            int n = 0; // Next location in output stream to be filled.
            byte waterLevel = 0;
            // A null or short map gives a clipped ramp: entries 0..254 equal their index and
            // 255..maxIndex are 255, so 16-bit input 300 maps to 255 rather than being scaled.
            if (map == null || map.Length < 4)
            {
                while (waterLevel != 0xFF)
                    lut[n++] = waterLevel++;
                while (n <= maxIndex)
                    lut[n++] = 0xFF;
            }
            else
            {
                // The map is read as (input, output) pairs, and everything up to the first input
                // takes the first output: {100, 20, 200, 220} with maxIndex 255 fills 0..100 with
                // 20.
                int x1 = MathUtil.Clamp(map[0], maxIndex); // From
                int y1 = map[1];
                int x2 = map[2];
                int y2 = map[3];

                byte val = (byte)MathUtil.Clamp(y1, 0xFF);
                for (n = 0; n <= x1; n++)
                    lut[n] = val;

                // Each later pair closes a segment from (x1, y1). Sloped segments interpolate with
                // rounding, so {0, 0, 1023, 255} gives entry 512 = round(127.6) = 128, and the
                // segment end becomes the next start.
                for (int i = 2; i < map.Length; i += 2)
                {
                    x2 = map[i];
                    y2 = map[i + 1];
                    if (x1 < 0 || x1 > maxIndex)
                        break; // Inconsistent data
                    // A pair whose input does not move past x1 overwrites entry x1 with its output
                    // (never entry 0) instead of drawing a segment.
                    if (x2 <= x1)
                    {   // We'll present a vertical step function here as it'll likely
                        //  be the user's intention
                        if (x1 > 0)
                            lut[x1] = (byte)MathUtil.Clamp(y2, 0xFF);
                    }
                    else
                    {   // exclusive start, inclusive end
                        double incline = (((double)(y2 - y1)) / ((double)(x2 - x1)));   // slope
                        double y = y1;
                        x2 = MathUtil.Clamp(map[i], maxIndex); // across
                        // With maxIndex 255, a slope below 1/255 changes the output by less than
                        // one level over the whole range, so the segment is filled flat with y1.
                        if (Math.Abs(incline) < (1.0 / maxIndex))
                        {
                            val = (byte)y1;
                            for (n = x1; n <= x2; n++)
                                lut[n] = val;
                            x1 = x2;
                            y1 = y2;
                        }
                        else
                        {
                            for (n = x1; n <= x2; n++)
                            {
                                lut[n] = (byte)(MathUtil.Clamp((int)Math.Round(y), 0xFF));
                                y += incline;
                            }
                            // The segment start moves forward after a sloped or flat segment. After
                            // a vertical segment, the next segment still starts at the earlier
                            // x1/y1.
                            x1 = x2;
                            y1 = y2;
                        }
                    }
                }
                // After the last pair, entries past its input take its output, so {100, 20, 200,
                // 220} fills 201..255 with 220.
                val = (byte)MathUtil.Clamp(y2, 0xFF);

                for (n = x2 + 1; n <= maxIndex; n++)
                    lut[n] = val;
            }
            return lut;
        }

        /// <summary>
        /// 16-bit equivalent of GetLutZeroed, built from the same flat zero map.
        /// </summary>
        public static ushort[] GetLut16Zeroed(int maxIndex, bool useStatic)
        {
            return ImageUtil.GetLut16(new int[] { 0, 0, maxIndex, 0 }, maxIndex, useStatic);
        }
        public static ushort[] GetLut16(int[] map, int maxIndex) { return ImageUtil.GetLut16(map, maxIndex, true); }
        /// <summary>
        /// Same pair-map algorithm as GetLut with ushort outputs clamped against 0xFFFF; a null or
        /// short map gives the plain identity up to maxIndex rather than a clipped ramp. With
        /// useStatic the result is this thread's LUT16 array, which the next such call overwrites.
        /// </summary>
        public static ushort[] GetLut16(int[] map, int maxIndex, bool useStatic)
        {
            if (maxIndex < 0 || maxIndex > 65535)
                maxIndex = 65535;

            ushort[] lut = useStatic ? ImageUtil.LUT16 : new ushort[65536];

            int n = 0; // Next location in output stream to be filled.
            if (map == null || map.Length < 4)
            {   // Linear map
                while (n <= maxIndex) { lut[n] = (ushort)n; n++; }
                return lut;
            }

            int x1 = MathUtil.Clamp(map[0], maxIndex); // From
            int y1 = map[1];
            int x2 = map[2];
            int y2 = map[3];

            ushort val = (ushort)MathUtil.Clamp(y1, 0xFFFF);
            for (n = 0; n <= x1; n++)
                lut[n] = val;

            for (int i = 2; i < map.Length; i += 2)
            {
                x2 = map[i];
                y2 = map[i + 1];
                if (x1 < 0 || x1 > maxIndex)
                    break;  // Inconsistent data
                if (x2 <= x1)
                {   // We'll present a vertical step function here as it'll likely
                    //  be the user's intention
                    if (x1 > 0)
                        lut[x1] = (ushort)MathUtil.Clamp(y2, 0xFFFF);
                }
                else
                {   // exclusive start, inclusive end
                    double incline = (((double)(y2 - y1)) / ((double)(x2 - x1)));   // slope
                    double y = y1;
                    x2 = MathUtil.Clamp(map[i], maxIndex); // across
                    if (Math.Abs(incline) < (1.0 / maxIndex))
                    {
                        val = (ushort)y1;
                        for (n = x1; n <= x2; n++)
                            lut[n] = val;
                        x1 = x2;
                        y1 = y2;
                    }
                    else
                    {
                        for (n = x1; n <= x2; n++)
                        {
                            lut[n] = (ushort)MathUtil.Clamp((int)Math.Round(y), 0xFFFF);
                            y += incline;
                        }
                        x1 = x2;
                        y1 = y2;
                    }
                }
            }
            val = (ushort)MathUtil.Clamp(y2, 0xFFFF);

            for (n = x2 + 1; n <= maxIndex; n++)
                lut[n] = val;

            return lut;
        }

        /// <summary>
        /// Pixel value mapping used most generally for contrast adjustment after base tone mapping is applied.
        /// </summary>
        /// <param name="preMap">First mapping applied (optional: pass null if unnecessary)</param>
        /// <param name="postMap">Second mapping applied (optional: pass null if unnecessary)</param>
        /// <param name="maxIndex">Expected range of the input (0 to 2^n - 1).  Since input values less than the preMap's
        /// first pair of values will not exist, they're counted as zero for ensuing calculations.</param>
        /// <param name="useStatic">If true, the operation is faster, but is not thread-safe.</param>
        public static byte[] GetLut(int[] preMap, int[] postMap, int maxIndex, bool useStatic)
        {
            // Composes two maps into one byte table: preMap is expanded over 0..maxIndex, then
            // each result (0..255) is passed through postMap's table. The second table is built
            // with useStatic false so it cannot overwrite the first when that one is the thread's
            // shared LUT. If postMap is {50, 0, 200, 255}, inputs whose preMap value is 50 end at
            // 0. With no preMap, postMap alone is applied over at most 0..255.
            if (preMap != null && preMap.Length > 0)
            {
                byte[] lut = ImageUtil.GetLut(preMap, maxIndex, useStatic);
                if (postMap != null && postMap.Length > 0)
                {
                    int postMax = Math.Min(maxIndex, 0xFF);
                    byte[] lut2 = ImageUtil.GetLut(postMap, postMax, false);
                    for (int i = 0; i <= maxIndex; i++)
                        lut[i] = lut2[lut[i]];
                }
                return lut;
            }
            else
                return ImageUtil.GetLut(postMap, Math.Min(maxIndex, 0xFF), useStatic);
        }

        /// <summary>
        /// True when every output in the map is 0, meaning everything maps to black; null or empty
        /// maps count as no mapping and give false. Malformed maps throw: {0, 0, 255} throws, while
        /// {0, 0, 255, 0} is a zero mapping.
        /// </summary>
        public static bool IsZeroMapping(int[] map)
        {
            if (map == null || map.Length == 0)
                return false;
            if (map.Length < 4 || map.Length % 2 != 0)
                throw new ArgumentException("Invalid tone map specification.  The array must have an even numbered length of at least four.", "map");
            for (int i = 0; i < map.Length; i += 2)
            {
                if (map[i + 1] != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the map is absent or is exactly the line from (0, 0) to (2^in − 1, 2^out − 1);
        /// with 16 in and 8 out only {0, 0, 65535, 255} qualifies. Callers use it to skip building
        /// a table and copy, or take the high byte, instead.
        /// </summary>
        public static bool IsSimpleMapping(int[] map, int inputBpp, int outputBpp)
        {
            if (map == null || map.Length == 0)
                return true;
            if (map.Length < 4 || map.Length % 2 != 0)
                throw new ArgumentException("Invalid tone map specification.  The array must have an even numbered length of at least four.", "map");
            return map.Length == 4 && map[0] == 0 && map[1] == 0 && map[2] == (1 << inputBpp) - 1 && map[3] == (1 << outputBpp) - 1;
        }

        public static bool LimitSize(int maxLen, ref Size size) { return ImageUtil.LimitSize(maxLen, 2, ref size); }
        /// <summary>
        /// Shrinks a Size through the int overload and reports whether it changed.
        /// </summary>
        public static bool LimitSize(int maxLen, int maxBpp, ref Size size)
        {
            int width = size.Width, height = size.Height;
            if (ImageUtil.LimitSize(maxLen, maxBpp, ref width, ref height)) {
                size = new Size(width, height);
                return true;
            }
            return false;
        }

        public static bool LimitSize(int maxLen, ref int width, ref int height) { return ImageUtil.LimitSize(maxLen, 2, ref width, ref height); }
        /// <summary>
        /// Shrinks width and height so width × height × maxBpp fits in maxLen bytes, keeping the
        /// aspect ratio approximately; returns false when no change is needed or maxLen is
        /// negative. maxBpp is bytes per pixel, so values above 4 are taken as a bits value and
        /// rejected.
        /// </summary>
        public static bool LimitSize(int maxLen, int maxBpp, ref int width, ref int height)
        {
            if (maxLen < 0)
                return false;
            if (maxBpp > 4)
                throw new ArgumentException("This function takes bytes per pixel, not bits.");

            int maxDim = width * height * maxBpp;
            if (maxDim <= maxLen)
                return false;

            // The approach here isn't elegant and will create a newImg either a bit smaller
            // or equal to the old one.
            maxLen /= maxBpp;
            if (width == height)
            {
                // Square images take the floor square root of the pixel budget: 250000 pixels
                // gives 500 × 500.
                int delta = (int)Math.Floor(Math.Sqrt((double)maxLen));
                width = height = delta;
            }
            else if (width > height)
            {   // Width has the greater dimension
                // Example 1600 × 1200, maxBpp 2, maxLen 1000000: the budget is 500000 pixels,
                // delta = floor(sqrt(1200 × 500000 / 1600)) = 612, the reduced ratio is 4:3 and
                // 612 is a multiple of 3, so the result is 816 × 612 = 499392 pixels. When delta's
                // remainder modulo the ratio's height is under a quarter of delta, delta is
                // rounded down by it so the ratio stays exact.
                int delta = (int)Math.Floor(Math.Sqrt(((double)height * maxLen) / width));
                int remainder = delta % (height / MathUtil.GCD(width, height));
                if (((double)remainder) / delta < 0.25)
                    delta -= remainder;
                width = delta * width / height;
                height = delta;
            }
            else
            {   // Height has the greater dimension
                // Taller images use the mirrored computation with delta as the new width; here the
                // remainder is taken modulo the GCD itself.
                int delta = (int)Math.Floor(Math.Sqrt(((double)width * maxLen) / height));
                int remainder = delta % MathUtil.GCD(height, width);
                if (((double)remainder) / delta < 0.25)
                    delta -= remainder;
                height = delta * height / width;
                width = delta;
            }
            return true;
        }

        /// <summary>
        /// Resamples a 1- or 2-byte-per-pixel image to dst by nearest neighbour into a new array.
        /// Equal sizes skip the work and return the input itself or a clone, per copyIfNoChange.
        /// </summary>
        public static byte[] Resample(byte[] data, Size src, Size dst, bool copyIfNoChange = true) 
        {
            if (data == null)
                throw new ArgumentNullException();

            if (src.Width < 1 || src.Height < 1 || dst.Width < 1 || dst.Height < 1)
                throw new ArgumentException("Source and destination dimensions must be greater than zero.");

            int Bpp = data.Length / (src.Width * src.Height);
            if ((Bpp != 1 && Bpp != 2) || Bpp * src.Width * src.Height != data.Length)
                throw new ArgumentException("Source bytes per pixel must be either 1 or 2.");

            // Size equality compares both width and height.
            if (src == dst)
            {
                if (!copyIfNoChange)
                    return data;
                return (byte[])data.Clone();
            }

            byte[] resloved = new byte[dst.Width * dst.Height * Bpp];
            resample(data, src, resloved, dst, Bpp);
            return resloved;
        }

        /// <summary>
        /// Same as Resample but into a caller array whose length must be exactly dst.Width ×
        /// dst.Height × Bpp; equal sizes become a straight copy.
        /// </summary>
        public static void Resample(byte[] input, Size src, byte[] output, Size dst)
        {
            if (input == null || output == null)
                throw new ArgumentNullException();

            if (src.Width < 1 || src.Height < 1 || dst.Width < 1 || dst.Height < 1)
                throw new ArgumentException("Source and destination dimensions must be greater than zero.");

            int Bpp = input.Length / (src.Width * src.Height);
            if ((Bpp != 1 && Bpp != 2) || Bpp * src.Width * src.Height != input.Length)
                throw new ArgumentException("Source bytes per pixel must be either 1 or 2.");

            if (output.Length != dst.Width * dst.Height * Bpp)
                throw new ArgumentException(string.Format("Unexpected destination array size ({0} != {1}×{2}×{3}).", output.Length, dst.Width, dst.Height, Bpp));

            if (src == dst)
            {
                Buffer.BlockCopy(input, 0, output, 0, input.Length);
                return;
            }
            resample(input, src, output, dst, Bpp);
        }

        /// <summary>
        /// Resamples the given data using paged access.  As the enumerator progresses, the data buffers
        /// producing by iteration will reassigned their data as necessary.
        /// </summary>
        /// <param name="data">An enumerator that provides access to one data row at a time in buffer units.
        /// For example, if each pixel is 2 bytes and the width is 1024, each iteration will move the buffer
        /// forward in chunks of 1024 pixels: i.e. 2048 bytes at a time.</param>
        /// <param name="Bpp">Bytes per pixel (1 or 2)</param>
        /// <param name="src">Source size</param>
        /// <param name="dst">Destination size</param>
        public static byte[] Resample(IEnumerator<byte[]> data, int Bpp, Size src, Size dst)
        {
            // Collects rows from ResampleIter with a reused row buffer; each row is copied out at
            // once because the next MoveNext overwrites it. ResampleIter is an iterator, so its
            // argument checks throw at the first MoveNext here, not at the call.
            byte[] resloved = new byte[dst.Width * dst.Height * Bpp];
            int off = 0;
            IEnumerator<byte[]> iter = ImageUtil.ResampleIter(data, Bpp, src, dst, true);
            while (iter.MoveNext())
            {
                byte[] buf = iter.Current;
                Buffer.BlockCopy(buf, 0, resloved, off, buf.Length);
                off += buf.Length;
            }
            return resloved;
        }
        
        /// <summary>
        /// Resamples the given data using paged access.  As the enumerator progresses, the data buffers
        /// producing by iteration will reassigned their data as necessary.
        /// </summary>
        /// <param name="data">The data to resample</param>
        /// <param name="src">Source size</param>
        /// <param name="dst">Destination size</param>
        /// <param name="reuseBuffer">If true, each iteration provides a reference to the same buffer.</param>
        public static IEnumerator<byte[]> ResampleIter(byte[] data, Size src, Size dst, bool reuseBuffer)
        {
            // Unlike the stream overload, this one checks the byte length eagerly, before any
            // iteration, then feeds the buffer row by row.
            int Bpp = data.Length / (src.Width * src.Height);
            if ((Bpp != 1 && Bpp != 2) || Bpp * src.Width * src.Height != data.Length)
                throw new ArgumentException("Source bytes per pixel must be either 1 or 2.");

            return ResampleIter(getRowIter(data, Bpp, src), Bpp, src, dst, reuseBuffer);
        }

        /// <summary>
        /// Yields each source row copied into one reused buffer, so the source array itself is
        /// never handed out and each yielded array is valid only until the next MoveNext.
        /// </summary>
        static IEnumerator<byte[]> getRowIter(byte[] data, int Bpp, Size src)
        {
            // Setup buffer so we don't hog source buffer
            int rowSize = src.Width * Bpp;
            byte[] buf = new byte[rowSize];
            for (int i = 0; i < src.Height; i++)
            {
                // Copy source data row to reset buffer using absolute rows
                Buffer.BlockCopy(data, i * rowSize, buf, 0, rowSize);
                yield return buf;
            }
            yield break;
        }

        /// <summary>
        /// Nearest-neighbour resampler over a stream of rows: each output row takes source columns
        /// at x, x + xstep, … with xstep = src.Width / dst.Width, starting at half a step when
        /// shrinking so each span is sampled near its centre. 10 columns to 4 gives xstep 2.5 and
        /// columns 1, 3, 6, 8; 4 to 10 gives xstep 0.4 and columns 0, 0, 0, 1, 1, 2, 2, 2, 3, 3.
        /// Rows are chosen the same way, and the input is only ever advanced forward.
        /// </summary>
        public static IEnumerator<byte[]> ResampleIter(IEnumerator<byte[]> data, int Bpp, Size src, Size dst, bool reuseBuffer)
        {
            if (data == null)
                throw new ArgumentNullException();

            if (src.Width < 1 || src.Height < 1 || dst.Width < 1 || dst.Height < 1)
                throw new ArgumentException("Source and destination dimensions must be greater than zero.");

            if (Bpp != 1 && Bpp != 2)
                throw new ArgumentException("Source bytes per pixel must be either 1 or 2.");

            // With reuseBuffer every yield returns this same array, so consumers must copy it
            // before advancing; otherwise a fresh array is made per row.
            byte[] buf = reuseBuffer ? new byte[dst.Width * Bpp] : null; // Accounting for source pixel packing for byte buffers
            double xstep = ((double)src.Width) / dst.Width;
            double ystep = ((double)src.Height) / dst.Height;
            double x = xstep > 1 ? xstep / 2 : 0;
            double y = ystep > 1 ? ystep / 2 : 0;
            int ylast = 0;
            // Rounding to three decimals before flooring absorbs accumulated floating error, so a
            // sum such as 1.9999999 is read as column 2, not 1.
            int xnext = (int)Math.Floor(Math.Round(x, 3));
            int ynext = (int)Math.Floor(Math.Round(y, 3));
            int off = 0;
           
            // First row
            if (!data.MoveNext())
                throw new InvalidOperationException("Unexpected end of input.");
            // The first row is already current, so advance moves by ynext − ylast rows; when
            // enlarging that difference can be 0 and the same source row is emitted again.
            if (Bpp == 1)
            {   // 8 bit values
                while (ynext < src.Height)
                {
                    advance(data, ynext - ylast);
                    // Each row must hold exactly src.Width bytes; a mismatch throws.
                    if (data.Current.Length != src.Width)
                        throw new InvalidOperationException("Unexpected row data length.");
                    if (!reuseBuffer)
                        buf = new byte[dst.Width];

                    // off < buf.Length caps output at dst.Width pixels even if rounding leaves
                    // more source columns.
                    while (xnext < src.Width && off < buf.Length)
                    {
                        buf[off++] = data.Current[xnext];
                        x += xstep;
                        xnext = (int)Math.Floor(Math.Round(x, 3));
                    }
                    yield return buf;
                    off = 0;
                    // x restarts at the same offset each row, so every output row samples the same
                    // source columns.
                    x = xstep > 1 ? xstep / 2 : 0;
                    xnext = (int)Math.Floor(Math.Round(x, 3));
                    y += ystep;
                    ylast = ynext;
                    ynext = (int)Math.Floor(Math.Round(y, 3));
                }
            }
            else
            {   // 16 bit values
                while (ynext < src.Height)
                {
                    advance(data, ynext - ylast);
                    if (data.Current.Length != src.Width * 2)
                        throw new InvalidOperationException("Unexpected row data length.");
                   if (!reuseBuffer)
                        buf = new byte[dst.Width * 2];

                    while (xnext < src.Width && off < buf.Length)
                    {
                        // Both bytes of the chosen 16-bit sample are copied as they are, keeping
                        // their byte order.
                        buf[off] = data.Current[xnext * 2];
                        buf[off + 1] = data.Current[xnext * 2 + 1];
                        off += 2;   // Next out
                        x += xstep;
                        xnext = (int)Math.Floor(Math.Round(x, 3));
                    }
                    yield return buf;
                    off = 0;
                    x = xstep > 1 ? xstep / 2 : 0;
                    xnext = (int)Math.Floor(Math.Round(x, 3));
                    y += ystep;
                    ylast = ynext;
                    ynext = (int)Math.Floor(Math.Round(y, 3));
                }
            }
            yield break;
        }

        /// <summary>
        /// Skips count rows, throwing if the source runs out first; count 0 leaves the current row
        /// in place.
        /// </summary>
        static void advance(IEnumerator<byte[]> data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!data.MoveNext())
                    throw new InvalidOperationException("Unexpected end of input.");
            }
        }

        /// <summary>
        /// Uses the Bitmap(Image, Size) constructor, which draws the whole image scaled into a new
        /// bitmap of that size.
        /// </summary>
        public static Bitmap Scale(Bitmap bmp, Size dst)
        {
            return new Bitmap(bmp, dst);
        }
        /// <summary>
        /// Draws the src region stretched over a new bitmap of size dst in the default 32bpp ARGB
        /// format.
        /// </summary>
        public static Bitmap Scale(Bitmap bmp, Rectangle src, Size dst)
        {
            Bitmap scaled = new Bitmap(dst.Width, dst.Height);
            ImageUtil.Scale(bmp, src, scaled);
            return scaled;
        }
        public static void Scale(Bitmap bmp, Rectangle src, Bitmap dst)
        {
            using (Graphics g = Graphics.FromImage(dst))
                g.DrawImage(bmp, new Rectangle(Point.Empty, dst.Size), src, GraphicsUnit.Pixel);
        }
        /// <summary>
        /// Draws src at (x, y) scaled by scale; the target size comes from DrawUtil.Scale with
        /// Rounding.Ceiling.
        /// </summary>
        public static void Scale(Bitmap bmp, Rectangle src, Bitmap dst, int x, int y, float scale)
        {
            Size sz = DrawUtil.Scale(src.Size, scale, Rounding.Ceiling);
            using (Graphics g = Graphics.FromImage(dst))
                g.DrawImage(bmp, new Rectangle(x, y, sz.Width, sz.Height), src, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Replaces each pixel after the first in a row with its difference from its left
        /// neighbour, wrapping modulo 2^bits, in place. 8-bit rows are walked from the right so
        /// each subtraction uses the neighbour's original value: row 10, 12, 9 becomes 10, 2, 253.
        /// DecodeHorizontalDifference reverses it; only 8 and 16 bits are handled.
        /// </summary>
        public static unsafe void EncodeHorizontalDifference(byte[] pixelData, int width, int height, int bpp)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            int ix, iy;
            ushort *p16;

            switch (bpp)
            {
                case 8:
                    if (width * height > pixelData.Length)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    for (ix = 0; ix < height; ix++)
                        for (iy = (ix + 1) * width - 1; iy > ix * width; iy--)
                            pixelData[iy] -= pixelData[iy - 1];
                    break;
                case 16:
                    if (width * height * 2 > pixelData.Length)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    fixed (byte* pchar = pixelData)
                    {
                        p16 = (ushort*)pchar;
                        for (ix = 0; ix < height; ix++)
                        {
                            for (iy = (int)(width - 1); iy > 0; iy--)
                                p16[iy] -= p16[iy - 1];
                            p16 += width;
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("Horizontal differencing for " + bpp + "-bit data is not yet supported.");
            }
        }

        /// <summary>
        /// Same differencing for interleaved samples starting at offset: each sample is differenced
        /// against the sample samplesPerPixel positions earlier, which is the same component of the
        /// previous pixel, walking backwards so original values are used.
        /// </summary>
        public static unsafe void EncodeHorizontalDifference(byte[] pixelData, int offset, int samplesPerPixel, int width, int height, int bpp)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            int ix, iy;
            ushort *p16;

            switch (bpp)
            {
                case 8:
                    if (width * height > pixelData.Length - offset)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    for (ix = 0; ix < height; ix++)
                        for (iy = offset + samplesPerPixel * ((ix + 1) * width - 1); iy > offset + samplesPerPixel * (ix * width); iy--)
                            pixelData[iy] -= pixelData[iy - samplesPerPixel];
                    break;
                case 16:
                    if (width * height * 2 > pixelData.Length - offset)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    fixed (byte* pchar = pixelData)
                    {
                        p16 = (ushort*)(pchar + offset);
                        for (ix = 0; ix < height; ix++)
                        {
                            for (iy = (int)(samplesPerPixel * (width - 1)); iy > 0; iy--)
                                p16[iy] -= p16[iy - samplesPerPixel];
                            p16 += samplesPerPixel * width;
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("Horizontal differencing for " + bpp + "-bit data is not yet supported.");
            }
        }

        /// <summary>
        /// Reverses the differencing by walking each row left to right and adding the already
        /// restored left neighbour: 10, 2, 253 becomes 10, 12, 9, since 253 + 12 wraps to 9.
        /// </summary>
        public static unsafe void DecodeHorizontalDifference(byte[] pixelData, int width, int height, int bpp)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            int ix, iy;
            ushort *p16;

            switch (bpp)
            {
                case 8:
                    if (width * height > pixelData.Length)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    for (ix = 0; ix < height; ix++)
                        for (iy = (int)(ix * width + 1); iy < (ix + 1) * width; iy++)
                            pixelData[iy] += pixelData[iy - 1];
                    break;
                case 16:
                    if (width * height * 2 > pixelData.Length)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    fixed (byte* pchar = pixelData)
                    {
                        p16 = (ushort*)pchar;
                        for (ix = 0; ix < height; ix++)
                        {
                            for (iy = (int)(1); iy < width; iy++)
                                p16[iy] += p16[iy - 1];
                            p16 += width;
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("Horizontal differencing for " + bpp + "-bit data is not yet supported.");
            }
        }

        /// <summary>
        /// Reverses the interleaved differencing from offset, adding to each sample the restored
        /// sample samplesPerPixel positions earlier.
        /// </summary>
        public static unsafe void DecodeHorizontalDifference(byte[] pixelData, int offset, int samplesPerPixel, int width, int height, int bpp)
        {
            if (pixelData == null)
                throw new ArgumentNullException("pixelData");

            int ix, iy;
            ushort *p16;

            switch (bpp)
            {
                case 8:
                    if (width * height > pixelData.Length - offset)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    for (ix = 0; ix < height; ix++)
                        for (iy = (int)(offset + samplesPerPixel * (ix * width + 1)); iy < offset + samplesPerPixel * (ix + 1) * width; iy++)
                            pixelData[iy] += (byte)(pixelData[iy - samplesPerPixel]);
                    break;

                case 16:
                    if (width * height * 2 > pixelData.Length - offset)
                        throw new ArgumentException("The width and height specified exceeds the number of pixels.");
                    fixed (byte* pchar = pixelData)
                    {
                        p16 = (ushort*)(pchar + offset);
                        for (ix = 0; ix < height; ix++)
                        {
                            for (iy = (int)(samplesPerPixel); iy < samplesPerPixel * width; iy++)
                                p16[iy] += p16[iy - samplesPerPixel];
                            p16 += samplesPerPixel * width;
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("Horizontal differencing for " + bpp + "-bit data is not yet supported.");
            }
        }

        /// <summary>
        /// Copies a pattern at a given offset into a source field (in-column start position assumed!!!)
        /// </summary>
        public static bool SetPixels(byte[] bg, int offset, byte[] pat)
        {
            // Every nonzero byte of pat is copied to bg at offset + index; zero bytes act as
            // transparent and leave bg as it was. Returns true if any byte was written.
            if (pat.Length + offset > bg.Length) { throw new ArgumentException("Pattern does not fit into destination at offset"); }
            bool retChanged = false;
            for (int ix = 0; ix < pat.Length; ix++)
            {
                if (pat[ix] != 0)
                {
                    bg[offset + ix] = pat[ix];
                    retChanged = true;
                }
            }

            return retChanged;
        }
	
        /// <summary>
        /// Copies a pattern at a given offset into a source field (in-column start position assumed!!!)
        /// </summary>
        public static bool SetPixels(byte[] bg, int offset, byte[] pat, byte label)
        {
            // Like the copying overload, but each nonzero pattern byte writes label instead of its
            // own value.
            if (pat.Length + offset > bg.Length) { throw new ArgumentException("Pattern does not fit into destination at offset"); }
            bool retChanged = false;
            for (int ix = 0; ix < pat.Length; ix++)
            {
                if (pat[ix] != 0)
                {
                    bg[offset + ix] = label;
                    retChanged = true;
                }
            }

            return retChanged;
        }
	
        /// <summary>
        /// Copies a pattern at a given offset into a source field (in-column start position assumed!!!)
        /// </summary>
        public static bool SetPixels(byte[] bg, int offset, byte[] pat, short label)
        {
            // Treats bg and pat as 16-bit pixels: label is stored low byte first, so 0x0102 writes
            // 02 then 01 wherever the matching two-byte pattern pixel is nonzero.
            if (pat.Length + offset > bg.Length) { throw new ArgumentException("Pattern does not fit into destination at offset"); }
            byte[] catByte = new byte[] { (byte)(label & 0x00ff), (byte)((label & 0xff00) >> 8) };
            bool retChanged = false;
            for (int ix = 0; ix < pat.Length; ix+=2)
            {
                // A 16-bit pattern pixel counts when either of its bytes is nonzero.
                if ((pat[ix] != 0) || (pat[ix + 1] != 0))
                {
                    bg[offset + ix] = catByte[0];
                    bg[offset + ix + 1] = catByte[1];
                    retChanged = true;
                }
            }

            return retChanged;
        }

        /// <summary>
        ///  Copies a pattern at a given offset into a source field - pattern is only half of the size of the field! (in-pattern start assumed!!!)
        /// </summary>
        public static bool SetPixelsHalfPattern(byte[] bg, int offset, byte[] pat)
        {
            // Each pattern byte covers one two-byte slot in bg: a nonzero byte at index i goes to
            // bg[offset + 2i + 1], the second byte of the slot, and the first byte is left alone.
            if (pat.Length * 2 + offset > bg.Length) { throw new ArgumentException("Pattern does not fit into destination at offset"); }
            bool retChanged = false;
            for (int ix = 0; ix < pat.Length; ix++)
            {
                if (pat[ix] != 0)
                {
                    bg[(ix * 2) + offset + 1] = pat[ix];
                    retChanged = true;
                }
            }

            return retChanged;
        }

        /// <summary>
        /// Copies a pattern at a given offset into a source field - pattern is only half of the size of the field! (in-pattern start assumed!!!)
        /// </summary>
        public static bool SetPixelsHalfPattern(byte[] bg, int offset, byte[] pat, short label)
        {
            // Each nonzero pattern byte at index i writes label into the two-byte slot at offset +
            // 2i, low byte first.
            if (pat.Length * 2 + offset > bg.Length) { throw new ArgumentException("Pattern does not fit into destination at offset"); }
            byte[] catByte = new byte[] { (byte)(label & 0x00ff), (byte)((label & 0xff00) >> 8) };
            bool retChanged = false;
            for (int ix = 0; ix < pat.Length; ix++)
            {
                if (pat[ix] != 0)
                {
                    bg[(ix * 2) + offset] = catByte[0];
                    bg[(ix * 2) + offset + 1] = catByte[1];
                    retChanged = true;
                }
            }

            return retChanged;
        }

        /// <summary>
        /// Copies a region at its own size by drawing it into a new bitmap.
        /// </summary>
        public static Bitmap Copy(Bitmap bmp, Rectangle src)
        {
            return ImageUtil.Scale(bmp, src, src.Size);
        }

        /// <summary>
        /// Delegates with a source rectangle from (0, 0) of int.MaxValue width and height, the
        /// destination position and the optional stencil.
        /// </summary>
        public static void Copy(byte[] src, int srcW, int srcH, byte[] dst, int dstW, int dstH, int x, int y, byte[] stencil = null)
        {
            ImageUtil.Copy(src, srcW, srcH, new Rectangle(0, 0, int.MaxValue, int.MaxValue), dst, dstW, dstH, x, y, stencil);
        }

        /// <summary>
        /// Sets the coordinates of the source to its intersection with the destination
        /// (based on the ordered pair (x,y) and the size (w,h)).
        /// </summary>
        public static bool GetClip(ref Rectangle src, int srcW, int srcH, ref int dstX, ref int dstY, int dstW, int dstH)
        {
            // A negative destination or source coordinate shifts both forward by the same amount:
            // dstX −5 with src.X 2 gives shift 5, so dstX becomes 0 and src.X 7. The width is then
            // cut to what remains in the source and fits in the destination: with src width 10,
            // srcW 20 and dstW 8 it becomes min(5, 13, 8) = 5. True only when some area survives.
            int xShift = Math.Abs(Math.Min(0, Math.Min(dstX, src.X)));
            int yShift = Math.Abs(Math.Min(0, Math.Min(dstY, src.Y)));

            dstX = dstX + xShift;
            dstY = dstY + yShift;

            src.Offset(xShift, yShift);
            src.Width = Math.Min(src.Width - xShift, Math.Min(srcW - src.X, dstW - dstX));
            src.Height = Math.Min(src.Height - yShift, Math.Min(srcH - src.Y, dstH - dstY));
            return src.Width > 0 && src.Height > 0;
        }

        /// <summary>
        /// Adjusts a rectangular area for an increase of its unit size by bytesPerUnit
        /// </summary>
        public static Rectangle ToBytes(this Rectangle rect, int bytesPerUnit)
        {
            // With bytesPerUnit 2, X 3 and width 10 become X 6 and width 20; Y and height are
            // unchanged since the row count does not change.
            rect.X *= bytesPerUnit;
            rect.Width *= bytesPerUnit;
            return rect;
        }

        /// <summary>
        /// Adjusts a rectangular area for a decrease of its unit size by bytesPerUnit
        /// </summary>
        public static Rectangle FromBytes(this Rectangle rect, int bytesPerUnit)
        {
            // Integer division truncates, so X 7 with 2 bytes per unit becomes 3.
            rect.X /= bytesPerUnit;
            rect.Width /= bytesPerUnit;
            return rect;
        }

        #endregion

        #region Statistics
        /// <summary>
        /// Minimum over all channels of the bitmap, seeded so that any real value replaces the
        /// starting min.
        /// </summary>
        public static int FindMin(Bitmap bmp)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            ImageUtil.FindMinMax(bmp, ref min, ref max);
            return min;
        }

        /// <summary>
        /// Derives bits per pixel from the buffer: 20000 bytes for 100 × 100 gives 16. An empty
        /// buffer returns int.MaxValue.
        /// </summary>
        public static int FindMin(byte[] buffer, int width, int height)
        {
            if (buffer == null || buffer.Length == 0)
                return int.MaxValue;
            return ImageUtil.FindMin(buffer, buffer.Length * 8 / (width * height));
        }

        /// <summary>
        /// Smallest sample at the given bits per pixel, returning as soon as 0 is seen. Depth 1
        /// treats bytes as all-or-nothing: 1 only when every byte is 0xFF, else 0. Depth 4 checks
        /// both nibbles of each byte, and depth 24 assembles three bytes, low byte first, into one
        /// value.
        /// </summary>
        public static unsafe int FindMin(byte[] buffer, int bpp)
        {
            if (buffer == null || buffer.Length == 0)
                return int.MaxValue;

            fixed (byte* ptr = buffer)
            {
                byte* bytes = ptr;
                byte* end = bytes + buffer.Length;
                int val = 0;
                int min = int.MaxValue;
                switch (bpp)
                {
                    case 1:
                        while (bytes < end)
                        {
                            if (*bytes++ != 0xFF)   // Binary
                                return 0;
                        }
                        return 1;
                    case 4:
                        while (bytes < end)
                        {
                            val = *bytes++;
                            if ((val & 0xF) < min)
                            {
                                min = (val & 0xF);
                                if (min == 0)
                                    return 0;
                            }
                            if ((val >> 4) < min)
                            {
                                min = (val >> 4);
                                if (min == 0)
                                    return 0;
                            }
                        }
                        return min;
                    case 24:
                        if (buffer.Length % 3 != 0)
                            throw new ArgumentException("Buffer is not 24 bit.");
                        while (bytes < end)
                        {
                            val = *bytes++;
                            val |= *bytes++ << 8;
                            val |= *bytes++ << 16;
                            if (val < min)
                            {
                                min = val;
                                if (min == 0)
                                    return 0;
                            }
                        }
                        return min;
                    case 8:
                        while (bytes < end)
                        {
                            val = *bytes++;
                            if (val < min)
                            {
                                min = val;
                                if (min == 0)
                                    return 0;
                            }
                        }
                        return min;
                    case 16:
                        if (buffer.Length % 2 != 0)
                            throw new ArgumentException("Buffer is not 16 bit.");
                        // 16-bit samples are read in machine byte order.
                        var pshort = (ushort*)bytes;
                        while (pshort < end)
                        {
                            val = *pshort++;
                            if (val < min)
                            {
                                min = val;
                                if (min == 0)
                                    return 0;
                            }
                        }
                        return min;
                    default:
                        throw new ArgumentException("FindMin does not support precision " + bpp);
                }
            }
        }

        /// <summary>
        /// Maximum over all channels, mirroring FindMin.
        /// </summary>
        public static int FindMax(Bitmap bmp)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            ImageUtil.FindMinMax(bmp, ref min, ref max);
            return max;
        }

        public static int FindMax(byte[] buffer, int width, int height)
        {
            if (buffer == null || buffer.Length == 0)
                return int.MinValue;
            return ImageUtil.FindMax(buffer, buffer.Length * 8 / (width * height));
        }

        /// <summary>
        /// Largest sample at the given depth, returning early once the largest possible value is
        /// seen (0xF, 0xFF, 0xFFFF or 0xFFFFFF). Depth 1 returns 1 if any byte is nonzero, else 0.
        /// </summary>
        public static unsafe int FindMax(byte[] buffer, int bpp)
        {
            if (buffer == null || buffer.Length == 0)
                return int.MinValue;

            fixed (byte* ptr = buffer)
            {
                byte* bytes = ptr;
                byte* end = bytes + buffer.Length;
                int val = 0;
                int max = int.MinValue;
                switch (bpp)
                {
                    case 1:
                        while (bytes < end)
                        {
                            if (*bytes++ != 0)  // Binary
                                return 1;
                        }
                        return 0;
                    case 4:
                        while (bytes < end)
                        {
                            val = *bytes++;
                            if ((val & 0xF) > max)
                            {
                                max = (val & 0xF);
                                if (max == 0xF)
                                    return max;
                            }
                            if ((val >> 4) > max)
                            {
                                max = (val >> 4);
                                if (max == 0xF)
                                    return 0xF;
                            }
                        }
                        return max;
                    case 24:
                        if (buffer.Length % 3 != 0)
                            throw new ArgumentException("Buffer is not 24 bit.");
                        while (bytes < end)
                        {
                            val = *bytes++;
                            val |= *bytes++ << 8;
                            val |= *bytes++ << 16;
                            if (val > max)
                            {
                                max = val;
                                if (max == 0xFFFFFF)
                                    return 0xFFFFFF;
                            }
                        }
                        return max;

                    case 8:
                        while (bytes < end)
                        {
                            val = *bytes++;
                            if (val > max)
                            {
                                max = val;
                                if (max == 0xFF)
                                    return 0xFF;
                            }
                        }
                        return max;
                    case 16:
                        if (buffer.Length % 2 != 0)
                            throw new ArgumentException("Buffer is not 16 bit.");
                        var pshort = (ushort*)bytes;
                        while (pshort < end)
                        {
                            val = *pshort++;
                            if (val > max)
                            {
                                max = val;
                                if (max == 0xFFFF)
                                    return 0xFFFF;
                            }
                        }
                        return max;
                    default:
                        throw new ArgumentException("FindMax does not support precision " + bpp);
                }
            }
        }

        /// <summary>
        /// Widens the caller's min and max over every channel plane; the values passed in act as
        /// starting bounds, so callers seed them with int.MaxValue and int.MinValue as FindMin
        /// does.
        /// </summary>
        public static void FindMinMax(Bitmap bmp, ref int min, ref int max)
        {
            byte[][] channels = ImageUtil.GetChannels(bmp);
            foreach (byte[] channel in channels)
                ImageUtil.FindMinMax(channel, 8, ref min, ref max);
        }

        /// <summary>
        /// Empty input leaves min and max untouched; otherwise the depth is derived as in FindMin.
        /// </summary>
        public static void FindMinMax(byte[] buffer, int width, int height, ref int min, ref int max)
        {
            if (buffer == null || buffer.Length == 0)
                return;
            ImageUtil.FindMinMax(buffer, buffer.Length * 8 / (width * height), ref min, ref max);
        }
        #endregion

        #region Bit depth and PixelFormat interactions
        /// <summary>
        /// Shorthand overloads that return the bits per pixel and only the decoded details each
        /// caller needs.
        /// </summary>
        public static int DecodeFormat(this Bitmap bmp)
        {
            int channels, precision; bool alpha; 
            return ImageUtil.DecodeFormat(bmp.PixelFormat, GetPaletteType(bmp.Palette), out channels, out precision, out alpha);
        }
        public static int DecodeFormat(PixelFormat pf, PaletteType pt)
        {
            int channels, precision; bool alpha;
            return ImageUtil.DecodeFormat(pf, pt, out channels, out precision, out alpha);
        }
        public static int DecodeFormat(Bitmap bmp, out int channels, out int precision)
        {
            bool alpha;
            return ImageUtil.DecodeFormat(bmp.PixelFormat, ImageUtil.GetPaletteType(bmp.Palette), out channels, out precision, out alpha);
        }
        public static int DecodeFormat(PixelFormat pf, PaletteType pt, out int channels, out int precision)
        {
            bool alpha;
            return ImageUtil.DecodeFormat(pf, pt, out channels, out precision, out alpha);
        }
        public static int DecodeFormat(Bitmap bmp, out int channels, out int precision, out bool alpha)
        {
            return ImageUtil.DecodeFormat(bmp.PixelFormat, GetPaletteType(bmp.Palette), out channels, out precision, out alpha);
        }
        /// <summary>
        /// Decodes a pixel format into bits per pixel, channel count, bits per channel and whether
        /// there is an alpha byte. Indexed formats return their index width (1, 4 or 8) and report
        /// one channel unless the palette is Color. Direct formats return (channels + alpha) ×
        /// precision: 24bpp gives 24, the 32bpp variants including Format32bppRgb give 32, 48bpp
        /// 48, 64bpp 64 and 16bpp gray 16. Formats not listed keep the defaults and return 24.
        /// </summary>
        public static int DecodeFormat(PixelFormat pf, PaletteType pt, out int channels, out int precision, out bool alpha)
        {
            // Defaults describe 24bpp RGB; each case changes only what differs.
            channels = 3;
            precision = 8;
            alpha = false;

            switch (pf)
            {
                case PixelFormat.Format1bppIndexed:
                    if (pt != PaletteType.Color)
                        channels = 1;
                    precision = 1;
                    return 1;
                case PixelFormat.Format4bppIndexed:
                    if (pt != PaletteType.Color)
                        channels = 1;
                    precision = 4;
                    return 4;
                case PixelFormat.Format8bppIndexed:
                    if (pt != PaletteType.Color)
                        channels = 1;
                    return 8;
                case PixelFormat.Format16bppGrayScale:
                    channels = 1;
                    precision = 16;
                    break;
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format16bppArgb1555:
                    throw new ArgumentException(pf + " not supported");
                case PixelFormat.Format24bppRgb:
                    break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    alpha = true;
                    break;
                case PixelFormat.Format48bppRgb:
                    precision = 16;
                    break;
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    precision = 16;
                    alpha = true;
                    break;
                case PixelFormat.Undefined:
                    throw new ArgumentException("Uninitialized bitmap.");
            }
            return (channels + (alpha ? 1 : 0)) * precision;
        }

        /// <summary>
        /// Maps common depths back to a pixel format; 32 gives the premultiplied ARGB format and
        /// any other unlisted depth gives Undefined.
        /// </summary>
        public static PixelFormat EncodePF(int mixDepth)
        {
            switch (mixDepth)
            {
                case 1:
                    return PixelFormat.Format1bppIndexed;
                case 4:
                    return PixelFormat.Format4bppIndexed;
                case 8:
                    return PixelFormat.Format8bppIndexed;
                case 16:
                    return PixelFormat.Format16bppGrayScale;
                case 24:
                    return PixelFormat.Format24bppRgb;
                case 32:
                    return PixelFormat.Format32bppPArgb;
                case 48:
                    return PixelFormat.Format48bppRgb;
                default:
                    return PixelFormat.Undefined;
            }
        }

        public static int FitBitDepth(int val)
        {
            return ImageUtil.FitBitDepth(val, 1, 30);
        }

        public static int FitBitDepth(int val, int minBpp)
        {
            return ImageUtil.FitBitDepth(val, minBpp, 30);
        }

        public static int FitBitDepth(int val, int minBpp, int maxBpp)
        {
            // Both bounds must lie within the 1..30 entries of BpcMaxValues.
            if (minBpp < 1 || minBpp > 30) throw new ArgumentOutOfRangeException("minBpp");
            if (maxBpp < 1 || maxBpp > 30) throw new ArgumentOutOfRangeException("maxBpp");
            if (minBpp > maxBpp) throw new ArgumentException("minBpp must be less than maxBpp");
            if (val <= ImageUtil.BpcMaxValues[minBpp]) return minBpp;
            if (val >= ImageUtil.BpcMaxValues[maxBpp]) return maxBpp;
            // Walks down from maxBpp − 1; the first depth whose capacity val exceeds is one too
            // small, so the next one up is returned: 300 exceeds 255 at 8 bits, giving 9.
            for (int p = maxBpp - 1; p >= minBpp; p--)
            {
                if (val > ImageUtil.BpcMaxValues[p])
                    return p + 1;
            }
            return ImageUtil.BpcMaxValues[maxBpp];
        }

        /// <summary>
        /// Rounds a maximum value up to a common sample range: 300 gives 0x3FF, 5000 gives 0x1FFF,
        /// anything from 16384 up gives 0xFFFF, and values below 1 return maxIfZero.
        /// </summary>
        public static int RoundToStandardMax(int val, int maxIfZero)
        {
            if (val < 1)
                return maxIfZero;
            if (val < 256)
                return 0xFF;
            if (val < 1024)
                return 0x3FF;
            if (val < 4096)
                return 0xFFF;
            if (val < 8192)
                return 0x1FFF;
            if (val < 16384)
                return 0x3FFF;
            return 0xFFFF;
        }
        #endregion

        #region Color Domains
        /// <summary>
        /// ColorPalette has no public constructor, so an instance is created through its non-public
        /// one and the private fields flags and entries are set by reflection. If a field is not
        /// found under that name, GetField returns null and calling SetValue on it throws, which
        /// GrayPalette catches.
        /// </summary>
        public static ColorPalette MakePalette(Color[] entries, int flags)
        {
            Type pType = typeof(ColorPalette);
            ColorPalette p = (ColorPalette)System.Activator.CreateInstance(pType, true);

            BindingFlags bf = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance;
            pType.GetField("flags", bf).SetValue(p, flags);
            pType.GetField("entries", bf).SetValue(p, entries);
            return p;
        }

        /// <summary>
        /// Classifies a palette: None when absent, Color as soon as one entry has unequal R, G and
        /// B, Regular when entry i is exactly (i, i, i) for every i, and Grayscale otherwise. A
        /// black-and-white two-entry palette is Grayscale since entry 1 is 255, not 1; an empty
        /// entry list counts as Regular.
        /// </summary>
        public static PaletteType GetPaletteType(ColorPalette pal)
        {
            if (pal == null)
                return PaletteType.None;

            bool regular = true;
            int index = 0;
            foreach (Color c in pal.Entries)
            {
                int val = c.ToArgb();
                int r = (val >> 16) & 0xFF;
                int g = (val >> 8) & 0xFF;
                int b = val & 0xFF;
                if (r != g || r != b)
                    return PaletteType.Color;

                regular &= r == index++;
            }
            return regular ? PaletteType.Regular : PaletteType.Grayscale;
        }

        /// <summary>
        /// Maps a color-space name to a ColorDomain after TrimColorDomainString, so "CIE L*a*b*"
        /// reduces to "LAB" and "Y'CbCr" to "YCBCR". Any single remaining letter means Monochrome,
        /// and unrecognized names give Unknown.
        /// </summary>
        public static ColorDomain ParseColorDomain(string domain)
        {
            domain = ImageUtil.TrimColorDomainString(domain);
            if (string.IsNullOrEmpty(domain))
                return ColorDomain.None;

            if (domain.Length == 1)
                return ColorDomain.Monochrome;

            switch (domain)
            {
                // Channel-order variants of RGB, with or without alpha, all map to Rgb.
                case "RGB":
                case "BGR":
                case "ARGB":
                case "BGRA":
                    return ColorDomain.Rgb;
                case "HSV":
                case "HSB":
                    return ColorDomain.Hsv;
                case "HSL":
                case "HLS":
                case "HSI":
                    return ColorDomain.Hsl;
                case "CMYK":
                    return ColorDomain.Cmyk;
                case "XYZ":
                    return ColorDomain.Xyz;
                case "LAB":
                    return ColorDomain.Lab;
                case "LUV":
                    return ColorDomain.Luv;
                case "YUV":
                case "YCC":
                case "YBR":
                case "YCBCR":
                case "YPBPR":
                case "YDBDR":
                case "YCRCB":
                case "YPRPB":
                case "YDRDB":
                    return ColorDomain.Yuv;
                case "GRAYSCALE":
                case "MONOCHROME":
                    return ColorDomain.Monochrome;
                case "NONE":
                    return ColorDomain.None;
                default:
                    return ColorDomain.Unknown;
            }
        }

        /// <summary>
        /// Upper-cases the name, removes the first occurrence each of CIE, LOG, HUNTER, D50 and
        /// D65, then keeps only letters. D50 and D65 are removed as whole tokens because stripping
        /// only the digits would leave a stray D: "Lab D65" becomes "LAB", not "LABD".
        /// </summary>
        public static string TrimColorDomainString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            string n = s.ToUpper();

            int pos;
            pos = n.IndexOf("CIE");
            if (pos != -1)
                n = n.Remove(pos, 3);

            pos = n.IndexOf("LOG");	// Stands for lightness-opponent-gradient (as Log32 or the other arbitrary base) but rarely appears in fields otherwise
            if (pos != -1)
                n = n.Remove(pos, 3);

            pos = n.IndexOf("HUNTER");
            if (pos != -1)
                n = n.Remove(pos, 6);

            pos = n.IndexOf("D50");
            if (pos != -1)
                n = n.Remove(pos, 3);

            pos = n.IndexOf("D65");
            if (pos != -1)
                n = n.Remove(pos, 3);

            // The final filter drops spaces, digits and symbols such as * and ', so L*A*B* becomes
            // LAB.
            return string.Join("", Array.ConvertAll<char, string>((n.ToCharArray()), c => char.IsLetter(c) ? c.ToString() : ""));
        }

        /// <summary>
        /// Short display symbols per component, in the order the domain names them; unlisted
        /// domains return null.
        /// </summary>
        public static string[] GetComponentSymbols(ColorDomain domain)
        {
            switch (domain)
            {
                case ColorDomain.Monochrome:
                    return new string[] { "L" };
                case ColorDomain.Rgb:
                    return new string[] { "R", "G", "B" };
                case ColorDomain.Hsv:
                    return new string[] { "H", "S", "V" };
                case ColorDomain.Hsl:
                    return new string[] { "H", "S", "L" };
                case ColorDomain.Cmyk:
                    return new string[] { "C", "M", "Y", "K" };
                case ColorDomain.Xyz:
                    return new string[] { "X", "Y", "Z" };
                case ColorDomain.Lab:
                    return new string[] { "L*", "a*", "b*" };
                case ColorDomain.Luv:
                    return new string[] { "L*", "u*", "v*" };
                case ColorDomain.Yuv:
                    return new string[] { "Y", "Cb", "Cr" };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Descriptive names per component, in the same order as GetComponentSymbols; unlisted
        /// domains return null.
        /// </summary>
        public static string[] GetComponentPrimaries(ColorDomain domain)
        {
            switch (domain)
            {
                case ColorDomain.Monochrome:
                    return new string[] { "gray" };
                case ColorDomain.Rgb:
                case ColorDomain.Xyz:
                    return new string[] { "red", "green", "blue" };
                case ColorDomain.Hsv:
                case ColorDomain.Hsl:
                    return new string[] { "hue", "saturation", "brightness" };
                case ColorDomain.Cmyk:
                    return new string[] { "cyan", "magenta", "yellow", "black" };
                case ColorDomain.Lab:
                case ColorDomain.Luv:
                    return new string[] { "gray", "red", "blue" };
                case ColorDomain.Yuv:
                    return new string[] { "gray", "blue", "red" };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opaque pure red, green and blue, in R, G, B order.
        /// </summary>
        public static Color[] RgbColors = new Color[] { Color.FromArgb(0xFF, 0xFF, 0, 0),
                               Color.FromArgb(0xFF, 0, 0xFF, 0),
                               Color.FromArgb(0xFF, 0, 0, 0xFF) };

        /// <summary>
        /// Hue in degrees 0..360, saturation and value in 0..1. For (255, 128, 0): value 1, range
        /// 1, saturation 1, and red is largest, so hue = 60 × 128/255 ≈ 30.1. Black returns hue and
        /// saturation 0.
        /// </summary>
        public static void ConvertRgbToHsv(Color c, out double hue, out double saturation, out double value)
        {
            value = Math.Max(c.R, Math.Max(c.G, c.B)) / 255d;
            if (value != 0)
            {
                double range = value - ((Math.Min(c.R, Math.Min(c.G, c.B)) / 255d));
                saturation = range / value;
                if (c.R / 255d == value)
                    hue = 60d * ((c.G - c.B) / 255d) / range;
                else if (c.G / 255d == value)
                    hue = 120d + (60d * ((c.B - c.R) / 255d) / range);
                else
                    hue = 240d + (60d * ((c.R - c.G) / 255d) / range);
                // A negative hue, which occurs when red is largest and G < B, is wrapped by adding
                // 360.
                if (hue < 0) hue += 360d;
            }
            else
            {
                saturation = 0;
                hue = 0;
            }
        }

        /// <summary>
        /// Inverse of ConvertRgbToHsv. Hue 360 is folded to 0, then hue / 60 selects one of six
        /// sectors: hue 30, saturation 1, value 1 gives sector 0, f 0.5, p 0 and t 0.5, so the
        /// result is (255, 128, 0), with 127.5 rounded to even 128.
        /// </summary>
        public static Color ConvertHsvToRgb(double hue, double saturation, double value)
        {
            if (hue < 0 || hue > 360) throw new ArgumentOutOfRangeException("hue", hue, "Hue must be between 0 and 360");
            if (saturation < 0 || saturation > 1) throw new ArgumentOutOfRangeException("saturation", saturation, "Saturation must be between 0 and 1");
            if (value < 0 || value > 1) throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 1");

            // Gray
            if (saturation == 0)
                return Color.FromArgb((int)(Math.Round(255d * value)), (int)(Math.Round(255 * value)), (int)(Math.Round(255 * value)));

            // Scaled hue
            if (hue == 360) hue = 0;
            hue /= 60;

            double i = Math.Floor(hue);
            double f = hue - i;
            double p = value * (1 - saturation);
            double q = value * (1 - saturation * f);
            double t = value * (1 - saturation * (1 - f));

            switch ((int)i)
            {
                case 0:
                    return Color.FromArgb((int)(Math.Round(255d * value)), (int)(Math.Round(255d * t)), (int)(Math.Round(255d * p)));
                case 1:
                    return Color.FromArgb((int)(Math.Round(255d * q)), (int)(Math.Round(255d * value)), (int)(Math.Round(255d * p)));
                case 2:
                    return Color.FromArgb((int)(Math.Round(255d * p)), (int)(Math.Round(255d * value)), (int)(Math.Round(255d * t)));
                case 3:
                    return Color.FromArgb((int)(Math.Round(255d * p)), (int)(Math.Round(255d * q)), (int)(Math.Round(255d * value)));
                case 4:
                    return Color.FromArgb((int)(Math.Round(255d * t)), (int)(Math.Round(255d * p)), (int)(Math.Round(255d * value)));
                default:
                    return Color.FromArgb((int)(Math.Round(255d * value)), (int)(Math.Round(255d * p)), (int)(Math.Round(255d * q)));
            }
        }

        /// <summary>
        /// Converts an RGB color to a HSL. H, S and L are all 0 to 1 scales.
        /// </summary>
        public static void ConvertRgbToHsl(Color c, out double H, out double S, out double L)
        {
            // Scales the bytes to 0..1 and reuses ConvertRgbWeightsToHsl, whose ref parameters
            // carry r, g and b in and H, S and L out.
            double r = c.R / 255d;
            double g = c.G / 255d;
            double b = c.B / 255d;

            ImageUtil.ConvertRgbWeightsToHsl(ref r, ref g, ref b);

            H = r;
            S = g;
            L = b;
        }
        /// <summary>
        /// Converts RGB weights to a HSL. H, S and L are all 0 to 1 scales.
        /// </summary>
        public static void ConvertRgbWeightsToHsl(ref double H, ref double S, ref double L)
        {
            // On entry H, S and L hold red, green and blue in 0..1; on return they hold hue as a
            // fraction of a full turn, saturation and lightness. For (1, 0.5, 0): L 0.5, chroma 1,
            // S 1, hue (0.5 − 0) / 1 × 60 = 30 degrees, returned as 30 / 360 ≈ 0.083.
            if (H < 0 || H > 1) throw new ArgumentOutOfRangeException("H", H, "Parameters must be between 0 and 1");
            if (S < 0 || S > 1) throw new ArgumentOutOfRangeException("S", S, "Parameters must be between 0 and 1");
            if (L < 0 || L > 1) throw new ArgumentOutOfRangeException("L", L, "Parameters must be between 0 and 1");

            double r = H;
            double g = S;
            double b = L;

            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            L = (max + min) / 2;
            double c = max - min;

            if (c > 0)
            {
                // Saturation divides chroma by max + min or by 2 − max − min, depending on which
                // half of the lightness range L is in.
                S = c / ((L <= 0.5) ? (max + min) : (2 - max - min));
                if (r == max)
                    H = (g - b) / c;
                else if (g == max)
                    H = 2 + (b - r) / c;
                else
                    H = 4 + (r - g) / c;
                H *= 60;
                if (H < 0)
                    H = H + 360;
                H /= 360;
            }
            else
            {
                S = 0;
                H = 0;
            }
        }
        /// <summary>
        /// Inverse of ConvertRgbWeightsToHsl with H as a fraction of a turn. v is the largest
        /// component and m the smallest; H × 6 selects the sextant and fract places the middle
        /// component between them. H 1/12, S 1, L 0.5 gives v 1, m 0, sextant 0, fract 0.5, hence
        /// about (1, 0.5, 0), or roughly (255, 128, 0) in bytes. L 0 makes v 0 and leaves the black
        /// default.
        /// </summary>
        public static Color ConvertHslToRgb(double H, double S, double L)
        {
            if (H < 0 || H > 1) throw new ArgumentOutOfRangeException("H", H, "Parameters must be between 0 and 1");
            if (S < 0 || S > 1) throw new ArgumentOutOfRangeException("S", S, "Parameters must be between 0 and 1");
            if (L < 0 || L > 1) throw new ArgumentOutOfRangeException("L", L, "Parameters must be between 0 and 1");

            double r = L;   // default to gray
            double g = L;
            double b = L;

            // v is the largest output component; above L 0.5 the formula L + S − L·S keeps v at or
            // below 1.
            double v = (L <= 0.5) ? (L * (1.0 + S)) : (L + S - L * S);
            if (v > 0)
            {
                double m = L + L - v;
                double sv = (v - m) / v;
                H *= 6.0;
                int sextant = (int)H;
                double fract = H - sextant;
                double vsf = v * sv * fract;
                double mid1 = m + vsf;
                double mid2 = v - vsf;
                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }
            // Convert.ToByte rounds to the nearest byte, halves to even, rather than truncating.
            return Color.FromArgb(System.Convert.ToByte(r * 255), System.Convert.ToByte(g * 255), System.Convert.ToByte(b * 255));
        }
        #endregion
    }
}
