/*
 * Base for readers that return frames as byte arrays indexed by depth z, time t and channel c.
 * Subclasses supply GetFrame and Clone, and the row, whole-stack and crop methods here are built
 * on GetFrame. As a result, GetRow costs a full frame read per row unless a subclass overrides it
 * or offers row bundles. When IsRowBundled is true for a channel, GetRowIter and Crop pull rows
 * through GetRowBundleIter, which may deliver several rows per call, each tagged with its index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// Abstract ancestor class for objects that read stored C# images, CShImages.  Supports derived object proliferation through cloning.
    /// </summary>
    [Serializable]
    public abstract class ImageReader : DisposableBase, ICloneable
    {
        protected ImageMetaData info;
        public virtual ImageMetaData Info { [System.Diagnostics.DebuggerStepThrough] get { return info; } }
        public virtual string[] Connections { [System.Diagnostics.DebuggerStepThrough] get { return new string[] { }; } }

        public virtual object GetEmbeddedData(object key) { throw new NotSupportedException(); }

        /// <summary>
        /// Bounds check against Info's channel count, span and depth; false when there is no
        /// metadata.
        /// </summary>
        public virtual bool IsFrameAvailable(int z, int t, int c)
        { return Info != null && c < Info.Channels && t < Info.Span && z < Info.Depth && c >= 0 && t >= 0 && z >= 0; }  // subclasses must call or synthesize

        /// <summary>Typically returns false, but if appropriate, it's a hint to use RowBundle functions.</summary>
        public virtual bool IsRowBundled(int layer) { return false; }

        /// <summary>
        /// The default bundle is just the requested row tagged with its own index.
        /// </summary>
        public virtual IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c) { yield return new RowData(y, GetRow(y, z, t, c)); }

        public abstract byte[] GetFrame(int z, int t, int c);

        public abstract object Clone();

        #region row and frame iterators

        public virtual byte[][] GetChannels(int z, int t)
        {
            byte[][] ff = new byte[Info.Channels][];
            for (int ch = 0;  ch < Info.Channels;  ch++) ff[ch] = GetFrame(z, t, ch);
            return ff;
        }

        public virtual byte[][] GetRowChannels(long row, int z, int t)
        {
            byte[][] ff = new byte[Info.Channels][];
            for (int ch = 0;  ch < Info.Channels;  ch++) ff[ch] = GetRow(row, z, t, ch);
            return ff;
        }

        /// <summary>
        /// The result is indexed [channel][t * Depth + z], so with Depth 3 the frame at t=1, z=2 is
        /// at index 5; all frames are held in memory at once.
        /// </summary>
        public virtual byte[][][] GetFrames()
        {
            byte[][][] fff = new byte[Info.Channels][][];
            for (int ch = 0;  ch < Info.Channels;  ch++) fff[ch] = new byte[Info.Depth * Info.Span][];
            for (int t = 0;  t < Info.Span;  t++)
                for (int z = 0;  z < Info.Depth;  z++)
                {
                    byte[][] cs = GetChannels(z, t);
                    for (int ch = 0;  ch < Info.Channels;  ch++) fff[ch][t * Info.Depth + z] = cs[ch];
                }
            return fff;
        }

        public virtual byte[] GetRow(long row, int z, int t, int c)
        {
            // Returns null for a row outside the channel's height or when the frame is missing.
            if (!MathUtil.Between(row, 0, Info.GetHeight(c))) return null;
            byte[] frm = GetFrame(z, t, c); if (frm == null) return null;
            // Row length is width times bits per pixel over 8; at width 512 and precision 16 that
            // is 1024 bytes, so row 3 is copied from byte 3072.
            byte[] rv = new byte[Info.GetWidth(c) * Info.GetPrecision(c) / 8];
            Buffer.BlockCopy(frm, (int)row * rv.Length, rv, 0, rv.Length);
            return rv;
        }

        /// <summary>
        /// Covers the whole depth and span of channel c, with z varying fastest.
        /// </summary>
        public IEnumerable<byte[]> GetFrameIter(int c, IJobController pv) { return GetFrameIter(0, Info.GetDepth(c) - 1, 0, Info.GetSpan(c) - 1, c, pv); }

        public IEnumerable<byte[]> GetFrameIter(int z0, int z1, int t0, int t1, int c, IJobController pv)
        { for (int t = t0;  t <= t1;  t++)
              for (int z = z0;  z <= z1;  z++)
                  yield return GetFrame(z, t, c); }

        public IEnumerable<byte[]> GetRowIter(int c, IJobController pv) { return GetRowIter(0, Info.GetDepth(c) - 1, 0, Info.GetSpan(c) - 1, c, pv); }

        public IEnumerable<byte[]> GetRowIter(int z0, int z1, int t0, int t1, int c, IJobController pv)
        {
            int h = Info.GetHeight(c);
            // In bundled mode r is set to each delivered row's index, so the loop's r++ resumes
            // after the bundle's last row: a bundle covering rows 0 to 15 makes the next request
            // start at 16.
            if (IsRowBundled(c))
                for (int t = t0;  t <= t1;  t++)
                    for (int z = z0;  z <= z1;  z++)
                        for (int r = 0;  r < h;  r++)
                            foreach (RowData d in GetRowBundleIter(r, z, t, c))
                            { yield return d.Data;  r = d.Index; }
            else for (int t = t0;  t <= t1;  t++)
                     for (int z = z0;  z <= z1;  z++)
                         for (int r = 0;  r < h;  r++)
                             yield return GetRow(r, z, t, c);
        }
        #endregion

        #region cropping

        public virtual byte[] Crop(Rectangle roi, int z, int t, int c)
        {
            SizeDepth fd = new SizeDepth(Info.GetWidth(c), Info.GetHeight(c), Info.GetPrecision(c));
            // roi is converted to byte units, so dst's width is in bytes.
            roi = ImageUtil.ToBytes(roi, fd.ByteDepth);
            byte[] dst = new byte[roi.Width * roi.Height], src;
            // Frames up to 16 MiB are read whole and cropped; larger ones are read by row bundles
            // or single rows, skipping bundle rows outside roi, and any missing row makes the crop
            // return null.
            if (fd.AreaInBytes <= 16L * 1024 * 1024) { src = GetFrame(z, t, c);  ImageUtil.Copy(src, fd.WidthInBytes, fd.Height, roi, dst, roi.Width, roi.Height); }
            else if (IsRowBundled(c)) { for (int r = roi.Y;  r < roi.Y + roi.Height;  r++)
                foreach (RowData rb in GetRowBundleIter(r, z, t, c))
                    if (rb.Index >= r && rb.Index < roi.Y + roi.Height) { if (rb.Data == null) return null;  r = rb.Index;  Buffer.BlockCopy(rb.Data, roi.X, dst, (r - roi.Y) * roi.Width, roi.Width); } }
            else for (int r = 0;  r < roi.Height;  r++) { if ((src = GetRow(roi.Y + r, z, t, c)) == null) return null;  Buffer.BlockCopy(src, roi.X, dst, r * roi.Width, roi.Width); }
            return dst;
        }
        #endregion
    }
}
