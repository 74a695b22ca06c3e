/*
 * Paints a partly transparent red threshold mask over the fields of a FieldGallery. Draw clips the
 * view to each field's visible source rectangle and chooses among three paths for a single-item
 * gallery: reuse the last saved bitmap; start a background render while showing a stale bitmap; or
 * render synchronously. Background renders run in BeginThr and hand their bitmap to the UI thread
 * through BeginInvoke, where SaveRender replaces the cached render. Per-row threshold results are
 * stored as byte arrays in a cost-limited Cache keyed by ThrMaskKey, which GalleryThresholdOp
 * reads and fills while thresholding. ThrMaskKey is an immutable key with a hash computed once, in
 * its constructor.
 */
using ValbeVio.MainGUI.Examination.Thresholding;
using System.Drawing.Imaging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Spec(496), Spec(524), Spec(542)]
    class ThresholdLayer
    {
        private FieldGallery fg;
        public bool updating;
        /// <summary>
        /// The last rendered bitmap together with its key, clip, source rectangle and scale. It is
        /// owned by this layer, disposed when replaced, and only saved for gallery index 0.
        /// </summary>
        private Bitmap render;
        private Tuple<ThrMaskKey, RectangleF, Rectangle, float> renderArgs;
        private Task task;
        /// <summary>
        /// TickCount when slow thresholding began, or 0 when no timing is running. It is used to
        /// post status messages once work takes more than 500 ms.
        /// </summary>
        private int started;
        private Image substitution;
        public Image Substitution { get { return this.substitution; } set { this.substitution = value; } }
        private Cache<ThrMaskKey, byte[]> cache = new Cache<ThrMaskKey, byte[]>();
        public ThresholdParams state = new ThresholdParams();
        /// <summary>
        /// Cancels the background render. A new source is made once the old one has been cancelled
        /// and a new task is needed.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        public Color color = Color.FromArgb(0x90, 0xFF, 0, 0);

        public ThresholdLayer(FieldGallery fg)
        {
            this.fg = fg;
            // Costs come from GalleryThresholdOp.SetResult as the row data length divided by 1024,
            // with a minimum of 1. The cache allows a total of 20000 and trims toward 10000. For
            // example, a 3000-byte row costs 2 and a 500-byte row costs 1.
            this.cache.MaxTotalCost = 2 * 10000;
            this.cache.TargetTotalCost = this.cache.MaxTotalCost / 2;
        }

        public void ClearCache()
        {
            this.cache.Clear();
            this.ClearRender();
            this.started = 0;
        }

        public bool Draw(int i, Field fov, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            int chan = this.fg.ActiveChannel;

            bool isCloud = false;
            // A substitution image, when set, takes the place of the active channel. Cloud
            // channels are skipped entirely.
            Image src = this.Substitution ?? this.fg.GetEffectiveChannel(fov, chan, out isCloud);

            if (isCloud) return false; // cloud not supported

            // Row -1 marks the key for the whole view. Per-row cache keys are made from it with
            // ThrMaskKey.From.
            ThrMaskKey thr = new ThrMaskKey(i, -1, z, t, chan, ThrKey.From(this.state));

            Size srcBase = src != null ? src.Size : fov.BaseGrid;
            PointF loc = this.fg.GetOffset(i);

            // The clip is in gallery space. The rectangle is moved back by the field offset,
            // rounded outward, and limited to the field grid before the output size is scaled. An
            // empty overlap or a zero-size output draws nothing.
            RectangleF clip2 = RectangleF.Intersect(clip, new RectangleF(loc, srcBase));
            if (clip2.IsEmpty)
                return false;

            Rectangle srcWhole = DrawUtil.RoundOut(clip2.Add(-loc.X, -loc.Y));
            srcWhole.Intersect(new Rectangle(Point.Empty, fov.BaseGrid));
            Size dstSize = srcWhole.Size.Scale(scale);

            if (dstSize.Width == 0 || dstSize.Height == 0)
                return false;

            // Only a single-item gallery uses the saved render and background path. With more
            // items, every field is rendered synchronously below.
            if (this.fg.ItemCount == 1)
            { // don't cache non-trivial positions
                // Reuse applies only when the scale, the source rectangle and the full threshold
                // key all match the saved render.
                if (this.render != null && this.renderArgs.Item4 == scale
                    && this.renderArgs.Item3 == srcWhole
                    && this.renderArgs.Item1 == thr)
                { // simple cached case
                    this.Draw(g, this.render, loc, clip2, srcWhole, scale);

                    if (this.started != 0)
                    {
                        if (Environment.TickCount - this.started > 500)
                            MainForm.Info("Done.");
                        this.started = 0;
                    }

                    return true;
                }
                else if (src == null || (src.RowBased && (srcWhole.Height > 1000 || !this.cache.Contains(ThrMaskKey.From(srcWhole.Bottom, thr)))))
                { // medium
                    // At most one background task runs at a time. Later calls only redraw the
                    // stale bitmap until that task finishes and BeginInvoke stores its result.
                    if (this.task == null || this.task.IsCompleted)
                    {
                        if (this.cts.IsCancellationRequested)
                            this.cts = new CancellationTokenSource();

                        // The continuation runs only on fault and logs the type of the inner
                        // exception.
                        this.task = Task.Factory.StartNew(() => this.BeginThr(fov, src, thr, clip2, srcWhole, scale), this.cts.Token)
                            .ContinueWith(tc => MainForm.Debug("Thresholding async {0}", tc.Exception.InnerException.GetType().Name), TaskContinuationOptions.OnlyOnFaulted);

                        if (this.started == 0)
                            this.started = Environment.TickCount;
                    }

                    if (this.started != 0 && Environment.TickCount - this.started > 500)
                        MainForm.Info("Thresholding...");

                    // stale positioning
                    if (this.render == null
                        || this.renderArgs.Item4 != scale
                        || this.renderArgs.Item1.Z != thr.Z || this.renderArgs.Item1.T != thr.T || this.renderArgs.Item1.C != thr.C)
                    { // issue: weird index 2 flickering appears after a threshold for index 1 completes
                        return false;
                    }

                    this.Draw(g, this.render, loc, this.renderArgs.Item2, this.renderArgs.Item3, this.renderArgs.Item4);

                    return true;
                }
                else
                { // converged to easy case (everything calculated)
                    // Everything needed is cached, so any pending background work is cancelled and
                    // the synchronous render below takes over. An exception from Cancel is
                    // ignored.
                    try { this.cts.Cancel(); }
                    catch { }

                    if (this.started != 0)
                    {
                        if (Environment.TickCount - this.started > 500)
                            MainForm.Info("Done.");
                        this.started = 0;
                    }
                }
            }

            Bitmap bitmap = null;
            try
            {
                bitmap = new Bitmap(dstSize.Width, dstSize.Height, PixelFormat.Format32bppArgb);
                if (!this.Render(thr, fov, src, srcWhole, bitmap, Rectangle.FromLTRB(0, 0, dstSize.Width, dstSize.Height)))
                {
                    return false;
                }
                this.Draw(g, bitmap, loc, clip2, srcWhole, scale);
                // Only index 0 is saved. Drawing any other index, or a failed render, disposes the
                // new bitmap and also clears the saved render.
                if (i == 0) // Cache this bitmap if this is actually the FieldGallery being drawn.
                    this.SaveRender(bitmap, thr, clip2, srcWhole, scale);
            }
            finally
            {
                if (bitmap != this.render)
                {
                    if (bitmap != null) bitmap.Dispose();
                    this.ClearRender();
                }
            }

            return true;
        }

        private void Draw(Graphics g, Bitmap bmp, PointF loc, RectangleF clip2, Rectangle srcWhole, float scale)
        {
            // Above scale 1 the position is worked out from the rounded source rectangle.
            // Otherwise it comes from the clip. For example, an offset of 100 with srcWhole.X 10
            // at scale 2 gives x = 220, while clip2.X 110 at scale 0.5 gives x = 55.
            if (scale > 1)
                g.DrawImageUnscaled(bmp, (int)Math.Round((loc.X + srcWhole.X) * scale), (int)Math.Round((loc.Y + srcWhole.Y) * scale));
            else
                g.DrawImageUnscaled(bmp, (int)Math.Round(clip2.X * scale), (int)Math.Round(clip2.Y * scale));
        }

        /// <summary>
        /// Runs on a worker thread. Cancellation shows up here as an exception from
        /// GalleryThresholdOp, and the bitmap is then disposed quietly. Other failures are logged
        /// and the bitmap is disposed as unrendered.
        /// </summary>
        private void BeginThr(Field fov, Image chan, ThrMaskKey k, RectangleF clip, Rectangle src, float scale)
        {
            try
            {
                Bitmap bmp = null;
                bool rendered = false;
                try
                {
                    Size dstSize = src.Size.Scale(scale);

                    if (dstSize.Width == 0 || dstSize.Height == 0)
                    {
                        return;
                    }

                    bmp = new Bitmap(dstSize.Width, dstSize.Height, PixelFormat.Format32bppArgb);
                    rendered = this.Render(k, fov, chan, src, bmp, Rectangle.FromLTRB(0, 0, dstSize.Width, dstSize.Height));
                }
                catch (Exception e)
                {
                    if (this.cts.IsCancellationRequested)
                    {
                        if (bmp != null) bmp.Dispose();
                        return;
                    }
                    MainForm.Debug(e);
                }

                if (!rendered)
                {
                    if (bmp != null)
                    {
                        bmp.Dispose();
                        bmp = null;
                    }
                    return;
                }

                // The render is swapped and the gallery refreshed on the UI thread, so the field
                // holding the render is only replaced there.
                fg.BeginInvoke(new Proc(() =>
                {
                    this.SaveRender(bmp, k, clip, src, scale);
                    fg.Refresh();
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public bool Render(ThrMaskKey thr, Field fov, Image src, Rectangle[] rois, Image dst, bool overlay)
        {
            if (rois == null)
                return false;

            // A negative channel thresholds a grayscale image of the displayed visualization for
            // this gallery index. It does not use src or the row cache.
            if (thr.C < 0)
            {
                byte[] i = GetGrayscale(
                    thr,
                    fov,
                    Rectangle.FromLTRB(0, 0, dst.Width, dst.Height),
                    dst.Size);
                return Thresholding.Render(thr.Params, i, thr.Z, thr.T, rois, dst, overlay);
            }

            // only compute for the visible area
            var ct = System.Threading.Tasks.Task.CurrentId.HasValue
                ? this.cts.Token
                : System.Threading.CancellationToken.None;

            bool rendered = false;
            for (int k = 0; k < rois.Length; k++)
            {
                // Every region after the first is passed overlay = true. The result is true if any
                // region rendered.
                rendered |= Thresholding.Render(src,
                            new GalleryThresholdOp(thr, this.cache, ct),
                            rois[k], dst, overlay || k > 0);
            }

            return rendered;
        }

        public bool Render(ThrMaskKey thr, Field fov, Image src, Rectangle roi, Bitmap dst, Rectangle dstRoi)
        {
            // A source tagged "TaggedImage" always goes through the row-cached operation, even
            // when the channel is negative.
            bool isCloud = src != null && src.Tags != null && src.Tags.Contains("TaggedImage");

            if (thr.C < 0 && !isCloud)
            {
                byte[] i = this.GetGrayscale(thr, fov, roi, roi.Size);
                return Thresholding.Render(thr.Params, i, roi.Width, roi.Height, 8, dst, dstRoi, this.color);
            }
            else
            {
                // only compute for the visible area
                var ct = System.Threading.Tasks.Task.CurrentId.HasValue
                    ? this.cts.Token
                    : System.Threading.CancellationToken.None;

                return Thresholding.Render(src,
                    new GalleryThresholdOp(thr, this.cache, ct),
                    roi, dst, dstRoi, this.color);
            }
        }

        private byte[] GetGrayscale(ThrMaskKey thr, Field fov, Rectangle roi, Size dst)
        {
            // Returns null when the field has no image for this Z/T, because ToBitmap is asked to
            // return null when data is missing.
            IntensityMap[] mappings = this.fg.Model.GetMappings(thr.Index, false);
            Bitmap viz = ImageVis.ToBitmap(fov, thr.Z, thr.T, roi, dst, mappings, OnMissing.ReturnNull);
            if (viz == null) return null; // NoneField
            return ImageUtil.GetGrayscale(viz, ImageView.RgbGrayscaleMethod);
        }

        private void SaveRender(Bitmap bmp, ThrMaskKey k, RectangleF clip, Rectangle src, float scale)
        {
            // The previous render is disposed before being replaced. A null bitmap clears both the
            // render and its arguments.
            if (this.render != null)
            {
                this.render.Dispose();
            }

            if (bmp != null)
            {
                this.render = bmp;
                this.renderArgs = new Tuple<ThrMaskKey, RectangleF, Rectangle, float>(k, clip, src, scale);
            }
            else
            {
                this.render = null;
                this.renderArgs = null;
            }
        }

        private void ClearRender()
        {
            if (this.render != null)
            {
                this.render.Dispose();
            }
            this.render = null;
            this.renderArgs = null;
        }
    }

    /// <summary>
    /// Lets thresholding read and store per-row byte results in a shared cache. Each call throws
    /// when cancellation is requested, which stops a background render partway through.
    /// </summary>
    public class GalleryThresholdOp : Thresholding.IThresholdOp
    {
        private ThrMaskKey key;
        private Cache<ThrMaskKey, byte[]> cache;
        private CancellationToken ct;

        public int Z { get { return this.key.Z; } }
        public int T { get { return this.key.T; } }
        public IThreshold Params { get { return this.key.Params; } }

        /// <summary>
        /// Uses a private cache with the same cost limits as ThresholdLayer, and cannot be
        /// cancelled.
        /// </summary>
        public GalleryThresholdOp(ThrMaskKey k)
        {
            this.key = k;
            this.ct = CancellationToken.None;
            this.cache = new Cache<ThrMaskKey, byte[]>();
            this.cache.MaxTotalCost = 2 * 10000;
            this.cache.TargetTotalCost = this.cache.MaxTotalCost / 2;
        }

        public GalleryThresholdOp(ThrMaskKey k, Cache<ThrMaskKey, byte[]> c, CancellationToken t)
        {
            this.key = k;
            this.cache = c;
            this.ct = t;
        }

        public bool GetResult(int row, out byte[] rle)
        {
            this.ct.ThrowIfCancellationRequested();

            rle = null;

            // The caller's key is reused when the row matches. Otherwise a key for that row is
            // made with the same field, Z, T, channel and threshold.
            return this.cache.GetValue(row == this.key.Row ? this.key : ThrMaskKey.From(row, this.key), out rle);
        }

        public void SetResult(int row, byte[] rle)
        {
            this.ct.ThrowIfCancellationRequested();

            // A row's cost is its byte length divided by 1024, with a minimum of 1.
            this.cache.Insert(row == this.key.Row ? this.key : ThrMaskKey.From(row, this.key), rle, Math.Max(rle.Length / 1024, 1));
        }
    }

    [Immutable]
    public class ThrMaskKey : IEquatable<ThrMaskKey>
    {
        private readonly int fov;
        private readonly int row;
        private readonly int z;
        private readonly int t;
        private readonly int c;
        private readonly ThrKey thr;

        /// <summary>If applicable.</summary>
        public int Index { [DebuggerStepThrough] get { return this.fov; } }
        public int Row { [DebuggerStepThrough] get { return this.row; } }
        public int Z { [DebuggerStepThrough] get { return this.z; } }
        public int T { [DebuggerStepThrough] get { return this.t; } }
        public int C { [DebuggerStepThrough] get { return this.c; } }
        public ThrKey Params { [DebuggerStepThrough] get { return this.thr; } }

        /// <summary>
        /// Computed once in the constructor, so GetHashCode and the equality checks never compute
        /// it again.
        /// </summary>
        private int hash;

        public ThrMaskKey(int fov, int row, int z, int t, int c, ThrKey thr)
        {
            this.fov = fov;
            this.row = row;
            this.z = z;
            this.t = t;
            this.c = c;
            this.thr = thr;
            this.hash = Hash(fov, row, z, t, c, thr);
        }

        public static ThrMaskKey From(int row, ThrMaskKey other)
        {
            return new ThrMaskKey(other.fov, row, other.z, other.t, other.c, other.thr);
        }

        public bool Equals(ThrMaskKey other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            if (object.ReferenceEquals(this, other)) return true;
            // doesn't usually reject true unequals - almost always does equals -> hash is a waste
            // neither seems like common operation, could deliberately do moderately expensive calculation in ctor...?
            return this.hash == other.hash && this.equals(other);
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null)) return false;
            if (object.ReferenceEquals(this, obj)) return true;
            if (!(obj is ThrMaskKey)) return false;
            var that = (ThrMaskKey)obj;
            return this.hash == that.hash && this.equals(that);
        }

        private bool equals(ThrMaskKey other)
        {
            return this.fov == other.fov
                && this.row == other.row
                && this.t == other.t
                && this.z == other.z
                && this.c == other.c
                && this.thr == other.thr;
        }

        public override int GetHashCode() { return this.hash; }

        private static int Hash(int fov, int row, int z, int t, int c, ThrKey thr)
        {
            // Each field is shifted left by its own amount, ORed with a right shift, and XORed in.
            // Row and channel are increased by one first, so -1 contributes 0. For example, c = 0,
            // t = 1, z = fov = 0, row = -1 gives 1 ^ 4 = 5 before the ThrKey hash is mixed in.
            int hash = c + 1;
            hash ^= t << 2 | t >> 30;
            hash ^= z << 9 | z >> 23;
            hash ^= fov << 14 | fov >> 18;
            row++;
            hash ^= row << 17 | row >> 15;
            hash ^= thr.GetHashCode();
            return hash;
        }

        public static bool operator ==(ThrMaskKey left, ThrMaskKey right)
        {
            // Two null keys are equal. A null key never equals a non-null one.
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(ThrMaskKey left, ThrMaskKey right)
        {
            if (object.ReferenceEquals(left, null))
                return !object.ReferenceEquals(right, null);
            return !left.Equals(right);
        }
    }
}
