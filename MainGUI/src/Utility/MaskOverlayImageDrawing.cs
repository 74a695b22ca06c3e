using System;
using System.Drawing;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Manages the creation of a ColorMap which can be used to display overlays
    /// given the flags from a mask image.
    /// </summary>
    public class MaskOverlayImageDrawing : OverlayImageDrawing 
    {
        /// <summary>
        /// Whether or not the OverlayImageDrawing object should color mask features by
        /// their corresponding bit plane (true), or essentially ignore which bit planes
        /// contribute to the final pixel value, only consider that some have nonzero
        /// values (false).
        /// 
        /// Must set before SetMaskConfig.
        /// </summary>
        protected bool colorByBitPlane = false;
        /// <summary>
        /// Whether or not the OverlayImageDrawing object should color pixels using
        /// the color scheme found in the table member. A pixel will be colored if it's corresponding
        /// entry is non-null in the hash table.
        /// </summary>
        protected bool colorByLUT = false;

        protected System.Collections.Hashtable colorLUT = new System.Collections.Hashtable();

        #region Accessors

        /// <summary>
        /// True if the MaskOverlayImageDrawing should color
        /// overlay features with there corresponding bit planes.
        /// 
        /// Setting value updates the colorMap.
        /// </summary>
        public virtual bool ColorByBitPlane
        {
            get { return colorByBitPlane; }
            set
            {
                colorByBitPlane = value;
                UpdateColorMap();
            }
        }

        /// <summary>
        /// True if the MaskOverlayImageDrawing should color
        /// overlay features using the LUT instead of explicitly;.
        /// 
        /// Setting value updates the colorMap.
        /// </summary>
        public virtual bool ColorByLUT
        {
            get { return colorByLUT; }
            set 
            { 
                colorByLUT = value;
                UpdateColorMap();
            }
        }

        /// <summary>
        /// Accessor for mask configuration.
        /// 
        /// Array size must be 8.
        /// </summary>
        /// <exception cref="ArgumentException">boolean array length is not 8.</exception>
        public virtual bool[] MaskConfig
        {
            get { return this.config; }
            set 
            { 
                // A null value clears every channel rather than being stored.
                if (value == null)
                {
                    this.ClearMaskConfig();
                    return;
                }

                if (value.Length != 8)
                    throw new ArgumentException("MaskConfig must be an array of eight booleans.");

                this.config = value;
                this.UpdateColorMap();
            }
        }

        /// <summary>
        /// Accessor for the mask colors,
        /// 
        /// Array size must be 8.
        /// </summary>
        public virtual Color[] MaskColors
        {
            get { return this.colors; }
            set 
            {
                // A null value resets every colour to Color.Empty rather than being stored.
                if (value == null)
                {
                    this.ResetMaskColors();
                    return;
                }

                if (value.Length != 8)
                    throw new ArgumentException("MaskColors must be an array of eight colors.");

                this.colors = value;
                this.UpdateColorMap();
            }
        }

        #endregion //Accessors

        #region Data

        /// <summary>
        /// Mask configuration, length 8.
        /// </summary>
        private bool[] config = new bool[8] { true, true, true, true, true, true, true, true };

        /// <summary>
        /// Mask color configuration, length 8.
        /// </summary>
        private Color[] colors = new Color[8] { Color.Empty, Color.Empty, Color.Empty, 
                                                Color.Empty, Color.Empty, Color.Empty, 
                                                Color.Empty, Color.Empty };

        #endregion //Data

        #region Constructor

        public MaskOverlayImageDrawing() : base()
        {
            // Pixel value 0 is treated as transparent in every constructor.
            zeroIsTransparent = true;
        }

        public MaskOverlayImageDrawing(Bitmap image, Color c) : base(image)
        {
            this.color = c;
            zeroIsTransparent = true;
            this.UpdateColorMap();
        }

        public MaskOverlayImageDrawing(Bitmap image) : base(image) 
        {
            zeroIsTransparent = true;
            this.UpdateColorMap();
        }

        public MaskOverlayImageDrawing(Bitmap image, bool[] config) : base(image) 
        {
            zeroIsTransparent = true;
            // The caller's array is stored without the length-8 check the MaskConfig setter
            // applies, and without a copy.
            this.config = config;
            this.UpdateColorMap();
        }

        /// <summary>
        /// SetMaskConfig writes into the existing default array and then rebuilds the map.
        /// </summary>
        public MaskOverlayImageDrawing(Bitmap image, int configFlags)
            : base(image)
        {
            zeroIsTransparent = true;
            this.SetMaskConfig(configFlags);
        }

        #endregion

        #region Mask Configure Functions

        /// <summary>
        /// Sets configuration for mask images based on individual bits in flags.
        /// </summary>
        /// <param name="flags">A bit field used to set the value of the MaskConfig array.</param>
        public void SetMaskConfig(int flags)
        {
            // Only the low 8 bits of flags are read; higher bits are ignored.
            for (int i = 0; i < 8; i++)
            {
                this.config[i] = (((flags & (1 << i)) != 0));
            }

            this.UpdateColorMap();
        }

        /// <summary>
        /// Set all channels of mask image to be visible in MaskOverlayImageDrawing.
        /// </summary>
        public void SetMaskConfig()
        {
            this.MaskConfig = new bool[8] { true, true, true, true, true, true, true, true };
        }

        /// <summary>
        /// Clear all channels of mask image to be visible in MaskOverlayImageDrawing.
        /// </summary>
        public void ClearMaskConfig()
        {
            this.MaskConfig = new bool[8] { false, false, false, false, false, false, false, false };
        }

        /// <summary>
        /// Sets colors for mask image based on individual bits in flags.
        /// </summary>
        /// <param name="flags">A bit field used to set the value of the MaskConfig array.</param>
        public void SetMaskColors(int flags, Color c)
        {
            // A zero flag set changes no colour, so the map is not rebuilt.
            if (flags == 0)
                return;

            for (int i = 0; i < 8; i++)
            {
                if ((flags & (1 << i)) != 0)
                {
                    this.colors[i] = c;
                }
            }

            this.UpdateColorMap();
        }

        public void ResetMaskColors()
        {
            this.MaskColors = new Color[8] { Color.Empty, Color.Empty, Color.Empty, 
                                             Color.Empty, Color.Empty, Color.Empty, 
                                             Color.Empty, Color.Empty };
        }

        #endregion //Configure Functions


        #region Color Map Functions

        /// <summary>
        /// Update Color Mapping for non-mask mode.
        /// </summary>
        protected virtual void UpdateMappingsNonMask()
        {
            base.UpdateColorMap();
        }

        /// <summary>
        /// Called by hiddne methods of OverlayImageDrawing to update colorMap based on
        /// internal data of MaskOverlayImageDrawing.
        /// </summary>
        protected override void UpdateColorMap()
        {
            // Nothing is rebuilt while an update is in progress or before an image exists, so
            // setters called early only store their value and the map is built later.
            if (this.updating > 0 || this.image == null)
                return;

            // The whole table is rebuilt on every call, so every one of the 256 entries below must
            // be rewritten each time.
            this.ResetColorMap();

            int j = 1;
            int k = 255;
            // Only pixel value 0 counts as background here: it maps to itself with alpha 0, which
            // keeps unmasked pixels see-through.
            for (int i = 0; i < j; i++) //reset the background
            {
                this.remapTable[i].OldColor = Color.FromArgb(i, i, i);
                this.remapTable[i].NewColor = Color.FromArgb(0, i, i, i);
            }

            Color useColor = this.color;
            
            int l;
            for (int i = j; i <= k; i++)
            {
                this.remapTable[i].OldColor = Color.FromArgb(i, i, i);

                // Bit planes are scanned from 7 down to 0, so the highest enabled set bit picks
                // the colour; for example, value 0x81 with both planes on is coloured by plane 7.
                for (l = 7; l >= 0; l--)
                {
                    if (((i & (1 << l)) > 0) && this.config[l])
                    {
                        // A non-empty LUT colour for this exact pixel value wins over the
                        // bit-plane and single-colour rules; an empty LUT entry falls through to
                        // them.
                        if (this.ColorByLUT && this.colorLUT[i] != null)
                        {
                            if (!((Color)this.colorLUT[i]).IsEmpty)
                            {
                                useColor = (Color)this.colorLUT[i];
                                break;
                            }
                        }
                        // When colouring by bit plane, the plane's configured colour is used, or
                        // DrawUtil.GetContrastColor for the plane if none is set.
                        if (this.colorByBitPlane)
                        {
                            useColor = this.colors[l].IsEmpty ? DrawUtil.GetContrastColor(l, true) : this.colors[l];
                            break;
                        }
                        // With no single colour set, the colour comes from
                        // DrawUtil.GetContrastColor for the pixel value.
                        if (this.color.IsEmpty)
                        {
                            useColor = DrawUtil.GetContrastColor(i, true);
                            break;
                        }
                        else
                        {
                            useColor = this.color;
                            break;
                        }
                    }
                }

                // After the loop, l is -1 only when no enabled plane had its bit set, and such
                // pixels get alpha 0; the check inside the call is therefore always 255 here.
                if (l >= 0)
                    this.remapTable[i].NewColor = Color.FromArgb((l < 0) ? 0 : 255,
                        useColor.R, useColor.G, useColor.B);
                else
                    this.remapTable[i].NewColor = Color.FromArgb(0,
                        useColor.R, useColor.G, useColor.B);
            }

            // With k at 255 this loop runs zero times; it only fills entries if k is lowered.
            for (int i = k + 1; i < 256; i++) //the remainder of the colormap
            {
                this.remapTable[i].OldColor = Color.FromArgb(i, i, i);
                this.remapTable[i].NewColor = Color.FromArgb(0, i, i, i);
            }

        }

        /// <summary>
        /// Pass update as false while setting many LUT entries, then rebuild once, so the map is
        /// not rebuilt for every entry.
        /// </summary>
        public void SetLUTColor(int pixel, Color color, bool update)
        {
            // The key is the boxed int pixel value, which matches the colorLUT[i] lookup in
            // UpdateColorMap.
            this.colorLUT[pixel] = color;
            if (update)
                this.UpdateColorMap();
        }

        #endregion //Public Functions to Change Colormap

    }
}
