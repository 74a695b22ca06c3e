/*
 * Caches intensity statistics for an Image: a histogram, minimum and maximum per Z/T frame, plus a
 * running sum of histograms and a running minimum and maximum over the frames counted so far.
 * Frames are computed lazily when first asked for. Update adds a frame to the running totals only
 * when it first builds that frame's histogram, while Assign adds a caller-supplied histogram when
 * asked. Every accessor goes through Alloc, which discards all cached data via Reset once the
 * image's frame set was modified after Stamp. Serialize and Deserialize store the totals and only
 * the frames that are filled, described as runs of indices.
 */
using System;
using System.Collections.Generic;

using DravoNia.Utility;
using System.IO;

namespace DravoNia.Imaging
{
    public class PixelStats : IBinarySerializable
    {
        public const int CurrentMajorVersion = 1;
        public const int CurrentMinorVersion = 0;
        public int SavedMajorVersion = CurrentMajorVersion;
        public int SavedMinorVersion = CurrentMinorVersion;

        /// <summary>
        /// Time of the last construction, Reset or Deserialize; OutOfDate compares it with
        /// Image.FrameSet.Modified.
        /// </summary>
        [NonSerialized]
        public DateTime Stamp;

        /// <summary>
        /// Per-frame arrays are indexed by ZLen * t + z, so with ZLen = 5 the frame z = 2, t = 3
        /// lives at 17; a null histogram marks a frame not built yet or skipped as an empty block.
        /// </summary>
        uint[][] FrameHist;       //[t * ZLen + z][intensity value]
        int[] FrameMin;           //[t * ZLen + z]
        int[] FrameMax;           //[t * ZLen + z]
        /// <summary>
        /// GetHistogram() and GetHistogramIncluding return this array itself, so callers hold the
        /// live totals that later updates keep adding to.
        /// </summary>
        public ulong[] IncrHist;       //incremental total of frame histograms
        public int IncrMin = int.MaxValue;    //incrementally updated on set
        public int IncrMax = int.MinValue;
        [NonSerialized]
        public Image Image;

        public bool OutOfDate
        {
            get
            {
                // Without an Image the cache never counts as stale.
                return Image != null && Image.FrameSet.Modified > Stamp;
            }
        }

        public int MaxLevel
        {
            get
            {
                if (Image != null)
                {
                    // Histograms get MaxLevel + 1 bins; with no Image this is -1, giving
                    // zero-length arrays.
                    return (int)Image.MaxPixelValue;
                }

                return -1;
            }
        }

        /// <summary>
        /// Rough memory size in thousands of bytes: 4 per uint bin per frame, 8 per frame for min
        /// and max, 8 per running-total bin, integer-divided by 1000. For 256 levels and 10 frames:
        /// (10240 + 80 + 2048 + 6) / 1000 = 12; with no Image it assumes 255 levels and one frame,
        /// giving 3.
        /// </summary>
        public int Cost
        {
            get
            {
                int frames = 1;
                int levels = 255;
                if (Image != null)
                {
                    frames = Image.ZLen * Image.TLen;
                    levels = MaxLevel + 1;
                }
                return (levels * frames * 4 + frames * 8 + levels * 8 + 6) / 1000;
            }
        }

        public PixelStats()
        {
            Stamp = DateTime.UtcNow;
        }

        public PixelStats(Image img)
        {
            Stamp = DateTime.UtcNow;
            Image = img;
        }

        /// <summary>
        /// Needs a non-null Image; drops every frame and the running totals and restarts Stamp, so
        /// OutOfDate stays false until the frame set changes again.
        /// </summary>
        public void Reset()
        {
            int i = Image.ZLen * Image.TLen;

            FrameHist = new uint[i][];
            FrameMin = new int[i];
            FrameMax = new int[i];

            IncrHist = new ulong[MaxLevel + 1];
            IncrMin = int.MaxValue;
            IncrMax = int.MinValue;

            Stamp = DateTime.UtcNow;
        }

        void Alloc()
        {
            int i;
            Alloc(0, 0, out i);
        }
        /// <summary>
        /// Maps (z, t) to a frame index, forcing z or t to 0 for an image with fixed Z or T. It
        /// then either resets stale data or creates any missing array at the current image size.
        /// Returns false when the index lies past the frame arrays, which callers treat as no data.
        /// </summary>
        bool Alloc(int z, int t, out int i)
        {
            if (Image.IsFixedZ)
            {
                z = 0;
            }
            if (Image.IsFixedT)
            {
                t = 0;
            }

            i = Image.ZLen * t + z;

            if (OutOfDate)
            {
                Reset();
            }
            else
            {
                int len = Image.ZLen * Image.TLen;
                if (FrameHist == null)
                {
                    FrameHist = new uint[len][];
                }
                if (FrameMin == null)
                {
                    FrameMin = new int[len];
                }
                if (FrameMax == null)
                {
                    FrameMax = new int[len];
                }
                if (IncrHist == null)
                {
                    IncrHist = new ulong[MaxLevel + 1];
                }
            }

            return i < FrameHist.Length;
        }

        /// <summary>
        /// The index is returned even when Alloc found it out of range and nothing was stored. With
        /// updateIncr set the histogram is added to the totals on each call, so assigning the same
        /// frame twice counts it twice.
        /// </summary>
        public int Assign(int z, int t, uint[] hist, int min, int max, bool updateIncr)
        {
            int i;
            if (Alloc(z, t, out i))
            {
                FrameHist[i] = hist;
                FrameMin[i] = min;
                FrameMax[i] = max;
                if (updateIncr)
                {
                    for (int j = 0; j < hist.Length; j++)
                    {
                        IncrHist[j] += hist[j];
                    }
                    IncrMin = System.Math.Min(IncrMin, min);
                    IncrMax = System.Math.Max(IncrMax, max);
                }
            }

            return i;
        }

        public int Update(int z, int t)
        {
            int i;
            if (Alloc(z, t, out i))
            {
                Update(i, z, t);
            }

            return i;
        }
        /// <summary>
        /// A non-null histogram means the frame is done, which keeps it from being added to the
        /// totals twice; frames reported as empty blocks stay null and are examined again on every
        /// later call.
        /// </summary>
        void Update(int i, int z, int t)
        {
            if (FrameHist[i] != null)
            {
                return;
            }
            if (Image.IsEmptyBlock(z, t))
            {
                return;
            }

            uint[] hist = new uint[MaxLevel + 1];
            // Row-based images are read one row at a time into the same histogram; other images
            // are read as one block.
            if (Image.RowBased)  //row-based processing/histogram build
            {
                for (int r = 0; r < Image.Height; r++)
                {
                    IncrementHistogram(Image.GetPixels(r, z, t, false), hist);
                }
            }
            else  //block processing/histogram build
            {
                IncrementHistogram(Image.GetPixels(z, t, false), hist);
            }

            FrameHist[i] = hist;

            // Min is the first non-zero bin and max the last one at or above it; if no bin is set,
            // mn stays 0 and mx stays at the top level.
            int mn = 0;
            int mx = hist.Length - 1;
            for (int j = 0; j < hist.Length; j++)
            {
                if (hist[j] != 0)
                {
                    mn = j;
                    break;
                }
            }
            for (int k = mx; k >= mn; k--)
            {
                if (hist[k] != 0)
                {
                    mx = k;
                    break;
                }
            }
            FrameMin[i] = mn;
            FrameMax[i] = mx;

            for (int j = 0; j < hist.Length; j++)
            {
                IncrHist[j] += hist[j];
            }
            IncrMin = System.Math.Min(IncrMin, mn);
            IncrMax = System.Math.Max(IncrMax, mx);
        }

        /// <remarks>
        /// 10-Bit histogram building is handled differently than smaller data types.  The resulting histogram always contains 65,536 entries, so
        /// don't forget to play attention to the level count when accessing min and max pixel values, too.
        /// </remarks>
        static unsafe void IncrementHistogram(byte[] pixels, uint[] hist)
        {
            if (pixels == null)
            {
                return;
            }

            // The histogram length selects how bytes are read. With 65,536 bins each byte pair is
            // one ushort in machine byte order and an odd trailing byte is skipped. Otherwise each
            // byte is its own bin, so a byte value past the last bin makes the managed index
            // throw.
            fixed (byte* p = pixels)
            {
                if (hist.Length == 65536)
                {
                    // treat as 16-bit
                    ushort* pUShort = (ushort*)p;
                    ushort* pEndUShort = pUShort + (pixels.Length / 2);
                    while (pUShort < pEndUShort)
                    {
                        hist[*pUShort++]++;
                    }
                }
                else
                {
                    // treat as bytes
                    byte* b = p;
                    byte* end = b + pixels.Length;

                    while (b < end)
                    {
                        hist[*b++]++;
                    }
                }
            }
        }

        /// <summary>
        /// Visits frames t-major, z-minor, which steps i through ZLen * t + z in the same order
        /// Alloc computes it, building any frame still missing.
        /// </summary>
        public ulong[] GetHistogram()
        {
            Alloc();

            int i = 0;
            for (int t = 0; t < Image.TLen; t++)
            {
                for (int z = 0; z < Image.ZLen; z++)
                {
                    Update(i++, z, t);
                }
            }

            return IncrHist;
        }
        public int GetMax()
        {
            Alloc();

            int max = MaxLevel;
            int i = 0;
            for (int t = 0; t < Image.TLen; t++)
            {
                for (int z = 0; z < Image.ZLen; z++)
                {
                    //can't get any brighter than MaxLevel so why look further?
                    if (IncrMax == max)
                    {
                        return max;
                    }
                    Update(i++, z, t);
                }
            }

            return IncrMax;
        }
        public int GetMin()
        {
            Alloc();

            int i = 0;
            for (int t = 0; t < Image.TLen; t++)
            {
                for (int z = 0; z < Image.ZLen; z++)
                {
                    //can't get any darker than zero so why look further?
                    if (IncrMin == 0)
                    {
                        return 0;
                    }

                    Update(i++, z, t);
                }
            }

            return IncrMin;
        }

        /// <summary>
        /// Out-of-range frames and empty blocks both yield a fresh all-zero histogram, never null.
        /// </summary>
        public uint[] GetHistogram(int z, int t)
        {
            int i;
            if (!Alloc(z, t, out i))
            {
                return new uint[MaxLevel + 1];
            }

            Update(i, z, t);

            return FrameHist[i] ?? new uint[MaxLevel + 1];
        }
        public int GetMax(int z, int t)
        {
            int i;
            if (!Alloc(z, t, out i))
            {
                return 0;
            }

            Update(i, z, t);

            // A frame left null as an empty block reports 0 here, the array's default.
            return FrameMax[i];
        }
        public int GetMin(int z, int t)
        {
            int i;
            if (!Alloc(z, t, out i))
            {
                return 0;
            }

            Update(i, z, t);

            return FrameMin[i];
        }

        /// <remarks>Automatically brings the frame up to date.</remarks>
        public ulong[] GetHistogramIncluding(int z, int t)
        {
            int i;
            if (Alloc(z, t, out i))
            {
                Update(i, z, t);
            }

            return IncrHist;
        }
        /// <remarks>Only calculates maximum intensity of a frame if needed by comparing to what the incremental max is.</remarks>
        public int GetMaxIncluding(int z, int t)
        {
            int i;
            if (Alloc(z, t, out i))
            {
                // Building the frame can only raise IncrMax, so once it equals MaxLevel the frame
                // is skipped and may stay unbuilt.
                if (IncrMax != MaxLevel)
                {
                    Update(i, z, t);
                }
            }

            return IncrMax;
        }
        /// <remarks>Only calculates minimum intensity of a frame if needed by comparing to what the incremental min is.</remarks>
        public int GetMinIncluding(int z, int t)
        {
            int i;
            if (Alloc(z, t, out i))
            {
                if (IncrMin != 0)
                {
                    Update(i, z, t);
                }
            }

            return IncrMin;
        }

        /// <summary>
        /// Finds the bins at two percentiles of the pixels whose values lie in minVal..maxVal. The
        /// pixel count n is the frame's width times height minus the bins outside that window. Each
        /// percentage becomes a 1-based rank round(pct / 100 * (n - 1) + 1) after MathUtil.Clamp,
        /// and a negative one selects the first or last pixel. With n = 100, 5 and 95 give ranks
        /// round(5.95) = 6 and round(95.05) = 95.
        /// </summary>
        public void FindPercentiles(int z, int t, int minVal, int maxVal, double lowerPct, double upperPct,
            ref int lower, ref int upper)
        {
            uint[] hist = GetHistogram(z, t);

            ulong pixels = (ulong)Image.Size.Width * (ulong)Image.Size.Height;
            minVal = MathUtil.Clamp(minVal, 0, hist.Length - 1);
            if (maxVal < 0 || maxVal >= hist.Length)
            {
                maxVal = hist.Length - 1;
            }

            for (int i = 0; i < minVal; )
            {
                pixels -= hist[i++];
            }
            for (int i = hist.Length - 1; i > maxVal; )
            {
                pixels -= hist[i--];
            }

            ulong lowerAreaThreshold = lowerPct < 0 ? 1 : (ulong)Math.Round((MathUtil.Clamp(lowerPct / 100.0, 1) * (pixels - 1)) + 1);
            ulong upperAreaThreshold = upperPct < 0 ? pixels : (ulong)Math.Round((MathUtil.Clamp(upperPct / 100.0, 1) * (pixels - 1)) + 1);

            ulong a = 0;
            int i1 = minVal;
            // Counts accumulate upward from minVal: lower is the bin where the count first reaches
            // its rank, and the upper walk resumes from there, so upper is never below lower.
            while (a < lowerAreaThreshold && i1 <= maxVal)
            {    
                a += hist[i1++];
            }
            lower = i1 - 1;
            while (a < upperAreaThreshold && i1 <= maxVal)
            {    
                a += hist[i1++];
            }
            upper = i1 - 1;
        }
        /// <summary>
        /// The same search over the running histogram, counting TLen * ZLen * width * height
        /// pixels; calling GetHistogram() builds every missing frame first.
        /// </summary>
        public void FindPercentiles(int minVal, int maxVal, double lowerPct, double upperPct, out int lower, out int upper)
        {
            ulong[] hist = GetHistogram();

            ulong pixels = (ulong)Image.TLen * (ulong)Image.ZLen * (ulong)Image.Size.Width * (ulong)Image.Size.Height;
            
            minVal = MathUtil.Clamp(minVal, 0, hist.Length - 1);
            if (maxVal < 0 || maxVal >= hist.Length)
            {
                maxVal = hist.Length - 1;
            }

            for (int i = 0; i < minVal; )
            {
                pixels -= hist[i++];
            }
            for (int i = hist.Length - 1; i > maxVal; )
            {
                pixels -= hist[i--];
            }

            ulong lowerAreaThreshold = lowerPct < 0 ? 1 : (ulong)Math.Round((MathUtil.Clamp(lowerPct / 100.0, 1) * (pixels - 1)) + 1);
            ulong upperAreaThreshold = upperPct < 0 ? pixels : (ulong)Math.Round((MathUtil.Clamp(upperPct / 100.0, 1) * (pixels - 1)) + 1);

            ulong a = 0;
            int i1 = minVal;
            while (a < lowerAreaThreshold && i1 <= maxVal)
            {    
                a += hist[i1++];
            }
            lower = i1 - 1;
            while (a < upperAreaThreshold && i1 <= maxVal)
            {    
                a += hist[i1++];
            }
            upper = i1 - 1;
        }

        /// <summary>
        /// Layout: version, an int 0 that Deserialize reads as a key length to skip, the
        /// running-histogram length, the frame count, runs of filled frames as begin/end pairs,
        /// IncrMin, IncrMax, the running histogram, then min, max and histogram for each frame
        /// inside the runs. Frames [filled, filled, null, filled] give runs {0, 1, 3, 3}.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            SavedMajorVersion = CurrentMajorVersion;
            SavedMinorVersion = CurrentMinorVersion;
            BinarySerializationUtil.WriteVersion32(writer, SavedMajorVersion, SavedMinorVersion);

            writer.Write((int)0);

            int incrHistLen = IncrHist == null ? 0 : IncrHist.Length;
            int frameHistLen = FrameHist == null ? 0 : FrameHist.Length;
            writer.Write(incrHistLen);
            writer.Write(frameHistLen);
    
            List<int> ranges = new List<int>();
            int rangeBegin = -1;
            for (int i = 0; i < frameHistLen; i++)
            {
                if (FrameHist[i] == null)
                {
                    if (rangeBegin >= 0)
                    {
                        ranges.Add(rangeBegin);
                        ranges.Add(i - 1);
                        rangeBegin = -1;
                    }
                }
                else if (rangeBegin < 0)
                {
                    rangeBegin = i;
                }
            }
            if (rangeBegin >= 0)
            {
                ranges.Add(rangeBegin);
                ranges.Add(frameHistLen - 1);
            }
            BinarySerializationUtil.Write(writer, ranges.ToArray());

            writer.Write(IncrMin);
            writer.Write(IncrMax);
            BinarySerializationUtil.Write(writer, IncrHist);

            for (int rangei = 0; rangei < ranges.Count; rangei += 2)
            {
                int rangeBeginT = ranges[rangei];
                int rangeEndT = ranges[rangei + 1] + 1;
                for (int i = rangeBeginT; i < rangeEndT; i++)
                {
                    writer.Write(FrameMin[i]);
                    writer.Write(FrameMax[i]);
                    BinarySerializationUtil.Write(writer, FrameHist[i]);
                }
            }
        }

        public bool Deserialize(BinaryReader reader)
        {
            BinarySerializationUtil.ReadVersion32(reader, out SavedMajorVersion, out SavedMinorVersion);
            // Only the major version must match; any minor version is read.
            if (SavedMajorVersion != CurrentMajorVersion)
            {
                return false;
            }

            // The leading int is a byte count to skip; on a seekable stream it must not reach past
            // the end.
            int imageKeyLen = reader.ReadInt32();
            if (imageKeyLen < 0 || (reader.BaseStream.CanSeek && imageKeyLen > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                return false;
            }
            reader.BaseStream.Position += imageKeyLen;

            reader.ReadInt32();
            int frameHistLen = reader.ReadInt32();
            if (frameHistLen < 0)
            {
                return false;
            }
    
            int[] ranges = BinarySerializationUtil.ReadIntArray(reader);
            if (!RangesFit(ranges, frameHistLen))
            {
                return false;
            }
        
            IncrMin = reader.ReadInt32();
            IncrMax = reader.ReadInt32();
            IncrHist = BinarySerializationUtil.ReadUInt64Array(reader);

            // Frame arrays are replaced only when at least one run is present; otherwise the frame
            // data already held stays in place.
            if (ranges != null && ranges.Length > 0)
            {
                FrameMin = new int[frameHistLen];
                FrameMax = new int[frameHistLen];
                FrameHist = new uint[frameHistLen][];

                for (int rangei = 0; rangei < ranges.Length; rangei += 2)
                {
                    int rangeBeginT = ranges[rangei];
                    int rangeEndT = ranges[rangei + 1] + 1;
                    for (int i = rangeBeginT; i < rangeEndT; i++)
                    {
                        FrameMin[i] = reader.ReadInt32();
                        FrameMax[i] = reader.ReadInt32();
                        FrameHist[i] = BinarySerializationUtil.ReadUInt32Array(reader);
                    }
                }
            }

            // A fresh Stamp makes the loaded data count as current for the attached Image until
            // its frame set is modified again.
            Stamp = DateTime.UtcNow;

            return true;
        }

        /// <summary>
        /// A null run list is accepted; otherwise its length must be even and each pair must
        /// satisfy 0 &lt;= begin &lt;= end &lt; len, so with len = 4, {0, 1, 3, 3} fits and {2, 4}
        /// does not.
        /// </summary>
        static bool RangesFit(int[] ranges, int len)
        {
            if (ranges == null)
            {
                return true;
            }
            if (ranges.Length % 2 != 0)
            {
                return false;
            }
            for (int i = 0; i < ranges.Length; i += 2)
            {
                if (ranges[i] < 0 || ranges[i] > ranges[i + 1] || ranges[i + 1] >= len)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
