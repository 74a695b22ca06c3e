/*
 * Draws a field's masks onto a Graphics surface as colored, translucent overlays. The override of
 * Draw uses the parent's current channel to pick one channel/mask pair from the model's overrides.
 * It then hands off to the list-based Draw, which resolves each pair to a mask index, chooses
 * drawing settings, builds a color lookup table and blits a bitmap clipped to the requested
 * region. In MIP view mode, a max projection of the mask over z is computed and cached for one
 * channel, mask and timepoint, and Cleanup deletes it. Overlay setting changes on any mask are
 * pushed back into the model's color and opacity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;
using FENDEVO;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class MaskView : AFieldView
    {
        /// <summary>
        /// May be null; the accessors below then report no overrides, no layers and layers off.
        /// </summary>
        private MaskDisplayModel model;

        /// <summary>
        /// Indexed by FOV mask index; a null entry means the mask has no per-mask settings and
        /// falls back to the shared settings in Draw.
        /// </summary>
        private List<OverlayImageDrawingSettings> settings = null;

        // contains mip for the latest request
        private Image maskMIP = null;
        /// <summary>
        /// Channel of the cached MIP; compared together with maskMIPMask and the MIP's T before the
        /// cache is reused.
        /// </summary>
        private int maskMIPChannel = -2;
        // Mask index of the cached MIP.
        private int maskMIPMask = -2;

        public List<OverlayImageDrawingSettings> Settings
        {
            get
            {
                // Reached only after the setter stored null: the new list holds fov.Masks.Count
                // null entries, so every mask uses the shared settings.
                if (settings == null)
                { settings = new List<OverlayImageDrawingSettings>(new OverlayImageDrawingSettings[fov.Masks.Count]); }
                return settings;
            }
            set
            {
                // Null is accepted and is replaced by the lazily built list on the next get.
                if (value != null && value.Count != fov.Masks.Count)
                {
                    throw new ArgumentException(String.Format("Settings list count {0} does not match FOV mask count {1}.",
                        value.Count, fov.Masks.Count));
                }

                settings = value;
            }
        }

        public List<ChannelMaskPair> Overrides
        {
            // A fresh empty list is returned without a model, so changes to it are not kept
            // anywhere.
            get { return (model == null) ? new List<ChannelMaskPair>() : model.Overrides; }
        }

        public List<ChannelMaskPair> Layers
        {
			get { return (model == null) ? new List<ChannelMaskPair>() : model.Layers; }
        }

        public bool LayersOn
        {
            get { return model != null && model.LayersOn; }
        }

        public MaskDisplayModel Model
        {
            get { return model; }
        }

        public MaskView(Field fov, MaskDisplayModel model)
            : base(fov)
        {
            this.model = model;
            // Seeded with each mask's own DisplaySettings, which may be null.
            settings = new List<OverlayImageDrawingSettings>();
            foreach (Image mask in fov.Masks)
            {
                settings.Add(mask.DisplaySettings);
                // Removing before adding keeps this view registered at most once per settings
                // object, for example when two masks return the same one.
                ImageVis.GetChannelMaskOverlaySettings(mask).SettingsChanged -= OverlaySettingsChanged;
                ImageVis.GetChannelMaskOverlaySettings(mask).SettingsChanged += OverlaySettingsChanged;
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Delete may throw if the MIP was already deleted elsewhere; that exception is
            // swallowed.
            try { if (maskMIP != null) { maskMIP.Delete(); maskMIP = null;} } catch { /* ignore if deleted */ }
        }

        public void OverlaySettingsChanged(OverlayImageDrawingSettings overlaySettings)
        {
            if (model == null) { return; }
            model.CustomColor = overlaySettings.Color;
            if (overlaySettings.Opacity != model.Opacity)
            {
                model.Opacity = overlaySettings.Opacity;
            }

        }

        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
		{
			ChannelMaskPair channelMask = null;
			if (model != null)
			{
				// A negative channel selects the last override. With three overrides: c = -1 gives
				// overrides[2], c = 1 gives overrides[1], and c = 2 fails the check below, so no
				// pair is chosen.
				int c = model.Parent.C;
				List<ChannelMaskPair> overrides = Overrides;
				if (c < 0 && overrides.Count > 0)
				{ channelMask = overrides[overrides.Count - 1]; }
				else if (c < overrides.Count - 1)
				{ channelMask = overrides[c]; }
			}
			// The model's layer list is drawn only when layers are on; otherwise the single pair
			// chosen above is drawn.
			return Draw(g, clip, z, t, scale, (LayersOn ? Layers : null), channelMask);
		}

		public bool Draw(Graphics g, RectangleF clip, int z, int t, float scale, IList<ChannelMaskPair> layers,
            ChannelMaskPair channelMask)
        {
            // Returns false when there is nothing to draw.
            if (!Visible || (CollUtil.IsNullOrEmpty(layers) && channelMask == null)) { return false; }

            PointF loc = Location;

            // An empty but non-null layer list is kept, so nothing is drawn and the method still
            // returns true.
            if (layers  == null)  { layers = new ChannelMaskPair[] { channelMask }; }

            OverlayImageDrawingSettings sharedSettings = null;

            HashSet<ChannelMaskPair> drawn = new HashSet<ChannelMaskPair>();
            for (int i = 0; i < layers.Count; i++)
            {
				// Pairs that compare equal are drawn once.
				if (!drawn.Add(layers[i])) { continue; }

                // -1 means the FOV holds no mask for this channel and mask.
                int index = ImagingUtility.GetFovMaskIndex(fov, layers[i].Channel, layers[i].Mask);

                if (index == -1)
                {
                    continue;
                }

                Image mask = null;
                
                // if we're in MIP mode, calculate visible mip for any C we haven't yet encountered
                if (model.Parent.ViewMode == ViewMode.MIP)
                {
                    mask = GetMaskMIP(layers[i].Channel, layers[i].Mask, t);
                    // The projection has a single plane, so z is reset to 0.
                    z = 0;
                }
                else
                {
                    mask = (Image)fov.Masks[index];
                }


                // Empty masks, masks with an empty block at this z and t, and masks whose size
                // differs from the active size are skipped.
                if (mask == null || mask.IsEmpty || mask.IsEmptyBlock(z, t) || mask.Size != GetActiveSize(fov))
                {
                    continue;
                }

                // The requested clip is limited to the mask's extent placed at this view's
                // Location.
                RectangleF drawClip = RectangleF.Intersect(clip, new RectangleF(loc, mask.Extent.Size));
                if (drawClip.IsEmpty) { continue; }

                // portion in physical
                RectangleF maskClip = DrawUtil.Add(drawClip, -loc.X, -loc.Y);
                // Moves the clip into mask-local coordinates and rounds it outward to whole
                // pixels. For example, x from 10.3 to 20.6 with Location.X of 0 gives a roi from
                // 10 to 21, which is then limited to the base grid.
                Rectangle roi = DrawUtil.RoundOut(maskClip);
                roi.Intersect(new Rectangle(Point.Empty, fov.BaseGrid));
                Size bitmapSize = DrawUtil.Scale(roi.Size, scale, Rounding.RoundIn);
                // A zero-sized scaled bitmap ends the whole call with false, so any remaining
                // layers are not drawn.
                if (bitmapSize.Width == 0 || bitmapSize.Height == 0) { return false; }

                OverlayImageDrawingSettings settings;
                // Per-mask settings come first. Other masks share one default instance, created
                // once per call. The mask's own DisplaySettings, checked below, override both.
                if (this.settings != null && index < this.settings.Count && this.settings[index] != null)       // if user has overridden this mask, use it
                {
                    settings = this.settings[index];
                }
                else if (sharedSettings != null)    // everything else uses the same settings
                {
                    settings = sharedSettings;
                }
                else                                // first time through the loop create and set the shared settings
                {
                    settings = sharedSettings = new OverlayImageDrawingSettings();
                } 
                

                if (mask.DisplaySettings != null)   // user locked settings for this mask
                {
                    settings = mask.DisplaySettings;
                }

                // Maps opacity to an alpha byte. For example, 0.5 gives Math.Round(127.5), which
                // is 128. Values outside 0 to 1 are clamped to 0 or 255.
                byte transparency = (byte)MathUtil.Clamp((int)Math.Round(255 * settings.Opacity),0,255);

                int[] lut = null;
                // The tag is read from the FOV mask even in MIP mode; only the string "True"
                // selects the contrast lookup table instead of a single color.
                if (((Image)fov.Masks[index]).Tags["ColorByLUT"]!= null && ((Image)fov.Masks[index]).Tags["ColorByLUT"].ToString() == bool.TrueString)
                {
                    // 255 is passed for 8-bit masks and -1 for any other precision.
                    lut = ImageUtil.GetContrast1Lut(transparency, (mask.Precision == 8 ? 255 : -1), true);
                }
                else
                {
                    lut = ImageUtil.GetColorLut(Color.FromArgb(transparency, settings.Color), (mask.Precision == 8 ? 255 : -1), true);
                }
                using (Bitmap bitmap = GetBitmap(mask, z, t, roi, bitmapSize, lut, OnMissing.ReturnNull))
                {
                    // A missing slice ends the call with false.
                    if (bitmap == null) { return false; }
                    // When magnifying, the bitmap is placed at the whole-pixel roi origin so the
                    // rounded-out edges line up; otherwise it is placed at the clip origin.
                    if (scale > 1)
                    {
                        g.DrawImageUnscaled(bitmap, (int)Math.Round((loc.X + roi.X) * scale), (int)Math.Round((loc.Y + roi.Y) * scale));
                    }
                    else
                    {
                        g.DrawImageUnscaled(bitmap, (int)Math.Round(drawClip.X * scale), (int)Math.Round(drawClip.Y * scale));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Renders a slice of the mask into a bitmap using the given color lookup table.
        /// </summary>
        /// <param name="mask"> The mask image.</param>
        /// <param name="z"> The z slice in the mask image to be displayed.</param>
        /// <param name="t"> The timepoint in the mask image to be displayed.</param>
        /// <param name='roi'>Source rectangle for slice.</param>
        /// <param name='dst'>Dimensions of output bitmap.</param>
        /// <param name="argbLut">An array of ARGB color values used to display the mask.</param>
        /// <returns>Bitmap colored with <paramref name="argbLut"/>, or null if the slice is missing.</returns>
        protected virtual Bitmap GetBitmap(Image mask, int z, int t, Rectangle roi, Size dst, int[] argbLut, OnMissing fallback)
        {
            return ImageVis.ToBitmap(mask, z, t, roi, dst, argbLut, OnMissing.ReturnNull);
        }

        /// <summary>
        /// Draw skips masks whose size differs from this size.
        /// </summary>
        protected virtual Size GetActiveSize(Field fov)
        {
            return Gallery.GetActiveSize(fov);
        }

        private Image GetMaskMIP(int c, int m, int t)
        {
            // Draw treats the null result as nothing to draw.
            if (fov.Masks.Count < 1) { return null; }   // no masks
            // check to see if we have previously calculated it
            if (maskMIP != null && maskMIP.T == t && maskMIPChannel == c && maskMIPMask == m)
            {
                return maskMIP;
            }

            int index = ImagingUtility.GetFovMaskIndex(fov, c, m);

            Image fovMask = (Image)fov.Masks[index];
            // Only one MIP is held at a time, so drawing several layers in MIP mode rebuilds it
            // for each pair on every call.
            if (maskMIP != null) { maskMIP.Delete(); maskMIP = null; }
            // Has the same width, height and precision as the source mask.
            maskMIP = new Image(null, fovMask.Width, fovMask.Height, 1 , 1, fovMask.Precision);
            // Takes timepoint t of the source and max-projects it over z into maskMIP.
            SVRowWiseImageStack source = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(fovMask, t);
            SVRowWiseImage mip = FENDEVOManagedInterface.GetSVRowWiseImage(maskMIP, 0, 0);
            SV3DProjection.Projection(source, SV3DProjection.SV3DProjectionFunction.Max, mip);
            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(mip, maskMIP, 0, t);
            maskMIPChannel = c;
            maskMIPMask = m;
            // Recording T lets the cache check above match on the next request.
            maskMIP.T = t;
            return maskMIP;
        }
    }
}
