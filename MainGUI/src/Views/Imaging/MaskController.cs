/*
 * Keeps per-field mask views and the gallery's list of overlaid channel/mask pairs in step with a
 * shared mask display model. It also reads and writes per-mask settings (name, opacity, color,
 * color-by-label tag) and per-channel settings (name, color, RGB inclusion). Most setters come in
 * pairs: the RecognitionFrame overload loops over the selected fields, calling the per-field
 * overload with forceUpdate false, then refreshes once. The gallery field is set only by the
 * constructors that take a FieldGallery or by AddControl, and many methods dereference it, so it
 * must be assigned before they run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Keeps the mask views and the FieldGallery's mask layers in sync with the mask display model.
    /// </summary>
    public class MaskController : Controller<MaskView>
    {
        /// <summary>
        /// Gallery whose fields, mask settings and layer list are read and written here; it stays
        /// null unless a FieldGallery is handed in, and Init then skips building views.
        /// </summary>
        FieldGallery fg;

        #region Properties

        /// <summary>
        /// Mask state taken from the DisplayModel given to a constructor; Overrides, Layers and
        /// LayersOn pass straight through to it, and each MaskView built in Init gets this same
        /// instance.
        /// </summary>
        MaskDisplayModel model;

        public List<ChannelMaskPair> Overrides
        {
            get { return model.Overrides; }
            set { model.Overrides = value; }
        }

        public List<ChannelMaskPair> Layers
        {
            get { return model.Layers; }
            set { model.Layers = value; }
        }

        public bool LayersOn
        {
            get { return model.LayersOn; }
            set { model.LayersOn = value; }
        }

        /// <summary>
        /// Read from the gallery on every access, so it needs fg to be set.
        /// </summary>
        internal int ActiveChannel
        {
            get { return fg.ActiveChannel; }
        }

        #endregion

        #region Constructors

        public MaskController(DisplayModel model)
            : base("Masks")
        {
            this.model = model.MaskModel;
        }
        
        public MaskController(DisplayModel model, string name)
            : base(name)
        {
            this.model = model.MaskModel;
        }

        public MaskController(DisplayModel model, FieldGallery control)
            : base("Masks", control)
        {
            this.fg = control;
            this.model = model.MaskModel;
        }

        public MaskController(DisplayModel model, string name, FieldGallery control)
            : base(name, control)
        {
            this.fg = control;
            this.model = model.MaskModel;
        }

        #endregion

        /// <summary>
        /// Rebuilds from scratch: clears existing views, adds one MaskView per gallery field, and
        /// collects each distinct channel/mask pair whose overlay is showing on any field. Example:
        /// field A shows (0,1), field B shows (0,1) and (1,0), giving layers [(0,1),(1,0)] with
        /// layers switched on. If nothing shows, MaskLayersOn is left as it was but MaskLayers
        /// becomes empty. Refresh runs whether or not a gallery is attached.
        /// </summary>
        public void Init()
        {
            Clear();
            if (fg != null)
            {
                List<ChannelMaskPair> layers = new List<ChannelMaskPair>();
                foreach (Field fov in fg.Items)
                {
                    Add(new MaskView(fov, model));
                    for (int c = 0; c < fov.Channels.Count; ++c)
                    {
                        for (int m = 0; m < fov.GetMasks(c).Length; ++m)
                        {
                            // The Exists check keeps a pair seen on several fields from being
                            // listed twice, since every field is scanned with the same pair
                            // indices.
                            if (fov.GetMask(c, m).DisplaySettings.IsOverlayShowing && !layers.Exists(cm => cm.Channel == c && cm.Mask == m))
                                layers.Add(new ChannelMaskPair(c, m));
                        }
                    }
                }

                if (layers.Count > 0)
                    fg.MaskLayersOn = true;

                fg.MaskLayers = layers;
            }
            Refresh();
        }

        /// <summary>
        /// Sets the control of this controller.
        /// </summary>
        /// <param name="control">The control to be assigned to this controller.</param>
        public override bool AddControl(Control control)
        {
            // The as cast leaves fg null when the control is not a FieldGallery, while the base
            // class still receives the control.
            fg = control as FieldGallery;
            return base.AddControl(control);
        }

        /// <summary>
        /// Calls the model's ClearMasks.
        /// </summary>
        public void ClearMasks()
        {
            model.ClearMasks();
        }

        /// <summary>
        /// Does normal drawing steps.
        /// </summary>
        /// <param name="index">Index of this controller.</param>
        /// <param name="g">Graphics object that defines a drawing surface.</param>
        /// <param name="clip">Area of the field to work with.</param>
        /// <param name="z">Z location of the mask.</param>
        /// <param name="t">T location of the mask.</param>
        /// <param name="scale">The scale of the mask and passed along to be used on images.</param>
        /// <param name="layers">Which mask indexes on each channel to colorize.</param>
        /// <param name="channelMask">The <see cref="ChannelMaskPair"/> to render in grayscale.</param>
        /// <returns>If the overlay images have been drawn to the buffer.</returns>
        public bool Draw(int index, Graphics g, RectangleF clip, int z, int t, float scale,
            IList<ChannelMaskPair> layers, ChannelMaskPair channelMask)
        {
            // When drawing is disabled nothing is drawn and false is returned, telling the caller
            // no overlays reached the buffer.
            if (!EnableDraw)
                return false;

            return drawings[index].Draw(g, clip, z, t, scale, layers, channelMask);
        }

        #region Settings

        public string GetMaskName(Field fov, int chanIndex, int maskIndex)
        {
            Image img = null;
            // An empty string stands for a mask that does not exist at those indices.
            if ((img = ImagingUtility.GetMask(fov, chanIndex, maskIndex)) != null)
                return img.Name;
            return "";
        }

        public string GetMaskBitness(Field fov, int chanIndex, int maskIndex)
        {
            Image img = null;
            // Precision followed by "b", so a precision of 16 gives "16b"; empty when there is no
            // mask.
            if ((img = ImagingUtility.GetMask(fov, chanIndex, maskIndex)) != null)
                return img.Precision.ToString() + "b";
            return "";
        }

        public bool GetMaskIsColorByLabel(Field fov, int chanIndex, int maskIndex)
        {
            // Color-by-label counts as on whenever the ColorByLUT tag is present, whatever its
            // value; ToggleColorByLabel sets it to the true string and sets it to null to turn it
            // off.
            object obj = ImagingUtility.GetChannelMaskTagObject(fov, chanIndex, maskIndex, "ColorByLUT");
            return !(obj == null);
        }

        public bool GetIsPrimaryMask(Field fov, int chanIndex, int maskIndex)
        {
            if (fov == null)
                return false;
            // A field without a Primary Mask tag has no primary mask; otherwise the tag is cast to
            // a Guid and compared with the mask image's ID.
            if (!fov.Tags.Contains("Primary Mask"))
                return false;
            Image img = ImagingUtility.GetMask(fov, chanIndex, maskIndex);
            if(img != null && img.ID == (Guid)fov.Tags["Primary Mask"])
                return true;
            return false;
        }

        public int GetMaskTransparency(Field fov, int chanIndex, int maskIndex)
        {
            OverlayImageDrawingSettings maskSettings = fg.GetMaskSettings(fov, chanIndex, maskIndex);
            if (maskSettings != null)
                return 100 - (int)Math.Round(maskSettings.Opacity * 100);
            return 0;
        }

        public Color GetMaskColor(Field fov, int chanIndex, int maskIndex)
        {
            OverlayImageDrawingSettings maskSettings = fg.GetMaskSettings(fov, chanIndex, maskIndex);
            if (maskSettings != null)
                return maskSettings.Color;
            return Color.Empty;
        }

        public bool GetMaskOn(Field fov, FieldGallery gallery, int chanIndex, int maskIndex)
        {
            // Checks the passed gallery's own controller and layer list rather than this
            // instance's; a mask counts as on only when its pair is listed and the gallery's layer
            // switch is on.
            bool isIn = !(gallery.MaskController.GetChannelMaskPairIndex(chanIndex, maskIndex, gallery.MaskLayers) == -1);
            return isIn && gallery.MaskLayersOn;
        }

        public ChannelMaskPair GetMaskPrimaryActiveLayer()
        {
            // Returns channel 0, mask 0 whatever the current state.
            return new ChannelMaskPair(0, 0);
        }

        public void SetMaskName(RecognitionFrame rf, int chanIndex, int maskIndex, string name)
        {
            // Renames the mask at the same indices in each selected field, passing false so the
            // tab strip updates once, after the loop.
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetMaskName(fov, rf.Viewer, chanIndex, maskIndex, name, false);
            }
            rf.Viewer.UpdateMaskTabStrip();
        }

        public void SetMaskName(Field fov, FieldViewer viewer, int chanIndex, int maskIndex, string name, bool forceUpdate = true)
        {
            Image img = null;
            if ((img = ImagingUtility.GetMask(fov, chanIndex, maskIndex)) != null)
            {
                // Only an existing mask is renamed; when there is none the viewer is not updated
                // either.
                img.Name = name;
                if (forceUpdate)
                    viewer.UpdateMaskTabStrip();
            }
        }

        public void SetMaskTransparency(RecognitionFrame rf, int chanIndex, int maskIndex, int opacity)
        {
            // The per-field calls pass false, so this single Begin/EndUpdate pair on the gallery
            // brackets every change.
            rf.Gallery.BeginUpdate();
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetMaskTransparency(fov, chanIndex, maskIndex, opacity, false);
            }
            rf.Gallery.EndUpdate();
        }

        public void SetMaskTransparency(Field fov, int chanIndex, int maskIndex, int opacity, bool forceUpdate = true)
        {
            OverlayImageDrawingSettings maskSettings = fg.GetMaskSettings(fov, chanIndex, maskIndex);
            if (maskSettings != null)
            {
                if (forceUpdate)
                    fg.BeginUpdate();
                // The argument is a transparency percent: 30 gives (100 - 30) / 100 = 0.7, the
                // inverse of GetMaskTransparency. The subtraction is integer, the division float.
                maskSettings.Opacity = (100 - opacity) / 100.0f;
                if (forceUpdate)
                    fg.EndUpdate();
            }
        }

        public void SetMaskColor(RecognitionFrame rf, int chanIndex, int maskIndex, System.Windows.Media.Color mediaColor)
        {
            // Uses the viewer's update bracket around the loop, then UpdateTabs once at the end.
            rf.Viewer.BeginUpdate();
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetMaskColor(fov, rf.Viewer, chanIndex, maskIndex, mediaColor, false);
            }
            rf.Viewer.EndUpdate();
            rf.Viewer.UpdateTabs();
        }

        public void SetMaskColor(Field fov, FieldViewer viewer, int chanIndex, int maskIndex, System.Windows.Media.Color mediaColor, bool forceUpdate = true)
        {
            // Converts the WPF color to a System.Drawing color channel by channel, keeping alpha.
            Color color = Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
            OverlayImageDrawingSettings maskSettings = fg.GetMaskSettings(fov, chanIndex, maskIndex);
            if (maskSettings != null)
            {
                // Choosing an explicit color removes the ColorByLUT tag, which turns
                // color-by-label off for this mask.
                ImagingUtility.SetChannelMaskTagObject(fov, chanIndex, maskIndex, "ColorByLUT", null, false);

                if (forceUpdate)
                    fg.BeginUpdate();
                maskSettings.Color = color;
                if (forceUpdate)
                    fg.EndUpdate();
            }
            // With forceUpdate, UpdateTabs runs even when no settings were found.
            if (forceUpdate)
                viewer.UpdateTabs();
        }

        public void SetMaskOn(Field fov, int chanIndex, int maskIndex, bool on)
        {
            // While layers are switched off the old list is emptied first, so turning a mask on
            // starts from just that pair instead of bringing earlier pairs back.
            if (!fg.MaskLayersOn)
                fg.MaskLayers.Clear();

            // Edits a copy and assigns it back at the end, so the gallery's setter receives a new
            // list rather than seeing an in-place change.
            List<ChannelMaskPair> overlays = new List<ChannelMaskPair>(fg.MaskLayers);

            // When the mask does not exist, the list is assigned back unchanged.
            if (ImagingUtility.GetMask(fov, chanIndex, maskIndex) != null)
            {
                if (on)
                {
                    fg.MaskLayersOn = true;

                    //Adds the mask pair if it's not already there.
                    if (GetChannelMaskPairIndex(chanIndex, maskIndex, overlays) == -1)
                        overlays.Add(new ChannelMaskPair(chanIndex, maskIndex));
                }
                else
                {
                    int index = GetChannelMaskPairIndex(chanIndex, maskIndex, overlays);
                    if (index != -1)
                        overlays.RemoveAt(index);

                    // Removing the last pair also switches layers off, after which GetMaskOn
                    // reports false for every mask.
                    if (overlays.Count == 0)
                        fg.MaskLayersOn = false;
                }
            }

            fg.MaskLayers = overlays;
        }
        /// <summary>
        /// Applies color-by-label to the mask in each selected field, then refreshes the gallery
        /// once.
        /// </summary>
        public void SetMaskColorByLabel(RecognitionFrame rf, int chanIndex, int maskIndex, bool value)
        {
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetMaskColorByLabel(fov, chanIndex, maskIndex, value, false);
            }
            fg.Refresh();
        }

        public void SetMaskColorByLabel(Field fov, int chanIndex, int maskIndex, bool value, bool forceUpdate = true)
        {
            if (ImagingUtility.GetMask(fov, chanIndex, maskIndex) != null)
            {
                // The color returned by the toggle is not used here; the overlay settings have
                // already been updated.
                ToggleColorByLabel(value, fov, chanIndex, maskIndex);
                if (forceUpdate)
                    fg.Refresh();
            }
        }

        public bool GetChannelIncludeInRGB(Field fov, int chanIndex)
        {
            // Channel-level settings are tags stored under mask index -1. Only a tag equal to
            // bool.TrueString counts as included; a missing tag or any other value reads as not
            // included.
            object obj = ImagingUtility.GetChannelMaskTagObject(fov, chanIndex, -1, "SelectedCombinedChannel");
            if (obj == null)
                return false;
            return (obj as string == bool.TrueString);
        }

        public bool OneChannelIncludedInRGB(Field fov)
        {
            int numChannel = 0;
            for(int i = 0; i < fov.Channels.Count; i++)
            {
                if(GetChannelIncludeInRGB(fov, i))
                    numChannel++;
            }
            // True for zero or one included channels, so a field with no included channel also
            // returns true.
            return numChannel <= 1;
        }

        public bool GetChannelSelected(FieldGallery gallery, int chanIndex)
        {
            return chanIndex == gallery.ActiveChannel;
        }

        public void SetChannelName(Field fov, FieldViewer viewer, int chanIndex, string name, bool forceUpdate = true)
        {
            // Returns without change when the index is past the channel count or the channel
            // lookup returns null; -1 is rejected separately below.
            if (chanIndex > fov.Channels.Count  || ImagingUtility.GetChannel(fov, chanIndex) == null)
                return;
            if (chanIndex == -1)
                return;

            (fov.Channels[chanIndex] as Image).Name = name;

            if (forceUpdate)
            {
                viewer.UpdateChannelTabStrip();
                // LUT chart titles are updated only when the viewer sits inside a
                // RecognitionFrame.
                RecognitionFrame rf = viewer.FindForm() as RecognitionFrame;
                if (rf != null)
                    rf.UpdateLUTChartTitles();
            }
        }

        public void SetChannelName(RecognitionFrame rf, int chanIndex, string name)
        {
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetChannelName(fov, rf.Viewer, chanIndex, name, false);
            }

            // After renaming across the selected fields, the strip and chart titles refresh once
            // here instead of per field.
            rf.Viewer.UpdateChannelTabStrip();
            rf.UpdateLUTChartTitles();
        }

        public void SetChannelColor(RecognitionFrame rf, int chanIndex, System.Windows.Media.Color mediaColor)
        {
            rf.Viewer.BeginUpdate();
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetChannelColor(fov, rf.Viewer, chanIndex, mediaColor, false);
            }
            // RefreshPixels runs inside the viewer's update bracket, before EndUpdate.
            rf.Viewer.RefreshPixels();
            rf.Viewer.EndUpdate();
        }

        public void SetChannelColor(Field fov, FieldViewer viewer, int chanIndex, System.Windows.Media.Color mediaColor, bool forceUpdate = true)
        {
            if (ImagingUtility.GetChannel(fov, chanIndex) == null)
                return;
            Color color = Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
            // A channel's color lives in the overlay settings at mask index -1, the same slot the
            // channel tags use.
            OverlayImageDrawingSettings maskSettings = ImageVis.GetChannelMaskOverlaySettings(fov, chanIndex, -1);
            if (maskSettings != null)
            {
                if (forceUpdate)
                    fg.BeginUpdate();
                maskSettings.Color = color;
                if (forceUpdate)
                {
                    fg.RefreshPixels();
                    fg.EndUpdate();
                }
            }
            // The volume renderer's mapping is updated whenever one exists, even with forceUpdate
            // false, so the frame overload updates it once per selected field.
            if (viewer.VolumeRenderer != null)
                viewer.VolumeRenderer.UpdateIntensityMapping();
        }

        public void SetChannelIncludeInRGB(RecognitionFrame rf, int chanIndex, bool includeInRGB)
        {
            foreach (Field fov in rf.Viewer.SelectedFovs)
            {
                SetChannelIncludeInRGB(fov, chanIndex, includeInRGB, false);
            }
            fg.RefreshPixels();
        }

        /// <summary>
        /// Turning on saves the current overlay color under LastNonGrayMaskColor~, sets ColorByLUT
        /// and sets the color to Color.Empty. Turning off restores the saved value if it is a
        /// Color, else keeps the current color, and removes ColorByLUT. Returns the color assigned.
        /// Example: a red mask turned on stores red and shows Empty; turned off, it is red again.
        /// </summary>
        public Color ToggleColorByLabel(bool on, Field selectedField, int chanIndex, int maskIndex)
        {
            Color value;
            if (on)
            {
                value = ImageVis.GetChannelMaskOverlaySettings(selectedField, chanIndex, maskIndex).Color;
                ImagingUtility.SetChannelMaskTagObject(selectedField, chanIndex, maskIndex, "LastNonGrayMaskColor~", value, false);
                ImagingUtility.SetChannelMaskTagObject(selectedField, chanIndex, maskIndex, "ColorByLUT", bool.TrueString, false);
                value = Color.Empty;
            }
            else
            {
                object obj = ImagingUtility.GetChannelMaskTagObject(selectedField, chanIndex, maskIndex,
                    "LastNonGrayMaskColor~");
                if (obj is Color)
                {
                    value = (Color)obj;
                }
                else
                {
                    value = ImageVis.GetChannelMaskOverlaySettings(selectedField, chanIndex, maskIndex).Color;
                }

                ImagingUtility.SetChannelMaskTagObject(selectedField, chanIndex, maskIndex, "ColorByLUT", null, false);
            }
            OverlayImageDrawingSettings maskSettings = ImageVis.GetChannelMaskOverlaySettings(selectedField, chanIndex, maskIndex);
            maskSettings.Color = value;
            return value;
        }

        public void SetChannelIncludeInRGB(Field fov, int chanIndex, bool includeInRGB, bool forceUpdate = true)
        {
            if (ImagingUtility.GetChannel(fov, chanIndex) == null)
                return;

            // Stored as a string to match the bool.TrueString comparison in
            // GetChannelIncludeInRGB.
            ImagingUtility.SetChannelMaskTagObject(fov, chanIndex, -1, "SelectedCombinedChannel",
                includeInRGB ? bool.TrueString : bool.FalseString, false);
            if (forceUpdate)
                fg.RefreshPixels();
        }

        public void SetChannelTabSelected(FieldViewer viewer, int chanIndex)
        {
            viewer.ChangeSelectedChannel(chanIndex);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Linear search that returns the first matching position, or -1 for a null or empty list
        /// or no match; SetMaskOn relies on -1 to decide whether to add or remove.
        /// </summary>
        public int GetChannelMaskPairIndex(int chanIndex, int maskIndex, List<ChannelMaskPair> layers)
        {
            if (layers == null || layers.Count == 0)
                return -1;
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].Channel == chanIndex && layers[i].Mask == maskIndex)
                    return i;
            }

            return -1;
        }

        #endregion
    }

}
