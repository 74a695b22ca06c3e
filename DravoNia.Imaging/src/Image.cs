/*
 * Holds a four-axis (x, y, z, t) image whose pixel bytes live in a FrameSet taken from a
 * FrameManager, sized by ByteDims, where each row's width is counted in bytes (pixels times bytes
 * per sample). An alias shares its source's frame sets, maps its own z/t indices into the source
 * through Adjust, and hands most size, type and load changes on to the source. Thirty-two-bit
 * float input is kept raw in a second frame set, and a 16-bit rescaled copy of it is kept in the
 * main one. Resampling runs setup, per-frame work and copy-back in order, and can keep the earlier
 * frames in tags so RestoreOriginalImg can put them back. Frames over 16 MiB are read and written
 * row by row instead of whole.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DravoNia.Imaging.Objects;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace DravoNia.Imaging
{
    [Model]
    public sealed partial class Image : FourDimensional, ICloneable, Interfaces.IImage
    {
        /// <summary>
        /// When true, GetPixels hands out clones of what the frame set returns, and
        /// SetPixels/SetPixel store clones of the caller's array. BatchRwScope can switch it for a
        /// while and restore it.
        /// </summary>
        public bool Protected;
        public const string CREATION_TYPE_TAG = "CreationType";

        /// <summary>
        /// Bits per sample, the value behind Precision; Bpp rounds it up to whole bytes, and
        /// ByteDims, and so every frame set's size, depend on it.
        /// </summary>
        private int bpp;
        private ImageType type = ImageType.Scalar;

        /// <summary>
        /// fs holds the samples used for display and integer access; fpfs is only created by FillFp
        /// and holds the raw 32-bit floats. An alias points both at its source's sets.
        /// </summary>
        private FrameSet fs, fpfs;

        /// <summary>
        /// Start inverted so that the first MathUtil.MinMax call during a min/max scan replaces
        /// both.
        /// </summary>
        public float FpMax = float.MinValue, FpMin = float.MaxValue;

        // alias stuff
        private Image aliasSource;
        /// <summary>
        /// Z/T range in the source's coordinates that this alias covers; it stays Empty for an
        /// image that is not an alias.
        /// </summary>
        private ZTRange aliasRange = ZTRange.Empty;
        /// <summary>
        /// Cache of aliases by range, so CreateAlias with an equal range returns the same object;
        /// ResampleSetupFS drops it by setting it to null.
        /// </summary>
        private Dictionary<ZTRange, Image> aliases;
        /// <summary>
        /// Guards the alias fields and is also held across MergeTs, RemoveZs, RemoveTs and
        /// CreateAlias.
        /// </summary>
        private object aliasLock = new object();

        #region Constructors
        /// <summary>
        /// Leaves fs null; the Clone and alias paths fill the private fields directly and then
        /// assign fs themselves.
        /// </summary>
        public Image()
        {
            this.Location = FourCoord.Origin;
        }

        /// <summary>
        /// bpp and the fixed flags must be set before ByteDims is read, since the new frame set is
        /// sized from them; for example 512×512 at 16 bits gives a 1024-byte-wide set.
        /// </summary>
        public Image(Field field, int width, int height, int depth, int span, int bpp)
        {
            this.field = field;
            this.location = FourCoord.Origin;
            this.extent = new FourSpace(width, height, depth, span);
            this.units = FourRes.Default;
            this.bpp = bpp;
            this.type = ImageType.Scalar;
            this.IsFixedZ = this.IsFixedT = false;

            // create with empty frame set
            this.fs = FrameManager.Default.Add(ByteDims);
        }

        /// <summary>
        /// As the other sized constructor, the frame set is allocated last so ByteDims sees the
        /// given bpp and fixed flags.
        /// </summary>
        public Image(Field field, bool fixedZ, bool fixedT, FourCoord loc, FourSpace extent, FourRes units, int bpp, ImageType type)
        {
            this.field = field;
            this.location = loc;
            this.extent = extent;
            this.units = units;
            this.bpp = bpp;
            this.type = type;
            this.IsFixedZ = fixedZ;
            this.IsFixedT = fixedT;

            this.fs = FrameManager.Default.Add(ByteDims);
        }
        #endregion

        #region Properties
        public ILoadInfo LoadInfo { get; set; }

        private Objects.CreationType creationType;
        public Objects.CreationType CreationType
        {
            get => this.creationType;
            set => this.creationType = value;
        }


        /// <summary>
        /// Becomes true only after FillFp, which both creates fpfs and sets the type to Real.
        /// </summary>
        public bool IsFP => ImageType == ImageType.Real && fpfs != null;

        public bool IsAlias
        {
            get
            {
                lock (aliasLock)
                {
                    return AliasSource != null;
                }
            }
        }

        public Image AliasSource
        {
            get
            {
                lock (aliasLock)
                {
                    return aliasSource;
                }
            }
        }

        public ZTRange AliasRange
        {
            get
            {
                lock (aliasLock)
                {
                    return aliasRange;
                }
            }
        }

        /// <summary>
        /// Returns a copied array, so callers can iterate after the lock is released while aliases
        /// are added or the cache is dropped.
        /// </summary>
        public Image[] Aliases
        {
            get
            {
                lock (aliasLock)
                {
                    return (aliases == null) ? new Image[] { } :
                        new List<Image>(aliases.Values).ToArray();
                }
            }
        }

        public FrameSet FrameSet
        {
            get { return this.fs; }
            // Calls Delete before swapping in the new set, which also frees the float set and the
            // saved in-place original (unless that is the current set). Aliases are refused
            // because they share the source's frames.
            set
            {
                {
                    if (this.IsAlias) throw new InvalidOperationException("The image is an alias");
                    Delete();
                    this.fs = value;
                }
            }
        }


        /// <summary>
        /// Chooses row-by-row access when one frame exceeds 16777216 bytes. The product is taken in
        /// long so large sizes do not wrap. For example 4096×2048 at 2 bytes is exactly 16777216,
        /// so it is not row based; 4096×4096 at 2 bytes is.
        /// </summary>
        public bool RowBased
        {
            get
            {
                long area = (long)this.Width * (long)this.Height * Bpp;
                return (area > 16777216L);
            }
        }

        // overriding virtual ImageType in order to make it a model property
        [ModelProperty(Name = "Type")]
        public new ImageType ImageType
        {
            get { return this.type; }

            // On an alias the change is applied to the source, and the alias then takes up the
            // source's current frame sets again; only a non-alias raises the attribute change.
            set
            {
                if (value != this.type)
                {
                    ImageType last = this.type;
                    this.type = value;
                    if (IsAlias)
                    {
                        this.aliasSource.ImageType = value;
                        this.fs = this.aliasSource.fs;
                        this.fpfs = this.aliasSource.fpfs;
                    }
                    else
                    {
                        base.OnAttributeChanged("ImageType", last, value);
                    }
                }
            }
        }

        [ModelProperty]
        public int Precision
        {
            get { return this.bpp; }
            // Both intensity mappings are cleared because they depend on the bit depth. On a
            // non-alias the frame set is freed and replaced with one sized by the new ByteDims, so
            // the existing samples are not kept. An alias forwards to its source and takes up the
            // source's new sets.
            set
            {
                if (value == this.bpp) return;
                int old = this.bpp;
                this.bpp = value;
                this.PreviewMapping = null;
                this.AssignedMapping = null;
                if (this.IsAlias)
                {
                    {
                        this.aliasSource.Precision = value;
                        this.fs = this.aliasSource.fs;
                        this.fpfs = this.aliasSource.fpfs;
                    }
                }
                else
                {
                    if (this.fs != null)
                    {
                        this.Delete();
                        this.fs = this.fs.Manager.Add(this.ByteDims);
                    }
                    base.OnAttributeChanged(PrecisionKey, old, value);
                    base.OnPropertyChanged(PrecisionKey);
                }
            }
        }

        /// <summary>
        /// Rounds bits up to bytes: 8 gives 1, 12 gives (12+7)/8 = 2, 16 gives 2.
        /// </summary>
        public int Bpp
        {
            get { return (bpp + 7) / 8; }
        }

        /// <summary>
        /// Computed as 2^bpp − 1 through ulong; for 8 bits that is 255 and for 16 bits 65535.
        /// </summary>
        public uint MaxPixelValue
        {
            get
            {
                ulong res = (ulong)(1u << bpp);
                res -= 1;

                return (uint)res;
            }
        }

        public bool IsValid
        {
            get
            {
                {
                    return fs != null && fs.IsValid;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                {
                    // A missing frame set counts as empty.
                    return (fs == null) || fs.IsEmpty;
                }
            }
        }

        /// <summary>
        /// Indices are mapped through Adjust first, so an alias or a fixed axis is checked against
        /// the stored frame it really reads.
        /// </summary>
        public bool IsEmptyBlock(int z, int t)
        {
            {
                Adjust(ref z, ref t);
                return fs == null || !fs.Contains(z, t);
            }
        }

        [ModelProperty]
        public override FourSpace Extent
        {
            // need to override in order to tag as model property
            get { return extent; }

            // On an alias, only the alias's own width and height change, with its z/t kept, and
            // the full value goes to the source. On the source, unchanged XY with existing data
            // resizes the set in z/t and keeps frames. Otherwise a defined, non-empty extent whose
            // ByteDims differ from the set's gets a fresh set (Delete frees the old one).
            set
            {
                if (value != extent)
                {
                    {
                        if (this.IsAlias)
                        {
                            extent = FourSpace.FromXY(value.Width, value.Height, extent);
                            aliasSource.Extent = value;
                            fs = aliasSource.fs;
                            return;
                        }

                        FourSpace last = extent;
                        extent = value;
                        if (value.Width == last.Width && value.Height == last.Height && fs != null && !fs.IsEmpty)
                        {
                            // resize existing buffer
                            fs.Resize(this.Depth, this.Span);
                        }
                        else if (!value.IsEmpty && !value.IsUndefined)
                        {
                            // with new extent, check if need to create new Storage
                            if (fs == null || fs.Dimensions != ByteDims)
                            {
                                this.Delete();
                                fs = FrameManager.Default.Add(ByteDims);
                            }
                        }
                        base.OnAttributeChanged("Extent", last, value);
                    }
                }
            }
        }

        public override Size Size
        {
            get { return extent.GetSizeCount(); }
            // The z/t for the new extent come from the source's extent on an alias, because the
            // Extent setter passes the whole value on to the source, whose depth and span must
            // stay its own.
            set { this.Extent = FourSpace.FromXY(value.Width, value.Height, IsAlias ? aliasSource.extent : extent); }
        }

        public override int Width
        {
            get { return extent.GetWidthCount(); }
            set { Extent = FourSpace.FromX(value, IsAlias ? aliasSource.extent : extent); }
        }

        public override int Height
        {
            get { return extent.GetHeightCount(); }
            set { Extent = FourSpace.FromY(value, IsAlias ? aliasSource.extent : extent); }
        }

        /// <summary>
        /// Pixel count of one plane, with no byte factor.
        /// </summary>
        public int Area => this.Height * this.Width;

        public override int Depth
        {
            get { return extent.GetDepthCount(); }
        }

        public int ZLen
        {
            // A fixed-Z image stores one plane whatever Depth reports, and Adjust maps every z to
            // 0; TLen works the same way for time.
            get { return this.IsFixedZ ? 1 : this.Depth; }
        }

        public int TLen
        {
            get { return this.IsFixedT ? 1 : this.Span; }
        }

        public Size4D Dims
        {
            get { return new Size4D(this.Width, this.Height, this.ZLen, this.TLen); }
        }

        /// <summary>
        /// Same as Dims but with width in bytes; 300 pixels at 12 bits gives 600.
        /// </summary>
        public Size4D ByteDims
        {
            get { return new Size4D(this.Width * this.Bpp, this.Height, this.ZLen, this.TLen); }
        }

        /// <summary>
        /// Tag key under which the DisplaySettings setter stores its value; setting null removes
        /// the key.
        /// </summary>
        public const string ImageColoringTag = "MaskColor";

        public OverlayImageDrawingSettings DisplaySettings
        {
            get
            {
                // Read through ImagingUtility rather than straight from the tag.
                return ImagingUtility.GetChannelMaskOverlaySettings(this);
            }
            set
            {
                if (value != null)
                    this.Tags[ImageColoringTag] = value;
                else
                    this.Tags.Remove(ImageColoringTag);

                this.OnPropertyChanged(DisplaySettingsKey);
            }
        }

        /// <summary>
        /// Tag that IsBrightField uses to keep the colour in force before white was set.
        /// </summary>
        public const string RevertableColorTag = "LastNonGrayMaskColor~";

        public const string IncludeInRGBTag = "SelectedCombinedChannel";
        public const string ColorByLabelTag = "ColorByLUT";

        public bool IsColorByLabel
        {
            get
            {
                // The tag is compared as text with Boolean.TrueString, so both the bool true and
                // the string "True" count as set.
                var v = TagUtil.GetTag<object>(this, ColorByLabelTag);
                return (v != null && v.ToString() == Boolean.TrueString);
            }
            set
            {
                int c = -1, z = -1;
                // The setter looks up this image's channel and mask indices in its field and
                // writes the tag through them, while the getter reads the tag from this image.
                ImagingUtility.LookupChannelMaskIndices(Field, this, ref c, ref z);
                ImagingUtility.SetChannelMaskTagObject(this.Field, c, z, ColorByLabelTag, value, createImage: false);
            }
        }
        public bool IsBrightField
        {
            get
            {
                int c = -1, z = -1;
                ImagingUtility.LookupChannelMaskIndices(Field, this, ref c, ref z);
                // True only when the display colour is white and a colour to revert to has been
                // saved.
                return this.DisplaySettings.Color == Color.White && ImagingUtility.GetChannelMaskTagObject(this.Field, c, z, RevertableColorTag) != null;
            }
            set
            {
                int c = -1, z = -1;
                ImagingUtility.LookupChannelMaskIndices(Field, this, ref c, ref z);
                // Turning it on saves the current colour and then sets white; turning it off
                // restores the saved value only if it is a Color, and leaves the saved tag in
                // place.
                if (value)
                {
                    ImagingUtility.SetChannelMaskTagObject(Field, c, z, RevertableColorTag, DisplaySettings.Color, createImage: false);
                    this.DisplaySettings.Color = Color.White;
                }
                else
                {
                    object revertColor = ImagingUtility.GetChannelMaskTagObject(Field, c, z, RevertableColorTag);
                    if (revertColor is Color)
                        this.DisplaySettings.Color = (Color)revertColor;
                }
            }
        }
        public bool IncludeInRGB
        {
            get
            {
                var inc = TagUtil.GetTag<object>(this, IncludeInRGBTag);
                return (inc != null && inc.ToString() == Boolean.TrueString);
            }
            set
            {
                int c = -1, z = -1;
                ImagingUtility.LookupChannelMaskIndices(Field, this, ref c, ref z);
                // The setter passes −1 for the z index rather than the z it looked up.
                ImagingUtility.SetChannelMaskTagObject(this.Field, c, -1, IncludeInRGBTag, value, createImage: false);
            }
        }


        /// <summary>
        /// Keys used both as tag names and as property-change names.
        /// </summary>
        public const string NameKey = "Name";
        public const string PrecisionKey = "Precision";
        public const string DisplaySettingsKey = "DisplaySettings";
        public const string PixelsKey = "Pixels";
        public const string PreviewMappingKey = "PreviewMapping";
        public const string AssignedMappingKey = "AssignedMapping";

        public IntensityMap PreviewMapping
        {
            get { return Tags[PreviewMappingKey] as IntensityMap; }
            set
            {
                // A change is raised only when a different object is assigned; null removes the
                // tag.
                if (!ReferenceEquals(value, PreviewMapping))
                {
                    if (value != null)
                        Tags[PreviewMappingKey] = value;
                    else
                        Tags.Remove(PreviewMappingKey);
                    OnPropertyChanged(PreviewMappingKey);
                }
            }
        }

        public IntensityMap AssignedMapping
        {
            get { return Tags[AssignedMappingKey] as IntensityMap; }

            set
            {
                // Same rule as PreviewMapping: compared by reference, and null removes the tag.
                if (!ReferenceEquals(value, AssignedMapping))
                {
                    if (value != null)
                        Tags[AssignedMappingKey] = value;
                    else
                        Tags.Remove(AssignedMappingKey);
                    OnPropertyChanged(AssignedMappingKey);
                }
            }
        }
        #endregion

        #region Load/delete
        /// <summary>
        /// Does not set fs or fpfs to null; every caller here assigns a new set right after or
        /// changes only deleted data. ClearRSOrigImgInfo also drops both saved-original tags.
        /// </summary>
        public void Delete()
        {
            {
                if (fs != null) fs.Delete();
                if (fpfs != null) fpfs.Delete();
                this.ClearRSOrigImgInfo();
            }
        }

        public void Flush(bool andEvict)
        {
            {
                // Flush goes to both the display set and the float set when present.
                if (fs != null) fs.Flush(andEvict);
                if (fpfs != null) fpfs.Flush(andEvict);
            }
        }

        public Image Fill(ImageReader reader, int layer = 0, bool delayLoading = true, IJobController jc = null)
        {
            {
                // An alias always loads into its source, which refreshes the frames the alias
                // shares.
                if (this.IsAlias) return this.aliasSource.Fill(reader, layer, delayLoading, jc);

                // Thirty-two-bit readers always take the float path, and delayLoading is ignored
                // there.
                if (reader.Info.Precision == 32) return this.FillFp(reader, layer, jc);

                this.Delete();
                Size4D byteSize = this.ByteDims;

                // With delayed loading the frame set gets its own clone of the reader and the
                // layer, and no pixel change is raised here because nothing has been read yet.
                if (delayLoading)
                {
                    // create pixel store with custom frame generator
                    fs = FrameManager.Default.Add(byteSize, (ImageReader)reader.Clone(), layer);
                }
                else
                {
                    // create empty store and fill with actual data
                    fs = FrameManager.Default.Add(byteSize);

                    if (this.RowBased)
                    {
                        // The reader must yield rows with t outermost, then z, then row; the z/t
                        // bounds are inclusive, from 0 to ZLen−1 and TLen−1. Running out early
                        // throws instead of leaving frames unset.
                        IEnumerator<byte[]> rows = reader.GetRowIter(0, byteSize.Depth - 1, 0, byteSize.Span - 1, layer, jc).GetEnumerator();
                        for (int t = 0; t < byteSize.Span; t++)
                        {
                            for (int z = 0; z < byteSize.Depth; z++)
                            {
                                for (int row = 0; row < byteSize.Height; row++)
                                {
                                    if (!rows.MoveNext()) // advance the iterator
                                        throw new DravoNiaException("Unexpected end of ImageReader row iterator", false);
                                    fs.Write(rows.Current, z, t, row);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Whole frames are taken in the same t-outer, z-inner order as the row
                        // path.
                        IEnumerator<byte[]> frames = reader.GetFrameIter(0, byteSize.Depth - 1, 0, byteSize.Span - 1, layer, jc).GetEnumerator();
                        for (int t = 0; t < byteSize.Span; t++)
                        {
                            for (int z = 0; z < byteSize.Depth; z++)
                            {
                                if (!frames.MoveNext()) // advance the iterator
                                    throw new DravoNiaException("Unexpected end of ImageReader frame iterator", false);
                                fs.Write(frames.Current, z, t);
                            }
                        }
                    }

                    base.OnPropertyChanged(PixelsKey);
                }

                return this;
            }
        }

        /// <summary>
        /// Stores the raw floats in fpfs and a 0..65535 rescaled copy in fs. When the reader
        /// supplies a min and max, each frame is converted as it arrives; when either is NaN, a
        /// first pass finds them and a second pass converts the stored floats.
        /// </summary>
        public Image FillFp(ImageReader reader, int layer = 0, IJobController jc = null)
        {
            {
                // Goes to the source's Fill with delayLoading off, which in turn comes back into
                // FillFp because the reader is 32-bit.
                if (this.IsAlias) return this.aliasSource.Fill(reader, layer, false, jc);

                if (reader.Info.Precision != 32) throw new DravoNiaException("Non-32-bit floating point not supported.");

                this.Delete();
                // Taken before bpp is set to 16, so fpfs is sized with the bit depth the image had
                // on entry, while fs, allocated after the change, uses 2 bytes per sample.
                Size4D byteSize = this.ByteDims;

                this.fpfs = FrameManager.Default.Add(byteSize);
                this.FpMin = (float)reader.Info.ImageMin;
                this.FpMax = (float)reader.Info.ImageMax;

                bool computeMinMax = float.IsNaN(this.FpMin) || float.IsNaN(this.FpMax);
                if (computeMinMax)
                {
                    this.FpMin = Single.MaxValue;
                    this.FpMax = Single.MinValue;
                }

                // Setting Real here (before bpp is changed) is what makes IsFP true, and on a
                // non-alias it raises the attribute change.
                this.ImageType = ImageType.Real;
                this.bpp = 16; // currently uses 16bpp for preview, etc
                this.fs = FrameManager.Default.Add(this.ByteDims);

                // force FitToRange2 to use ImageMax when ImageMax is unavailable or computeMinMax is true
                Tags["ImageMax"] = 65535;

                IEnumerator<byte[]> frames = reader.GetFrameIter(0, byteSize.Depth - 1, 0, byteSize.Span - 1, layer, jc).GetEnumerator();
                for (int t = 0; t < byteSize.Span; t++)
                {
                    for (int z = 0; z < byteSize.Depth; z++)
                    {
                        if (!frames.MoveNext()) // advance the iterator
                            throw new DravoNiaException("Unexpected end of ImageReader frame iterator", false);
                        this.fpfs.Write(frames.Current, z, t);

                        if (computeMinMax)
                            // Get min max values
                            UpdateFpMinMax(frames.Current);
                        else
                            // Convert on the fly assuming FpMin and FpMax were set in the first iteration
                            ConvertFp(frames.Current, z, t);
                    }
                }

                // Second pass: FpMin and FpMax are now final, so every stored float frame is read
                // back and rescaled into fs.
                if (computeMinMax)
                {
                    // convert from stored float[] to uint16[]
                    for (int t = 0; t < this.TLen; t++)
                        for (int z = 0; z < this.ZLen; z++)
                            this.ConvertFp(this.fpfs.Read(z, t), z, t);
                }

                base.OnPropertyChanged(PixelsKey);
                return this;
            }
        }

        /// <summary>
        /// Treats the buffer as packed floats; any bytes past the last whole 4-byte float are not
        /// read.
        /// </summary>
        private unsafe void UpdateFpMinMax(byte[] buf)
        {
            fixed (byte* bufPtr = buf)
            {
                float* bufFloatPtr = (float*)bufPtr;
                float* bufFloatEnd = bufFloatPtr + buf.Length / sizeof(float);
                while (bufFloatPtr < bufFloatEnd)
                    MathUtil.MinMax(*bufFloatPtr++, ref FpMin, ref FpMax);
            }
        }

        /// <summary>
        /// Maps FpMin..FpMax linearly onto 0..65535, rounding and clamping. With min 0 and max 10,
        /// a sample of 2.5 gives round(65535×0.25) = 16384, and −1 clamps to 0. The output is half
        /// the input's length because each 4-byte float becomes one 2-byte value.
        /// </summary>
        private unsafe void ConvertFp(byte[] buf, int z, int t)
        {
            byte[] newBuf = new byte[buf.Length / 2];

            fixed (byte* bufPtr = buf)
            {
                fixed (byte* newBufPtr = newBuf)
                {
                    float* bufFloatPtr = (float*)bufPtr;
                    float* bufFloatEnd = bufFloatPtr + buf.Length / sizeof(float);
                    ushort* newBufUShortPtr = (ushort*)newBufPtr;

                    // original: (x - min) / (max - min)
                    // Do this to preserve old/broken(?) behavior for computing images
                    double range = this.FpMax - this.FpMin;
                    while (bufFloatPtr < bufFloatEnd)
                        *newBufUShortPtr++ = (ushort)MathUtil.Clamp(Math.Round(UInt16.MaxValue * ((*bufFloatPtr++) - this.FpMin) / range), 0, UInt16.MaxValue);
                }
            }

            this.fs.Write(newBuf, z, t);
        }
        #endregion

        #region Prop and field condense
        // fields/properties with protected copying
        object ICloneable.Clone()
        {
            // The interface form always copies both pixels and tags.
            return Clone(true, true);
        }

        /// <summary>
        /// An alias cloned with data becomes a copy of just its range of the source. Without data
        /// the alias fields are copied into a plain image whose new, empty set is sized from the
        /// alias's own extent. Tags are copied as a new table holding the same values, minus "Uri",
        /// and the clone gets a new ID.
        /// </summary>
        public Image Clone(bool includeData = true, bool includeTags = true)
        {
            if (!this.IsValid)
                throw new InvalidOperationException("Uninitialized pixel store.");

            if (this.IsAlias)
            {
                if (includeData) return this.aliasSource.Clone(this.aliasRange, includeTags);
            }

            Image clone = new Image();
            {
                clone.field = this.field;
                clone.location = this.location;
                clone.extent = this.extent;
                clone.units = this.units;
                clone.bpp = this.bpp;
                clone.type = this.type;
                clone.IsFixedZ = this.IsFixedZ;
                clone.IsFixedT = this.IsFixedT;
                clone.fs = FrameManager.Default.Add(clone.ByteDims);
                clone.name = this.name;
                clone.ID = Guid.NewGuid();
                if (includeTags && this.tags != null)
                {
                    clone.tags = new Hashtable(this.tags);
                    clone.tags.Remove("Uri"); // Remove link to original image on disk (if any)
                }
            }

            if (includeData) clone.fs.CopyFrom(this.fs);

            return clone;
        }

        public Image Clone(int z, int t, bool includeTags)
        {
            // Single-plane clone at full XY; the point range is intersected and mapped like any
            // other range.
            return this.Clone(ZTRange.GetPointRange(z, t), new Rectangle(0, 0, Width, Height), includeTags);
        }

        public Image Clone(ZTRange range, bool includeTags)
        {
            return this.Clone(range, new Rectangle(0, 0, Width, Height), includeTags);
        }

        public Image Clone(Rectangle area, bool includeTags)
        {
            return this.Clone(ZTRange.Infinite, area, includeTags);
        }

        /// <summary>
        /// The range is clipped to the image and the area to its bounds; an invalid range throws.
        /// The clone's depth and span are the range's counts, and its tags are deep-copied where
        /// values are ICloneable. The area is passed to CopyFrom converted to bytes with Bpp.
        /// </summary>
        public Image Clone(ZTRange range, Rectangle area, bool includeTags)
        {
            if (!this.IsValid)
                throw new InvalidOperationException("Uninitialized pixel store.");

            range = range.GetIntersection(this);
            if (range.IsInvalid)
                throw new ArgumentException("Range is invalid.");

            // Rectangle.Intersect works in place; an area entirely outside the image becomes an
            // empty rectangle.
            area.Intersect(new Rectangle(0, 0, Width, Height));

            // look thru to real storage image
            if (this.IsAlias)
            {
                ZTRange sr = this.aliasRange;
                // Converts the requested range into source coordinates as Adjust does. Bounds are
                // scaled by the alias interval and offset by the alias start, and intervals multiply.
                // Alias Z starting at 2 with interval 3 and request Z 1..2 step 1 gives source 5..8 step 3.
                return this.aliasSource.Clone(new ZTRange(
                    new Utility.Range(sr.Z.Min + range.Z.Min * sr.Z.Interval, sr.Z.Min + range.Z.Max * sr.Z.Interval, range.Z.Interval * sr.Z.Interval, true),
                    new Utility.Range(sr.T.Min + range.T.Min * sr.T.Interval, sr.T.Min + range.T.Max * sr.T.Interval, range.T.Interval * sr.T.Interval, true)),
                    area, includeTags);
            }

            Image clone = this.cloneImageWithDims(area, range.Z.Count, range.T.Count);

            if (includeTags && this.tags != null)
            {
                clone.tags = this.cloneTags();
            }

            // Inidcate FrameSet.CopyFrom to use the first index value for fixed z or t
            // ZTRange.GetRange sets z & t ]first, step, last] member values to 0,1,-1, so check the original range here for -1
            if (this.IsFixedZ || this.IsFixedT)
            {
                range = new ZTRange(
                    this.IsFixedZ ? Utility.Range.FirstIndex : range.Z,
                    this.IsFixedT ? Utility.Range.FirstIndex : range.T);
            }

            clone.fs.CopyFrom(
                this.fs, range, ZTRange.Infinite,
                area.ToBytes(this.Bpp));

            return clone;
        }

        /// <summary>
        /// The clone keeps full Width×Height×Depth×Span, always takes deep-copied tags, and
        /// receives the chosen frames at the ZTRange(0, 0, 0, 0, 1, 1) destination. Afterwards it
        /// is marked fixed in both Z and T.
        /// </summary>
        public Image CloneFrames(ZTRange copyRange)
        {
            if (!IsValid)
                throw new InvalidOperationException("Uninitialized pixel store.");

            copyRange = copyRange.GetIntersection(this);
            if (copyRange.IsInvalid)
                throw new ArgumentException("Range is invalid.");

            Image clone = this.cloneImageWithDims(
                new Rectangle(0, 0, this.Width, this.Height),
                this.Depth, this.Span);

            if (this.tags != null)
            {
                clone.tags = this.cloneTags();
            }

            // Inidcate FrameSet.CopyFrom to use the first index value for fixed z or t
            // ZTRange.GetRange sets z & t ]first, step, last] member values to 0,1,-1, so check the original range here for -1
            if (this.IsFixedZ || this.IsFixedT)
            {
                copyRange = new ZTRange(
                    this.IsFixedZ ? Utility.Range.FirstIndex : copyRange.Z, 
                    this.IsFixedT ? Utility.Range.FirstIndex : copyRange.T);
            }

            clone.fs.CopyFrom(this.fs, copyRange, new ZTRange(0, 0, 0, 0, 1, 1));
            clone.IsFixedZT = true;

            return clone;
        }

        /// <summary>
        /// Builds an unloaded copy of the image's metadata with new sizes. The frame set is
        /// allocated after the initializer because ByteDims needs the new extent, bpp and fixed
        /// flags. No ID or tags are set here.
        /// </summary>
        private Image cloneImageWithDims(Rectangle area, int depth, int span)
        {
            Image clone = new Image()
            {
                field = this.field,
                location = this.location,
                extent = new FourSpace(area.Width, area.Height, depth, span),
                units = this.units,
                bpp = this.bpp,
                type = this.type,
                IsFixedZ = this.IsFixedZ,
                IsFixedT = this.IsFixedT,
                name = this.name
            };
            clone.fs = FrameManager.Default.Add(clone.ByteDims);

            return clone;
        }

        /// <summary>
        /// ICloneable values are cloned and all others are shared with this image; keys are always
        /// shared.
        /// </summary>
        private Hashtable cloneTags()
        {
            Hashtable retHashTable = new Hashtable();
            foreach (object key in this.tags.Keys)
            {
                object tag = this.tags[key];
                if (tag is ICloneable)
                {
                    retHashTable.Add(key, (tag as ICloneable).Clone());
                }
                else
                {
                    retHashTable.Add(key, tag);
                }
            }
            return retHashTable;
        }

        /// <summary>
        /// The fixed flags are set before Extent because the Extent setter sizes any new frame set
        /// from ByteDims, which reads them. Width and height stay this image's own.
        /// </summary>
        public void CopyZTDimsFrom(Image source)
        {
            this.IsFixedZ = source.IsFixedZ;
            this.IsFixedT = source.IsFixedT;
            this.Extent = FourSpace.FromXY(this.extent.Width, this.extent.Height, source.extent);
        }

        public void CopyFrom(Image source, bool matchDims)
        {
            // Without matchDims, the z/t layout is left as it is and reconciling the two sets is
            // left to FrameSet.CopyFrom.
            if (matchDims) CopyZTDimsFrom(source);
            fs.CopyFrom(source.fs);
        }


        /// <summary>
        /// Inserts another series' time points at insertT: the set first grows by image.Span, then
        /// the frames are copied into insertT..insertT+Span−1, and last the extent span is raised.
        /// Inserting 3 frames at 2 into a span of 5 fills t 2..4 and gives span 8. The depths must
        /// match.
        /// </summary>
        public void MergeTs(Image image, int insertT, IJobController jc)
        {
            lock (aliasLock)
            {
                if (this.IsAlias) throw new InvalidOperationException("The image is an alias");
                if (this.IsFixedT) throw new InvalidOperationException("The image is fixed in time");
                if (image.Depth != this.Depth)
                    throw new InvalidOperationException("Insertion series Z depth does not match destination image.");

                this.fs.InsertTs(insertT, image.Span);
                this.fs.CopyFrom(image.fs, ZTRange.Infinite, new ZTRange(insertT, insertT + image.Span - 1));
                this.Extent = FourSpace.FromT(this.Extent.Span + image.Extent.Span, this.Extent);
            }
        }

        /// <summary>
        /// Only the first call stores the current set, so the earliest in-place frames are kept;
        /// the call goes on up to an alias's source, which tags the same shared set.
        /// </summary>
        public void SaveRSOrigImgInfo()
        {
            FrameSet inplaceImgFrames = this.fs;
            if (!this.Tags.Contains("RSOrigInplaceImgFrames~"))
            {
                this.Tags["RSOrigInplaceImgFrames~"] = inplaceImgFrames;
            }

            if (this.AliasSource != null)
            {
                this.AliasSource.SaveRSOrigImgInfo();
            }
        }

        /// <summary>
        /// Like the in-place form, it keeps the first frame set it is given under the other tag and
        /// passes it on to the alias source.
        /// </summary>
        public void SaveRSOrigImgInfo(FrameSet frameset)
        {
            if (!this.Tags.Contains("RSOrigImgFrames~"))
            {
                this.Tags["RSOrigImgFrames~"] = frameset;
            }

            if (this.AliasSource != null)
            {
                this.AliasSource.SaveRSOrigImgInfo(frameset);
            }
        }

        /// <summary>
        /// Only 8- and 16-bit precision are encoded; other values throw. Each (z, t) frame becomes
        /// one TIFF page, with z outermost, a stride of Width×Bpp and 96 dpi; missing frames are
        /// written as zeros through blankIfNull.
        /// </summary>
        public void SaveAsTiff(string path)
        {
            PixelFormat pixelFormat;
            BitmapPalette bitmapPalette;

            switch (this.Precision)
            {
                case 8:
                    pixelFormat = PixelFormats.Gray8;
                    bitmapPalette = BitmapPalettes.Gray16;
                    break;
                case 16:
                    pixelFormat = PixelFormats.Gray16;
                    bitmapPalette = BitmapPalettes.Gray16;
                    break;
                default:
                    throw new System.NotImplementedException("Precision not supported");
            }

            ZTRange range = new ZTRange(0, 0, this.Depth - 1, this.Span - 1, 1, 1);
            // The local stream hides the fs field inside this block.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                TiffBitmapEncoder encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();

                BitmapSource bmp;

                for (int zIdx = range.Z.Min; zIdx <= range.Z.Max; zIdx += range.Z.Interval)
                {
                    for (int tIdx = range.T.Min; tIdx <= range.T.Max; tIdx += range.T.Interval)
                    {
                        byte[] frame = this.GetPixels(zIdx, tIdx, true);
                        bmp = BitmapSource.Create(this.Width, this.Height, 96, 96, pixelFormat, bitmapPalette, frame, this.Width * this.Bpp);
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                    }
                }

                encoder.Save(fs);
                fs.Close();
            }
        }

        /// <summary>
        /// Frees the saved in-place frames unless they are the set now in use, then sets both
        /// saved-original tags to null rather than removing them.
        /// </summary>
        public void ClearRSOrigImgInfo()
        {
            FrameSet orig = Tags["RSOrigInplaceImgFrames~"] as FrameSet;
            if (orig is FrameSet && orig != this.fs)
                orig.Delete();

            Tags["RSOrigInplaceImgFrames~"] = null;
            Tags["RSOrigImgFrames~"] = null;
        }

        /// <summary>
        /// With no saved original the original size equals the current size, so nothing happens;
        /// otherwise it restores or resamples to the original size.
        /// </summary>
        public void RestoreOriginalImg()
        {
            FrameSet orig = (Tags["RSOrigInplaceImgFrames~"]) as FrameSet;
            Size origSize = this.GetOriginalSize(orig);
            if (this.Size != origSize)
                this.RestoreOriginalImg(origSize);
        }

        /// <summary>
        /// When dstSize equals the saved size, the current set is freed and the saved one is
        /// installed, and the XY extent is taken from it. ClearRSOrigImgInfo then leaves that set
        /// alive because it is now fs, and only nulls the tags. Any other size resamples the
        /// current frames rather than the saved ones.
        /// </summary>
        public void RestoreOriginalImg(Size dstSize)
        {
            FrameSet orig = (Tags["RSOrigInplaceImgFrames~"]) as FrameSet;
            Size origSize = this.GetOriginalSize(orig);
            if (dstSize == origSize)
            {
                if (ReferenceEquals(orig, this.fs))
                    return;

                this.fs.Delete();
                this.fs = orig;
                this.Extent = FourSpace.FromXY(orig.GetDimensions(this.Bpp).SizeXY, this.Extent);
                this.ClearRSOrigImgInfo();
            }
            else
                this.Resample(dstSize);
        }

        private Size GetOriginalSize(FrameSet orig)
        {
            // Without a saved original, the current size counts as original. The bytes per sample
            // are the image's own.
            return (orig == null) ? this.Size : orig.GetDimensions(this.Bpp).SizeXY;
        }

        /// <summary>
        /// Returns null when nothing is saved or the saved set is the current one. An image in the
        /// field that uses that exact frame set is returned first; failing that, a new image is
        /// built from the saved set's dimensions and its frames are copied in.
        /// </summary>
        public Image GetOriginalImg()
        {
            FrameSet orig = (Tags["RSOrigImgFrames~"]) as FrameSet;
            if(orig == null || orig == fs)
                return null;

            Image origImg = null;
            foreach(Image img in this.Field.ChannelsAndMasks)
                if(img.FrameSet == orig)
                    { origImg = img; break; }

            if (origImg == null)
            {
                origImg = new Image(
                    this.Field, orig.Dimensions.Width, orig.Dimensions.Height, orig.Dimensions.Depth, orig.Dimensions.Span,
                    this.Precision);
                origImg.FrameSet.CopyFrom(orig);
            }
            return origImg;
        }

        /// <summary>
        /// A null zt means the whole image, and a byteDepth below 1 keeps the current Bpp. Setup
        /// returns false when it has already done all the work: an alias forwards to its source,
        /// and an unchanged size and depth only copies into the target.
        /// </summary>
        public void Resample(Size dstSize, int byteDepth = -1, ZTRange zt = null, Image dstImage = null)
        {
            Image targetImage = null;
            Size srcSize;
            FrameSet dst;

            // setup fs based on the special/general case 
            if (!ResampleSetupFS(dstSize, ref byteDepth, ref zt, dstImage, ref targetImage, out srcSize, out dst))
                return;

            // modify frame, writes to dst from this.fs, maybe with an alias involved
            ResampleHelper(dstSize, byteDepth, zt, targetImage, ref srcSize, ref dst);

            // copy back to this.fs; handle in place alias
            ResampleCopyToFS(ref dstSize, byteDepth, dstImage, ref targetImage, ref dst);
        }

        /// <summary>Resamples to the size; the original is kept for RestoreOriginalImg when asked.</summary>
        public void Resample(Size size, bool saveOriginal)
        {
            // Resampling deletes the image's frames and its saved original (the Extent setter calls
            // Delete), so the original (the earliest kept, else a copy of the frames) is taken off
            // and put back.
            FrameSet orig = Tags["RSOrigInplaceImgFrames~"] as FrameSet;
            if (saveOriginal && orig == null) { orig = FrameManager.Default.Add(fs.Dimensions); orig.CopyFrom(fs); }
            if (saveOriginal) Tags["RSOrigInplaceImgFrames~"] = Tags["RSOrigImgFrames~"] = null;
            Resample(size);
            // The original is put back only after the resample, which may have cleared both tags
            // along the way; with saveOriginal false the tags are left as resampling leaves them.
            if (saveOriginal) Tags["RSOrigInplaceImgFrames~"] = Tags["RSOrigImgFrames~"] = orig;
        }

        /// <summary>
        /// When dst is not already the target's set, the target's old set is freed unless it is the
        /// one saved under "RSOrigImgFrames~", and then size, bpp and set are replaced. bpp becomes
        /// whole bytes times 8, so a 12-bit image resampled at 2 bytes ends up 16-bit. Size is set
        /// while bpp is still the old value; dst is installed after that.
        /// </summary>
        public void ResampleCopyToFS(ref Size dstSize, int byteDepth, Image dstImage, ref Image targetImage, ref FrameSet dst)
        {
            if (targetImage == null) targetImage = this;
            if (!ReferenceEquals(targetImage.fs, dst))
            {
                FrameSet orig = (targetImage.Tags["RSOrigImgFrames~"]) as FrameSet;
                if (ReferenceEquals(targetImage.fs, orig) == false)
                    targetImage.fs.Delete();

                targetImage.Size = dstSize;
                targetImage.bpp = byteDepth * 8;
                targetImage.fs = dst;
            }

            // An alias destination is brought to the target's size and bpp so it stays consistent
            // with the source it shares.
            if (dstImage != null && dstImage.IsAlias)
            {
                if (dstImage.Size != targetImage.Size)
                    dstImage.Size = targetImage.Size;
                dstImage.bpp = targetImage.bpp;
            }
        }

        public bool ResampleSetupFS(Size dstSize, ref int byteDepth, ref ZTRange zt, Image dstImage, ref Image targetImage, out Size srcSize, out FrameSet dst)
        {
            targetImage = null;
            dst = null;
            srcSize = Size.Empty;

            if (this.IsAlias)
            {
                zt = zt == null ? this.aliasRange : this.aliasRange.GetIntersection(zt);
                this.aliasSource.Resample(dstSize, byteDepth, zt, dstImage);
                return false;
            }

            // Depth is capped at 2 bytes: a request of 4 becomes 2 and a request of 1 stays 1.
            byteDepth = byteDepth < 1 ? Bpp : Math.Min(byteDepth, 2);
            zt = zt == null ? ZTRange.GetRange(this) : zt.GetIntersection(this);

            targetImage = dstImage;
            if (dstImage != null && dstImage.IsAlias) targetImage = dstImage.aliasSource;

            srcSize = this.Size;
            // Same size and same depth: there is no resampling, and a different target just
            // receives a full copy with matching z/t.
            if (dstSize == srcSize && byteDepth == this.Bpp)
            {
                if (targetImage != null && targetImage != this)
                    targetImage.CopyFrom(this, true);
                return false;
            }

            // Resampling changes what every alias would show, so their cached views are cleared
            // and the alias cache is dropped; later CreateAlias calls make fresh aliases. Modified
            // is reset as well.
            lock (aliasLock)
            {
                foreach (Image a in this.Aliases)
                    if (a != null && a.AliasSource == this)
                        FENDEVOManagedInterface.ClearCachedSVImage(a, 0, 0, a.Modified);

                aliases = null;
                base.Modified = false;
            }

            dst = null;
            if (targetImage != null)
            {
                targetImage.CopyZTDimsFrom(this);
                // The target's own set is reused only when it already has the destination size and
                // depth; otherwise a new set is allocated with the image's full Depth and Span.
                if (targetImage.Size == dstSize && targetImage.Bpp == byteDepth)
                    dst = targetImage.fs;
            }

            if (dst == null)
                dst = this.fs.Manager.Add(new Size4D(dstSize.Width * byteDepth, dstSize.Height, this.Depth, this.Span));

            return true; // setup done
        }

        /// <summary>
        /// Streams rows when either the source or destination frame would exceed 16 MiB; a
        /// 4096×4096 2-byte source streams. A fixed axis reads and writes index 0, and when both
        /// images are fixed on an axis the loop stops after its first index. Frames the source
        /// lacks are written as null.
        /// </summary>
        private void ResampleHelper(Size dstSize, int byteDepth, ZTRange zt, Image targetImage, ref Size srcSize, ref FrameSet dst)
        {
            // stream pixel rows if insufficient memory
            bool streamRows = Math.Max(srcSize.Width * srcSize.Height * Bpp, dstSize.Width * dstSize.Height * byteDepth) > 16777216L;
            for (int t = zt.T.Min; t <= zt.T.Max; t += zt.T.Interval)
            {
                for (int z = zt.Z.Min; z <= zt.Z.Max; z += zt.Z.Interval)
                {
                    int srcT = this.IsFixedT ? 0 : t;
                    int srcZ = this.IsFixedZ ? 0 : z;
                    int dstT = targetImage != null && targetImage.IsFixedT ? 0 : t;
                    int dstZ = targetImage != null && targetImage.IsFixedZ ? 0 : z;
                    if (this.fs.Contains(srcZ, srcT))
                    {
                        if (streamRows)
                        {
                            int row = 0;
                            IEnumerator<byte[]> rows = GetPixelRows(srcZ, srcT, true).GetEnumerator();
                            // Row resampling runs only when the size differs; each row is then
                            // converted from Bpp×8 to byteDepth×8 bits when the depths differ.
                            if (srcSize != dstSize)
                                rows = ImageUtil.ResampleIter(rows, this.Bpp, srcSize, dstSize, false);

                            if (this.Bpp == byteDepth)
                                while (rows.MoveNext()) dst.Write(rows.Current, srcZ, srcT, row++);
                            else
                                while (rows.MoveNext()) dst.Write(ImageUtil.Convert(rows.Current, this.Bpp * 8, byteDepth * 8, null, true), srcZ, srcT, row++);
                        }
                        else
                        {
                            byte[] pixels = this.fs.Read(srcZ, srcT);
                            // The in-memory path always runs Resample and Convert on the whole
                            // frame.
                            pixels = ImageUtil.Resample(pixels, srcSize, dstSize, false);
                            pixels = ImageUtil.Convert(pixels, this.Bpp * 8, byteDepth * 8, null, false);
                            dst.Write(pixels, dstZ, dstT);
                        }
                    }
                    else
                    {
                        dst.Write(null, dstZ, dstT);
                    }
                    if (this.IsFixedZ && targetImage != null && targetImage.IsFixedZ) break;
                }
                if (this.IsFixedT && targetImage != null && targetImage.IsFixedT) break;
            }
        }

        public Image CreateAlias(int z, int t)
        {
            // Alias for a single (z, t) point.
            return this.CreateAlias(ZTRange.GetPointRange(z, t));
        }

        public Image CreateAlias(ZTRange range)
        {
            lock (aliasLock)
            {
                // Asking an alias for its own range returns itself; any other range goes to the
                // source unchanged, so it is read in the source's coordinates.
                if (this.IsAlias) return range == this.aliasRange ? this : this.aliasSource.CreateAlias(range);
                if (this.aliases != null && this.aliases.ContainsKey(range))
                {
                    // A cached alias gets the source's current name and "Masks" tag before it is
                    // returned.
                    Image alias = this.aliases[range];

                    // propagate changes (e.g. name) to existing alias
                    if (alias.name != this.name) alias.name = this.name;
                    alias.tags["Masks"] = this.tags["Masks"]; // propagate synchronized mask changes to existing aliases (mask production is not an alias-only feature)

                    return alias;
                }

                Image newAlias = new Image();
                {
                    newAlias.field = this.field;
                    newAlias.location = this.location;
                    newAlias.units = this.units;
                    newAlias.bpp = this.bpp;
                    newAlias.type = this.type;
                    newAlias.IsFixedZ = this.IsFixedZ;
                    newAlias.IsFixedT = this.IsFixedT;
                    newAlias.name = this.name;
                    newAlias.ID = Guid.NewGuid();
                    // Tags are copied as a new table holding the same values, without "Uri"; XY
                    // comes from the source and z/t counts from the range.
                    newAlias.tags = new Hashtable(this.Tags);
                    newAlias.tags.Remove("Uri"); // Remove link to original image on disk

                    // alias specific
                    newAlias.aliasSource = this;
                    newAlias.aliasRange = range;
                    newAlias.extent = FourSpace.FromZT(range.Z.Count, range.T.Count, extent);
                    // The alias shares both frame sets, so writes through the alias land in the
                    // source's storage.
                    newAlias.fs = this.fs;
                    newAlias.fpfs = this.fpfs;
                }

                if (aliases == null) aliases = new Dictionary<ZTRange, Image>();
                aliases[range] = newAlias;
                return newAlias;
            }
        }

        /// <summary>
        /// Maps alias indices to source indices as Min + i×Interval, then collapses fixed axes to
        /// 0. With an alias Z range starting at 2 with interval 3, alias z = 1 reads source z 5.
        /// </summary>
        private void Adjust(ref int z, ref int t)
        {
            if (this.IsAlias)
            {
                ZTRange zt = this.aliasRange;
                z = zt.Z.Min + z * zt.Z.Interval;
                t = zt.T.Min + t * zt.T.Interval;
            }
            if (this.IsFixedZ) z = 0;
            if (this.IsFixedT) t = 0;
        }

        /// <summary>
        /// Returns whatever the frame set yields, which can be null when blankIfNull is false;
        /// blank frames are zero-filled at ByteDims.Area bytes. The array is cloned only when
        /// Protected.
        /// </summary>
        public byte[] GetPixels(int z, int t, bool blankIfNull = false)
        {
            {
                Adjust(ref z, ref t);
                byte[] pixels = this.fs.Read(z, t);
                if (blankIfNull && (pixels == null || pixels.Length == 0))
                    return new byte[this.ByteDims.Area];
                else
                    return Protected && pixels != null ? (byte[])pixels.Clone() : pixels;
            }
        }

        public byte[] GetPixels(int row, int z, int t, bool blankIfNull)
        {
            {
                Adjust(ref z, ref t);
                // A row read; the blank form is one row of ByteDims.Width zero bytes.
                byte[] rowPixels = this.fs.Read(z, t, row);
                if (blankIfNull && (rowPixels == null || rowPixels.Length == 0))
                    rowPixels = new byte[this.ByteDims.Width];
                return Protected && rowPixels != null ? (byte[])rowPixels.Clone() : rowPixels;
            }
        }

        /// <summary>
        /// Lazy: each row is read only when enumerated, and Height rows are yielded.
        /// </summary>
        public IEnumerable<byte[]> GetPixelRows(int z, int t, bool blankIfNull)
        {
            for (int y = 0; y < this.Height; y++)
                yield return this.GetPixels(y, z, t, blankIfNull);
        }

        public byte[] GetPixels(Rectangle area, int z, int t, bool blankIfNull = false)
        {
            {
                Rectangle imageArea = new Rectangle(0, 0, this.Width, this.Height);
                area.Intersect(imageArea);
                // A clipped area equal to the whole image, or to one full-width row, is served by
                // the frame or row readers.
                if (area == imageArea) return this.GetPixels(z, t, blankIfNull);
                if (area == new Rectangle(0, area.Y, Width, 1)) return this.GetPixels(area.Y, z, t, blankIfNull);

                // Only the partial-area paths below need mapped indices; the shortcuts above map
                // inside the methods they call.
                Adjust(ref z, ref t);

                try
                {
                    byte[] wse;

                    if (this.RowBased)
                    {
                        using (new BatchRwScope(this))
                        {
                            // Copies each row's byte span: an area at x 10, width 20, with 2-byte
                            // samples takes 40 bytes starting at byte 20. A missing row returns
                            // null unless blankIfNull, in which case its part stays zero.
                            int rowStart = area.X * this.Bpp;
                            int newRowLen = area.Width * this.Bpp;
                            wse = new byte[newRowLen * area.Height];
                            for (int i = 0; i < area.Height; i++)
                            {
                                byte[] row = this.fs.Read(z, t, area.Y + i);
                                if (row != null && row.Length > 0)
                                    Buffer.BlockCopy(row, rowStart, wse, i * newRowLen, newRowLen);
                                else if (!blankIfNull)
                                    return null;
                            }
                            return wse;
                        }
                    }

                    byte[] srcPixels = this.fs.Read(z, t);
                    if (!blankIfNull && (srcPixels == null || srcPixels.Length == 0))
                        return null;

                    wse = new byte[area.Width * area.Height * this.Bpp];
                    if (srcPixels != null)
                        ImageUtil.Copy(
                            srcPixels, Width, Height, area,
                            wse, area.Width, area.Height, 0, 0);

                    return wse;
                }
                catch (OutOfMemoryException)
                {
                    // rethrow because the 'return blankIfNull' doesn't work with some callers & GetPixelsFp() could add more residency.
                    throw;
                }
                catch (Exception e)
                {
                    // Failures other than running out of memory are logged, and the caller gets
                    // zeros or null according to blankIfNull.
                    LogMessenger.Default.NoteWithData("Unable to return image data.", e);
                    return blankIfNull ? new byte[area.Width * area.Height * this.Bpp] : null;
                }
            }
        }

        public void SetPixels(int z, int t, byte[] pixels)
        {
            // Empty input is ignored; any other length must be a full frame, for example 512×512
            // at 2 bytes = 524288.
            if (pixels == null || pixels.Length == 0) return;
            if (pixels.Length != this.Width * this.Height * this.Bpp)
                throw new ArgumentException(string.Format(
                    "Pixel data length ({0}) does not match image dimensions ({1}×{2}×{3}bpp = {4})",
                    pixels.Length, this.Width, this.Height, this.bpp, this.Width * this.Height * this.Bpp));

            // The extent is grown before Adjust so that a frame set exists and reaches index z/t
            // before the write.
            this.UpdateExtentToInclude(z, t);
            Adjust(ref z, ref t);
            if (Protected) pixels = (byte[])pixels.Clone();
            this.fs.Write(pixels, z, t);
            base.OnPropertyChanged(PixelsKey);
        }

        public void SetPixels(int row, int z, int t, byte[] pixels)
        {
            if (pixels == null) return;
            // A single row must be exactly Width×Bpp bytes; null is ignored, but an empty array
            // fails the length check.
            if (pixels.Length != this.Width * this.Bpp)
                throw new ArgumentException(string.Format(
                    "Pixel data length ({0}) does not match image row size ({1}×{2}bpp = {3})",
                    pixels.Length, this.Width, this.bpp, this.Width * this.Bpp));

            this.UpdateExtentToInclude(z, t);
            Adjust(ref z, ref t);
            if (Protected) pixels = (byte[])pixels.Clone();
            this.fs.Write(pixels, z, t, row);
            base.OnPropertyChanged(PixelsKey);
        }


        public void SetPixels(int z, int t, FENDEVO.IPixelRowSource pixels, bool reinitIfNewDims = true)
        {
            if (pixels == null) return;
            // On mismatch it throws when reinit is off, or for an alias whose precision already
            // matches. Otherwise only one adjustment is made: a precision change (which
            // reallocates and drops data) takes priority over resizing XY, and resizing keeps
            // depth and span at least z+1 and t+1.
            if (pixels.Precision != this.bpp || pixels.Width != this.Width || pixels.Height != this.Height)
            {
                if (!reinitIfNewDims || this.IsAlias && pixels.Precision == this.bpp)
                    throw new ArgumentException(string.Format(
                        "IPixelRowSource dimensions ({0}×{1}×{2}bpp) do not match image dimensions ({3}×{4}×{5}bpp)",
                        pixels.Width, pixels.Height, pixels.Precision, this.Width, this.Height, this.bpp));

                if (pixels.Precision != this.bpp)
                    Precision = pixels.Precision;
                else
                    Extent = new FourSpace(pixels.Width, pixels.Height, Math.Max(Depth, z + 1), Math.Max(Span, t + 1));
            }

            this.UpdateExtentToInclude(z, t);
            Adjust(ref z, ref t);

            if (this.RowBased)
            {
                // Protected is forced off for the row writes and restored when the scope is
                // disposed.
                using (new BatchRwScope(this, false))
                    for (int row = 0; row < pixels.Height; row++)
                        this.fs.Write(pixels.GetRow(row), z, t, row);
            }
            else
                this.fs.Write(pixels.GetData(), z, t);

            base.OnPropertyChanged(PixelsKey);
        }

        /// <summary>
        /// The value's low Bpp bytes from BitConverter are written into the frame or row, so at 2
        /// bytes 300 stores 0x2C then 0x01. Bounds are checked against Depth and Span before Adjust
        /// maps the indices.
        /// </summary>
        public void SetPixel(int z, int t, int x, int y, int value)
        {
            if (value < 0) throw new ArgumentException("Value must be positive");
            if (x < 0 || x >= Width || y < 0 || y >= Height || z < 0 || z >= Depth || t < 0 || t >= Span)
                throw new ArgumentException("Pixel position not within image");

            int bpp = this.Bpp;
            int offset;
            byte[] pixels;

            if (this.RowBased)
            {
                pixels = this.GetPixels(y, z, t, true);
                offset = x * bpp;
            }
            else
            {
                pixels = this.GetPixels(z, t, true);
                offset = (y * this.Width + x) * bpp;
            }

            byte last = pixels[offset];

            byte[] bytes = BitConverter.GetBytes(value);
            for (int i = 0; i < bpp; i++) pixels[offset + i] = bytes[i];

            if (Protected) pixels = (byte[])pixels.Clone();
            if (this.RowBased)
                this.fs.Write(pixels, z, t, y);
            else
                this.fs.Write(pixels, z, t);

            base.OnPropertyChanged(PixelsKey);
        }

        /// <summary>
        /// Grows to cover the index: Depth 3 with z = 5 becomes Depth 6. An alias grows its source
        /// instead. A frame set is created if none exists.
        /// </summary>
        private void UpdateExtentToInclude(int z, int t)
        {
            if (this.IsAlias)
            {
                this.aliasSource.UpdateExtentToInclude(z, t);
                return;
            }
            if (z >= Depth || t >= Span)
            {
                z = Math.Max(z + 1, Depth); // zero based
                t = Math.Max(t + 1, Span);

                // extend image region if writing outside existing bounds
                Extent = FourSpace.FromZT(z, t, extent);
            }
            if (this.fs == null)
                this.fs = FrameManager.Default.Add(this.ByteDims);
        }

        public int GetAxisExtent(Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return this.Width;
                case Axis.Y: return this.Height;
                case Axis.Z: return this.Depth;
                case Axis.T: return this.Span;
                default: throw new ArgumentException("Invalid axis");
            }
        }

        /// <summary>
        /// Out-of-range positions and missing data both return 0, the same as a zero sample. Bytes
        /// are assembled little-endian, so 0x2C then 0x01 gives 300.
        /// </summary>
        public int GetPixel(int x, int y, int z, int t)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height || z < 0 || z >= Depth || t < 0 || t >= Span)
                return 0;

            int bpp = this.Bpp;
            int offset;
            byte[] pixels;

            if (this.RowBased)
            {
                pixels = this.GetPixels(y, z, t, false);
                offset = x * bpp;
            }
            else
            {
                pixels = this.GetPixels(z, t, false);
                offset = (y * this.Width + x) * bpp;
            }

            if (pixels == null || offset < 0 || offset > pixels.Length - bpp)
                return 0;

            int value = pixels[offset];
            for (int i = 1; i < bpp; i++) value |= (pixels[offset + i] << (8 * i));
            return value;
        }

        /// <summary>
        /// Reads the raw float straight from fpfs without Adjust; missing float data or positions
        /// outside the image return NaN.
        /// </summary>
        public float GetPixelFp(int x, int y, int z, int t)
        {
            if (fpfs == null || x < 0 || x >= Width || y < 0 || y >= Height || z < 0 || z >= Depth || t < 0 || t >= Span)
                return Single.NaN;

            int offset;
            byte[] pixels;

            if (this.RowBased)
            {
                pixels = this.fpfs.Read(z, t, y);
                offset = x * sizeof(float);
            }
            else
            {
                pixels = this.fpfs.Read(z, t);
                offset = (y * this.Width + x) * sizeof(float);
            }

            if (pixels == null || offset < 0 || offset > pixels.Length - sizeof(float))
                return Single.NaN;

            return BitConverter.ToSingle(pixels, offset);
        }

        /// <summary>
        /// Returns Width values pre-filled with NaN, so a missing frame or row comes back as all
        /// NaN.
        /// </summary>
        public float[] GetPixelsFp(int row, int z, int t, bool blankIfNull)
        {
            int offset;
            byte[] pixels;

            if (this.RowBased)
            {
                pixels = this.fpfs.Read(z, t, row);
                offset = 0;
            }
            else
            {
                pixels = this.fpfs.Read(z, t);
                offset = row * this.Width * sizeof(float);
            }

            float[] retPixels = new float[this.Width];
            for (int i = 0; i < retPixels.Length; i++)
                retPixels[i] = Single.NaN;

            if (pixels == null || offset < 0 || offset > pixels.Length - sizeof(float))
                return retPixels;

            for (int i = 0; i < retPixels.Length; i++)
            {
                retPixels[i] = BitConverter.ToSingle(pixels, offset);
                offset += sizeof(float);
            }

            return retPixels;
        }

        /// <summary>
        /// Writes a zero frame at (z, t), growing the extent first if needed; row-based images are
        /// zeroed row by row inside a scope with Protected off.
        /// </summary>
        public void FillBlock(int z, int t)
        {
            this.UpdateExtentToInclude(z, t);
            Adjust(ref z, ref t);
            if(this.RowBased)
            {
                using(new BatchRwScope(this, false))
                {
                    int len = ByteDims.Width;
                    for(int h = 0; h < this.Height; h++)
                        this.fs.Write(new byte[len], z, t, h);
                }
            }
            else
                this.fs.Write(new byte[this.ByteDims.Area], z, t);
            base.OnPropertyChanged(PixelsKey);
        }

        public override void FlipZT()
        {
            // Refused for aliases because transposing the shared frames would rearrange the
            // source's data.
            if (this.IsAlias) throw new InvalidOperationException("Image is an alias");
            base.FlipZT();
            this.fs.Transpose();
        }

        public void ReverseDim(FrameDimsZT dim)
        {
            if (this.IsAlias) throw new InvalidOperationException("Image is an alias");
            // Other enum values leave the frames unchanged.
            switch (dim)
            {
                case FrameDimsZT.T:
                    this.fs.ReverseT();
                    break;
                case FrameDimsZT.Z:
                    this.fs.ReverseZ();
                    break;
            }
        }

        /// <summary>
        /// The new depth is read back from the frame set after removal, and the Extent setter then
        /// resizes to match.
        /// </summary>
        public void RemoveZs(int z, int count)
        {
            lock (aliasLock)
            {
                if (this.IsAlias) throw new InvalidOperationException("The image is an alias");
                if (this.IsFixedT) throw new InvalidOperationException("The image is fixed in time");
                this.fs.RemoveZs(z, count);
                this.Extent = FourSpace.FromZ(this.fs.Dimensions.Depth, this.extent);
            }
        }

        /// <summary>
        /// As RemoveZs, the span is read back from the frame set once the frames are gone.
        /// </summary>
        public void RemoveTs(int t, int count)
        {
            lock (aliasLock)
            {
                if (this.IsAlias) throw new InvalidOperationException("The image is an alias");
                if (this.IsFixedT) throw new InvalidOperationException("The image is fixed in time");
                this.fs.RemoveTs(t, count);
                this.Extent = FourSpace.FromT(this.fs.Dimensions.Span, this.extent);
            }
        }
        #endregion

        /// <summary>
        /// Name, the four sizes and bits per sample, with an alias marker.
        /// </summary>
        public override string ToString()
        {
            return StringUtil.With("Image: {} ({}×{}×{}×{}×{}){}",
                Name, Width, Height, Depth, Span, bpp,
                IsAlias ? " [alias]" : "");
        }

        /// <summary>
        /// The first scope opened on an image becomes its currentAccess, so Outermost is true only
        /// for that one; nested scopes leave it alone, and only the outermost clears it on Dispose.
        /// A forced Protected value is applied only if it differs, and the previous value is
        /// restored on Dispose.
        /// </summary>
        public class BatchRwScope : IDisposable
        {
            private bool? oldProtected = null;
            private Image image;

            public bool Outermost => ReferenceEquals(image.currentAccess, this);

            public BatchRwScope(Image image) : this(image, null)
            {
            }

            public BatchRwScope(Image image, bool? forceProtected)
            {
                if (image == null) throw new NullReferenceException();
                this.image = image;
                if (image.currentAccess == null) image.currentAccess = this;
                if (forceProtected != null && image.Protected != forceProtected.Value)
                {
                    oldProtected = image.Protected;
                    image.Protected = forceProtected.Value;
                }
            }

            public void Dispose()
            {
                if (ReferenceEquals(image.currentAccess, this))
                    image.currentAccess = null;
                if (oldProtected != null) image.Protected = oldProtected.Value;
            }
        }

        /// <summary>
        /// Outermost open BatchRwScope on this image, or null; only BatchRwScope sets and clears
        /// it.
        /// </summary>
        private BatchRwScope currentAccess;
    }
}
