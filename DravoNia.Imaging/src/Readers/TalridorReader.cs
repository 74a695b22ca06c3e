/*
 * Reads ND2 image files through the LimNd2 library and exposes their channel planes and mask
 * layers as (z, t, c) frames to the ImageReader base. The constructor rejects JP2-based files.
 * Load then maps the file's sequence dimensions onto z, time, channel and position slots, sets the
 * ImageMetaData sizes, decodes optional custom data tags and builds the per-layer lists. Layers
 * are grouped per field of view, with that position's channels first and its masks after, and a c
 * at or above info.Channels selects a mask. Pixel reads turn (z, t, c) plus the current position
 * into a sequence index via GetIndex. Clones share the opened file but each creates its own read
 * handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using LimNd2;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
    [Serializable]
    public class TalridorReader : ImageReader
    {
        /// <summary>
        /// Custom data tag keys; the public block keys are given a position suffix by GetKeyFor.
        /// </summary>
        public const string CDKEY_MASK_INFO = "mask_info_key";
        public const string CDKEY_MASK_DATA = "mask_data_key";
        public const string CDKEY_MASK_COMPRESSION = "mask_compression_key";
        public const string CDKEY_OBJECTS = "object_block";
        public const string CDKEY_ANNOTATIONS = "annotation_block";
        public const string CDKEY_MeasurementANNOTATIONS = "measurement_annotation_block";
        public const string CDKEY_MEASUREMENTS = "measurement_block";
        public const string CDKEY_TAGS = "tag_block";
        /// <summary>
        /// Older tag names whose values are Base64 text decoded by DecodeCds in Load.
        /// </summary>
        private const string CDKEY_LEGACY1 = "DRAREMEX: Tag Sheets";
        private const string CDKEY_LEGACY2 = "DRAREMEX: Data Sets";

        internal static LogMessenger Msg = new LogMessenger("TalridorReader");

        /// <summary>
        /// Created from handle in Load and in Clone, and disposed in Cleanup; clones share handle
        /// but each holds its own read handle.
        /// </summary>
        internal LimNd2.Nd2InputFile.ReadHandle readHandle;
        internal LimNd2.Nd2InputFile handle;
        
        /// <summary>
        /// Stays 1 unless the file has a position dimension, in which case Load sets it to that
        /// dimension's size.
        /// </summary>
        private int pCount = 1;
        /// <summary>
        /// True when mask info came from the mask_info custom tag with at least one entry; mask
        /// frames are then read by GetMaskBlock instead of GetLimMaskPixels.
        /// </summary>
        private bool CustomMaskData;
        private TalridorWriter.CustomCompression CustomMaskCompression;
        /// <summary>
        /// Per position, the index of its first mask block in the mask data sequence; built by
        /// AppendFovLayers, with entry 0 left at 0.
        /// </summary>
        private int[] fovMaskOffsets;
        /// <summary>
        /// Slot of each dimension in GetIndex's coordinate array, or -1 when absent. Load stores
        /// last minus the library's index, so slot 0 is the last entry the library lists.
        /// </summary>
        private int pdim = -1;
        private int cdim = -1;
        private int tdim = -1;
        private int zdim = -1;
        /// <summary>
        /// Read and written through FileFovIndex; GetIndex puts it into the position slot.
        /// </summary>
        private int p;

        public LimNd2.Nd2InputFile BaseReader { [DebuggerStepThrough]get { return this.handle; } }
        /// <summary>
        /// Product of the sizes of the dimensions present, absent ones counting as 1; e.g. Depth 5,
        /// Span 10, no channel dimension and 3 positions gives 150.
        /// </summary>
        public int FileFrameCount
        {
            get
            {
                int count = 1;
                if (this.zdim >= 0) count *= info.Depth;
                if (this.tdim >= 0) count *= info.Span;
                if (this.cdim >= 0) count *= info.Channels;
                if (this.pdim >= 0) count *= this.pCount;
                return count;
            }
        }
        public int FileFovCount { get { return this.pCount; } }
        public int FileFovIndex { get { return this.p; } set { this.p = value; } }
        /// <summary>
        /// True when channels are a sequence dimension rather than components inside one frame.
        /// </summary>
        public bool ChannelsArePlanar {  get { return this.cdim >= 0; } }

        /// <summary>
        /// Replaced in ConfigureMetadata by the file's LIMMETADATA property table, or by an empty
        /// table when the file has none.
        /// </summary>
        public Hashtable LIMMETADATA = new Hashtable();
        /// <summary>
        /// Holds the "Data" entry decoded from the legacy data sets tag.
        /// </summary>
        private Hashtable embedded = new Hashtable();

        /// <summary>
        /// Empty once Cleanup has cleared handle.
        /// </summary>
        public override string[] Connections { get { return this.handle == null ? new string[0] : new string[] { this.handle.Path }; } }

        public Hashtable EmbeddedData { get { return embedded; } }

        /// <summary>
        /// Used only by Clone, which fills every field through its initializer.
        /// </summary>
        private TalridorReader() { }
        public TalridorReader(string path) : this(new ImageMetaData(path, null)) { }
        /// <summary>
        /// A location is required; when only a FileStream is given its Name is used. A supplied
        /// stream is checked and then closed because Load reopens the file by path; otherwise the
        /// path is opened read-only with shared read just for the JP2 check.
        /// </summary>
        public TalridorReader(ImageMetaData info)
        {
            if (info.Location == null)
            {
                FileStream fs = info.StreamHandle as FileStream;
                if (fs == null) throw new Exception("Missing file path.");

                info.Location = fs.Name;
            }

            if (info.StreamHandle != null)
            {
                if (IsJp2Nd2(info.StreamHandle)) throw new Exception("Older JP2-based ND2 files are not supported.");
                info.StreamHandle.Close();
            }
            else if (info.Location != null)
            {
                using (FileStream fs = new FileStream(info.Location, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (IsJp2Nd2(fs)) throw new Exception("Older JP2-based ND2 files are not supported.");
                }
            }

            Load(info);
        }

        /// <summary>
        /// Disposes only the read handle; the shared Nd2InputFile reference is dropped, not
        /// disposed, since clones may still use it.
        /// </summary>
        protected override void Cleanup()
        {
            if (readHandle != null)
            {
                readHandle.Dispose();
                readHandle = null;
            }

            this.handle = null;
        }

        /// <summary>
        /// Shares the Nd2InputFile and the fovMaskOffsets array, copies the layout fields, and
        /// makes shallow copies of both hashtables, so entries inside them are still shared.
        /// </summary>
        public override object Clone()
        {
            return new TalridorReader()
            {
                info = this.info.Clone(),
                handle = this.handle,
                readHandle = this.handle.CreateReadHandle(),
                CustomMaskData = this.CustomMaskData,
                CustomMaskCompression = this.CustomMaskCompression,
                fovMaskOffsets = this.fovMaskOffsets,
                pCount = this.pCount,
                p = this.p,
                pdim = this.pdim,
                cdim = this.cdim,
                tdim = this.tdim,
                zdim = this.zdim,
                embedded = (Hashtable)this.embedded.Clone(),
                LIMMETADATA = (Hashtable)this.LIMMETADATA.Clone(),
            };
        }

        /// <summary>
        /// Accepts only 0 to FileFovCount - 1 and returns a clone whose reads target that position.
        /// </summary>
        public TalridorReader Clone(int pIndex)
        {
            if (pIndex < 0 || pIndex >= this.FileFovCount) throw new ArgumentException();

            var clone = (TalridorReader)this.Clone();
            clone.FileFovIndex = pIndex;
            return clone;
        }

        /// <summary>
        /// Yields every combination of slot indices, with pos addressed by axis (z=0, t=1, c=2,
        /// position=3) and order mapping each slot to its axis. Unused slots have size 1 and point
        /// at an absent axis, so they write 0. For example, with only zdim=0 and tdim=1, order is
        /// {0,1,3,3} and z varies fastest. The same array instance is yielded each time, so callers
        /// must copy it to keep a value.
        /// </summary>
        public IEnumerable<int[]> GetCoordinatesSeq()
        {
            int unused = this.pdim < 0 ? 3 : this.cdim < 0 ? 2 : this.tdim < 0 ? 1 : 0;
            int[] order = new int[] { unused, unused, unused, unused };
            int[] spaces = new int[] { 1, 1, 1, 1 };
            if (this.zdim >= 0)
            {
                order[this.zdim] = 0;
                spaces[this.zdim] = info.Depth;
            }
            if (this.tdim >= 0)
            {
                order[this.tdim] = 1;
                spaces[this.tdim] = info.Span;
            }
            if (this.cdim >= 0)
            {
                order[this.cdim] = 2;
                spaces[this.cdim] = info.Channels;
            }
            if (this.pdim >= 0)
            {
                order[this.pdim] = 3;
                spaces[this.pdim] = this.pCount;
            }

            int[] pos = new int[4];
            for (int i3 = 0; i3 < spaces[3]; i3++)
            {
                for (int i2 = 0; i2 < spaces[2]; i2++)
                {
                    for (int i1 = 0; i1 < spaces[1]; i1++)
                    {
                        for (int i0 = 0; i0 < spaces[0]; i0++)
                        {
                            pos[order[0]] = i0;
                            pos[order[1]] = i1;
                            pos[order[2]] = i2;
                            pos[order[3]] = i3;
                            yield return pos;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts z, t, c and the current position into their slots with matching sizes and lets
        /// ArrayUtil.CoordinatesToIndex combine them. Absent axes get size 1 and ignore their
        /// argument; when channels are components, c is chosen later as the component instead.
        /// </summary>
        public uint GetIndex(int z, int t, int c)
        {
            int[] pos = new int[4];
            int[] dims = new int[4] { 1,1,1,1 };
            if (this.zdim >= 0)
            {
                pos[zdim] = z;
                dims[zdim] = info.Depth;
            }
            if (this.tdim >= 0)
            {
                pos[tdim] = t;
                dims[tdim] = info.Span;
            }
            if (this.cdim >= 0)
            {
                pos[cdim] = c;
                dims[cdim] = info.Channels;
            }
            if (this.pdim >= 0)
            {
                pos[pdim] = p;
                dims[pdim] = pCount;
            }

            return (uint)ArrayUtil.CoordinatesToIndex(pos, dims);
        }

        /// <summary>
        /// Mask layers are numbered from 0 after the channels, so c = Channels + 1 reads mask 1.
        /// </summary>
        public override byte[] GetFrame(int z, int t, int c) { return c < info.Channels ? GetChannelFrame(z, t, c) : GetMaskFrame(z, t, c - info.Channels); }
        /// <summary>
        /// Mask layers have no row reader here and use the base implementation.
        /// </summary>
        public override byte[] GetRow(long row, int z, int t, int c) { return (c < info.Channels) ? GetChannelRow((uint)row, z, t, c) : base.GetRow(row, z, t, c); }

        /// <summary>
        /// c has no upper bound check here. The component is c for interleaved channels and 0 when
        /// the channel is part of the index. A missing pixel set gives null, and any other library
        /// error is rethrown.
        /// </summary>
        private byte[] GetChannelFrame(int z, int t, int c)
        {
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span) throw new ArgumentException("Image plane coordinates are out of bounds.");
            try { return handle.GetPixels(GetIndex(z, t, c), cdim < 0 ? c : 0); }
            catch (LimException e) { if (e.Error == LimError.NoSuchPixelSet) { Msg.Debug("ND2 file is missing channel frame ({0},{1},{2},{3}) ZTCM.", z, t, c, this.p); return null; } else throw; }
        }

        /// <summary>
        /// Reads one full-width row as a rectangle of height 1, with the same component choice and
        /// null-on-missing rule as GetChannelFrame.
        /// </summary>
        private byte[] GetChannelRow(uint y, int z, int t, int c)
        {
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span) throw new ArgumentException("Image plane coordinates are out of bounds.");
            uint width = (uint)Info.GetWidth(c);
            uint height = (uint)Info.GetHeight(c);
            if (y >= height) throw new ArgumentException("Image row coordinate is out of bounds.");
            try { return this.handle.GetPixelRect(GetIndex(z, t, c), cdim < 0 ? c : 0, 0, y, width, 1); }
            catch (LimException e) { if (e.Error == LimError.NoSuchPixelSet) { return null; } else throw; }
        }

        /// <summary>
        /// The mask bound is the mask layer count, LayerTypes.Count minus Channels. Library masks
        /// are addressed by t * Depth + z; e.g. Depth 5, t=2, z=3 gives 13.
        /// </summary>
        private byte[] GetMaskFrame(int z, int t, int maskIndex)
        {
            if (z < 0 || t < 0 || maskIndex < 0 || z >= info.Depth || t >= info.Span || maskIndex >= info.LayerTypes.Count - info.Channels) throw new ArgumentException("Image plane coordinates are out of bounds.");

            byte[] bytes;
            try
            {
                if (CustomMaskData) bytes = GetMaskBlock(z, t, maskIndex);
                else bytes = this.handle.GetLimMaskPixels((uint)maskIndex, (uint)(t * info.Depth + z));
            }
            catch (LimException e) { if (e.Error == LimError.NoSuchPixelSet) { Msg.Debug("ND2 file is missing mask frame ({0},{1},{2},{3}) ZTCM.", z, t, maskIndex, this.p); return null; } else throw; }
            return bytes;
        }

        /// <summary>
        /// Checks the first four bytes against the chunk marker; the stream position is restored in
        /// every case, and any exception yields false.
        /// </summary>
        public static bool IsNd2(Stream stream)
        {
            long pos = stream.Position;
            try { stream.Seek(0, SeekOrigin.Begin); byte[] buf = new byte[8]; int c = stream.Read(buf, 0, 4); return c == 4 && IsNd2ChunkMarker(buf); }
            catch { return false; } finally { stream.Position = pos; }
        }

        /// <summary>
        /// Checks bounds only, not whether data exists, so GetFrame may still return null for an
        /// available frame.
        /// </summary>
        public override bool IsFrameAvailable(int z, int t, int c)
        {
            if (info == null || c >= info.LayerTypes.Count || t >= info.Span || z >= info.Depth || c < 0 || t < 0 || z < 0) return false;
            return true;
        }

        protected static bool IsNd2ChunkMarker(byte[] buf) { return buf[0] == 0xDA && buf[1] == 0xCE && buf[2] == 0xBE && buf[3] == 0x0A; }

        /// <summary>
        /// Same pattern as IsNd2 but needs eight bytes matching the JP2 preamble.
        /// </summary>
        public static bool IsJp2Nd2(Stream stream)
        {
            long pos = stream.Position;
            try { stream.Seek(0, SeekOrigin.Begin); byte[] buf = new byte[8]; int c = stream.Read(buf, 0, 8); return c == 8 && IsJp2Preamble(buf); }
            catch { return false; } finally { stream.Position = pos; }
        }

        protected static bool IsJp2Preamble(byte[] buf) { return buf[0] == 0x00 && buf[1] == 0x00 && buf[2] == 0x00 && buf[3] == 0x0C && buf[4] == 0x6A && buf[5] == 0x50 && buf[6] == 0x20 && buf[7] == 0x20; }

        /// <summary>
        /// Order matters: dimensions and SetDims come first, tag decoding needs FileFovCount, and
        /// ConfigureLayers must precede ConfigureMetadata, which indexes the layer lists it builds.
        /// </summary>
        protected void Load(ImageMetaData meta)
        {
            this.info = meta;
            this.handle = new Nd2InputFile(meta.Location);
            this.readHandle = handle.CreateReadHandle();

            uint[] dims;
            SequenceType[] types;
            this.handle.GetDimensions(out dims, out types);
            int last = 0;
            // With no dimension list, the file is treated as a single time series of SeqCount
            // frames in slot 0.
            if (dims == null)
            {
                this.tdim = 0;
                dims = new uint[] { (uint)this.handle.SeqCount };
            }
            else
            {
                // Slots are reversed against the library's order; e.g. types {XYPosLoop, TimeLoop,
                // ZStack} give last=2, pdim=2, tdim=1, zdim=0, and dims[last - slot] recovers each
                // size.
                last = types.Length - 1;
                this.zdim = Array.IndexOf(types, SequenceType.ZStack);
                this.tdim = Array.IndexOf(types, SequenceType.TimeLoop);
                this.cdim = Array.IndexOf(types, SequenceType.NETureLoop);
                this.pdim = Array.IndexOf(types, SequenceType.XYPosLoop);
                if (this.zdim >= 0) this.zdim = last - this.zdim;
                if (this.tdim >= 0) this.tdim = last - this.tdim;
                if (this.cdim >= 0) this.cdim = last - this.cdim;
                if (this.pdim >= 0) this.pdim = last - this.pdim;
            }

            if (this.pdim >= 0) this.pCount = (int)dims[last - this.pdim];

            // Channels come from either pixel components or the channel dimension; having both is
            // rejected.
            int channels = this.handle.Components;
            if (this.cdim >= 0)
            {
                if (channels > 1) throw new Exception("Conflicting channel dimension and pixel component count.");
                channels = (int)dims[last - this.cdim];
            }
            meta.SetDims(this.handle.Width, this.handle.Height,
                this.zdim >= 0 ? (int)dims[last - this.zdim] : 1,
                this.tdim >= 0 ? (int)dims[last - this.tdim] : 1,
                channels);

            // Only 1 or 2 bytes per sample are accepted. DeviceMax uses the library's significant
            // bit count; e.g. 12 bits gives 4095.
            meta.Precision = this.handle.CBytes * 8;
            if (meta.Precision != 8 && meta.Precision != 16) throw new Exception("Unsupported  bit depth: " + meta.Precision);
            meta.DeviceMax = (1 << this.handle.Precision) - 1;

            // Each legacy tag is decoded in its own try so a failure only logs. When Load runs
            // from the constructor, p is still 0, so the first entry is taken.
            string data = null;
            object value = null;
            try
            {
                data = this.handle.GetCustomDataTagUtf16(CDKEY_LEGACY1);
                if (!string.IsNullOrEmpty(data))
                {
                    value = DecodeCds(data);
                    meta.FovTagSheet = ((string[])value)[p];
                }
            }
            catch (Exception e) { Msg.Debug("Unable to decode \"DRAREMEX: Tag Sheets\" custom data set contents.", e); }

            try
            {
                data = this.handle.GetCustomDataTagUtf16(CDKEY_LEGACY2);
                if (!string.IsNullOrEmpty(data))
                {
                    value = DecodeCds(data);
                    this.embedded["Data"] = ((Hashtable[])value)[p];
                }
            }
            catch (Exception e) { Msg.Debug("Unable to decode \"DRAREMEX: Data Sets\" custom data set contents.", e); }

            // Entries from index FileFovCount onward are parsed into LayerTags; the earlier part
            // goes through ArrayUtil.Slice into FovTagSheets.
            string[] tags = null;
            try
            {
                byte[] cdsbuf = this.handle.GetCustomDataTag(CDKEY_TAGS);
                if (cdsbuf != null)
                {
                    using (MemoryStream ms = new MemoryStream(cdsbuf))
                    {
                        try { tags = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new StoredTypesBinder() }.Deserialize(ms) as string[]; } catch (Exception) { }
                        meta.FovTagSheets = ArrayUtil.Slice(tags, FileFovCount);
                        meta.LayerTags = new List<IDictionary>();
                        for (int i = FileFovCount; i < tags.Length; i++) meta.LayerTags.Add(StringUtil.Parse(tags[i]));
                    }
                }
            }
            catch (Exception e) { Msg.Debug("Unable to decode \"tag_block\" custom data set contents.", e); }

            // Failures in either step are only logged, leaving the reader usable with partial
            // metadata.
            try { ConfigureLayers(); } catch (Exception e) { Msg.Debug("Unable to setup channel/mask info.", e); }

            try { ConfigureMetadata(); } catch (Exception e) { Msg.Debug("Unable to load all metadata.", e); }
        }

        /// <summary>
        /// Mask info comes from the mask_info custom tag when present, otherwise from the library.
        /// Custom masks are dropped when the data sequence lacks Depth * Span * count entries.
        /// </summary>
        private void ConfigureLayers()
        {
            Nd2MaskInfo[] maskInfo;

            byte[] buf = this.BaseReader.GetCustomDataTag(CDKEY_MASK_INFO);
            if (buf != null)
            {
                maskInfo = DecodeMaskInfo(new MemoryStream(buf)) ?? new LimNd2.Nd2MaskInfo[0];
                CustomMaskData = maskInfo.Length > 0;

                if (CustomMaskData && !HasMaskData(info.Depth, info.Span, maskInfo.Length))
                {
                    Msg.Debug("Mask data appears to have been clobbered.  Clearing mask metadata and preventing object and measurement loading.");
                    maskInfo = new LimNd2.Nd2MaskInfo[0];
                }
            }
            else
            {
                maskInfo = this.BaseReader.GetLimMaskInfo() ?? new LimNd2.Nd2MaskInfo[0];
            }

            // Compression is read only when masks exist; a name that does not parse leaves the
            // default.
            if (maskInfo.Length > 0)
            {
                string compression = this.BaseReader.GetCustomDataTagUtf16(CDKEY_MASK_COMPRESSION);
                if (!string.IsNullOrWhiteSpace(compression))
                {
                    TalridorWriter.CustomCompression cc;
                    if (Enum.TryParse(compression, out cc)) CustomMaskCompression = cc;
                    else Msg.Debug("Unsupported compression \"{0}\"", compression);
                }
            }


            // e.g. 2 positions, 3 channels and 4 masks give 10 layers. LayerTags is created full
            // of nulls only when tag_block supplied none, and nulls are then replaced by empty
            // tables.
            int total = this.FileFovCount * info.Channels + maskInfo.Length;
            if (info.LayerTags == null) info.LayerTags = new List<IDictionary>(new IDictionary[total]);
            for (int i = 0; i < info.LayerTags.Count; i++) if (info.LayerTags[i] == null) info.LayerTags[i] = new Hashtable();

            info.LayerTypes = new List<int>();
            info.LayerPrecisions = new List<int>();
            info.LayerNames = new List<string>();
            info.LayerColors = new List<Color>();
            info.LayerFovs = new List<int>();
            // The lists are rebuilt from scratch, then filled one position at a time in increasing
            // order.
            this.fovMaskOffsets = new int[FileFovCount];
            for (int p = 0; p < this.FileFovCount; p++)
            {
                this.AppendFovLayers(p, maskInfo);
            }

            info.IsMultiComponent = handle.IsMultiComponent;
        }

        /// <summary>
        /// Adds position p's channel layers, then each mask whose |Channel| / Channels equals p. It
        /// must run for p in increasing order because the next offset builds on this one; e.g. 2
        /// masks with Span 10 and Depth 5 put the next position's offset 100 later.
        /// </summary>
        private void AppendFovLayers(int p, Nd2MaskInfo[] maskInfo)
        {
            int i;
            for (i = 0; i < info.Channels; i++)
            {
                info.LayerFovs.Add(p);
                info.LayerTypes.Add(0);
                info.LayerPrecisions.Add(info.Precision);
                info.LayerNames.Add(null);
                info.LayerColors.Add(System.Drawing.Color.Empty);
            }
            int count = 0;
            for (int j = 0; j < maskInfo.Length; j++)
            {
                Nd2MaskInfo mi = maskInfo[j];
                int fov = Math.Abs(mi.Channel) / info.Channels;
                if (fov != p) continue;

                info.LayerFovs.Add(fov);
                info.LayerTypes.Add(1);
                info.LayerPrecisions.Add(mi.Bits);
                info.LayerNames.Add(mi.Name);
                info.LayerColors.Add(mi.Color);

                count++;
            }

            if (p + 1 < this.fovMaskOffsets.Length) this.fovMaskOffsets[p + 1] = this.fovMaskOffsets[p] + count * info.Span * info.Depth;
        }

        /// <summary>
        /// Names and colours are applied only when pPlanes has one entry per channel; for each
        /// position, c is the index of its first layer.
        /// </summary>
        private void ConfigureMetadata()
        {
            var handle = this.handle;
            var tags = handle.GetProperties();

            this.LIMMETADATA = tags["LIMMETADATA"] as Hashtable;
            if (this.LIMMETADATA != null)
            {
                var planes = this.LIMMETADATA["pPlanes"] as Hashtable[];
                if (planes != null && planes.Length == info.Channels)
                {
                    for (int p = 0; p < this.FileFovCount; p++)
                    {
                        int c = info.LayerFovs.IndexOf(p);
                        for (int ic = 0; ic < info.Channels; ic++) info.LayerNames[c + ic] = planes[ic]["wszName"] as string ?? "Unnamed";
                        for (int ic = 0; ic < info.Channels; ic++) info.LayerColors[c + ic] = (Color)planes[ic]["uiColorRGB"];
                    }
                }

                // Calibration and interval values are kept only when above 1e-9 and below
                // long.MaxValue.
                if (this.LIMMETADATA.ContainsKey("dCalibration"))
                {
                    double um = (double)this.LIMMETADATA["dCalibration"];
                    if (um > 1e-9 && um < long.MaxValue) info.Xum = info.Yum = um;
                }

                if (this.LIMMETADATA.ContainsKey("dInterval(T)"))
                {
                    double ms = (double)this.LIMMETADATA["dInterval(T)"];
                    if (ms > 1e-9 && ms < long.MaxValue) info.Tms = ms;
                }

                // When no interval is stored, it is estimated from the fourth item of GetPosition
                // for the first and last sequence frames divided by Span; e.g. 1000 and 10000 with
                // Span 10 give 900.
                if (double.IsNaN(info.Tms) && info.Span > 1)
                {
                    var start = handle.GetPosition(0);
                    if (start.Item4 > 0)
                    {
                        var end = handle.GetPosition((uint)(handle.SeqCount - 1));
                        if (end.Item4 > start.Item4)
                        {
                            double ms = (end.Item4 - start.Item4) / info.Span;
                            if (ms > 1e-9 && ms < long.MaxValue) info.Tms = ms;
                        }
                    }
                }

                if (this.LIMMETADATA.ContainsKey("dInterval(Z)"))
                {
                    double um = (double)this.LIMMETADATA["dInterval(Z)"];
                    if (um > 1e-9 && um < long.MaxValue) info.Zum = um;
                }

                if (this.LIMMETADATA.ContainsKey("ZHOME"))
                {
                    info.ZHome = (int)this.LIMMETADATA["ZHOME"];
                }
            }
            else
            {
                this.LIMMETADATA = new Hashtable();
            }

            // Extact Tms from text comments if present
            if (double.IsNaN(info.Tms))
            {
                var textdata = tags["LIMTEXTINFO"] as Hashtable;
                if (textdata != null && textdata.ContainsKey("wszDescription"))
                {
                    var str = (string)textdata["wszDescription"];
                    // Text between "Period" and the next "ms" is parsed as a positive integer;
                    // e.g. "Period 250ms" gives 250, since the leading space is accepted by
                    // int.TryParse.
                    int ix = str.IndexOf("Period");
                    if (ix != -1)
                    {
                        int ix2 = str.IndexOf("ms", ix);
                        if (ix2 != -1 && int.TryParse(str.Substring(ix + 6, ix2 - ix - 6), out ix) && ix > 0) info.Tms = ix;
                    }
                }
            }
        }



        /// <summary>
        /// Accepts layout version 1 only and skips the size field; the wrapper keeps the caller's
        /// stream open after the reader is disposed.
        /// </summary>
        public static Nd2MaskInfo[] DecodeMaskInfo(Stream stream)
        {
            using (var br = new BinaryReader(new DravoNia.Utility.NonClosingStreamWrapper(stream)))
            {
                int version = br.ReadInt32();
                if (version != 1) throw new FormatException(StringUtil.With("ND2 mask format version {} not supported.", version));
                br.ReadInt32(); // totalSize
                return BinarySerializationUtil.ReadArray<Nd2MaskInfo>(br);
            }
        }

        /// <summary>
        /// Writes the layout DecodeMaskInfo reads, with 0 in the size field.
        /// </summary>
        public static void EncodeMaskInfo(Nd2MaskInfo[] maskInfo, Stream stream)
        {
            using (var bw = new BinaryWriter(new DravoNia.Utility.NonClosingStreamWrapper(stream)))
            {
                bw.Write((int)1);
                bw.Write(0); // size        
                BinarySerializationUtil.Write(bw, maskInfo);
            }
        }

        /// <summary>
        /// Asks whether the mask data sequence holds depth * span * masks entries.
        /// </summary>
        public bool HasMaskData(int depth, int span, int masks)
        {
            var range = new Range(depth * span * masks);
            return this.handle.HasCustomDataSeq(CDKEY_MASK_DATA, range);
        }

        /// <summary>
        /// Combines the coordinates and mask layer count into a block index, then adds the current
        /// position's start from fovMaskOffsets.
        /// </summary>
        public byte[] GetMaskBlock(int z, int t, int mask)
        {
            int ix = ArrayUtil.CoordinatesToIndex(new int[] { z, t, mask, info.Depth, info.Span, info.LayerTypes.Count - info.Channels });
            ix += fovMaskOffsets == null ? 0 : this.fovMaskOffsets[this.FileFovIndex];
            return GetMaskBlock(ix);
        }

        /// <summary>
        /// Blocks are decompressed unless the compression is None; any error is logged and null
        /// returned.
        /// </summary>
        public byte[] GetMaskBlock(int offset)
        {
            try { return this.handle.GetCustomDataSeq(CDKEY_MASK_DATA, offset, this.CustomMaskCompression != TalridorWriter.CustomCompression.None); }
            catch (Exception e) { Msg.Debug("Unable to retrieve \"mask_data_key\" custom data sequence contents.", e); }
            return null;
        }

        /// <summary>
        /// Returns null when custom masks exist but no mask layers were configured, as after the
        /// clobbered-data case in ConfigureLayers; otherwise reads the current position's key.
        /// </summary>
        public byte[] GetCustomDataBlock(string key)
        {
            if (this.CustomMaskData && info.LayerTypes.Count <= info.Channels) return null;

            key = GetKeyFor(FileFovIndex, key);
            try { return this.handle.GetCustomDataTag(key); }
            catch (Exception e) { Msg.Debug("Unable to retrieve \"" + key + "\" custom data set contents.", e); }
            return null;
        }

        public static string GetObjectsKeyFor(int fov) { return GetKeyFor(fov, CDKEY_OBJECTS); }
        public static string GetMeasurementsKeyFor(int fov) { return GetKeyFor(fov, CDKEY_MEASUREMENTS); }
        public static string GetAnnotationsKeyFor(int fov) { return GetKeyFor(fov, CDKEY_ANNOTATIONS); }
        public static string GetMeasurementAnnotationsKeyFor(int fov) { return GetKeyFor(fov, CDKEY_MeasurementANNOTATIONS); }
        /// <summary>
        /// Position 0 or below uses the bare key; others append a space and the number, e.g. fov 3
        /// gives "object_block 3".
        /// </summary>
        public static string GetKeyFor(int fov, string key) { return fov <= 0 ? key : string.Format("{0} {1}", key, fov); }


        /// <summary>
        /// Base64 text is LZMA-decoded, then deserialized with BinaryFormatter using
        /// StoredTypesBinder.
        /// </summary>
        private static object DecodeCds(string data)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(data)))
                return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new StoredTypesBinder() }.Deserialize(StreamUtil.DecodeLzma(ms));
        }

        /// <summary>
        /// Every layer is read in row bundles through GetRowBundleIter.
        /// </summary>
        public override bool IsRowBundled(int layer)
        {
            return true;
        }

        /// <summary>
        /// Masks ignore y and yield every row of the whole frame. Channels are read in strips:
        /// height is divided by FrameBytes / 8388608 clamped to 1..100, and y is rounded down to a
        /// strip start. E.g. FrameBytes 33554432 gives 4; with height 2048 that is 512 rows, so
        /// y=700 reads rows 512 to 1023. The last strip is shortened to fit.
        /// </summary>
        public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c)
        {
            int height = Info.Height;
            byte[] data, rdata;
            int rlen;
            if (c >= info.Channels)
            {
                data = GetMaskFrame(z, t, c - info.Channels);
                if (data != null)
                {
                    rlen = data.Length / height;
                    for (int i = 0; i < height; ++i)
                    {
                        rdata = new byte[rlen];
                        Buffer.BlockCopy(data, i * rlen, rdata, 0, rlen);
                        yield return new RowData(i, rdata);
                    }
                }
            }
            else
            {
                uint page = GetIndex(z, t, c);
                int component = cdim < 0 ? c : 0;

                int rowsPerStrip = height / DravoNia.Utility.MathUtil.Clamp(this.handle.FrameBytes / 8388608, 1, 100);
                y = DravoNia.Utility.MathUtil.Clamp(y, 0, height - 1);
                y = (y / rowsPerStrip) * rowsPerStrip;
                rowsPerStrip = Math.Min(rowsPerStrip, height - y);
                data = handle.GetPixelRect(page, component, 0, (uint)y, (uint)Info.GetWidth(c), (uint)rowsPerStrip);
                if (data != null)
                {
                    rlen = data.Length / rowsPerStrip;
                    for (int i = 0; i < rowsPerStrip; ++i)
                    {
                        rdata = new byte[rlen];
                        Buffer.BlockCopy(data, i * rlen, rdata, 0, rlen);
                        yield return new RowData(y + i, rdata);
                    }
                }
            }
        }
    }
}
