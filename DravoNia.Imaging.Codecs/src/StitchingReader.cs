namespace DravoNia.Imaging.Codecs {
    using DravoNia.Imaging.Readers;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Media.Imaging;
    using DravoNia.Utility;
    using static DravoNia.Utility.StringUtil;

    /// <summary>
    /// ImageReader that decodes the shot data described by the provided stitching information.
    /// </summary>
    /// <remarks>
    /// ImageReaders of this type are not immutable - during operation decoded data is stored to speed up next reads.
    /// </remarks>
    public class StitchingReader : ImageReader {
        /// <summary>
        /// Background holds a fill value per channel; when it is set for a channel, unfilled areas
        /// get that value instead of zero, and acceleration files are skipped.
        /// </summary>
        public int[] Background;

        /// <summary>
        /// If this member is assigned to, GetFrame will prefer to read data from this file if it
        /// exists, even if it is out of date.
        /// </summary>
        public string AccelPathBase;

        /// <summary>
        /// Gets the full path to the optional acceleration image of this stitching reader for the specified plane.
        /// Returns null if the acceleration image location is not specified.
        /// </summary>
        /// <remarks> @see StitchingReader.AccelPathBase</remarks>
        public string GetStitchingPath(int z, int t, int c) {
            // With base "p", channel 1, time 0 and plane 2, the result is "p_1_0_2"; the order is
            // channel, time, then plane.
            return AccelPathBase != null ? AccelPathBase + string.Format("_{0}_{1}_{2}", c, t, z) : null;
        }
        
        /// <summary>
        /// The stitching information to use to decode the stitching image.
        /// </summary>
        public IStitchInfo StitchInfo { get; private set; }

        /// <summary>
        /// Gets the size of the shot grid, whose nth dimension indicates the number of shots in the nth direction.
        /// In other words, a Grid of { 5, 3 } indicates 5 shots wide by 3 shots tall.
        /// </summary>
        public Size Grid {
            get {
                return new Size(StitchInfo.NumCols, StitchInfo.NumRows);
            }
        }

        /// <summary>
        /// Gets the base file name of the stitching base path, or null if there is none.
        /// </summary>
        public string BaseName { get {
            return StitchInfo == null || StitchInfo.BasePath == null
                 ? null
                 : FileUtil.GetBaseName(StitchInfo.BasePath);
        }}

        // Stored next shot row in one cache slot, since these will be requested nearly in order.
        private Tuple<int, byte[][]> nextbundle = new Tuple<int, byte[][]>(-1, null);

        internal static LogMessenger Msg = new LogMessenger("StitchingReader");

        /// <summary>
        /// This is static, so the missing-shot note is logged at most once per process, across all
        /// instances.
        /// </summary>
        private static bool SeenMissing = false;

        private StitchingReader() : base() { }

        public StitchingReader(ImageMetaData info, IStitchInfo shotInfo) {
            this.info = info;
            StitchInfo = shotInfo;
        }
        
        protected override void Cleanup() {}

        /// <summary>
        /// Copies information about the image location, stitching, and overlap into a new StitchReader.
        /// </summary>
        /// <remarks>Does NOT copy over decoded image data.</remarks>
        /// <returns>A new ImageReader object with a copy of information.</returns>
        public override object Clone() {
            // The nextbundle cache is left out, so a clone starts without decoded data.
            var obj = new StitchingReader();
            obj.info = info.Clone();
            obj.StitchInfo = StitchInfo.Clone();
            obj.AccelPathBase = AccelPathBase;
            if (Background != null)
                obj.Background = (int[]) Background.Clone();
            return obj;
        }

        /// <summary>
        /// Gets the full path to the image file for the specified plane of the shot in a given row and column.
        /// </summary>
        public string GetPath(int z, int t, int c, int col, int row, bool check = false) {
            return GetPathFull(StitchInfo, z, t, c, col, row, check);
        }

        /// <summary>
        /// Static method to get the full path to the image file for the specified plane of the shot in a given
        /// row and column.
        /// </summary>
        public static string GetPathFull(IStitchInfo info, int z, int t, int c, int col, int row, bool check = false) {
            return PathResolver.GetFullPath(info.BasePath, info.GetOffsetPath(z, t, c, col, row), check);
        }

        public override bool IsFrameAvailable(int z, int t, int c) {
            return base.IsFrameAvailable(z, t, c) &&
                   !StitchInfo.IsMissing(z, t, c);
        }
        
        public override byte[] GetFrame(int z, int t, int c) {
            // Bounds are checked before the missing test, so out-of-range planes throw even when
            // marked missing.
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
                throw new ArgumentException("Image plane coordinates are out of bounds.");

            if (StitchInfo.IsMissing(z, t, c))
                return null;

            // If a stitched copy of this plane exists, just use that
            try {
                // A readable acceleration file replaces stitching completely, even when it is
                // older than the shots; any error during this check falls through to stitching.
                var accelPath = GetStitchingPath(z, t, c);
                if (accelPath != null && File.Exists(accelPath))
                    return File.ReadAllBytes(accelPath);
            } catch { }


            // Attempted and Missing count rows here, not shots; the plane is null only if every
            // row came back null.
            var shotStats = new ShotStats() { Rows = StitchInfo.NumRows };
            var total = info.DimsXY;
            var buf = new byte[total.AreaInBytes];
            int stride = total.WidthInBytes;

            // This loop does not advance y on its own; y is advanced by the rows consumed, and a
            // new iterator starts only when the current one runs out.
            for (int y = 0; y < total.Height; ) {
                foreach (var rowbundle in GetRowBundleIter(y, z, t, c)) {

                    // Due to missing rows, we can't have a stable iterator - we need to
                    // restart and consume the missing data whenever this happens.  This could happen
                    // if a missing shot is to the left of a nonmissing shot, for example.
                    if (rowbundle.Index < y) {
                        // A row index going backwards means the iterator restarted earlier than
                        // expected, so the data gathered so far is returned.
                        return (shotStats.Missing == shotStats.Attempted) ? null : buf; // bail out if no shots were found
                    }

                    // A row index can jump ahead, for example the last-row marker of a missing
                    // plane; skipped rows keep their zero bytes.
                    y = rowbundle.Index;
                    if (y >= total.Height) {
                        return (shotStats.Missing == shotStats.Attempted) ? null : buf; // bail out if no shots were found
                    }

                    shotStats.Attempted++;
                    if (rowbundle.Data == null) {
                        shotStats.Missing++;
                    } else {
                        Buffer.BlockCopy(rowbundle.Data, 0, buf, y * stride, stride);
                    }
                    y++;
                }
            }

            if (shotStats.Missing == shotStats.Attempted) {
                return null;
            } else {
                return buf;
            }
        }
        
        public override byte[] GetRow(long row, int z, int t, int c) {
            int y = (int) row;
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            
            // y equal to Height is accepted here and fails later, in StitchRow or the array
            // indexing.
            if (y < 0 || y > info.Height)
                throw new ArgumentException("Image row coordinate out of bounds.");

            if (StitchInfo.IsMissing(z, t, c))
                return null;

            // Line needed for shot uber-row.  Decode the whole row at once and copy only to this row.
            byte[][] red, overflow;
            // The whole shot row is stitched just to return one line, so reading a plane with
            // GetRow costs a full shot row per line; GetRowBundleIter is the efficient path.
            ShotStats stats = StitchRow(y, z, t, c, out red, out overflow);

            if (stats.Missing >= stats.Attempted)
                return null; // Nothing was stitched.

            // red holds shotH rows that begin at the snapped StartY; with shotH 512 and y 700,
            // this returns red[188].
            return red[y - stats.StartY];
        }

        /// <summary>
        /// Does it make sense to read a frame-sized slice of the stitched image, or is it better
        /// to read in terms of shots?
        /// </summary>
        public override bool IsRowBundled(int layer) {
            return true;
        }

        public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c) {
            // A negative start is clamped to zero; StitchRow later snaps the start down to a
            // shot-row boundary.
            y = Math.Max(y, 0);
            var total = info.DimsXY;

            if (StitchInfo.IsMissing(z, t, c)) {
                // A missing plane yields a single null row indexed at the last image row, so
                // consumers stop after it.
                yield return new RowData(total.Height - 1, null);
                yield break;
            }

            // If a stitched copy of this plane exists, just use that.  It doesn't need to fit
            // exactly to stitched image bounds, just to aligned shot points.
            string accelPath = GetStitchingPath(z, t, c);
            // The acceleration file is read from the row at y, so rows keep their own labels.
            if (accelPath != null && Background == null && File.Exists(accelPath)) {
                using (FileStream accel = new FileStream(accelPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    accel.Position = (long)y * total.WidthInBytes;
                    while (y < total.Height) {
                        var data = new byte[total.WidthInBytes];
                        accel.Read(data, 0, data.Length);
                        yield return new RowData(y++, data);
                    }
                }
                yield break;
            }

            byte[][] buf, bufOverflow;
            ShotStats stats = StitchRow(y, z, t, c, out buf, out bufOverflow);
            y = stats.StartY;

            // The last shot row can extend past the image height, because shotH is rounded up, so
            // the rows are clipped.
            int rows = Math.Min(buf.Length, total.Height - y);
            // If a shot was missing, report it
            if (stats.Missing > 0 && !SeenMissing) {
                SeenMissing = true;
                Msg.NoteWithData(StringUtil.With("Missing {} shots out of {} in {} shot row{}{}",
                    stats.Missing, stats.Attempted,
                    stats.Rows, stats.Rows == 1 ? "" : "s",
                    stats.Error == null ? "" : StringUtil.With(": {}", stats.Error.Message)), stats.Error);
            }

            for (int r = 0; r < rows; r++) {
                yield return new RowData(y++, buf[r]);
            }
            // The overflow buffer is kept for the next call: it already holds the lower parts of
            // this row's shots that spill into the next shot row.
            buf = null; // release the memory

            nextbundle = new Tuple<int, byte[][]>(stats.Next, bufOverflow);
            // When the overflow belongs to the final shot row, nothing would ever reuse it, so it
            // is yielded at once and the cache is cleared.
            if (stats.Next == StitchInfo.NumRows-1) {
                rows = Math.Min(bufOverflow.Length, total.Height - y);
                for (int r = 0; r < rows; r++) {
                    yield return new RowData(y++, bufOverflow[r]);
                }
                // final row bundle - don't cache it
                nextbundle = new Tuple<int, byte[][]>(-1, null);
            }
        }

        private ShotStats StitchRow(int y, int z, int t, int c, out byte[][] rowbuf, out byte[][] overflowbuf) {
            // Shot-level stitching details
            int shotH = (int) Math.Ceiling(info.Height / (double) StitchInfo.NumRows);
            int row = y / shotH;

            y = row * shotH; // snap to shot height
            var total = info.DimsXY;

            Func<byte[][]> makebuf = () => {
                byte[][] rv = new byte[shotH][];
                for (int yy = 0; yy < rv.Length; yy++)
                    rv[yy] = CollUtil.CanIndex(c, Background)
                        ? ImageUtil.MakeBuffer(Background[c], total.Width, 1, total.Bits)
                        : new byte[total.WidthInBytes];

                return rv;
            };

            rowbuf = null;
            // The last shot row has nothing below it, so it gets no overflow buffer.
            overflowbuf = row != StitchInfo.NumRows-1 ? makebuf() : null;

            Func<Point, bool> allowShot = offset => true;
            // Rows counts the shot rows decoded; it is 1 or 2 at first and grows by one when the
            // row above is also read.
            var stats = new ShotStats() {Rows = (overflowbuf == null) ? 1 : 2, Next = row + 1, StartY = y};

            if (row == nextbundle.Item1 && nextbundle.Item2 != null) {
                rowbuf = nextbundle.Item2;
                // The cached buffer already has the spill from the row above, so only shots at or
                // below the band top are still needed.
                allowShot = (offset) => offset.Y >= y;
            } else {
                rowbuf = makebuf();

                if (row > 0) {
                    // Without a cache, shots in the row above that reach down into this band are
                    // decoded, filling the top of the buffer.
                    CopyShotRow(y, z, t, c, row-1, shotH, total.Width, total.ByteDepth, rowbuf, null, (offset) => offset.Y + shotH > y, ref stats);
                    stats.Rows++;
                }
            }

            CopyShotRow(y, z, t, c, row, shotH, total.Width, total.ByteDepth, rowbuf, overflowbuf, allowShot, ref stats);

            if (overflowbuf != null) {
                if (stats.Next != StitchInfo.NumRows - 1) {
                    // The next shot row is decoded into both buffers. Unless it is the last row,
                    // only shots that begin inside this band are taken; the rest are left for its
                    // own turn.
                    allowShot = (offset) => offset.Y - y < shotH;
                } else {
                    allowShot = offset => true;
                }
                CopyShotRow(y, z, t, c, stats.Next, shotH, total.Width, total.ByteDepth, rowbuf, overflowbuf, allowShot, ref stats);
            }

            return stats;
        }

        /// <summary>
        /// Copies the shots of one shot row that pass allowShot into the current and next row buffers,
        /// while tracking attempted and missing shots in stats.
        /// </summary>
        private void CopyShotRow(int y, int z, int t, int c, int shotY, int shotH, int totalWidth, int byteDepth,
            byte[][] currBuf, byte[][] nextBuf, Func<Point, bool> allowShot, ref ShotStats stats) {
            // iy is the top of the next band; shot rows are placed relative to it in nextBuf.
            int iy = y + shotH;

            for (int col = 0; col < StitchInfo.NumCols; col++) {
                var offset = StitchInfo.GetOffset(z, t, c, col, shotY); // shot coordinates in the bigger picture
                if (!allowShot(offset))
                    continue;
                stats.Attempted++;
                try {
                    bool checkPath = true;
                    // With checkPath true the path comes back null when the file does not exist,
                    // and that is counted as missing, not as an error.
                    var path = GetPath(z, t, c, col, shotY, checkPath);
                    if (path == null) {
                        stats.Missing++;
                        continue;
                    }
                    // Byte-depth-1 shots are decoded with WIC; deeper ones go through
                    // ImagingUtility, which must report the same byte depth.
                    if (byteDepth == 1) {
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                            var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
                            var bf = decoder.Frames[0];
                            int Bpp = bf.Format.BitsPerPixel / 8;
                            // With 3 bytes per pixel and c of 5, component 2 is used;
                            // single-channel shots always give component 0.
                            int component = Math.Min(c, Bpp / byteDepth - 1); // choose first available component if there aren't enough to satisfy c - array access verified in Copy
                            CopyShotWIC(bf, currBuf, offset.Y - y, offset.X, totalWidth, Bpp, component, shotH);
                            CopyShotWIC(bf, nextBuf, offset.Y - iy, offset.X, totalWidth, Bpp, component, shotH);
                        }
                    } else {
                        using (var reader = ImagingUtility.Load(path)) {
                            if (reader.Info.DimsXY.ByteDepth != byteDepth) {
                                throw new DravoNiaException(StringUtil.With("Shot image bpc ({}) does not match stitching bpc ({}).  '{}'", reader.Info.DimsXY.ByteDepth * 8, byteDepth * 8, Path.GetFileName(path)));
                            }
                            CopyShot(reader, currBuf, offset.Y - y, offset.X, totalWidth, byteDepth, shotH);
                            CopyShot(reader, nextBuf, offset.Y - iy, offset.X, totalWidth, byteDepth, shotH);
                        }
                    }
                } catch (Exception e) {
                    // Count the missing item
                    stats.Missing++;
                    if (stats.Error == null)
                        stats.Error = e;
                }
            }
        }

        /// <summary>
        /// Stats about how a row or row bundle was generated.
        /// </summary>
        private class ShotStats {
            public int Rows, Attempted, Missing;
            public Exception Error = null;
            public int Next = -1; // next shot row to use
            public int StartY = -1; // y-offset of shot data that was used
        }

        private static void CopyShotWIC(BitmapFrame bf, /* out */ byte[][] buf, int row, int col, int totalWidth, int Bpp, int component, int shotH) {
            if (buf == null)
                return;

            int src, dst;
            // A negative offset means the shot starts before the buffer, so the source skips that
            // many pixels and the destination starts at 0.
            LowClip(col, out src, out dst);

            int src0, dst0;
            LowClip(row, out src0, out dst0);

            // The copy ends at the shot bottom or the band bottom, whichever comes first; with
            // dst0 of 0, src0 of 100, a height of 400 and shotH of 512, it stops at 300.
            int dst1 = Math.Min(dst0 + bf.PixelHeight - src0, shotH);
            // count is not clamped at zero; if it is not positive, a shot lying fully outside the
            // width copies nothing.
            int count = Math.Min(bf.PixelWidth - src, totalWidth - dst); // part of the shot that is in the row

            if (Bpp == 1) {
                System.Windows.Int32Rect region = new System.Windows.Int32Rect(src, 0, count, 1);
                while (dst0 < dst1) {
                    region.Y = src0++;
                    bf.CopyPixels(region, buf[dst0++], count, dst);
                }
            } else {
                byte[] row2 = new byte[count * Bpp];
                System.Windows.Int32Rect region = new System.Windows.Int32Rect(src, 0, count, 1);
                // WIC multi-byte pixels are stored as BGR(A), so a colour component is
                // reversed before it is picked; component 0 reads byte 2, alpha stays at 3.
                if (component < 3)
                    component = 2 - component; // flip component.
                while (dst0 < dst1) {
                    region.Y = src0++;
                    bf.CopyPixels(region, row2, row2.Length, 0);

                    byte[] buf2 = buf[dst0++];
                    int idx = component;
                    for (int x = 0; x < count; x++) {
                        buf2[dst + x] = row2[idx];
                        idx += Bpp;
                    }
                }
            }
                
        }

        private static void CopyShot(ImageReader reader, /* out */ byte[][] buf, int row, int col, int totalWidth, int byteDepth, int shotH) {
            if (buf == null)
                return;

            int src, dst;
            LowClip(col, out src, out dst);

            int src0, dst0;
            LowClip(row, out src0, out dst0);

            int dst1 = Math.Min(dst0 + reader.Info.Height - src0, shotH);
            int count = Math.Min(reader.Info.Width - src, totalWidth - dst); // part of the shot that is in the row

            if (byteDepth > 1) {
                // Up to here positions are counted in pixels; for multi-byte samples they become
                // byte offsets.
                src *= byteDepth;
                dst *= byteDepth;
                count *= byteDepth;
            }

            bool supportsTryGetRow = reader.IsRowBundled(0);
            if (supportsTryGetRow) {
                while (dst0 < dst1) {
                    int last = src0;
                    // A bundle iterator may begin before src0, since chunks are aligned, so
                    // earlier rows are skipped; each pass resumes after the last row it saw.
                    foreach (var rowbundle in reader.GetRowBundleIter(src0, 0, 0, 0)) {
                        last = rowbundle.Index;
                        if (last >= src0) { // Scanner data starts too low
                            Buffer.BlockCopy(rowbundle.Data, src, buf[dst0++], dst, count);
                            if (dst0 >= dst1) break;
                        }
                    }
                    src0 = last + 1;
                }
            } else {
                while (dst0 < dst1) {
                    Buffer.BlockCopy(reader.GetRow(src0++, 0, 0, 0), src, buf[dst0++], dst, count);
                }
            }
        }
        
        /// <summary>
        /// For offset -30, src is 30 and dst is 0; for offset 40, src is 0 and dst is 40.
        /// </summary>
        private static void LowClip(int offset, out int src, out int dst) {
            // Lower bounds handling
            src = 0;
            dst = offset;
            if (dst < 0) {
                src -= dst;
                dst = 0;
            }
        }


        public override byte[] Crop(Rectangle roi, int z, int t, int c) {
            var total = Info.DimsXY;
            var buf = new SizeDepth(roi.Width, roi.Height, total.Bits);
            byte[] rowBufCrop = null;

            // If a stitched copy of this plane exists, just use that.  First need to handle some tricky cases, though,
            // because accelerator images might fit the stitching grid, and might not exactly fit it.
            // Specifically, this is an acccelerated case that ignores Background.
            string accelPath = GetStitchingPath(z, t, c);
            if (accelPath != null && Background == null && File.Exists(accelPath)) {
                using (FileStream fs = new FileStream(accelPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    rowBufCrop = new byte[buf.AreaInBytes];
                    int cstride = buf.WidthInBytes; // size of a row in the crop

                    for (int r = 0; r < roi.Height; r++) {
                        // The offset is 64-bit, because a stitched plane can exceed 2 GB.
                        fs.Position = (long)(roi.Y + r) * total.WidthInBytes + (long)roi.X * total.ByteDepth; // Move the read position to the start of the cropped row
                        fs.Read(rowBufCrop, r * cstride, cstride); // Read one cropped row
                    }
                }
            } else {
                // Do the full stitch algorithm, since our cached copy isn't close enough to the actual image to crop in the accelerated case.
                int shotW = StitchInfo.ShotWidth;
                int shotH = StitchInfo.ShotHeight;
                // Every shot is taken to be ShotWidth by ShotHeight, whatever the size of the
                // file.
                var shotRoi = new Rectangle(0, 0, shotW, shotH); // Shot ROI cache

                // Crop algorithm: Loop over all shots according to Grid object,
                for (int shotY = 0; shotY < StitchInfo.NumRows; shotY++) {
                    for (int shotX = 0; shotX < StitchInfo.NumCols; shotX++) {
                        shotRoi.Location = StitchInfo.GetOffset(z, t, c, shotX, shotY);
                        var shotInterRoi = Rectangle.Intersect(roi, shotRoi);

                        // Shots that miss the crop are never opened, so a crop reads only the
                        // files it touches.
                        if (shotInterRoi.IsValid()) {
                            // There's an intersection between shot and crop ROI, so paste the
                            // image into the crop cache.  Create a cache on demand, use background
                            // if specified.
                            if (rowBufCrop == null)
                                rowBufCrop = CollUtil.CanIndex(c, Background)
                                    ? ImageUtil.MakeBuffer(Background[c], buf.Width, buf.Height, buf.Bits)
                                    : new byte[buf.AreaInBytes];

                            try {
                                bool checkPath = true;
                                var shotpath = GetPath(z, t, c, shotX, shotY, checkPath);
                                if (shotpath == null) {
                                    // A missing file raises an error so that it goes through the
                                    // same single log note as decode errors; the area stays
                                    // background.
                                    throw new DravoNiaException(StringUtil.With("Missing shot image at row, col: {},{}", shotY, shotX));
                                }
                                using (var reader = ImagingUtility.Load(shotpath)) {
                                    var shotTotal = reader.Info.DimsXY;
                                    if (shotTotal.ByteDepth != total.ByteDepth) {
                                        throw new DravoNiaException(StringUtil.With("Shot image bpc ({}) does not match stitching bpc ({}).  '{}'", shotTotal.ByteDepth * 8, total.ByteDepth * 8, Path.GetFileName(shotpath)));
                                    }
                                    ImageUtil.Copy(reader.GetFrame(0, 0, 0), shotTotal.Width, shotTotal.Height, DrawUtil.Subtract(shotInterRoi, shotRoi.Location), rowBufCrop, roi.Width, roi.Height, shotInterRoi.X - roi.X, shotInterRoi.Y - roi.Y);
                                }
                            } catch (Exception e) { // Possible if the user asks for a bad crop, or if images are missing
                                if (!SeenMissing) {
                                    SeenMissing = true;
                                    Msg.NoteWithData("Error reading stitching fov shot image.", e);
                                }
                            }
                        }
                    }
                }
            }
            // This returns null when no shot met the crop, which includes a crop lying entirely
            // outside the grid.
            return rowBufCrop;
        }
    }
}
