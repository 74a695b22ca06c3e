/*
 * Renders a field's channel images onto a gallery canvas. AFieldView finds the field's hosting
 * gallery through the controller and places the field at the gallery's offset, sized by its base
 * grid. ImageView takes the effective channel, or in maximum-projection mode a cached projection
 * over z, and clips the requested region to the field. It renders that region through a LUT,
 * pseudocolor or colorized path at the requested scale, then draws it, or a black, "no image" or
 * thrown fallback chosen by OnMissing. MultiPortVolumeView lays out XY, YZ and XZ panes with a
 * crosshair at its x, y and the gallery's z, and moves that point when the mouse is dragged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using DevComponents.DotNetBar;
using FENDEVO;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Mining;
using DravoNia.Modeling;
using DravoNia.Utility;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Renders a FOV at a given coordinate.
    /// </summary>
    public abstract class AFieldView : DrawingBase
    {
        /// <summary>
        /// Never null once constructed, because the constructor rejects null.
        /// </summary>
        protected Field fov;

        /// <summary>
        /// The gallery in which the FOV resides.
        /// </summary>
        public FieldGallery Gallery
        {
            // Null when there is no controller or its host is not a FieldGallery; Index and
            // Location then fall back to -1 and PointF.Empty.
            get { return controller == null ? null : controller.FindHost() as FieldGallery; }
        }

        /// <summary>
        /// The associated field.
        /// </summary>
        public Field Fov
        {
            get { return fov; }
        }

        /// <summary>
        /// The position index of this field within its gallery model.
        /// </summary>
        public int Index
        {
            get
            {
                FieldGallery gal = Gallery;
                return gal == null ? -1 : gal.IndexOf(fov);
            }
        }

        /// <summary>
        /// The upper-left position in gallery coordinates.
        /// </summary>
        public virtual PointF Location
        {
            get
            {
                FieldGallery gal = Gallery;
                if (gal == null) return PointF.Empty;
                else return gal.GetOffset(fov);
            }
        }

        public AFieldView(Field fov)
        {
            if (fov == null)
                throw new ArgumentNullException();
            this.fov = fov;
        }

        /// <summary>
        /// Bounds are in unscaled gallery units and ignore z, t and scale; a hidden view reports
        /// DrawUtil.NaRectF instead.
        /// </summary>
        public override RectangleF GetBounds(int z, int t, float scale)
        {
            if (!Visible)
                return DrawUtil.NaRectF;
            return new RectangleF(Location, fov.BaseGrid);
        }
    }

    public class ImageView : AFieldView
    {
        public static GrayscaleMethod RgbGrayscaleMethod;

        // Stored here because this is where the maximum projections are created and saved
        private Image imageMIP;

        /// <summary>
        /// Starts at -2 so the cache test in GetImageMIP cannot match before any projection exists;
        /// GetImageMIP returns early for every negative channel, so no negative value is ever
        /// compared against it.
        /// </summary>
        private int imageMipChannel = -2;

        public QualityMode DownsamplingQuality = QualityMode.High;

        public ImageView(Field fov) : base(fov)
        {
        }

        /// <summary>
        /// Base cleanup runs first; any failure while deleting the cached projection is swallowed,
        /// and the reference is cleared only when Delete succeeds.
        /// </summary>
        protected override void Cleanup()
        {
            base.Cleanup();
            try
            {
                if (imageMIP != null)
                {
                    imageMIP.Delete();
                    imageMIP = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The plain overload always draws channel 0 and shows the "no image" marker when data is
        /// missing.
        /// </summary>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            return Draw(g, clip, z, t, 0, scale, OnMissing.DrawSpecial);
        }

        public virtual bool Draw(Graphics g, RectangleF clip, int z, int t, int c, float scale, OnMissing fallback)
        {
            if (!Visible)
                return false;

            bool skip = false;
            // In maximum-projection mode the image is the cached projection of channel c at time t
            // and skip stays false, so the black placeholder is never used there.
            Image chan = Gallery.Model.ViewMode == ViewMode.MaximumProjection ? GetImageMIP(c, t) : Gallery.GetEffectiveChannel(fov, c, out skip);

            // The projection has a single plane, so any requested z would miss it; forcing 0 reads
            // that plane.
            if (Gallery.Model.ViewMode == ViewMode.MaximumProjection) z = 0;

            RectangleF src = GetBounds(z, t, scale);
            // An empty intersection means the field lies wholly outside the clip, and false
            // reports that nothing was drawn.
            clip = RectangleF.Intersect(clip, src);
            if (clip.IsEmpty) return false;

            // Converts the clip to field-local pixels, rounds outward to whole pixels, then limits
            // it to the channel size. Example: field at (100,50) sized 512x512 and clip
            // (90,40,50,30) give an intersection of (100,50,40,20), so offset is (0,0,40,20).
            RectangleF offset = DrawUtil.Add(clip, -src.X, -src.Y);
            Rectangle rect = DrawUtil.RoundOut(offset);
            rect.Intersect(new Rectangle(Point.Empty, this.GetSize(c)));
            // When the channel size is 0x0, as GetSize returns for a missing channel, this returns
            // true without drawing anything.
            if (rect.Width == 0 || rect.Height == 0) return true;  // FOV is not in a visible region

            Bitmap bmp = null;
            try
            {
                // A skipped channel is shown as solid black at the scaled size of the source
                // rectangle.
                if (skip)
                    bmp = ImageUtil.MakeBitmap(Color.Black, (int)(rect.Width * scale), (int)(rect.Height * scale));
                else
                    bmp = GetBitmap(fov, chan, z, t, c, scale, rect);
            }
            catch (Exception x)
            {
                // Rendering errors are logged at debug level and reported as a failed draw rather
                // than propagated.
                controller.Log.Debug(x);
                return false;
            }

            if (bmp == null)
            {
                switch (fallback)
                {
                    case OnMissing.ReturnBlank:
                        // Resizing the clip to the rounded, channel-limited rectangle keeps the
                        // black fill aligned with the source pixels that were requested.
                        clip.Size = rect.Size;
                        g.FillRectangle(Brushes.Black, DrawUtil.Scale(clip, scale));
                        break;
                    case OnMissing.DrawSpecial:
                        clip.Size = rect.Size;
                        src.Size = rect.Size;
                        ImageVis.DrawNoImage(g, DrawUtil.Scale(clip, scale), DrawUtil.Scale(src, scale), Font, false);
                        break;
                    case OnMissing.Throw:
                        throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.", string.IsNullOrEmpty(fov.Name) ? "FOV" : fov.Name, z, t), true);
                }
                return false;
            }

            // When enlarging, clip.X - offset.X + rect.X equals src.X + rect.X, so the bitmap
            // starts at a whole source pixel. Example: clip.X 100.4 and src.X 100 give offset.X
            // 0.4 and rect.X 0, so drawing starts at 100 * scale.
            if (scale > 1)
            {
                g.DrawImageUnscaled(bmp, (int)Math.Round((clip.X - offset.X + rect.X) * scale), (int)Math.Round((clip.Y - offset.Y + rect.Y) * scale));
            }
            else
            {
                g.DrawImageUnscaled(bmp, (int)Math.Round(clip.X * scale), (int)Math.Round(clip.Y * scale));
            }

            // The bitmap belongs to this method and is released once drawn.
            bmp.Dispose();
            return true;
        }


        /// <summary>
        /// Renders a whole channel at scale 1. When there is no channel image, the field's base
        /// grid supplies the size.
        /// </summary>
        public Bitmap GetBitmap(int z, int t, int c, OnMissing fallback)
        {
            bool skip;
            Image chan = Gallery.GetEffectiveChannel(fov, c, out skip);
            Size exts = chan == null ? fov.BaseGrid : chan.Size;
            Rectangle src = new Rectangle(Point.Empty, exts);

            // A skipped channel yields a blank bitmap of full size here, where Draw paints black
            // instead.
            if (skip)
            {
                return new Bitmap(src.Width, src.Height);
            }

            Bitmap bmp = GetBitmap(fov, chan, z, t, c, 1, src);
            if (bmp == null)
            {
                // Any fallback value not listed leaves bmp null, and that null is returned.
                switch (fallback)
                {
                    case OnMissing.ReturnBlank:
                        return new Bitmap(src.Width, src.Height);
                    case OnMissing.DrawSpecial:
                        // Draws the "no image" marker over the whole bitmap, using the same
                        // rectangle as both clip and bounds.
                        bmp = new Bitmap(src.Width, src.Height);
                        using (Graphics g = Graphics.FromImage(bmp))
                            ImageVis.DrawNoImage(g, src, src, Font, false);
                        return bmp;
                    case OnMissing.Throw:
                        throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.", string.IsNullOrEmpty(fov.Name) ? "FOV" : fov.Name, z, t), true);
                }
            }
            return bmp;
        }

        protected Bitmap GetBitmap(Field fov, Image chan, int z, int t, int c, float scale, Rectangle src)
        {
            // dest is the source size at the given scale; a zero dimension means there is nothing
            // to render, and null lets the caller apply its fallback.
            Size dest = DrawUtil.Scale(src.Size, scale, Rounding.AnyNonZero);
            if (dest.Width == 0 || dest.Height == 0) return null;

            // no image
            if (chan == null)
            {
                // Show the overlay
                if (c < 0)
                    return ImageVis.ToBitmap(fov, z, t, src, dest, Gallery.Model.GetMappings(Index, false), OnMissing.ReturnNull);
                else
                    return null;
            }

            // An empty image, or no data at this z and t, returns null so the caller's fallback
            // decides what to show.
            if (chan.IsEmpty || chan.IsEmptyBlock(z, t))
                return null;

            // Limits the source to the channel's real size and recomputes dest. Example: a 512x512
            // request on a 256x512 channel becomes 256x512.
            if (chan.Width < src.Width || chan.Height < src.Height)
            {
                src.Size = new Size(Math.Min(src.Width, chan.Width), Math.Min(src.Height, chan.Height));
                dest = DrawUtil.Scale(src.Size, scale, Rounding.AnyNonZero);

                if (dest.Width == 0 || dest.Height == 0) return null;
            }

            // Premultiplied ARGB is the target format for every render path below.
            Bitmap bmp = new Bitmap(dest.Width, dest.Height, PixelFormat.Format32bppPArgb);

            bool isDone = false;
            IntensityMap raster = Gallery.Model.GetMapping(Index, c, false);
            // Pseudocolor mappings render straight from the mapping and skip the LUT entirely.
            if (raster != null && raster.IsPseudocolor)
            {
                isDone = ImageVis.RenderPseudo(chan, 0, 0, z, t, Axis.Right, Axis.Down, src, raster, bmp);
            }
            else
            {
                // for applying LUTs
                int zlut;
                bool skipZero;
                // zlut is not used afterwards; skipZero short-circuits all pixel rendering.
                byte[] lut = ImageVis.GetLut(chan, z, t, raster, true, out zlut, out skipZero);

                // The bitmap is returned after ImageUtil.SetAlpha, with no channel pixels rendered
                // into it.
                if (skipZero)
                {
                    ImageUtil.SetAlpha(bmp);
                    return bmp;
                }

                Color maskColor = ImageVis.GetChannelMaskOverlaySettings(chan).Color;

                // Colors are compared by ARGB value because Color equality also compares names, so
                // a white built from ARGB would not equal Color.White.
                if (!Settings.ColorizeComponentDisplay ||
                    maskColor.IsEmpty ||
                    maskColor.ToArgb() == Color.White.ToArgb())
                {
                    // The renderer depends on scale: above 1 resamples, below 1 downsamples, and
                    // exactly 1 copies pixels through the LUT.
                    if (scale > 1)
                    {
                        isDone = ImageVis.RenderResampled(chan, z, t, src, lut, bmp);
                    }
                    else if (scale < 1)
                    {
                        isDone = ImageVis.RenderDownsampled(chan, z, t, src, lut, bmp);
                    }
                    else
                    {
                        isDone = ImageVis.RenderUnscaled(chan, z, t, src, lut, bmp);
                    }
                }
                else
                {
                    isDone = ImageVis.RenderColorized(chan, 0, 0, z, t, Axis.Right, Axis.Down, src, raster, maskColor, bmp);
                }
            }

            // A render that reports failure gives back null instead of a half-filled bitmap, so
            // callers fall back the same way as for missing data.
            if (!isDone && bmp != null)
            {
                bmp.Dispose();
                return null;
            }
            return bmp;
        }

        /// <summary>
        /// Returns a cached single-plane maximum projection over z, keyed by channel and time, so
        /// repeated calls for the same key return the same instance.
        /// </summary>
        public Image GetImageMIP(int c, int t)
        {
            // Rejects negative or out-of-range channels, and fields with no channels.
            if (fov.Channels.Count < 1 || c < 0 || c >= fov.Channels.Count) return null;

            // check previous image
            if (imageMIP != null && imageMIP.T == t && imageMipChannel == c)
            {
                return imageMIP;
            }

            // get image comparable to z-stack's frame size
            Image chan = (Image)fov.Channels[c];
            // The previous projection is deleted before it is replaced, so an image returned for
            // another channel or time must not be used afterwards.
            if (imageMIP != null)
            {
                imageMIP.Delete();
                imageMIP = null;
            }
            // The new image has no owning field, the channel's width, height and precision, and
            // one z plane and one time point.
            imageMIP = new Image((Field)null, chan.Width, chan.Height, 1, 1, chan.Precision);

            // Converts the channel's full z-stack at time t, takes the maximum intensity over z
            // into plane 0 of the new image, then copies the result back into imageMIP.
            SVRowWiseImageStack img = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(chan, t);

            SVRowWiseImage imgMIP = FENDEVOManagedInterface.GetSVRowWiseImage(imageMIP, 0, 0);

            // get max intensity projection of all z frames
            SV3DProjection.Projection(img, SV3DProjection.SV3DProjectionFunction.MaximumIntensity, imgMIP);

            // setup a new managed image
            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(imgMIP, imageMIP, 0, t);

            // Cache keys are recorded only after the projection completes.
            imageMipChannel = c;
            imageMIP.T = t;

            return imageMIP;
        }

        internal virtual Size GetSize()
        {
            return GetSize(0);
        }

        /// <summary>
        /// Returns 0x0 with no channels or with c past the end; -1 gives the field extent truncated
        /// to integers. Any other negative index throws inside the try and also yields 0x0.
        /// </summary>
        internal virtual Size GetSize(int c)
        {
            if (fov.Channels.Count == 0 || c >= fov.Channels.Count) return new Size(0, 0);
            try
            {
                if (c == -1) return new Size((int)fov.Extent.Width, (int)fov.Extent.Height);
                else return ((Image)fov.Channels[c]).Size;
            }
            catch (Exception)
            {
                return new Size(0, 0);
            }
        }
    }

    /// <summary>
    /// Renders a Field as three orthogonal views (XY, YZ and XZ).
    /// </summary>
    public class MultiPortVolumeView : ImageView, IMouseListener
    {
        /// <summary>
        /// Gap, in gallery units, between the XY pane and the YZ and XZ panes.
        /// </summary>
        private const int PADDING = 3;

        /// <summary>
        /// Crosshair column and row in the XY pane; the constructor centers them, for example 256
        /// for a width of 512.
        /// </summary>
        private int x;
        private int y;

        /// <summary>
        /// Pane that received the mouse-down; drags update only this pane until mouse-up clears it.
        /// </summary>
        private Viewports curMouseViewport;
        private Pen recticlePen = new Pen(Brushes.BurlyWood);

        public MultiPortVolumeView(Field fov) : base(fov)
        {
            x = fov.Extent.GetWidthCount() / 2;
            y = fov.Extent.GetHeightCount() / 2;
        }

        /// <summary>
        /// Returns true only when every pane that overlaps the clip drew a bitmap; if no pane is in
        /// view, skip stays true.
        /// </summary>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, int c, float scale, OnMissing fallback)
        {
            if (!Visible)
                return false;

            bool skip = true;
            bool skipChannel;

            Image chan = Gallery.GetEffectiveChannel(fov, c, out skipChannel);

            // Draw XY
            RectangleF src = GetBounds(z, t, scale);
            // The XY pane uses the base grid, because GetBounds here also covers the side panes.
            RectangleF fullFOV = new RectangleF(src.Location, fov.BaseGrid);

            RectangleF clipXY = RectangleF.Intersect(clip, fullFOV);
            if (clip.IsEmpty) return false;

            Bitmap bmp = null;
            RectangleF offset = DrawUtil.Add(clipXY, -src.X, -src.Y);
            Rectangle rect = DrawUtil.RoundOut(offset);
            rect.Intersect(new Rectangle(Point.Empty, fov.BaseGrid));
            if (rect.Width != 0 && rect.Height != 0)  // FOV is in a visible region (otherwise ignore)
            {
                try
                {
                    bmp = GetBitmap(fov, chan, z, t, c, scale, rect);
                }
                catch (Exception x0)
                {
                    controller.Log.Debug(x0);
                    return false;
                }

                // The offset passed in makes DrawBitmap start at src.X + rect.X when enlarging,
                // the same whole-pixel alignment ImageView.Draw uses.
                skip &= DrawBitmap(g, bmp, clipXY, fullFOV, new PointF(rect.X - offset.X, rect.Y - offset.Y), scale, fallback);
                if (bmp != null)
                {
                    bmp.Dispose();
                    // The crosshair is drawn only over a pane that rendered, at column x and row
                    // y.
                    DrawReticle(g, DrawUtil.RoundOut(fullFOV), new Point(x, y), scale);
                }
            }

            // Draw YZ
            float xYZ = src.X + fov.Extent.GetWidthCount() + PADDING;
            // YZ sits to the right of XY, one depth count wide. Example: a 512x512 field with 40
            // planes puts YZ at x 515, 40 wide and 512 tall.
            RectangleF fullYZ = new RectangleF(xYZ, src.Y, fov.Extent.GetDepthCount(), fov.Extent.GetHeightCount());
            RectangleF clipYZ = RectangleF.Intersect(clip, fullYZ);
            offset = DrawUtil.Add(clipYZ, -xYZ, -src.Y);
            rect = DrawUtil.RoundOut(offset);
            rect.Intersect(new Rectangle(Point.Empty, new Size(fov.Extent.GetDepthCount(), fov.Extent.GetHeightCount())));
            if (rect.Width != 0 && rect.Height != 0)  // FOV is in a visible region (otherwise ignore)
            {
                try
                {
                    // This pane's horizontal axis is depth, matching the crosshair at (z, y).
                    bmp = GetBitmapExtended(fov, chan, x, y, z, t, Axis.Up, Axis.Down, c, scale, rect);
                }
                catch (Exception x0)
                {
                    controller.Log.Debug(x0);
                    return false;
                }

                skip &= DrawBitmap(g, bmp, clipYZ, fullYZ, new PointF(rect.X - offset.X, rect.Y - offset.Y), scale, fallback);
                if (bmp != null)
                {
                    bmp.Dispose();
                    DrawReticle(g, DrawUtil.RoundOut(fullYZ), new Point(z, y), scale);
                }
            }

            // Draw XZ
            float yXZ = src.Y + fov.Extent.GetHeightCount() + PADDING;
            // XZ sits below XY, as wide as the field and one depth count tall.
            RectangleF fullXZ = new RectangleF(src.X, yXZ, fov.Extent.GetWidthCount(), fov.Extent.GetDepthCount());
            RectangleF clipXZ = RectangleF.Intersect(clip, fullXZ);
            offset = DrawUtil.Add(clipXZ, -src.X, -yXZ);
            rect = DrawUtil.RoundOut(offset);
            rect.Intersect(new Rectangle(Point.Empty, new Size(fov.Extent.GetWidthCount(), fov.Extent.GetDepthCount())));
            if (rect.Width != 0 && rect.Height != 0)  // FOV is in a visible region (otherwise ignore)
            {
                try
                {
                    bmp = GetBitmapExtended(fov, chan, x, y, z, t, Axis.Right, Axis.Up, c, scale, rect);
                }
                catch (Exception x0)
                {
                    controller.Log.Debug(x0);
                    return false;
                }

                skip &= DrawBitmap(g, bmp, clipXZ, fullXZ, new PointF(rect.X - offset.X, rect.Y - offset.Y), scale, fallback);
                if (bmp != null)
                {
                    bmp.Dispose();
                    // Crosshair at column x and row z.
                    DrawReticle(g, DrawUtil.RoundOut(fullXZ), new Point(x, z), scale);
                }
            }

            return skip;
        }

        /// <summary>
        /// Draws a full-height line at center.X and a full-width line at center.Y, scaled and
        /// truncated. Example: left 100, center.X 256 and scale 0.5 put the vertical line at x 178.
        /// </summary>
        private void DrawReticle(Graphics g, Rectangle border, Point center, double scale)
        {
            g.DrawLine(recticlePen, new Point((int)((border.Left + center.X) * scale), (int)(border.Top * scale)), new Point((int)((border.Left + center.X) * scale), (int)(border.Bottom * scale)));
            g.DrawLine(recticlePen, new Point((int)(border.Left * scale), (int)((border.Top + center.Y) * scale)), new Point((int)(border.Right * scale), (int)((border.Top + center.Y) * scale)));
        }

        /// <summary>
        /// Renders a slice through (x, y, z) along the given pair of axes. Because &amp;&amp; binds
        /// tighter than ||, a field with no channels returns null even when chan is null.
        /// </summary>
        protected Bitmap GetBitmapExtended(Field field, Image chan, int x, int y, int z, int t, Axis rightAxis, Axis upAxis, int c, float scale, Rectangle src)
        {
            // empty channel
            if (chan != null && (z < 0 || z >= chan.Depth || t < 0 || t >= chan.Span) || field.Channels.Count == 0) return null;

            Size dest = DrawUtil.Scale(src.Size, scale, Rounding.AnyNonZero);
            if (dest.Width == 0 || dest.Height == 0) return null;

            // no image
            if (chan == null)
            {
                // Show the overlay
                if (c < 0)
                    return ImageVis.ToBitmap(field, z, t, src, dest, Gallery.Model.GetMappings(Index, false), OnMissing.ReturnNull);
                else
                    return null;
            }

            if (chan.IsEmpty || chan.IsEmptyBlock(z, t))
                return null;

            // for applying LUTs
            int zlut;
            bool skipZero;
            byte[] lut = ImageVis.GetLut(chan, z, t, Gallery.Model.GetMapping(Index, c, false), true, out zlut, out skipZero);

            // Here skipZero yields a black bitmap, where ImageView's GetBitmap returns an
            // unrendered one with alpha set.
            if (skipZero)
                return ImageUtil.MakeBitmap(Color.Black, dest.Width, dest.Height);

            // Clamp the source to the image's axis extents.
            int rightAxisExtents = chan.GetAxisExtent(rightAxis);
            int upAxisExtents = chan.GetAxisExtent(upAxis);
            if (rightAxisExtents < src.Width || upAxisExtents < src.Height)
            {
                src.Size = new Size(Math.Min(src.Width, rightAxisExtents), Math.Min(src.Height, upAxisExtents));
                dest = DrawUtil.Scale(src.Size, scale, Rounding.AnyNonZero);

                if (dest.Width == 0 || dest.Height == 0) return null;
            }

            Bitmap bmp = new Bitmap(dest.Width, dest.Height, PixelFormat.Format32bppPArgb);

            bool isDone = false;
            if (scale > 1)
            {
                isDone = ImageVis.RenderResampledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bmp);
            }
            else if (scale < 1)
            {
                isDone = ImageVis.RenderDownsampledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bmp);
            }
            else
            {
                isDone = ImageVis.RenderUnscaledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bmp);
            }

            if (!isDone)
            {
                bmp.Dispose();
                return null;
            }
            return bmp;
        }

        /// <summary>
        /// GetSize() includes the side panes, so the bounds enclose all three panes. Example:
        /// 512x512 with 40 planes gives 555x555.
        /// </summary>
        public override RectangleF GetBounds(int z, int t, float scale)
        {
            if (!Visible)
                return DrawUtil.NaRectF;
            return new RectangleF(Location, GetSize());
        }

        #region IMouseListener Members
        /// <summary>
        /// The point is made field-local and tested against XY, XZ, then YZ. A hit consumes the
        /// event and starts a drag; a miss releases it.
        /// </summary>
        public void OnMouseDown(PointerEventArgs e, ref bool cancel)
        {
            PointF p = PointToClient(e.WorldLoc);
            PointF? coords = null;

            cancel = true;

            if (HitTestXY(p, out coords))
                curMouseViewport = Viewports.XY;
            else if (HitTestXZ(p, out coords))
                curMouseViewport = Viewports.XZ;
            else if (HitTestYZ(p, out coords))
                curMouseViewport = Viewports.YZ;
            else
            {
                curMouseViewport = Viewports.None;
                cancel = false;
            }

            if (coords != null)
                UpdateCurMouseViewport(coords.Value);
        }

        /// <summary>
        /// Changes are batched between BeginUpdate and EndUpdate. XY sets x and y, XZ sets x and
        /// the gallery Z from its vertical axis, and YZ sets y and Z from its horizontal axis, all
        /// rounded.
        /// </summary>
        private void UpdateCurMouseViewport(PointF point)
        {
            Gallery.BeginUpdate();
            switch (curMouseViewport)
            {
                case Viewports.XY:
                    {
                        this.x = DrawUtil.Round(point.X);
                        this.y = DrawUtil.Round(point.Y);
                        Gallery.RefreshPixels();
                        break;
                    }
                case Viewports.XZ:
                    {
                        this.x = DrawUtil.Round(point.X);
                        Gallery.Z = DrawUtil.Round(point.Y);
                        Gallery.RefreshPixels();
                        break;
                    }
                case Viewports.YZ:
                    {
                        this.y = DrawUtil.Round(point.Y);
                        Gallery.Z = DrawUtil.Round(point.X);
                        Gallery.RefreshPixels();
                        break;
                    }
                default:
                    break;
            }
            Gallery.EndUpdate();
        }

        /// <summary>
        /// Ends the drag; cancel is left unchanged.
        /// </summary>
        public void OnMouseUp(PointerEventArgs e, ref bool cancel)
        {
            curMouseViewport = Viewports.None;
        }

        /// <summary>
        /// While dragging, only the pane from mouse-down is hit-tested, so leaving it stops updates
        /// instead of switching panes; the event stays consumed until mouse-up.
        /// </summary>
        public void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset, ref bool cancel)
        {
            PointF p = PointToClient(e.WorldLoc);
            PointF? coords = null;

            cancel = true;

            if (curMouseViewport != Viewports.None)
            {
                switch (curMouseViewport)
                {
                    case Viewports.XY:
                        HitTestXY(p, out coords);
                        break;
                    case Viewports.XZ:
                        HitTestXZ(p, out coords);
                        break;
                    case Viewports.YZ:
                        HitTestYZ(p, out coords);
                        break;
                }

                if (coords != null)
                    UpdateCurMouseViewport(coords.Value);
            }
            else
            {
                cancel = false;
            }
        }

        /// <summary>
        /// Subtracts the field's gallery location only; no scale is applied.
        /// </summary>
        protected PointF PointToClient(PointF p)
        {
            PointF result = p;
            result.X -= this.Location.X;
            result.Y -= this.Location.Y;
            return result;
        }

        #endregion

        #region Hit-testing

        public Rectangle GetXYBounds()
        {
            return new Rectangle(Point.Empty, fov.BaseGrid);
        }

        public Rectangle GetYZBounds()
        {
            int x, y;
            GetYZOffset(out x, out y);
            return new Rectangle(x, y, fov.Extent.GetDepthCount(), fov.Extent.GetHeightCount());
        }

        public Rectangle GetXZBounds()
        {
            int x, y;
            GetXZOffset(out x, out y);
            return new Rectangle(x, y, fov.Extent.GetWidthCount(), fov.Extent.GetDepthCount());
        }

        /// <summary>
        /// XZ is placed below XY at the field height plus PADDING.
        /// </summary>
        protected void GetXZOffset(out int x, out int y)
        {
            x = 0;
            y = fov.Extent.GetHeightCount() + PADDING;
        }

        /// <summary>
        /// YZ is placed right of XY at the field width plus PADDING.
        /// </summary>
        protected void GetYZOffset(out int x, out int y)
        {
            x = fov.Extent.GetWidthCount() + PADDING;
            y = 0;
        }

        /// <summary>
        /// Ranges are half-open, and the coordinates returned are local to the pane.
        /// </summary>
        public bool HitTestXY(PointF p, out PointF? coords)
        {
            if (p.X < 0 || p.X >= fov.Extent.GetWidthCount() || p.Y < 0 || p.Y >= fov.Extent.GetHeightCount())
            {
                coords = null;
                return false;
            }
            coords = p;
            return true;
        }

        /// <summary>
        /// Example: a 512x512 field with 40 planes puts XZ at y 515, so point (100,520) gives
        /// coords (100,5), which sets x to 100 and Z to 5.
        /// </summary>
        public bool HitTestXZ(PointF p, out PointF? coords)
        {
            int x, y;
            GetXZOffset(out x, out y);

            // make translated point
            PointF v = new PointF(p.X - x, p.Y - y);

            if (v.X < 0 || v.X >= fov.Extent.GetWidthCount() || v.Y < 0 || v.Y >= fov.Extent.GetDepthCount())
            {
                coords = null;
                return false;
            }
            coords = v;
            return true;
        }

        /// <summary>
        /// Example: on the same field, point (520,100) misses XY and XZ and gives YZ coords
        /// (5,100), which sets Z to 5 and y to 100.
        /// </summary>
        public bool HitTestYZ(PointF p, out PointF? coords)
        {
            int x, y;
            GetYZOffset(out x, out y);

            // make translated point
            PointF v = new PointF(p.X - x, p.Y - y);

            if (v.X < 0 || v.X >= fov.Extent.GetDepthCount() || v.Y < 0 || v.Y >= fov.Extent.GetHeightCount())
            {
                coords = null;
                return false;
            }
            coords = v;
            return true;
        }

        /// <summary>
        /// Returns false after applying the fallback for a missing bitmap and true once drawn. The
        /// caller keeps ownership of bmp and disposes it.
        /// </summary>
        protected bool DrawBitmap(Graphics g, Bitmap bmp, RectangleF clip, RectangleF bounds, PointF offset, float scale, OnMissing fallback)
        {
            if (bmp == null)
            {
                switch (fallback)
                {
                    case OnMissing.ReturnBlank:
                        g.FillRectangle(Brushes.Black, DrawUtil.Scale(clip, scale));
                        break;
                    case OnMissing.DrawSpecial:
                        ImageVis.DrawNoImage(g, DrawUtil.Scale(clip, scale), DrawUtil.Scale(bounds, scale), Font, false);
                        break;
                    case OnMissing.Throw:
                        throw new DravoNiaException(string.Format("{0} is missing data.", string.IsNullOrEmpty(fov.Name) ? "FOV" : fov.Name), true);
                }
                return false;
            }

            if (scale > 1)
            {
                g.DrawImageUnscaled(bmp, (int)Math.Round((clip.X + offset.X) * scale), (int)Math.Round((clip.Y + offset.Y) * scale));
            }
            else
            {
                g.DrawImageUnscaled(bmp, (int)Math.Round(clip.X * scale), (int)Math.Round(clip.Y * scale));
            }
            return true;
        }
        #endregion

        /// <summary>
        /// For a valid channel the size grows by the depth plus PADDING in both directions to hold
        /// the side panes. Other indexes defer to the base, so -1 gives the field extent only.
        /// </summary>
        internal override Size GetSize(int c)
        {
            if (fov.Channels.Count == 0 || c < 0 || c >= fov.Channels.Count) return base.GetSize(c);
            var chan = (Image)fov.Channels[c];

            Size size = chan.Size;
            size.Width += chan.Extent.GetDepthCount() + PADDING;
            size.Height += chan.Extent.GetDepthCount() + PADDING;

            return size;
        }
    }
}
