using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// User defined image attributes.  Not including the actual pixels.
    /// Only those attributes relevant to the specialization of the framework are settable.
    /// Also some convenience and filtering features.
    /// </summary>
    [Serializable]
    public class ImageMetaData : ICloneable
    {
        /// <summary>
        /// Gets or sets the image's identifier.
        /// This code does not currently make any use of this value.
        /// </summary>
        public Guid ID = Guid.Empty;

        /// <summary>
        /// Gets or sets a descriptive name for this image.
        /// The semantics of this value are specialization specific.
        /// </summary>
        public string Name;

        /// <summary>
        /// Gets or sets the location from which this image was loaded.
        /// </summary>
        public string Location;

        /// <summary>
        /// Gets or sets a supplemental stream with image data to be used for loading when <see cref="Location"/> is unavailable.
        /// </summary>
        [NonSerialized]
        public Stream StreamHandle;

        /// <summary>
        /// Gets or sets the original encoding of this image.
        /// </summary>
        public ImageFileFormat Encoding;

        /// <summary>
        /// Gets or sets the method used to compress the image.
        /// <see cref="CompressionType.Unknown"/> or <see cref="CompressionType.Uncompressed"/> if unknown or irrelevant.
        /// </summary>
        public CompressionType Compression;

        /// <summary>
        /// Gets or sets the image's width in each of the SpatioTemporal
        /// dimensions that follow this layout.
        /// </summary>
        public int Width;

        /// <summary>
        /// Gets or sets the image's height in each of the SpatioTemporal
        /// dimensions that follow this layout.
        /// </summary>
        public int Height;

        /// <summary>
        /// Gets or sets the image's zDepth.  Organized after <see cref="Width"/> and <see cref="Height"/> in memory.
        /// Usually the confocal Z-stack dimension.
        /// </summary>
        public int Depth;

        /// <summary>
        /// Gets or sets the image's tSpan.  Organized after <see cref="Width"/>,
        /// <see cref="Height"/>, and <see cref="Depth"/> in memory.Usually the
        /// time-dependent (i.e movie) dimension.
        /// </summary>
        public int Span;

        /// <summary>
        /// Gets or sets the image's cChannels. Organized after <see cref="Width"/>,
        /// <see cref="Height"/>, <see cref="Depth"/>, and <see cref="Span"/> in memory.
        /// Usually, the spectral channel of laser excitation and fluorescence emission.
        /// </summary>
        public int Channels;

        /// <summary>
        /// Gets or sets the size in bits of each pixel in the original image.
        /// This is <em>not</em> necessarily a multiple of 8.
        /// The possible values are specific to underlying data
        /// types (and indirectly to processor architectures).
        /// </summary>
        public int Precision;

        /// <summary>
        /// When set, these reflect the precision (bit depth per pixel), width, and height for
        /// each observable layer in this image (such as after an underlying multi-component image is split).
        /// If this property is not assigned, the <see cref="Precision"/>, <see cref="Width"/> and <see cref="Height"/> properties apply.
        /// </summary>
        public List<int[]> LayerDims;

        /// <summary>
        /// When set, these reflect the precision (bit depth per pixel), width, and height for
        /// each observable layer (internal and/or overlay) in this image.
        /// If this property is not assigned, the <see cref="Precision"/> property applies.
        /// Always use the <see cref="GetPrecision"/> convenience method to determine the actual value.
        /// </summary>
        public List<int> LayerPrecisions;

        /// <summary>
        /// When set, these reflect the type (<see cref="LayerType"/>) of each observable layer (internal and/or overlay) in this image.
        /// If this property is not assigned, all layers are presumed to be internal.
        /// Note: the <see cref="Channels"/> property is expected to match the number of internal
        /// layers, which is also the number of elements in <see cref="LayerColors"/>.
        /// </summary>
        public List<int> LayerTypes;

        /// <summary>
        /// When set, reflects the optional names applied to each observable layer <em>in totality</em>,
        /// both internal and/or overlay layers.  If this property is not assigned, either no label will
        /// be available or the fallback values provided by specializations may apply.  Also see <see cref="GetName"/>.
        /// </summary>
        public List<string> LayerNames;

        /// <summary>
        /// When set, reflects the optional colors applied to each observable layer <em>in totality</em>,
        /// both internal and/or overlay layers.  If this property is not assigned, no gamma will apply.
        /// The specialization <em>may</em> further require this property
        /// to be set in the case where multiple colors are overlaid.
        /// Also see <see cref="GetName"/>.
        /// </summary>
        public List<Color> LayerColors;

        /// <summary>
        /// When set, reflects the FOV that each observable layer (internal and/or overlay) in this image is associated with.
        /// If this property is not assigned, no FOV grouping is assumed. Note that this applies only during Axial FOV scans,
        /// and is used by <see cref="LayerTypesFor"/>, <see cref="LayerTagsFor"/>, <see cref="LayerColorsFor"/>, and <see cref="LayerNamesFor"/>
        /// to group layers by FOV.
        /// </summary>
        public List<int> LayerFovs;

        /// <summary>
        /// Gets or sets the minimum pixel value for this image.
        /// This is optional.  A default value (Int.MaxValue) is assigned to this field.
        /// It may only
        /// be assigned by specialization code, since it is particularly sensitive to bit
        /// depth and sign interpretation.  The semantics of this transient field
        /// are specialization defined.  It is strongly recommended that when
        /// this value is assigned that a block of pixel data is also supplied vis-a-vis
        /// the 2nd argument of IAnaltysImage.Load().
        /// </summary>
        public int MinPixelValue = Int32.MaxValue;

        /// <summary>
        /// Gets or sets the maximum pixel value for this image.
        /// This is optional.  A default value (Int.MinValue) is assigned to this field.
        /// It may only
        /// be assigned by specialization code, since it is particularly sensitive to bit
        /// depth and sign interpretation.
        /// The semantics of this transient field are specialization defined.  It is
        /// strongly recommended that when this value is assigned that a block of pixel
        /// data is also supplied vis-a-vis the 2nd argument of IAnaltysImage.Load().
        /// </summary>
        public int MaxPixelValue = Int32.MinValue;

        /// <summary>
        /// Gets or sets the theoretical maximum pixel value that may occur for this image.
        /// This may only
        /// be assigned by specialization code, since it is particularly sensitive to bit
        /// depth and sign interpretation. The actual min and max pixel values may be lower,
        /// still.  The semantics of this transient field
        /// are specialization defined.  It is strongly recommended that when this value is assigned that a
        /// block of pixel data is also supplied vis-a-vis the 2nd argument of IAnaltysImage.Load().
        /// </summary>
        public int DeviceMax = -1;

        /// <summary>
        /// Gets or sets the maximum value for this image.
        /// Used only by specialization code.
        /// </summary>
        public double ImageMax = Double.NaN;

        /// <summary>
        /// Gets or sets the minimum value for this image.
        /// Used only by specialization code.
        /// </summary>
        public double ImageMin = Double.NaN;

        /// <summary>
        /// Gets or sets the lateral position of the image center in microns.
        /// Used only by specialization code.
        /// </summary>
        public double Xum = Double.NaN;

        /// <summary>
        /// Gets or sets the vertical position of the image center in microns.
        /// Used only by specialization code.
        /// </summary>
        public double Yum = Double.NaN;

        /// <summary>
        /// Gets or sets the focus position of the image center in microns.
        /// Used only by specialization code.
        /// </summary>
        public double Zum = Double.NaN;

        /// <summary>
        /// Gets or sets the home position of the focus axis in microns, where <see cref="Zum"/> is a counter relative.
        ///  Used only by specialization code.
        /// </summary>
        public int ZHome = -1;

        /// <summary>
        /// Gets or sets the time at which this image was captured, in absolute time, as milliseconds since the UNIX emport.
        /// Used only by specialization code.
        /// </summary>
        public double Tms = Double.NaN;

        /// <summary>
        /// Gets or sets the time at which each wavelength of this images was captured, in absolute time, as milliseconds since the UNIX emport.
        /// Each value is checked against <see cref="Tms"/>.  Used only by specialization code.
        /// </summary>
        public double[] Timestamps;

        /// <summary>
        /// Gets or sets the video framerate at which this image was captured, in frames per second.
        /// Used only by specialization code.
        /// </summary>
        public double FPS = Double.NaN;

        /// <summary>
        /// Gets or sets the control quality post for this image indicating "OK" or "Fail".
        /// Used only by specialization code.
        /// </summary>
        public string CQResult;

        /// <summary>
        /// Gets or sets whether this is a multi-component image, whose layers will need to be split.
        /// </summary>
        [NonSerialized]
        public bool IsMultiComponent;

        /// <summary>
        /// Get or sets the name of the "Sheet" that describes the "Tags" associated with this image that
        /// correspond to object-based (World-based) coordinates. <em>FOVs are only supported for the Z-axis</em>.
        /// </summary>
        public string FovTagSheet
        {
            // Reads slot 0 of FovTagSheets, so this is null when FovTagSheets is null or empty.
            get => FovTagSheetFor(0);
            set
            {
                // A null or empty array is replaced by a one-element array; otherwise only slot 0
                // is overwritten and any later FOV sheets are kept.
                if (ArrayUtil.IsNullOrEmpty(FovTagSheets)) FovTagSheets = new[] { value };
                else FovTagSheets[0] = value;
            }
        }

        /// <summary>
        /// Get or sets the names of the "Sheet" that describes the "Tags" associated with this image that
        /// correspond to object-based (World-based) coordinates. <em>FOVs are only supported for the Z-axis</em>.
        /// Use <see cref="FovTagSheetFor"/>to retrieve the "Sheet" for a specific FOV.
        /// </summary>
        public string[] FovTagSheets;

        /// <summary>
        /// Gets or sets "Tags" that are attached to individual layers.  This property is only assigned
        /// if there is at least one tag attached to at least one layer in the image.  Individual
        /// dictionaries may be null, if there are no tags associated with a particular layer.
        /// </summary>
        public List<IDictionary> LayerTags;

        DisplayMix displayMix;



        /// <summary>
        /// Gets the basic dimensions of this image: width, height, depth, span and channels.
        /// </summary>
        public int[] Dims => new[] { Width, Height, Depth, Span, Channels };

        /// <summary>
        /// Gets the planar dimensions and precision of this image.
        /// </summary>
        public SizeDepth DimsXY => new SizeDepth(Width, Height, Precision);

        /// <summary>
        /// Gets or sets the display options for this image.
        /// </summary>
        public DisplayMix DisplayOptions
        {
            [DebuggerStepThrough]
            get => displayMix;
            [DebuggerStepThrough]
            set => displayMix = value;
        }

        /// <summary>
        /// Gets the number of planes in this image.
        /// </summary>
        public int SizeZTC => Depth * Span * Channels;

        /// <summary>
        /// Gets the size in bytes of a single plane of this image.
        /// </summary>
        public long SizeXY => ((long)Width) * Height * (Precision / 8);

        /// <summary>
        /// Gets the size in bytes of all planes of this image.
        /// </summary>
        public long SizeXYZTC => SizeXY * SizeZTC;

        /// <summary>
        /// Gets whether all assigned per-layer lists hold the same number of entries.
        /// </summary>
        public bool LayersMatch
        {
            get
            {
                // min starts high and max starts low, so the first assigned list sets both.
                int min = Int32.MaxValue;
                int max = Int32.MinValue;
                if (LayerDims != null) MathUtil.MinMax(LayerDims.Count, ref min, ref max);
                if (LayerPrecisions != null) MathUtil.MinMax(LayerPrecisions.Count, ref min, ref max);
                if (LayerTypes != null) MathUtil.MinMax(LayerTypes.Count, ref min, ref max);
                if (LayerNames != null) MathUtil.MinMax(LayerNames.Count, ref min, ref max);
                if (LayerColors != null) MathUtil.MinMax(LayerColors.Count, ref min, ref max);
                if (LayerFovs != null) MathUtil.MinMax(LayerFovs.Count, ref min, ref max);
                if (LayerTags != null) MathUtil.MinMax(LayerTags.Count, ref min, ref max);
                // An unassigned list does not count. With no lists assigned, min stays at
                // Int32.MaxValue and the result is true; otherwise every assigned list must have
                // the same count, e.g. counts 3 and 3 give true, and 3 and 4 give false.
                return min == max || min == Int32.MaxValue;
            }
        }



        /// <summary>
        /// Constructs an image metadata holder for an image at the specified location.
        /// </summary>
        /// <param name="location">the file pathname of the corresponding image.</param>
        /// <param name="stream">a supplemental stream</param>
        public ImageMetaData(string location = null, Stream stream = null)
        {
            // A location with a protocol is kept exactly as given; only other paths have their
            // directory separators normalized.
            Location = FileUtil.HasProtocol(location) ? location : FileUtil.NormalizeDirSeps(location);
            StreamHandle = stream;
        }



        /// <summary>
        /// Constructs an image metadata holder from the specified dimensions, which are all useful to this system.
        /// </summary>
        /// <param name="width">the x dimension</param>
        /// <param name="height">the y dimension</param>
        /// <param name="channels">the number of spectral (or aggregate light) channels</param>
        /// <param name="precision">the number of bits (not bytes) that each pixel
        /// occupies in memory.</param>
        public ImageMetaData(int width, int height, int channels, int precision)
        {
            SetDims(width, height, 1, 1, channels);
            Precision = precision;
        }



        /// <summary>
        /// A convenience constructor for specifying all dimensional components
        /// that are of relevance throughout this system. More complicated image layouts,
        /// fov layouts and colors must be layered on top of these numbers.
        /// </summary>
        /// <param name="width">the x dimension</param>
        /// <param name="height">the y dimension</param>
        /// <param name="depth">the camera optical axis dimension aka z dimension</param>
        /// <param name="span">time dimension or any extra dimension aka t dimension</param>
        /// <param name="channels">the nimber of spectral channels</param>
        /// <param name="precision">the number of bits (not bytes) that each pixel
        /// occupies in memory.</param>
        public ImageMetaData(int width, int height, int depth, int span, int channels, int precision)
        {
            SetDims(width, height, depth, span, channels);
            Precision = precision;
        }



        public ImageMetaData Clone()
        {
            // The object initializer runs after the parameterless-default constructor, so the
            // copied Location replaces the constructor's normalized null. StreamHandle and
            // CQResult are not carried over.
            var clone = new ImageMetaData
            {
                ID = ID,

                Name = Name,
                Location = Location,

                Width = Width,
                Height = Height,
                Depth = Depth,
                Span = Span,
                Channels = Channels,
                Precision = Precision,

                Encoding = Encoding,
                Compression = Compression,

                MinPixelValue = MinPixelValue,
                MaxPixelValue = MaxPixelValue,
                DeviceMax = DeviceMax,
                ImageMax = ImageMax,
                ImageMin = ImageMin,
                Xum = Xum,
                Yum = Yum,
                Zum = Zum,
                ZHome = ZHome,
                Tms = Tms,

                FPS = FPS,

                IsMultiComponent = IsMultiComponent
            };

            // Arrays and lists are copied so that editing the clone does not change this instance.
            // The element values themselves are shared.
            if (Timestamps != null) clone.Timestamps = (double[])Timestamps.Clone();

            if (displayMix != null) clone.DisplayOptions = displayMix.Clone();

            if (LayerDims != null)
            {
                clone.LayerDims = new List<int[]>();
                // Each dimension array is cloned. A null entry in LayerDims would throw here.
                foreach (var dims in LayerDims) clone.LayerDims.Add((int[])dims.Clone());
            }
            if (LayerPrecisions != null) clone.LayerPrecisions = new List<int>(LayerPrecisions);
            if (LayerTypes != null) clone.LayerTypes = new List<int>(LayerTypes);
            if (LayerNames != null) clone.LayerNames = new List<string>(LayerNames);
            if (LayerColors != null) clone.LayerColors = new List<Color>(LayerColors);
            if (LayerFovs != null) clone.LayerFovs = new List<int>(LayerFovs);

            // All FOV sheet names are carried over in a copied array.
            if (FovTagSheets != null) clone.FovTagSheets = (string[])FovTagSheets.Clone();

            if (LayerTags != null)
            {
                clone.LayerTags = new List<IDictionary>();
                foreach (IDictionary tags in LayerTags)
                {
                    if (tags == null)
                    {
                        clone.LayerTags.Add(null);
                        continue;
                    }
                    // Each tag dictionary becomes a new Hashtable with shallow copies of its
                    // entries, whatever the source dictionary type was. Null entries stay null so
                    // layer indices remain aligned.
                    var cloneTags = new Hashtable(tags.Count);
                    foreach (DictionaryEntry de in tags) cloneTags.Add(de.Key, de.Value);
                    clone.LayerTags.Add(cloneTags);
                }
            }

            return clone;
        }
        object ICloneable.Clone() => Clone();



        /// <summary>
        /// Duplicates just the basic dimensional attributes of this image
        /// exactly, a capability that is more economical than a full clone.
        /// </summary>
        /// <returns></returns>
        public ImageMetaData CloneDims()
            => new ImageMetaData
            {
                Width = Width,
                Height = Height,
                Depth = Depth,
                Span = Span,
                Channels = Channels,
                Precision = Precision,
            };


        /// <summary>
        /// Convenience routine for retrieving the value of layer names for this image.
        /// If layer names have not been set, a default value is returned instead.
        /// The returned value is never null.
        /// </summary>
        /// <param name="layer">the image layer to inquire about.</param>
        /// <param name="fallback">the default name to return.</param>
        /// <returns>the name of the indicated image layer</returns>
        public string GetName(int layer, string fallback)
        {
            // Out-of-range or negative indices, a missing list and a null entry all fall back. An
            // empty-string name is returned as it is.
            if (LayerNames == null || layer < 0 || layer >= LayerNames.Count) return fallback;
            return LayerNames[layer] ?? fallback;
        }



        /// <summary>
        /// Convenience method for checking the precision (in bits-per-pixel)
        /// for an indicated layer, or the entire image.
        /// </summary>
        /// <param name="layer">the layer to retrieve the precision from.</param>
        /// <returns>the depth (in bits) of that image or image layer.</returns>
        public int GetPrecision(int layer)
        {
            // Falls back to the image-wide Precision when there is no per-layer value for this
            // index.
            if (LayerPrecisions == null || layer < 0 || layer >= LayerPrecisions.Count) return Precision;
            return LayerPrecisions[layer];
        }



        public int GetWidth(int layer)
        {
            // LayerDims entries are laid out as {width, height, depth, span}; index 0 is the
            // width.
            if (LayerDims == null || layer < 0 || layer >= LayerDims.Count) return Width;
            return LayerDims[layer][0];
        }



        public int GetHeight(int layer)
        {
            if (LayerDims == null || layer < 0 || layer >= LayerDims.Count) return Height;
            return LayerDims[layer][1];
        }



        /// <summary>
        /// This has the same integer division by 8 as SizeXY, applied to the per-layer values.
        /// </summary>
        public long GetSizeXY(int layer)
            => ((long)GetWidth(layer)) * GetHeight(layer) * (GetPrecision(layer) / 8);


        public int GetDepth(int layer)
        {
            // Unlike GetWidth and GetHeight, this also falls back when LayerTypes is unassigned,
            // even if LayerDims is set.
            if (LayerTypes == null || LayerDims == null || layer < 0 || layer >= LayerDims.Count) return Depth;
            return LayerDims[layer][2];
        }



        public int GetSpan(int layer)
        {
            // This has the same LayerTypes condition as GetDepth; index 3 is the span.
            if (LayerTypes == null || LayerDims == null || layer < 0 || layer >= LayerDims.Count) return Span;
            return LayerDims[layer][3];
        }



        public int GetSize(Dimension dim)
        {
            // Unspecified returns 0, not 1. Any other combination of flags multiplies the selected
            // extents, e.g. X|Y on 512 x 256 gives 131072.
            if (dim == Dimension.Unspecified) return 0;
            int size = 1;
            if ((dim & Dimension.X) != 0) size *= Width;
            if ((dim & Dimension.Y) != 0) size *= Height;
            if ((dim & Dimension.Z) != 0) size *= Depth;
            if ((dim & Dimension.T) != 0) size *= Span;
            if ((dim & Dimension.C) != 0) size *= Channels;
            return size;
        }



        /// <summary>
        /// This is a convenience for setting the highest-order commonly used universal
        /// dimensions of this image. Additional dimensions are available. Once this object is
        /// created, these values can also be modified or set through their backing fields.
        /// </summary>
        /// <param name="xdim">the x dimension.</param>
        /// <param name="ydim">the y dimension.</param>
        public void SetDims(int xdim, int ydim)
            => SetDims(xdim, ydim, 1, 1, 1);

        /// <summary>
        /// Channels defaults to 1.
        /// </summary>
        public void SetDims(int xdim, int ydim, int zdim, int tdim)
            => SetDims(xdim, ydim, zdim, tdim, 1);

        public void SetDims(int xdim, int ydim, int zdim, int tdim, int c)
        {
            Width = xdim;
            Height = ydim;
            Depth = zdim;
            Span = tdim;
            Channels = c;
        }
        public void SetDimsFrom(ImageMetaData other)
            => SetDims(other.Width, other.Height, other.Depth, other.Span, other.Channels);

        /// <summary>
        /// These are the same sentinels as the field initializers, so a later min/max pass can
        /// lower and raise them from any first pixel.
        /// </summary>
        public void ResetMinMax()
        {
            MinPixelValue = Int32.MaxValue;
            MaxPixelValue = Int32.MinValue;
        }


        /// <summary>
        /// Negative layer indices are not checked here and would throw once a list is assigned. A
        /// null LayerDims entry falls back to Width and Height.
        /// </summary>
        public void GetLayerInfo(int layer, out int precision, out int width, out int height)
        {
            precision = Precision;
            if (LayerPrecisions != null && layer < LayerPrecisions.Count) precision = LayerPrecisions[layer];
            width = Width;
            height = Height;
            if (LayerDims != null && layer < LayerDims.Count && LayerDims[layer] != null)
            {
                width = LayerDims[layer][0];
                height = LayerDims[layer][1];
            }
        }



        /// <summary>
        /// This works the same as the three-value overload, and also reads depth (index 2) and span
        /// (index 3) from the layer entry.
        /// </summary>
        public void GetLayerInfo(int layer, out int precision, out int width, out int height, out int depth, out int span)
        {
            precision = Precision;
            if (LayerPrecisions != null && layer < LayerPrecisions.Count) precision = LayerPrecisions[layer];
            width = Width;
            height = Height;
            depth = Depth;
            span = Span;
            if (LayerDims != null && layer < LayerDims.Count && LayerDims[layer] != null)
            {
                width = LayerDims[layer][0];
                height = LayerDims[layer][1];
                depth = LayerDims[layer][2];
                span = LayerDims[layer][3];
            }
        }



        /// <summary>
        /// Both lists are padded up to the index so the assignment is in range. Padding uses
        /// precision 0 and dims {0,0,1,1}, so earlier gap layers read as zero-sized until they are
        /// set.
        /// </summary>
        public void SetLayerInfo(int layer, int precision, int width, int height, int depth, int span)
        {
            if (LayerPrecisions == null) LayerPrecisions = new List<int>();
            for (int n = LayerPrecisions.Count; n <= layer; ++n) LayerPrecisions.Add(0);
            LayerPrecisions[layer] = precision;
            if (LayerDims == null) LayerDims = new List<int[]>();
            for (int n = LayerDims.Count; n <= layer; ++n) LayerDims.Add(new int[] { 0, 0, 1, 1 });
            LayerDims[layer] = new[] { width, height, depth, span };
        }



        /// <summary>
        /// Appends a new layer to this image,  and all per-layer attributes (names, colors, bit depth, fovs).
        /// Do not use this function prior to setting up your image layout
        /// into this header.  Layout must be specified prior to pixel data so that pixel data may be transferred.
        /// </summary>
        /// <param name="type">the overlay type <see cref="LayerType"/></param>
        /// <param name="name">the name to associate with the overlay layer</param>
        /// <param name="color">the color to associate with the overlay layer</param>
        /// <param name="opacity">the opacity to apply to his overlay when displaying it (0.0=invisible, 1.0=fully obscuring of all lower layers).</param>
        /// <param name="isOverlayOn">on creation visiblity state when loaded by others</param>
        /// <param name="precision">optional per-layer bit precision override (<see cref="Precision"/> is the default).</param>
        /// <param name="width">optional per-layer width override (<see cref="Width"/> is the default).</param>
        /// <param name="height">optional per-layer height override (<see cref="Height"/> is the default).</param>
        /// <param name="depth">optional per-layer depth override (<see cref="Depth"/> is the default).</param>
        /// <param name="span">optional per-layer span override (<see cref="Span"/> is the default).</param>
        /// <param name="fixedZ">if true, indicate the z slice for this image is fixed, stored in <see cref="LayerTags"/>.</param>
        /// <param name="fixedT">if true, indicate the time point for this image is fixed, stored in <see cref="LayerTags"/>.</param>
        public void AddLayer(int type, string name, Color color, float opacity, bool isOverlayOn, int precision, int width,
            int height, int depth, int span, bool fixedZ, bool fixedT, Guid id)
        {
            // The new layer index is taken from LayerTypes alone. The other lists are only padded
            // up to it, so if a list is already longer, an existing entry is overwritten rather
            // than appended. LayerFovs is not extended.
            int layer = LayerTypes == null ? 0 : LayerTypes.Count;
            if (LayerTypes == null) LayerTypes = new List<int>();
            for (int n = LayerTypes.Count; n <= layer; ++n) LayerTypes.Add(0);
            LayerTypes[layer] = type;
            if (LayerNames == null) LayerNames = new List<string>();
            for (int n = LayerNames.Count; n <= layer; ++n) LayerNames.Add("");
            LayerNames[layer] = name;
            if (LayerColors == null) LayerColors = new List<Color>();
            for (int n = LayerColors.Count; n <= layer; ++n) LayerColors.Add(Color.Empty);
            LayerColors[layer] = color;
            if (LayerTags == null) LayerTags = new List<IDictionary>();
            for (int n = LayerTags.Count; n <= layer; ++n) LayerTags.Add(null);
            // A tag table is created only when fixedZ, fixedT or a non-empty id is given.
            // Otherwise the slot stays null and opacity and overlay visibility are not recorded.
            if (fixedZ || fixedT || id != Guid.Empty)
                LayerTags[layer] = new Hashtable
                {
                    ["IsFixedZ"] = fixedZ,
                    ["IsFixedT"] = fixedT,
                    ["ID"] = id,
                    ["Opacity"] = opacity,
                    ["IsOverlayOn"] = isOverlayOn
                };
            // This runs last so the precision and dims lists reach the same index as the type,
            // name, color and tag lists.
            SetLayerInfo(layer, precision, width, height, depth, span);
        }



        public void RemoveLayer(int layer)
        {
            // Lists shorter than the index are left alone, so removal only shifts the lists that
            // actually held this layer.
            if (layer < 0) throw new ArgumentException("Invalid layer index");
            Action<IList> removeFrom = list =>
            {
                if (list != null && layer < list.Count) list.RemoveAt(layer);
            };
            removeFrom(LayerDims);
            removeFrom(LayerPrecisions);
            removeFrom(LayerTypes);
            removeFrom(LayerNames);
            removeFrom(LayerColors);
            removeFrom(LayerFovs);
            removeFrom(LayerTags);
            // The display mix is kept in step with the layer lists.
            if (displayMix != null && layer < displayMix.InputCount) displayMix.Remove(layer);
            // Channels is decremented only when the removed index is below it, which treats the
            // leading layers as internal channels ahead of overlays.
            if (layer < Channels) Channels--;
        }



        public List<int> LayerTypesFor(int fov)
        {
            // Without FOV grouping this returns the stored list itself, not a copy, and it may be
            // null. With grouping it returns a new list, and indexing LayerTypes assumes it is at
            // least as long as LayerFovs.
            if (LayerFovs == null) return LayerTypes;
            var result = new List<int>();
            for (int i = 0; i < LayerFovs.Count; ++i) if (LayerFovs[i] == fov) result.Add(LayerTypes[i]);
            return result;
        }



        public List<string> LayerNamesFor(int fov)
        {
            // This follows the same rule as LayerTypesFor: it returns the live list when
            // ungrouped, and otherwise a filtered copy indexed in parallel with LayerFovs.
            if (LayerFovs == null) return LayerNames;
            var result = new List<string>();
            for (int i = 0; i < LayerFovs.Count; ++i) if (LayerFovs[i] == fov) result.Add(LayerNames[i]);
            return result;
        }



        public List<Color> LayerColorsFor(int fov)
        {
            // This follows the same rule as LayerTypesFor, applied to colors.
            if (LayerFovs == null) return LayerColors;
            var result = new List<Color>();
            for (int i = 0; i < LayerFovs.Count; ++i) if (LayerFovs[i] == fov) result.Add(LayerColors[i]);
            return result;
        }



        public List<IDictionary> LayerTagsFor(int fov)
        {
            // This follows the same rule as LayerTypesFor, applied to tags; the dictionaries in
            // the result are shared, not copied.
            if (LayerFovs == null) return LayerTags;
            var result = new List<IDictionary>();
            for (int i = 0; i < LayerFovs.Count; ++i) if (LayerFovs[i] == fov) result.Add(LayerTags[i]);
            return result;
        }



        /// <summary>
        /// Convenience method for retrieving the FOV sheet name for the given FOV.
        /// </summary>
        /// <param name="fov">the FOV to retrieve the FOV Sheet from.</param>
        /// <returns>the FOV Sheet name applicable to that FOV</returns>
        public string FovTagSheetFor(int fov)
            => (FovTagSheets != null && (fov >= 0) && (fov < FovTagSheets.Length)) ? FovTagSheets[fov] : null;
    }
}
