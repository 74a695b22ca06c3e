/*
 * Reads classic TIFF and BigTIFF image stacks from a seekable stream and serves whole frames,
 * single rows, row bundles and embedded objects by (z, t, c) coordinates. Load walks the chain of
 * image file directories, gathers per-page strip layout, compression, predictor and sample counts
 * in a PageSeriesInfo, and fills the ImageMetaData with sizes, precision, names, colors and
 * display hints, while vendor tags (UIC, CzLsmInfo, NIHImageHeader, IJMetadata, DraremexIfd and an
 * "<OME" description) decide how pages map onto dimensions. GetFrameInfo turns a coordinate into a
 * page, plane and sample and packs the strip range and decoder into a FrameInfo, which the static
 * GetFrame and GetRow paths consume. Frame maps, when present, replace the page arithmetic. After
 * Disconnect, every read goes to an in-memory RawImageReader instead of the stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Iesi.Collections.Generic;
using FENDEVO;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
/// <summary>
/// Intended for reading single TIFF files of uniform type and size.
/// That means all images in a TIFF stack must have the same dimensions and bit-depth.
/// </summary>
[Serializable]
public partial class TiffReader : ImageReader
{
	/// <summary>
	/// Static, so every reader instance shares one logger; the Note helpers below route through it
	/// only when their memo check allows.
	/// </summary>
	internal static LogMessenger Msg = new LogMessenger("TiffReader");

	/// <summary>
	/// Load sets this to true whenever it detects missing data and then trims missing frames when
	/// it is null or true.
	/// </summary>
	public static bool? TrimExtents;

	/// <summary>
	/// Contains information parsed from the TIFF header pertaining to the series of images
	/// to be read from the image file.
	/// </summary>
	private class PageSeriesInfo
	{
		/// <summary>
		/// Counts every directory visited, including non-page ones; Load compares it with numPages
		/// to report how many directories were skipped.
		/// </summary>
		public int ifds;
		/// <summary>
		/// Incremented only after a directory whose SubFileType is Page or unset, so while a
		/// directory is parsed it is that directory's zero-based page index, used to place per-page
		/// values in the lists below.
		/// </summary>
		public int numPages;
		/// <summary>
		/// Set from the UIC2 entry count; a nonzero value makes Load treat each page as holding
		/// several planes.
		/// </summary>
		public int numPlanes;
		/// <summary>
		/// Filled by the CzLsmInfo or NIHImageHeader parsers; in unmapped files the first nonzero
		/// one chooses which dimension the pages run along.
		/// </summary>
		public int zPages, tPages, cPages;
		/// <summary>
		/// Holds the first SampleFormat value seen; 0 means none yet, and any later different value
		/// throws.
		/// </summary>
		public TiffSampleFormat sampleType;
		public int sampleBits;
		public TiffPhotometricInterpretation interp;
		/// <summary>
		/// Padded with -1 for pages that carry no SamplesPerPixel, so index numPages exists before
		/// it is written.
		/// </summary>
		public List<int> sampleCounts;
		public List<int> rowsPerStrip;
		/// <summary>
		/// Appended once per StripOffsets tag rather than indexed by page, so the pairing with
		/// stripByteCounts depends on both tags appearing in the same directories.
		/// </summary>
		public List<long[]> stripOffsets;
		public List<long[]> stripByteCounts;
		public List<TiffCompression> compressions;
		public List<TiffPredictor> predictors;
		public List<string> descriptions;
		/// <summary>
		/// Keyed by page index; Load parses the entry for the first page of each frame map into
		/// meta.LayerTags.
		/// </summary>
		public Dictionary<int, string> imgTags;
		/// <summary>
		/// Two values from HalftoneHints or UIC1; Load turns them into a per-channel DisplayMix
		/// when precision is under 32 bits.
		/// </summary>
		public ushort[] grayRange;
		/// <summary>
		/// Start at the opposite extremes so the first MinSampleValue or MaxSampleValue replaces
		/// them; Load publishes them only when min ends below max.
		/// </summary>
		public int min, max;

		/// <summary>
		/// Sizes from IJMetadataByteCounts: entry 0 is the binary header size and the following
		/// entries are the sizes of each data block in order, consumed by ReadIJMeta.
		/// </summary>
		public int[] ImageJByteCounts;	// Not disposed in Init().

		/// <summary>
		/// Must run before parsing because the lists start out null; the PhotometricInterpretation
		/// case treats an interp of 0 as not yet set, and an interp still 0 after parsing makes
		/// Load mark the data inverted.
		/// </summary>
		public void Init() {
			ifds = 0;
			numPages = 0;
			numPlanes = 0;
			zPages = tPages = cPages = 0;
			sampleType = 0;
			sampleBits = 0;
			interp = TiffPhotometricInterpretation.MinIsWhite;
			sampleCounts = new List<int>();
			rowsPerStrip = new List<int>();
			stripOffsets = new List<long[]>();
			stripByteCounts = new List<long[]>();
			compressions = new List<TiffCompression>();
			predictors = new List<TiffPredictor>();
			descriptions = null;
			imgTags = null;
			grayRange = null;
			min = int.MaxValue;
			max = int.MinValue;
		}
	}

	/// <summary>
	/// Contains offset and compression info pertaining to an image frame of a particular file format.
	/// </summary>
	private struct FrameInfo
	{
		/// <summary>
		/// Shared by all frames of the page, or by every page when the file has a single
		/// StripByteCounts array; indexed by absolute strip number.
		/// </summary>
		public long[] stripByteCounts;
		public long[] stripOffsets;
		/// <summary>
		/// Added to every strip offset; nonzero only when a page holds exactly one plane's worth of
		/// strips and further uncompressed planes follow those strips contiguously.
		/// </summary>
		public long frameOffset;
		/// <summary>
		/// Inclusive strip range for the requested plane, e.g. 4 strips per plane and plane 2 gives
		/// strips 8 through 11.
		/// </summary>
		public int firstStrip, lastStrip;
		/// <summary>
		/// Decoded byte sizes of a full strip and of the final, possibly shorter, strip of the
		/// plane.
		/// </summary>
		public long stripSize, lastStripSize;
		/// <summary>
		/// Null for uncompressed data; arguments are source buffer, source offset, source byte
		/// count, destination buffer, destination offset and number of bytes to produce.
		/// </summary>
		public Action<byte[], long, int, byte[], int, int> decode;

		public long width, height;
		/// <summary>
		/// bpp is bytes per pixel across all interleaved samples, bpc bytes per single component,
		/// and sample the index of the component to extract, e.g. 16-bit RGB gives bpp 6, bpc 2.
		/// </summary>
		public int bpp, bpc, sample;
		public bool differencing, inverted;
		/// <summary>
		/// Palette indexed as [channel, entry, byte]; Map uses it with sample as the channel.
		/// </summary>
		public byte[,,] pal;
		public bool palDst16;
		/// <summary>
		/// NaN inputs become 0 and 1 in the constructor.
		/// </summary>
		public double min, max;

		/// <summary>
		/// Int copies of the long sizes for the read loops; GetFrame overwrites stripSize32 on its
		/// own copy, which does not reach the caller because FrameInfo is a struct passed by value.
		/// </summary>
		public int stripSize32, lastStripSize32, width32, height32;

		/// <summary>
		/// True for FrameInfo.Empty, whose width and height are zero; GetFrame and GetRow return
		/// null for such frames.
		/// </summary>
		public bool IsEmpty { get { return width * height == 0; } }

		public FrameInfo(long[] stripByteCounts, long[] stripOffsets, long frameOffset, int firstStrip, int lastStrip, 
						 long stripSize, long lastStripSize, Action<byte[], long, int, byte[], int, int> decode, 
						 long width, long height, int bpp, int bpc, int sample, 
						 bool differencing, bool inverted, byte[,,] pal, bool palDst16, double min, double max) {
			this.stripByteCounts = stripByteCounts;
			this.stripOffsets = stripOffsets;
			this.frameOffset = frameOffset;
			this.firstStrip = firstStrip;
			this.lastStrip = lastStrip;
			this.stripSize = stripSize;
			this.lastStripSize = lastStripSize;
			this.decode = decode;
			this.width = width;
			this.height = height;
			this.bpp = bpp;
			this.bpc = bpc;
			this.sample = sample;
			this.differencing = differencing;
			this.inverted = inverted;
			this.pal = pal;
			this.palDst16 = palDst16;
			// NaN limits fall back to a 0..1 range.
			this.min = double.IsNaN(min) ? 0 : min;
			this.max = double.IsNaN(max) ? 1 : max;

			// Plain casts; sizes outside the int range wrap here while the long fields keep the
			// real values.
			this.stripSize32 = (int)stripSize;
			this.lastStripSize32 = (int)lastStripSize;
			this.width32 = (int)width;
			this.height32 = (int)height;
		}

		public static FrameInfo Empty { get { return new FrameInfo(); } }

		public long WidthInBytes { get { return width * bpp; } }

		public int WidthInBytes32 { get { return width32 * bpp; } }

		/// <summary>
		/// Strip size divided by row bytes, e.g. stripSize 3072 with width 512 and bpp 2 gives 3
		/// rows; an empty frame divides by zero, so callers check emptiness first.
		/// </summary>
		public long RowsPerStrip { get { return stripSize / (width * bpp); } }

		public int RowsPerStrip32 { get { return (int)(stripSize / (width * bpp)); } }

		/// <summary>
		/// Strip offsets are absolute file positions; frameOffset shifts them for contiguous
		/// planes.
		/// </summary>
		public long StripAddr(int strip) { return stripOffsets[strip] + frameOffset; }

		/// <summary>
		/// Applies the palette or inversion to an extracted single-component buffer; it may change
		/// the buffer in place or return a new one of a different length, so callers must use the
		/// returned array.
		/// </summary>
		public byte[] Map(byte[] buf) {
			if (pal != null) {
				if (bpc == 1) {
					if (palDst16) {
						// Eight-bit indices into a palette with 16-bit output double the length,
						// e.g. 100 index bytes become 200 bytes holding the two palette bytes of
						// each entry.
						byte[] mapped = new byte[buf.Length * 2];
						for (int i = 0, offset = 0; i < buf.Length; i++, offset += 2) {
							int index = buf[i];
							mapped[offset] = pal[sample, index, 0];
							mapped[offset + 1] = pal[sample, index, 1];
						}
						return mapped;
					} else {
						// An 8-bit index always fits, because ReadPalette rejects palettes with
						// fewer than 256 entries.
						for (int i = 0; i < buf.Length; i++) {
							int index = buf[i];
							buf[i] = pal[sample, index, 0];
						}
					}
				} else if (bpc == 2) {
					// Sixteen-bit indices can exceed the palette size, so each one is clamped to
					// the last entry.
					int maxIndex = pal.GetLength(1) - 1;
					if (palDst16) {
						for (int i = 0; i < buf.Length; i += 2) {
							// Bytes are combined low byte first, matching the little-endian order
							// ExtractComponent produces, e.g. 0x34 then 0x12 gives index 0x1234
							// before clamping.
							int index = Math.Min(buf[i] | (buf[i + 1] << 8), (ushort)maxIndex);
							buf[i] = pal[sample, index, 0];
							buf[i + 1] = pal[sample, index, 1];
						}
					} else {
						// Sixteen-bit indices mapped to 8-bit palette values halve the length.
						byte[] mapped = new byte[buf.Length / 2];
						for (int i = 0, offset = 0; i < mapped.Length; i++, offset += 2) {
							int index = Math.Min(buf[offset] | (buf[offset + 1] << 8), (ushort)maxIndex);
							mapped[i] = pal[sample, index, 0];
						}
						return mapped;
					}
				}
			} else if (inverted) {
				// Inverting each byte separately also inverts 16-bit little-endian values: (255 -
				// hi) * 256 + (255 - lo) equals 65535 - value.
				for (int i = 0; i < buf.Length; i++) {
					buf[i] = (byte)(255 - buf[i]);
				}
			}

			return buf;
		}
	}

	/// <summary>
	/// Byte order taken from the header; every multi-byte field and sample read depends on it.
	/// </summary>
	private bool bigendian;
	/// <summary>
	/// True for BigTIFF, which uses 8-byte offsets and counts, 20-byte directory entries and 8-byte
	/// inline values.
	/// </summary>
	private bool tf8;
	private long[][] stripOffsets;		// "byte offsets for each strip"
	private long[][] stripByteCounts;	// "bytes counts for the strips in each image"
	private int[] sampleCounts;		// "number of components per pixel"
	private TiffCompression[] compression;
	private TiffPredictor[] predictor;
	/// <summary>
	/// Defaults used by the validating constructor path; Load replaces them only for files without
	/// frame maps.
	/// </summary>
	private Dimension planeDim = Dimension.Z, pageDim = Dimension.T;
	private int[] rowsPerStrip;
	/// <summary>
	/// One [z, t] array of page numbers per channel; while it is non-null IsMapped is true, which
	/// also makes Load skip later size, precision and page-name tags.
	/// </summary>
	private int[][,] frameMaps;
	/// <summary>
	/// Channels at or beyond Info.Channels are forwarded here with the channel index shifted down
	/// by Info.Channels.
	/// </summary>
	public ImageReader MaskReader;

	/// <summary>
	/// Stays 0 until the first PlanarConfiguration tag; a later different value throws.
	/// </summary>
	private TiffPlanarConfiguration pc;

	/// <summary>
	/// Converters for Clone, so each inner array is copied rather than shared between the original
	/// and the clone.
	/// </summary>
	private static Converter<long[], long[]> cloneOffsets = el => (long[])el.Clone();
	private static Converter<long[], long[]> cloneByteCounts = el => (long[])el.Clone();
	private static Converter<int[,], int[,]> cloneFrameMap = el => (int[,])el.Clone();

	/// <summary>
	/// Set only by the first usable ColorMap, since the ColorMap case skips further ones once this
	/// is non-null.
	/// </summary>
	private byte[, ,] pal;
	/// <summary>
	/// palSrc16 means stored pixels are 2-byte indices; palDst16 means some palette entry has a
	/// nonzero second byte, so mapped output uses 2 bytes per value.
	/// </summary>
	private bool palSrc16, palDst16;

	private bool fp;
	private bool inverted;
	/// <summary>
	/// Index into ExtraSamples of the first nonzero entry, or -1 when none was found.
	/// </summary>
	private int alpha = -1;
	/// <summary>
	/// Tag to a flat array of (offset, length) pairs read back by GetEmbeddedData.
	/// </summary>
	private Dictionary<TiffTag, long[]> blocks;

    /// <summary>
    /// Once set by Disconnect, every read is served from it and the stream is no longer used.
    /// </summary>
    private RawImageReader disconnectedReader;

	/// <summary>
	/// Used by Clone, which fills every field itself.
	/// </summary>
	private TiffReader() { }

	/// <summary>
	/// Parses the stream in info immediately; throws when the header is not TIFF or the file holds
	/// no pages.
	/// </summary>
	public TiffReader(ImageMetaData info) { Load(info); }

	/// <summary>
	/// Takes an already known layout instead of parsing; each per-page array that is given must
	/// have one entry per page.
	/// </summary>
	public TiffReader(ImageMetaData info, bool bigendian,
					  long[][] stripOffsets, long[][] stripByteCounts, int[] sampleCounts, 
					  TiffCompression[] compression, TiffPredictor[] predictor, int[] rowsPerStrip,
					  int[][,] frameMaps, Dimension planeDim, Dimension pageDim) {

		// Strips are read by absolute offset, so a stream without seeking cannot be used.
		if (!info.StreamHandle.CanSeek) {
			throw new InvalidOperationException("TiffReader requires seek-capable source stream.");
		}
		
		// The two dimension flags must not share bits, e.g. Z with T passes while Z|T with T
		// throws.
		if ((planeDim & pageDim) != 0) {
			throw new ArgumentException(string.Format("planeDim ({0}) and pageDim ({1}) are not complements.", planeDim, pageDim));
		}

		// With no page dimension the whole image is one page, so any per-page array given must
		// have length 1.
		int numPages = (pageDim == 0) ? 1 : info.GetSize(pageDim);
		if (!ArrayUtil.IsNullOrEmpty(stripOffsets) && stripOffsets.Length != numPages) {
			throw new ArgumentException(string.Format("Number of stripOffsets arrays ({0}) does not match number of pages (dimension {1} = {2}).", stripOffsets.Length, pageDim, info.GetSize(pageDim)));
		}
		if (!ArrayUtil.IsNullOrEmpty(stripByteCounts) && stripByteCounts.Length != numPages) {
			throw new ArgumentException(string.Format("Number of stripByteCounts arrays ({0}) does not match number of pages (dimension {1} = {2}).", stripByteCounts.Length, pageDim, info.GetSize(pageDim)));
		}
		if (!ArrayUtil.IsNullOrEmpty(sampleCounts) && sampleCounts.Length != numPages) {
			throw new ArgumentException(string.Format("Number of sampleCounts ({0}) does not match number of pages (dimension {1} = {2}).", sampleCounts.Length, pageDim, info.GetSize(pageDim)));
		}
		if (!ArrayUtil.IsNullOrEmpty(compression) && compression.Length != numPages) {
			throw new ArgumentException(string.Format("Number of compression entries ({0}) does not match number of pages (dimension {1} = {2}).", compression.Length, pageDim, info.GetSize(pageDim)));
		}
		if (!ArrayUtil.IsNullOrEmpty(predictor) && predictor.Length != numPages) {
			throw new ArgumentException(string.Format("Number of predictor entries ({0}) does not match number of pages (dimension {1} = {2}).", predictor.Length, pageDim, info.GetSize(pageDim)));
		}
		if (!ArrayUtil.IsNullOrEmpty(rowsPerStrip) && rowsPerStrip.Length != numPages) {
			throw new ArgumentException(string.Format("Number of rowsPerStrip entries ({0}) does not match number of pages (dimension {1} = {2}).", rowsPerStrip.Length, pageDim, info.GetSize(pageDim)));
		}

		this.info = info;
		this.bigendian = bigendian;
		this.stripOffsets = stripOffsets;
		this.stripByteCounts = stripByteCounts;
		this.sampleCounts = sampleCounts;
		this.compression = compression;
		this.predictor = predictor;
		this.rowsPerStrip = rowsPerStrip;
		this.frameMaps = frameMaps;
		this.planeDim = planeDim;
		this.pageDim = pageDim;
	}

	/// <summary>
	/// Convenience overload for callers that only need a yes or no.
	/// </summary>
	public static bool IsTiff(Stream stream) {
		bool bigendian, tf8;
		return IsTiff(stream, out bigendian, out tf8);
	}

	/// <summary>
	/// Reads the header at the start of the stream: "II" or "MM", then 42 (classic TIFF) or 43 with
	/// offset size 8 (BigTIFF).
	/// </summary>
	public static bool IsTiff(Stream stream, out bool bigendian, out bool tf8) {
		// The stream is left at position 8 after a successful check.
		bigendian = tf8 = false;
		var head = new byte[8];
		stream.Seek(0, SeekOrigin.Begin);
		if (stream.Read(head, 0, 8) < 8) return false;
		if (head[0] == 'I' && head[1] == 'I') bigendian = false;
		else if (head[0] == 'M' && head[1] == 'M') bigendian = true;
		else return false;
		// The version is read in the file's own byte order, e.g. "II" followed by 2A 00 gives 42.
		int version = bigendian ? head[2] << 8 | head[3] : head[3] << 8 | head[2];
		if (version == 42) return true;
		// BigTIFF additionally stores the offset size in bytes 4 and 5, which must be 8; tf8 is
		// only set true when both conditions hold.
		int offsetSize = bigendian ? head[4] << 8 | head[5] : head[5] << 8 | head[4];
		return tf8 = version == 43 && offsetSize == 8;
	}

	/// <summary>
	/// Parses the header, walks every directory until a zero next-offset, and then derives
	/// dimensions, channels, precision, inversion and display hints before copying the per-page
	/// lists into the reader's arrays. Each entry is handled inside its own try block, so a failing
	/// tag is logged and the next entry is processed.
	/// </summary>
	protected void Load(ImageMetaData meta) {
		Stream stream = meta.StreamHandle;
		if (!IsTiff(stream, out bigendian, out tf8)) {
			throw new ApplicationException("Invalid TIFF");
		}

		TiffEntry64[] entries = null;
		byte[] buf = new byte[8];
		long ifdOffset;
		int numEntries, val, len;
		int[] vals;
		string str;
		double dbl;
		PageSeriesInfo p = new PageSeriesInfo();
		p.Init();
		// Remembers the last value noted per tag and the current page, so the Note helpers can
		// suppress a message repeated for every page.
		Dictionary<TiffTag, object> memo = new Dictionary<TiffTag, object>();

		// The first directory offset follows the header: 8 bytes at position 8 for BigTIFF, 4
		// bytes at position 4 for classic TIFF.
		if (tf8) {
			stream.Seek(8, SeekOrigin.Begin);
			ifdOffset = ByteUtil.Read64(stream, bigendian);
		}
		else {
			stream.Seek(4, SeekOrigin.Begin);
			ifdOffset = ByteUtil.Read32L(stream, bigendian);
		}

		while (ifdOffset > 0) {
			p.ifds++;
			TiffSubFileType subFileType = TiffSubFileType.Normal;
			stream.Seek(ifdOffset, SeekOrigin.Begin);
			// ReadIfd leaves the stream just after the entries, which is where the next-directory
			// offset is read next.
			numEntries = ReadIfd(stream, tf8, ref buf, ref entries);
			if (numEntries < 0) {
				Note(memo, p, "Cannot read page directory.");
				break;
			}
			if (tf8) {
				ifdOffset = ByteUtil.Read64(stream, bigendian);
			}
			else {
				ifdOffset = ByteUtil.Read32L(stream, bigendian);
			}

			for (int i = 0; i < numEntries; i++) {
				try {
					TiffEntry64 entry = entries[i];
					switch (entry.ID) {
						case TiffTag.SubFileType:
							subFileType = ReadTagValue<TiffSubFileType>(entry, stream, tf8);
							// Directories that are neither pages nor unset, such as thumbnails,
							// skip their remaining entries and are not counted as pages; TIFF
							// keeps tags in ascending order, so SubFileType normally comes first.
							if (subFileType != TiffSubFileType.Page && subFileType != 0) {
								// Skip the rest of a non-page directory
								i = numEntries;
							}
							break;

						case TiffTag.ImageWidth:
							// Once frame maps exist, layer sizes come from the map parsers instead
							// of per-page tags.
							if (IsMapped) { break; }
							if (meta.LayerDims == null) {
								meta.LayerDims = new List<int[]>();
							}
							// Pads LayerDims so index numPages exists, e.g. with one entry and
							// numPages 3 it adds three {0, 0, 1, 1} entries.
							for (int j = meta.LayerDims.Count; j <= p.numPages; j++) {
								meta.LayerDims.Add(new int[] { 0, 0, 1, 1 });
							}
							val = ReadTagValue<int>(entry, stream, tf8);
							meta.LayerDims[p.numPages][0] = val;
							// The overall width is the largest page width seen, so pages of
							// different sizes still fit.
							meta.Width = Math.Max(meta.Width, val);
							break;

						case TiffTag.ImageLength:
							if (IsMapped) { break; }
							if (meta.LayerDims == null) {
								meta.LayerDims = new List<int[]>();
							}
							for (int j = meta.LayerDims.Count; j <= p.numPages; j++) {
								meta.LayerDims.Add(new int[] { 0, 0, 1, 1 });
							}
							val = ReadTagValue<int>(entry, stream, tf8);
							meta.LayerDims[p.numPages][1] = val;
							meta.Height = Math.Max(meta.Height, val);
							break;

						case TiffTag.BitsPerSample:
							if (IsMapped) { break; }
							if (meta.LayerPrecisions == null) {
								meta.LayerPrecisions = new List<int>();
							}
							for (int j = meta.LayerPrecisions.Count; j <= p.numPages; j++) {
								meta.LayerPrecisions.Add(0);
							}
							vals = ReadTagValue<int[]>(entry, stream, tf8);
							// Only the first sample's bit depth is used, and every other sample
							// must match it.
							val = vals[0];
							p.sampleBits = val;
							meta.LayerPrecisions[p.numPages] = val;
							// The overall precision comes from the first page that has
							// BitsPerSample; later pages are recorded only in LayerPrecisions.
							if (meta.Precision < 1) {
								meta.Precision = val;
							}
							// Device maximum from the bit depth, e.g. 12 bits gives 4095; depths
							// above 16 are capped at 65535.
							meta.DeviceMax = Math.Max(meta.DeviceMax, val > 16 ? 65535 : (1 << val) - 1);
							for (int j = 1; j < vals.Length; j++) {
								if (vals[j] != val) {
									throw new ApplicationException("Non-uniform TIFF channel precisions (" + StringUtil.FormatList((IEnumerable)vals) + ") not supported.");
								}
							}
							break;

						case TiffTag.Compression: {
							TiffCompression compr = ReadTagValue<TiffCompression>(entry, stream, tf8);
							// An undefined compression value is noted and None is appended only
							// when earlier pages already have entries, rather than being stored at
							// index numPages.
							if (!Enum.IsDefined(typeof(TiffCompression), compr)) {
								Note(memo, p, entry.ID, compr, "Compression = None (specified unknown value {0})", compr);
								if (p.compressions.Count > 0) {
									p.compressions.Add(TiffCompression.None);
								}
								break;
							}
							// Pads with None so the current page index exists before it is
							// written.
							for (int j = p.compressions.Count; j <= p.numPages; j++) {
								p.compressions.Add(TiffCompression.None);
							}
							p.compressions[p.numPages] = compr;
							break;
						}

						case TiffTag.PhotometricInterpretation: {
							TiffPhotometricInterpretation interp = ReadTagValue<TiffPhotometricInterpretation>(entry, stream, tf8);
							// The first defined value is kept; a different value on a later page
							// throws, and an undefined one is only noted.
							if (interp == p.interp) { break; }
							if (p.interp != 0) {
								throw new ApplicationException("Non-uniform TIFF photometric interpretations not supported");
							}
							if (!Enum.IsDefined(typeof(TiffPhotometricInterpretation), interp)) {
								Note(memo, p, entry.ID, p.interp, "Ignoring unknown PhotometricInterpretation {0}", interp);
								break;
							}
							p.interp = interp;
							break;
						}

						case TiffTag.ImageDescription: {
							if (p.descriptions == null) {
								p.descriptions = new List<string>();
							}
							str = ReadTagString(entry, stream, tf8);
							// Descriptions with NULs and no "<OME" marker hold several strings;
							// the first such tag is split into one entry per piece.
							bool hasNulls = str.IndexOf('\0') != -1;
							bool isOme = str.IndexOf("<OME") != -1;
							if (hasNulls && !isOme) {
								if (p.descriptions.Count != 0) {
									p.descriptions.Add(str.Replace("\0", "\n--\n"));
									break;
								}
								p.descriptions.AddRange(str.Split('\0'));
								// Drops the empty piece after the final NUL, e.g. "a\0a\0" splits
								// into a, a and an empty string and keeps a, a.
								p.descriptions.RemoveAt(p.descriptions.Count - 1);
								val = 1;
								for (int j = 1; j < p.descriptions.Count; j++) {
									if (p.descriptions[j] != p.descriptions[j - 1]) {
										break;
									}
									val++;
								}
								// When every piece is identical only one copy is kept, so the
								// example above ends as a single "a".
								if (val == p.descriptions.Count) {
									p.descriptions.RemoveRange(1, p.descriptions.Count - 1);
								}
								break;
							}
							if (hasNulls) {
								str = str.Replace("\0", "");
							}
							p.descriptions.Add(str);
							if (isOme) {
								// An OME description supplies the frame maps, so every later size
								// tag is skipped through IsMapped.
								frameMaps = OmeXmlReader.LoadTiffData(str, meta);
							}
							break;
						}

						case TiffTag.StripOffsets:
							p.stripOffsets.Add(ReadTagValue<long[]>(entry, stream, tf8));
							// Offsets and byte counts are paired by order; once both lists have
							// the same length, their newest arrays must have the same number of
							// strips.
							if (p.stripOffsets.Count == p.stripByteCounts.Count
								&& p.stripOffsets[p.stripOffsets.Count - 1].Length != p.stripByteCounts[p.stripByteCounts.Count - 1].Length) {
								Msg.Note("Page {0} StripOffsets ({1}) do not match StripByteCounts ({2}).", p.numPages,
									p.stripOffsets[p.stripOffsets.Count - 1].Length, p.stripByteCounts[p.stripByteCounts.Count - 1].Length);
								throw new ApplicationException("Invalid TIFF format.");
							}
							break;

						case TiffTag.SamplesPerPixel:
							// Padded with -1 so pages without the tag count as unknown.
							for (int j = p.sampleCounts.Count; j <= p.numPages; j++) {
								p.sampleCounts.Add(-1);
							}
							val = ReadTagValue<int>(entry, stream, tf8);
							p.sampleCounts[p.numPages] = val;
							break;

						case TiffTag.RowsPerStrip:
							for (int j = p.rowsPerStrip.Count; j <= p.numPages; j++) {
								p.rowsPerStrip.Add(-1);
							}
							val = ReadTagValue<int>(entry, stream, tf8);
							p.rowsPerStrip[p.numPages] = val;
							break;

						case TiffTag.StripByteCounts:
							p.stripByteCounts.Add(ReadTagValue<long[]>(entry, stream, tf8));
							if (p.stripOffsets.Count == p.stripByteCounts.Count
								&& p.stripOffsets[p.stripOffsets.Count - 1].Length != p.stripByteCounts[p.stripByteCounts.Count - 1].Length) {
								Msg.Note("Page {0} StripOffsets ({1}) do not match StripByteCounts ({2}).", p.numPages,
									p.stripOffsets[p.stripOffsets.Count - 1].Length, p.stripByteCounts[p.stripByteCounts.Count - 1].Length);
								throw new ApplicationException("Invalid TIFF format.");
							}
							break;

						case TiffTag.MinSampleValue:
							// The minimum over this tag's values replaces any earlier one, so the
							// last directory carrying the tag decides.
							vals = ReadTagValue<int[]>(entry, stream, tf8);
							p.min = vals[0];
							foreach (int v in vals) {
								p.min = Math.Min(p.min, v);
							}
							break;

						case TiffTag.MaxSampleValue:
							// Like MinSampleValue, the last directory carrying the tag decides.
							vals = ReadTagValue<int[]>(entry, stream, tf8);
							p.max = vals[0];
							foreach (int v in vals) {
								p.max = Math.Max(p.max, v);
							}
							break;

						case TiffTag.PlanarConfiguration: {
							TiffPlanarConfiguration config = ReadTagValue<TiffPlanarConfiguration>(entry, stream, tf8);
							if (config == pc) { break; }
							if (pc != 0) {
								throw new ApplicationException("Non-uniform TIFF planar configurations not supported");
							}
							if (!Enum.IsDefined(typeof(TiffPlanarConfiguration), config)) {
								Note(memo, p, entry.ID, pc, "Ignoring unknown PlanarConfiguration {0}", config);
								break;
							}
							pc = config;
							break;
						}

						case TiffTag.Predictor: {
							TiffPredictor pred = ReadTagValue<TiffPredictor>(entry, stream, tf8);
							if (!Enum.IsDefined(typeof(TiffPredictor), pred)) {
								Note(memo, p, entry.ID, pred, "Predictor = None (specified unknown value {0})", pred);
								if (p.predictors.Count > 0) {
									p.predictors.Add(TiffPredictor.None);
								}
								break;
							}
							for (int j = p.predictors.Count; j <= p.numPages; j++) {
								p.predictors.Add(TiffPredictor.None);
							}
							p.predictors[p.numPages] = pred;
							break;
						}

						case TiffTag.ColorMap:
							// Uses meta.Precision as known at this point, which BitsPerSample (a
							// lower tag number) has normally set; ReadPalette returns an error
							// message or null, and Note ignores null.
							if (pal == null) {
								Note(memo, p, entry.ID, null, ReadPalette(entry, stream, buf, memo, p, meta.Precision));
							}
							break;

						case TiffTag.HalftoneHints:
							// UIC1 may have filled the gray range already, in which case this tag
							// is ignored.
							if (p.grayRange == null) {
								p.grayRange = ReadTagValue<ushort[]>(entry, stream, tf8);
							}
							break;

						case TiffTag.ExtraSamples:
							// Only the first ExtraSamples tag in the file is examined.
							if (alpha == -1) {
								TiffExtraSamples[] extras = ReadTagValue<TiffExtraSamples[]>(entry, stream, tf8);
								for (int j = 0; j < extras.Length; j++) {
									if (extras[j] != 0) {
										alpha = j;
										break;
									}
								}
							}
							break;

						case TiffTag.SampleFormat: {
							TiffSampleFormat[] formats = ReadTagValue<TiffSampleFormat[]>(entry, stream, tf8);
							// Same rule as PhotometricInterpretation: the first format sets the
							// type, and any later or mixed type throws.
							if (formats[0] == p.sampleType) { break; }
							if (p.sampleType != 0) {
								throw new ApplicationException("Non-uniform TIFF channel types not supported");
							}
							p.sampleType = formats[0];
							foreach (TiffSampleFormat format in formats) {
								if (format != p.sampleType) {
									throw new ApplicationException("Non-uniform TIFF channel types (" + StringUtil.FormatList((IEnumerable)formats) + ") not supported.");
								}
							}
							break;
						}

						case TiffTag.DocumentName:
							str = ReadTagString(entry, stream, tf8);
							// An existing name is kept; only an empty name is filled from the
							// file.
							if (string.IsNullOrEmpty(meta.Name)) {
								meta.Name = str;
							}
							break;

						case TiffTag.Pagename:
							// Skipped once frame maps define the layers.
							if (IsMapped) { break; }
							if (meta.LayerNames == null) {
								meta.LayerNames = new List<string>();
							}
							for (int j = meta.LayerNames.Count; j <= p.numPages; j++) {
								meta.LayerNames.Add("");
							}
							str = ReadTagString(entry, stream, tf8);
							meta.LayerNames[p.numPages] = str;
							break;

						case TiffTag.Orientation: {
							TiffOrientation orientation = ReadTagValue<TiffOrientation>(entry, stream, tf8);
							if (orientation != TiffOrientation.TopLeft) {
								Note(memo, p, entry.ID, orientation, "Ignoring unsupported image orientation {0}.", orientation);
							}
							break;
						}

						// Stored per page and parsed after the loop against the first page of each
						// frame map.
						case TiffTag.DravoNiaLayerTags:
							str = ReadTagString(entry, stream, tf8);
							if (p.imgTags == null) {
								p.imgTags = new Dictionary<int, string>();
							}
							p.imgTags[p.numPages] = str;
							break;

						case TiffTag.DravoNiaTags:
							meta.FovTagSheet = ReadTagString(entry, stream, tf8);
							break;

						case TiffTag.DravoNiaId:
							str = ReadTagString(entry, stream, tf8);
							if (!string.IsNullOrEmpty(str)) {
								// A malformed GUID string throws, which the per-entry handler logs
								// before moving on to the next entry.
								meta.ID = new Guid(str);
							}
							break;

						case TiffTag.DravoNiaObjectSet:
						case TiffTag.DravoNiaDataSet:
						case TiffTag.DravoNiaCategorySet:
						case TiffTag.DravoNiaVolumeObjectSet:
						case TiffTag.DravoNiaAnnotationSet:
						case TiffTag.DravoNiaMeasurementAnnotationSet:
							// Records where serialized objects for these tags live, for later
							// GetEmbeddedData calls.
							ReadSuperBlockIndex(entry, stream, tf8, buf, memo, p);
							break;

						case TiffTag.UIC1:
							ReadUic1(entry, stream, buf, memo, p);
							break;

						case TiffTag.UIC2:
							ReadUic2(entry, stream, buf, memo, p);
							break;

						case TiffTag.UIC4:
							ReadUic4(entry, stream, buf, memo, p);
							break;

						case TiffTag.CzLsmInfo:
							// ReadLsmInfo returns an error message or null, and Note skips null.
							Note(memo, p, ReadLsmInfo(entry, stream, buf, memo, p, meta));
							break;

						case TiffTag.NIHImageHeader:
							ReadNihImageInfo(entry, stream, buf, memo, p, meta);
							break;

						case TiffTag.DraremexIfd:
							ReadDraremexIfd(entry, stream, buf, memo, p, meta);
							break;

						case TiffTag.IJMetadataByteCounts:
							// ReadIJMeta depends on this array and returns an error message if
							// IJMetadata is handled before it.
							p.ImageJByteCounts = ReadTagValue<int[]>(entry, stream, tf8);
							break;

						case TiffTag.IJMetadata:
							Note(memo, p, ReadIJMeta(entry, stream, buf, memo, p, meta));
							break;
					}
				}
				catch (Exception x) {
					// Records the current page in memo before logging the exception at debug
					// level, so the loop continues with the next entry.
					if (!memo.ContainsKey(TiffTag.PageNumber) || !object.Equals(memo[TiffTag.PageNumber], p.numPages)) {
						memo[TiffTag.PageNumber] = p.numPages;
					}
					Msg.Debug(x);
				}
			}

			// Only page directories advance the page index used by all per-page lists above.
			if (subFileType == TiffSubFileType.Page || subFileType == 0) {
				p.numPages++;
			}
		}

		if (p.ifds > p.numPages) {
			Msg.Note("Skipped {0} non-page IFDs out of {1}.", p.ifds - p.numPages, p.ifds);
		}
		if (p.numPages == 0) {
			throw new DravoNiaException("The image does not contain any valid data.", true);
		}
		// One shared StripByteCounts array is allowed, and GetFrameInfo then uses it for every
		// page.
		if (p.stripOffsets.Count != p.stripByteCounts.Count && p.stripByteCounts.Count != 1) {
			Msg.Note("Missing strip info. [{0} sets of StripOffsets vs {1} of StripByteCounts].", p.stripOffsets.Count, p.stripByteCounts.Count);
			throw new DravoNiaException("Invalid TIFF format.", true);
		}

		if (frameMaps != null && frameMaps.Length > 0) {
			// DetectMissingData may lower numPages when strips run past the end of the file, and
			// DetectMissingPages removes layers whose maps point at pages that do not exist.
			bool missing = DetectMissingData(ref p, stream.Length);
			missing |= DetectMissingPages(ref frameMaps, p, meta);
			if (missing) {
				TrimExtents = true;
				if (!TrimExtents.HasValue || TrimExtents.Value) {
					TrimMissingFrames(ref frameMaps, p.numPages, meta);
				}
			}

			// LayerTags gets one entry per frame map, null where the map's first page had no layer
			// tags.
			if (p.imgTags != null) {
				meta.LayerTags = new List<IDictionary>(frameMaps.Length);
				for (int i = 0; i < frameMaps.Length; i++) {
					if (p.imgTags.ContainsKey(frameMaps[i][0, 0])) {
						meta.LayerTags.Add((IDictionary)StringUtil.Parse(p.imgTags[frameMaps[i][0, 0]]));
					}
					else {
						meta.LayerTags.Add(null);
					}
				}
			}

			// Recomputes the overall size as the maximum over the layer sizes, starting from 0, 0,
			// 1, 1 with the current channel count.
			if (meta.LayerDims != null) {
				meta.SetDims(0, 0, 1, 1, meta.Channels);
				for (int i = 0; i < meta.LayerDims.Count; i++) {
					int[] dims = meta.LayerDims[i];
					meta.Width = Math.Max(meta.Width, dims[0]);
					meta.Height = Math.Max(meta.Height, dims[1]);
					meta.Depth = Math.Max(meta.Depth, dims[2]);
					meta.Span = Math.Max(meta.Span, dims[3]);
				}
			}

			// The overall precision becomes the largest layer precision.
			if (meta.LayerPrecisions != null) {
				meta.Precision = 0;
				for (int i = 0; i < meta.LayerPrecisions.Count; i++) {
					meta.Precision = Math.Max(meta.Precision, meta.LayerPrecisions[i]);
				}
			}
		}
		else {
			// Without frame maps, an unknown or Void sample type is treated as unsigned integers,
			// Float sets fp, and any other type throws.
			if (!Enum.IsDefined(typeof(TiffSampleFormat), p.sampleType) || p.sampleType == TiffSampleFormat.Void) {
				p.sampleType = TiffSampleFormat.Uint;
			}
			else if (p.sampleType == TiffSampleFormat.Float) {
				fp = true;
			}
			else if (p.sampleType != TiffSampleFormat.Uint) {
				throw new ApplicationException(p.sampleType.ToString() + " sample type not supported.");
			}

			// A missing BitsPerSample defaults to 8, while depths that are not whole bytes, such
			// as 12, throw.
			if (meta.Precision <= 0) {
				meta.Precision = 8;
				Msg.Debug("BitsPerSample missing. Using 8.");
			}
			else if (meta.Precision % 8 != 0) {
				throw new ApplicationException(meta.Precision.ToString() + "-bit TIFF data not supported.");
			}

			Dimension newPageDim = Dimension.None;
			Dimension newPlaneDim = Dimension.None;
			meta.Span = 1;
			meta.Depth = 1;

			// Page layout is chosen in this order: UIC2 planes, then the t, z or c page counts
			// from vendor tags, then a tag-number heuristic, and time as the fallback.
			if (p.numPlanes > 0) {
				if (p.numPages > 1) {
					newPageDim = Dimension.T;
					newPlaneDim = Dimension.Z;
					meta.Span = p.numPages;
					meta.Depth = p.numPlanes;
				}
				else {
					newPageDim = Dimension.None;
					newPlaneDim = Dimension.T;
					meta.Span = p.numPlanes;
				}
			}
			else if (p.tPages > 0) {
				newPageDim = Dimension.T;
				meta.Span = p.tPages;
				// Integer division, e.g. 12 pages with tPages 4 gives Span 4 and Depth 3.
				meta.Depth = p.numPages / p.tPages;
			}
			else if (p.zPages > 0) {
				newPageDim = Dimension.Z;
				meta.Span = p.numPages / p.zPages;
				meta.Depth = p.zPages;
			}
			else if (p.cPages > 0) {
				newPageDim = Dimension.C;
				meta.Span = p.numPages / p.cPages;
				meta.Depth = 1;
			}
			else if ((ushort)entries[entries.Length - 1].ID >= 65325 && MathUtil.Between(p.numPages, 2, 8)) {
				newPageDim = Dimension.C;
				meta.Channels = p.numPages;
			}
			else {
				newPageDim = Dimension.T;
				meta.Span = p.numPages;
			}

			planeDim = newPlaneDim;
			pageDim = newPageDim;

			// An image without size gets no channels; otherwise channels are the smallest positive
			// SamplesPerPixel across pages, or 1 when no page had one.
			if (meta.Width * meta.Height == 0) {
				meta.Channels = 0;
			}
			else if (newPageDim != Dimension.C) {
				meta.Channels = int.MaxValue;
				for (int i = 0; i < p.sampleCounts.Count; i++) {
					if (p.sampleCounts[i] > 0) {
						meta.Channels = Math.Min(meta.Channels, p.sampleCounts[i]);
					}
				}
				if (meta.Channels == int.MaxValue) {
					meta.Channels = 1;
				}
			}
		}

		// An interp of 0 or Separated marks the data inverted, and Separated also keeps at most 3
		// channels.
		if (p.interp == 0) {
			inverted = true;
		}
		else if (p.interp == TiffPhotometricInterpretation.Separated) {
			meta.Channels = Math.Min(meta.Channels, 3);
			meta.LayerNames = null;
			meta.LayerColors = null;
			inverted = true;
		}
		else if (pal != null) {
			if (meta.Channels > 1) {
				pal = null;
			}
			else {
				meta.Channels = 3;
				meta.LayerNames = null;
				meta.LayerColors = null;
				meta.Precision = palDst16 ? 16 : 8;
				if (meta.LayerPrecisions != null) {
					for (int i = 0; i < meta.LayerPrecisions.Count; i++) {
						meta.LayerPrecisions[i] = meta.Precision;
					}
				}
				// Every color channel reads the same pages, e.g. one map becomes three references
				// to that map, and the sample index then selects the palette column.
				if (!ArrayUtil.IsNullOrEmpty(frameMaps) && frameMaps.Length != 3) {
					int[,] frameMap = frameMaps[0];
					frameMaps = new int[3][,];
					for (int i = 0; i < 3; i++) {
						frameMaps[i] = frameMap;
					}
				}
			}
		}

		// MinIsBlack uses the gray range as given; interp 0 reflects it about the precision's
		// maximum, e.g. 8 bits with range {10, 200} gives {55, 0, 245, 255}.
		if (p.grayRange != null && meta.Precision < 32) {
			int[] mix = null;
			if (p.interp == TiffPhotometricInterpretation.MinIsBlack) {
				mix = new int[] { p.grayRange[1], 0, p.grayRange[0], 255 };
			}
			else if (p.interp == 0) {
				mix = new int[] { (1 << meta.Precision) - 1 - p.grayRange[1], 0, (1 << meta.Precision) - 1 - p.grayRange[0], 255 };
			}
			if (mix != null) {
				int[][] mixes = new int[meta.Channels][];
				for (int i = 0; i < mixes.Length; i++) {
					// Each channel gets its own copy, so changing one channel's mix does not
					// change the others.
					mixes[i] = (int[])mix.Clone();
				}
				meta.DisplayOptions = new DisplayMix(mixes);
			}
		}

		// Only the first description is examined, for a max= value after an "ImageJ=" marker or
		// else a BitDepth= value.
		if (p.descriptions != null && p.descriptions.Count > 0) {
			str = p.descriptions[0];
			val = str.IndexOf("ImageJ=");
			if (val != -1) {
				val = str.IndexOf("max=");
				if (val != -1) {
					val += "max=".Length;
					len = val;
					while (len < str.Length && !char.IsWhiteSpace(str[len])) { len++; }
					len -= val;

					if (meta.Precision < 32) {
						int imageMax;
						// Below 32 bits the value must be a short integer, e.g. "max=4095" sets
						// ImageMax while "max=4095.0" fails to parse and leaves it unchanged.
						if (len < 6 && int.TryParse(str.Substring(val, len), out imageMax)) {
							meta.ImageMax = imageMax;
						}
					}
					else if (double.TryParse(str.Substring(val, len), out dbl)) {
						meta.ImageMax = dbl;
						meta.ImageMin = Math.Min(dbl, 0d);
						val = str.IndexOf("min=");
						if (val != -1) {
							val += "min=".Length;
							len = val;
							while (len < str.Length && !char.IsWhiteSpace(str[len])) { len++; }
							len -= val;
							if (double.TryParse(str.Substring(val, len), out dbl) && dbl < meta.ImageMax) {
								meta.ImageMin = dbl;
							}
						}
					}
					else {
						meta.ImageMin = 0d;
						meta.ImageMax = 1d;
					}
				}
			}
			else {
				val = str.IndexOf("BitDepth=");
				if (val != -1) {
					val += "BitDepth=".Length;
					// Expects exactly two digits followed by whitespace with a value from 9 to 15,
					// e.g. "BitDepth=12 " sets DeviceMax to 4095.
					if (!char.IsWhiteSpace(str[val + 1]) && char.IsWhiteSpace(str[val + 2])
						&& int.TryParse(str.Substring(val, 2), out len) && len > 8 && len < 16) {
						meta.DeviceMax = (1 << len) - 1;
					}
				}
			}
		}

		// Published only when both tags were seen and form a real range.
		if (p.min < p.max) {
			meta.MinPixelValue = p.min;
			meta.MaxPixelValue = p.max;
		}

		meta.Encoding = ImageFileFormat.Tiff;
		info = meta;
		// The lists become arrays indexed by page for GetFrameInfo and the Get* helpers.
		stripOffsets = p.stripOffsets.ToArray();
		stripByteCounts = p.stripByteCounts.ToArray();
		sampleCounts = p.sampleCounts.ToArray();
		compression = p.compressions.ToArray();
		predictor = p.predictors.ToArray();
		rowsPerStrip = p.rowsPerStrip.ToArray();
	}

	/// <summary>
	/// Reads one directory at the stream position and returns its entry count, or -1 on a short
	/// read; buf and entries are grown as needed and reused across calls, so entries may be longer
	/// than the returned count.
	/// </summary>
	private unsafe int ReadIfd(Stream stream, bool _tf8, ref byte[] buf, ref TiffEntry64[] entries) {
		int read, size, count;

		if (_tf8) {
			read = stream.Read(buf, 0, 8);
			if (read < 8) {
				return -1;
			}
			count = (int)ByteUtil.Read64(buf, 0, bigendian);
			// BigTIFF entries are 20 bytes (2 id, 2 type, 8 count, 8 value) against 12 bytes in
			// classic TIFF (2, 2, 4, 4).
			size = count * 20;
		}
		else {
			read = stream.Read(buf, 0, 2);
			if (read < 2) {
				return -1;
			}
			count = ByteUtil.Read16(buf, 0, bigendian);
			size = count * 12;
		}

		if (buf.Length < size) {
			buf = new byte[size];
		}
		read = stream.Read(buf, 0, size);
		if (read < size) {
			return -1;
		}

		if (entries == null || entries.Length < count) {
			entries = new TiffEntry64[count];
		}

		if (_tf8) {
			// Big-endian fields are decoded one by one; little-endian records are copied by
			// reinterpreting the buffer as entry structures.
			if (bigendian) {
				for (int i = 0; i < count; i++) {
					int offs = i * 20;
					entries[i].ID = (TiffTag)(ushort)ByteUtil.Read16(buf, offs, true);
					entries[i].Type = (TiffDataType)(ushort)ByteUtil.Read16(buf, offs + 2, true);
					entries[i].Count = ByteUtil.Read64(buf, offs + 4, true);
					entries[i].Value = ByteUtil.Read64(buf, offs + 12, true);
				}
			}
			else {
				fixed (byte* p0 = &buf[0]) {
					TiffEntry64* ptr = (TiffEntry64*)p0;
					for (int i = 0; i < count; i++) {
						entries[i] = *ptr++;
					}
				}
			}
		}
		else if (bigendian) {
			for (int i = 0; i < count; i++) {
				int offs = i * 12;
				entries[i].ID = (TiffTag)(ushort)ByteUtil.Read16(buf, offs, true);
				entries[i].Type = (TiffDataType)(ushort)ByteUtil.Read16(buf, offs + 2, true);
				entries[i].Count = ByteUtil.Read32L(buf, offs + 4, true);
				entries[i].Value = ByteUtil.Read32L(buf, offs + 8, true);
			}
		}
		else {
			fixed (byte* p0 = &buf[0]) {
				TiffEntry32* ptr = (TiffEntry32*)p0;
				for (int i = 0; i < count; i++) {
					TiffEntry32 entry = *ptr++;
					entries[i].ID = entry.ID;
					entries[i].Type = entry.Type;
					// Classic counts and values are zero-extended through uint, so values at or
					// above 2^31 stay positive.
					entries[i].Count = (uint)entry.Count;
					entries[i].Value = (uint)entry.Value;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Returns the raw bytes of a tag's value in file byte order; values that fit in the entry's
	/// value field come from entry.Value instead of a second read.
	/// </summary>
	private byte[] ReadTagBytes(TiffEntry64 entry, Stream stream, bool _tf8) {
		int size = LookupByteCount(entry.Type) * (int)entry.Count;
		byte[] bytes;

		if (size <= (_tf8 ? 8 : 4)) {
			bytes = BitConverter.GetBytes(entry.Value);
			// For big-endian files the value field was decoded as a number, so reversing
			// BitConverter's little-endian output restores file order, e.g. SHORT 0x0102 returns
			// bytes 01 02 00 00.
			if (bigendian) {
				if (_tf8) {
					bytes = new byte[] { bytes[7], bytes[6], bytes[5], bytes[4], bytes[3], bytes[2], bytes[1], bytes[0] };
				}
				else {
					bytes = new byte[] { bytes[3], bytes[2], bytes[1], bytes[0] };
				}
			}
			return bytes;
		}

		// Larger values live at the offset held in entry.Value, so the stream position moves
		// there.
		bytes = new byte[size];
		stream.Seek(entry.Value, SeekOrigin.Begin);
		stream.Read(bytes, 0, size);
		return bytes;
	}

	/// <summary>
	/// Non-ASCII entries yield an empty string; the last byte is dropped as the terminating NUL,
	/// and a count of 0 also gives an empty string.
	/// </summary>
	private string ReadTagString(TiffEntry64 entry, Stream stream, bool _tf8) {
		if (entry.Type != TiffDataType.Ascii) {
			return "";
		}
		byte[] bytes = ReadTagBytes(entry, stream, _tf8);
		return new UTF8Encoding().GetString(bytes, 0, Math.Max(0, (int)entry.Count - 1));
	}

	/// <summary>
	/// Array types are filled element by element in ReadTagValues; scalar types take the first
	/// value only.
	/// </summary>
	private T ReadTagValue<T>(TiffEntry64 entry, Stream stream, bool _tf8) {
		Type type = typeof(T);
		if (type.IsArray) {
			return (T)Convert.ChangeType(ReadTagValues(entry, stream, type.GetElementType(), _tf8), type);
		}
		return (T)ReadTagValues(entry, stream, type, _tf8).GetValue(0);
	}

	/// <summary>
	/// Decodes a tag into an array of t, choosing a type from the TIFF data type when t is null;
	/// integers are read as longs and then converted to t or to the enum.
	/// </summary>
	private Array ReadTagValues(TiffEntry64 entry, Stream stream, Type t, bool _tf8) {
		byte[] bytes = ReadTagBytes(entry, stream, _tf8);
		int count = (int)entry.Count;

		if (t == null) {
			switch (entry.Type) {
				case TiffDataType.Short:
				case TiffDataType.Long:
				case TiffDataType.SShort:
				case TiffDataType.SLong:
				case TiffDataType.Long8:
				case TiffDataType.SLong8:
					t = typeof(long);
					break;
				case TiffDataType.Double:
					t = typeof(double);
					break;
				case TiffDataType.Float:
					t = typeof(float);
					break;
				default:
					t = typeof(byte);
					break;
			}
		}

		if (t.Equals(typeof(byte))) {
			// Inline values come back as 4 or 8 bytes, so byte arrays are trimmed to the tag's
			// count.
			if (bytes.Length == count) {
				return bytes;
			}
			byte[] trimmed = new byte[count];
			Buffer.BlockCopy(bytes, 0, trimmed, 0, count);
			return trimmed;
		}
		if (t.Equals(typeof(double))) {
			return ConvertToDoubles(bytes, entry.Type, count);
		}
		if (t.Equals(typeof(float))) {
			return ConvertToSingles(bytes, entry.Type, count);
		}

		long[] ints = ConvertToInts(bytes, entry.Type, count);
		if (t.Equals(typeof(long))) {
			return ints;
		}

		Array values = Array.CreateInstance(t, count);
		if (t.IsEnum) {
			for (int i = 0; i < count; i++) {
				values.SetValue(Enum.ToObject(t, ints[i]), i);
			}
		}
		else {
			for (int i = 0; i < count; i++) {
				values.SetValue(Convert.ChangeType(ints[i], t), i);
			}
		}
		return values;
	}

	private double[] ConvertToDoubles(byte[] buf, TiffDataType type, int count) {
		double[] values = new double[count];

		// Big-endian doubles are byte-swapped while copying; little-endian ones are copied
		// directly.
		if (type == TiffDataType.Double) {
			if (bigendian) {
				ByteUtil.ChangeByteOrder(buf, 0, values, 0, buf.Length);
			}
			else {
				Buffer.BlockCopy(buf, 0, values, 0, count * 8);
			}
		}
		else if (type == TiffDataType.Float) {
			float[] singles = ConvertToSingles(buf, type, count);
			for (int i = 0; i < count; i++) {
				values[i] = Convert.ToDouble(singles[i]);
			}
		}
		else {
			long[] ints = ConvertToInts(buf, type, count);
			for (int i = 0; i < count; i++) {
				values[i] = Convert.ToDouble(ints[i]);
			}
		}
		return values;
	}

	private float[] ConvertToSingles(byte[] buf, TiffDataType type, int count) {
		float[] values = new float[count];

		if (type == TiffDataType.Float) {
			if (bigendian) {
				ByteUtil.ChangeByteOrder(buf, 0, values, 0, buf.Length);
			}
			else {
				Buffer.BlockCopy(buf, 0, values, 0, count * 4);
			}
		}
		else if (type == TiffDataType.Double) {
			double[] doubles = ConvertToDoubles(buf, type, count);
			for (int i = 0; i < count; i++) {
				values[i] = Convert.ToSingle(doubles[i]);
			}
		}
		else {
			long[] ints = ConvertToInts(buf, type, count);
			for (int i = 0; i < count; i++) {
				values[i] = Convert.ToSingle(ints[i]);
			}
		}
		return values;
	}

	/// <summary>
	/// Only Short, Long, SLong, Long8 and SLong8 are decoded; any other type throws, which the
	/// caller's per-entry handler catches.
	/// </summary>
	private unsafe long[] ConvertToInts(byte[] buf, TiffDataType type, int count) {
		long[] values = new long[count];
		int offs = 0;

		switch (type) {
			case TiffDataType.Short:
				if (bigendian) {
					for (int i = 0; i < count; i++, offs += 2) {
						// Short and Long are zero-extended while SLong keeps its sign, e.g.
						// big-endian FF FF FF FE is 4294967294 as Long and -2 as SLong.
						values[i] = buf[offs + 1] | buf[offs] << 8;
					}
				}
				else {
					fixed (byte* p0 = &buf[0]) {
						ushort* ptr = (ushort*)p0;
						for (int i = 0; i < count; i++) {
							values[i] = *ptr++;
						}
					}
				}
				break;

			case TiffDataType.Long:
				if (bigendian) {
					for (int i = 0; i < count; i++, offs += 4) {
						values[i] = (uint)(buf[offs + 3] | buf[offs + 2] << 8 | buf[offs + 1] << 16 | buf[offs] << 24);
					}
				}
				else {
					fixed (byte* p0 = &buf[0]) {
						uint* ptr = (uint*)p0;
						for (int i = 0; i < count; i++) {
							values[i] = *ptr++;
						}
					}
				}
				break;

			case TiffDataType.SLong:
				if (bigendian) {
					for (int i = 0; i < count; i++, offs += 4) {
						values[i] = buf[offs + 3] | buf[offs + 2] << 8 | buf[offs + 1] << 16 | buf[offs] << 24;
					}
				}
				else {
					fixed (byte* p0 = &buf[0]) {
						int* ptr = (int*)p0;
						for (int i = 0; i < count; i++) {
							values[i] = *ptr++;
						}
					}
				}
				break;

			case TiffDataType.Long8:
			case TiffDataType.SLong8:
				if (bigendian) {
					for (int i = 0; i < count; i++, offs += 8) {
						values[i] = ByteUtil.Read64(buf, offs, true);
					}
				}
				else {
					Buffer.BlockCopy(buf, 0, values, 0, count * 8);
				}
				break;

			default:
				throw new Exception("Unsupported TIFF header tag type (" + type.ToString() + ").");
		}
		return values;
	}

	/// <summary>
	/// Size in bytes of one value of a TIFF data type, or -1 for types not listed.
	/// </summary>
	internal static int LookupByteCount(TiffDataType type) {
		switch (type) {
			case TiffDataType.NoType:
				return 0;
			case TiffDataType.Byte:
			case TiffDataType.Ascii:
			case TiffDataType.Sbyte:
			case TiffDataType.Undefined:
			case TiffDataType.Indirect:
				return 1;
			case TiffDataType.Short:
			case TiffDataType.SShort:
				return 2;
			case TiffDataType.Long:
			case TiffDataType.SLong:
			case TiffDataType.Float:
			case TiffDataType.Ifd:
				return 4;
			case TiffDataType.Rational:
			case TiffDataType.SRational:
			case TiffDataType.Double:
			case TiffDataType.Long8:
			case TiffDataType.SLong8:
			case TiffDataType.Ifd8:
				return 8;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Gives a quoted tag name for known tags and the bare number otherwise.
	/// </summary>
	private static string FormatTag(TiffTag tag) {
		return FormatTag((ushort)tag);
	}

	private static string FormatTag(ushort tag) {
		if (Enum.IsDefined(typeof(TiffTag), tag)) {
			return string.Format("\"{0}\" tag", (TiffTag)tag);
		}
		return string.Format("tag {0}", tag);
	}

	/// <summary>
	/// Trims numPages to pages with complete strip info and data inside the file, returning true
	/// when anything is missing; only the final strip of each page is checked.
	/// </summary>
	private static bool DetectMissingData(ref PageSeriesInfo p, long fileLen) {
		int expected = p.numPages;
		if (expected == 0) {
			return true;
		}

		int available = Math.Min(p.stripOffsets.Count, p.stripByteCounts.Count);
		if (available < expected) {
			// E.g. 10 expected pages with 8 strip-offset sets leaves 8 pages.
			p.numPages = available;
		}

		long[] offsets = p.stripOffsets[p.numPages - 1];
		long[] byteCounts = p.stripByteCounts[p.numPages - 1];
		// When the last page ends inside the file, the earlier pages are not checked.
		if (offsets[offsets.Length - 1] + byteCounts[byteCounts.Length - 1] <= fileLen) {
			return p.numPages != expected;
		}

		// Otherwise the first page whose final strip ends past the file length becomes the new
		// page count.
		for (int i = 0; i < p.numPages; i++) {
			offsets = p.stripOffsets[i];
			byteCounts = p.stripByteCounts[i];
			if (offsets[offsets.Length - 1] + byteCounts[byteCounts.Length - 1] > fileLen) {
				p.numPages = i;
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns false when every map entry points at an existing page; otherwise removes layers
	/// whose first page is missing and logs how much of each layer is missing.
	/// </summary>
	private static bool DetectMissingPages(ref int[][,] frameMaps, PageSeriesInfo pageInfo, ImageMetaData info) {
		if (IsValid(frameMaps, pageInfo.numPages)) {
			return false;
		}

		StringBuilder report = new StringBuilder();
		int expected = 0, mapped = 0;

		for (int i = 0; i < frameMaps.Length; i++) {
			string name = i < info.Channels ? "Channel " + (i + 1) : "Mask " + (i + 1 - info.Channels);
			report.Append(name);

			int[,] frameMap = frameMaps[i];
			if (frameMap[0, 0] < 0 || frameMap[0, 0] >= pageInfo.numPages) {
				info.RemoveLayer(i);
				// Stepping i back makes the loop revisit the map that moved into this slot.
				frameMaps = ArrayUtil.Remove(frameMaps, i--, false);
				report.Append(" is 100% missing.\n");
			}
			else {
				int found = frameMap.Cast<int>().Sum(page => page < 0 || page >= pageInfo.numPages ? 0 : 1);
				if (found == frameMap.Length) {
					report.Append(" exists.\n");
				}
				else {
					// E.g. 7 of 10 pages found reports 100 - ceil(70) = 30% missing.
					report.AppendFormat(" is {0}% missing.\n", 100 - (int)Math.Ceiling(found * 100d / frameMap.Length));
				}
				mapped += found;
			}
			expected += frameMap.Length;
		}

		Msg.Note("{0} is missing {1}% of its data.\n\n{2}",
			info.Location == null ? "The TIFF file" : StringUtil.With("The file '{}'", Path.GetFileName(info.Location)),
			100 - (int)Math.Ceiling(mapped * 100d / expected), report.ToString());
		Msg.Debug("Pages mapped/available/expected: {0}/{1}/{2}", mapped, pageInfo.numPages, expected);
		if (pageInfo.descriptions != null) {
			foreach (string description in pageInfo.descriptions) {
				Msg.Debug(description);
			}
		}
		return true;
	}

	/// <summary>
	/// True only when every page number in every map lies in 0 to numPages - 1.
	/// </summary>
	private static bool IsValid(int[][,] frameMaps, int numPages) {
		foreach (int[,] frameMap in frameMaps) {
			foreach (int page in frameMap) {
				if (page < 0 || page >= numPages) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Keeps only the time points whose every z page exists, shrinks each layer's span to match,
	/// and removes layers whose map shape differs from the layer info or that have no complete time
	/// point.
	/// </summary>
	private static void TrimMissingFrames(ref int[][,] frameMaps, int numPages, ImageMetaData info) {
		Msg.Note("Adjusting dimensions to exclude missing frames.");

		for (int i = 0; i < frameMaps.Length; i++) {
			int bits, width, height, depth, span;
			info.GetLayerInfo(i, out bits, out width, out height, out depth, out span);

			int[,] frameMap = frameMaps[i];
			if (frameMap == null || frameMap.GetLength(0) != depth || frameMap.GetLength(1) != span) {
				info.RemoveLayer(i);
				frameMaps = ArrayUtil.Remove(frameMaps, i--, false);
				continue;
			}

			BitArray complete = new BitArray(span, true);
			int count = 0;
			for (int t = 0; t < span; t++) {
				for (int z = 0; z < depth; z++) {
					// One missing z page marks the whole time point incomplete, e.g. span 4 with t
					// 2 incomplete keeps 3 columns.
					if (frameMap[z, t] < 0 || frameMap[z, t] >= numPages) {
						complete[t] = false;
						break;
					}
				}
				if (complete[t]) {
					count++;
				}
			}

			int[,] trimmed = new int[depth, count];
			if (count == 0) {
				info.RemoveLayer(i);
				frameMaps = ArrayUtil.Remove(frameMaps, i--, false);
				continue;
			}

			count = 0;
			for (int t = 0; t < span; t++) {
				if (complete[t]) {
					for (int z = 0; z < depth; z++) {
						trimmed[z, count] = frameMap[z, t];
					}
					count++;
				}
			}
			frameMaps[i] = trimmed;
			info.SetLayerInfo(i, bits, width, height, depth, count);
		}

		if (frameMaps.Length == 0) {
			// Throws when every layer was removed, because no complete frame is left to read.
			throw new DravoNiaException("The image does not contain a complete frame of valid data.", true);
		}
	}

	/// <summary>
	/// Parses a sub-directory that is always read with the BigTIFF entry layout, whatever the
	/// file's own format.
	/// </summary>
	private void ReadDraremexIfd(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p, ImageMetaData meta) {
		bool bigTiff = true;
		TiffEntry64[] entries = null;

		stream.Seek(entry.Value, SeekOrigin.Begin);
		int count = ReadIfd(stream, bigTiff, ref buf, ref entries);
		if (count < 0) {
			Note(memo, p, "Cannot read DraremexIfd.");
			return;
		}

		for (int i = 0; i < count; i++) {
			try {
				switch ((TiffDraremexTag)entries[i].ID) {
					case TiffDraremexTag.CQResult:
						if (entries[i].Type == TiffDataType.Ascii) {
							meta.CQResult = ReadTagString(entries[i], stream, bigTiff);
						}
						else {
							// Non-ASCII results are read as a number and stored as its text.
							meta.CQResult = ReadTagValue<long>(entries[i], stream, bigTiff).ToString();
						}
						break;
					case TiffDraremexTag.Timestamps:
						meta.Timestamps = ReadTagValue<double[]>(entries[i], stream, bigTiff);
						break;
					case TiffDraremexTag.Masks:
					case TiffDraremexTag.ChannelStats:
						ReadSuperBlockIndex(entries[i], stream, bigTiff, buf, memo, p);
						break;
				}
			}
			catch (Exception x) {
				Msg.Debug(x);
			}
		}
	}

	/// <summary>
	/// Stores (offset, length) pairs for a tag: count 0 gives {offset, 0}, count above 1 gives
	/// {offset, count}, and count 1 means the offset points to a table of records.
	/// </summary>
	private void ReadSuperBlockIndex(TiffEntry64 entry, Stream stream, bool _tf8, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		int count = (int)entry.Count;
		long offset = entry.Value;

		if (blocks == null) {
			blocks = new Dictionary<TiffTag, long[]>();
		}

		if (count == 0) {
			blocks[entry.ID] = new long[] { offset, 0 };
			return;
		}
		if (count > 1) {
			blocks[entry.ID] = new long[] { offset, count };
			return;
		}
		if (count == 1) {
			stream.Seek(offset, SeekOrigin.Begin);
			if (buf == null || buf.Length < 12) {
				buf = new byte[12];
			}
			int read = stream.Read(buf, 0, 4);
			count = ByteUtil.Read32(buf, 0, bigendian);
			// Tables with more than 1024 records, a zero offset or a short read are ignored.
			if (offset == 0 || read < 4 || count > 1024) {
				return;
			}

			List<long> addrs = new List<long>();
			if (_tf8) {
				for (; count > 0; count--) {
					// Each BigTIFF record is a 4-byte length followed by an 8-byte address, stored
					// address first, e.g. two records give {addr0, len0, addr1, len1}.
					read = stream.Read(buf, 0, 12);
					if (read < 12) {
						count = -1;
						break;
					}
					addrs.Add(ByteUtil.Read64(buf, 4, bigendian));
					addrs.Add(ByteUtil.Read32L(buf, 0, bigendian));
				}
			}
			else {
				for (; count > 0; count--) {
					read = stream.Read(buf, 0, 8);
					if (read < 8) {
						count = -1;
						break;
					}
					addrs.Add(ByteUtil.Read32L(buf, 4, bigendian));
					addrs.Add(ByteUtil.Read32L(buf, 0, bigendian));
				}
			}

			// A short read part way through the table stores nothing, so no partial index exists.
			if (count != -1) {
				blocks[entry.ID] = addrs.ToArray();
			}
		}
	}

	/// <summary>
	/// Builds frame maps from the channels, slices and images counts in the first description, then
	/// reads channel labels and lookup tables from the binary block; returns an error message or
	/// null.
	/// </summary>
	private string ReadIJMeta(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p, ImageMetaData meta) {
		const int Magic = 0x494A494A;
		const int Labels = 0x6C61626C;
		const int Luts = 0x6C757473;

		StringBuilder name = new StringBuilder();
		string sheet = p.descriptions[0];
		if (sheet.IndexOf("ImageJ=") == -1) {
			return "Missing ImageJ metadata from image description string";
		}

		// The images count covers every plane, so frames is images / slices / channels, e.g. 60
		// images, 5 slices and 3 channels give 4 frames.
		double channels = ReadIJProperty(sheet, "channels");
		double slices = ReadIJProperty(sheet, "slices");
		double frames = ReadIJProperty(sheet, "images");
		if (double.IsNaN(frames)) {
			frames = 1d;
		}
		if (double.IsNaN(slices)) {
			slices = 1d;
		}
		else {
			frames /= slices;
		}
		if (double.IsNaN(channels)) {
			channels = 1d;
		}
		else {
			frames /= channels;
		}

		meta.SetDims(meta.Width, meta.Height, (int)slices, (int)frames, (int)channels);
		meta.LayerDims = null;

		frameMaps = new int[meta.Channels][,];
		for (int c = 0; c < meta.Channels; c++) {
			frameMaps[c] = new int[meta.Depth, meta.Span];
		}
		// Pages interleave channel fastest, then z, then t, e.g. with 3 channels and depth 5 the
		// page for c 1, z 2, t 0 is 7.
		int page = 0;
		for (int t = 0; t < meta.Span; t++) {
			for (int z = 0; z < meta.Depth; z++) {
				for (int c = 0; c < meta.Channels; c++) {
					frameMaps[c][z, t] = page++;
				}
			}
		}

		if (ArrayUtil.IsNullOrEmpty(p.ImageJByteCounts)) {
			return "Missing ImageJ binary metadata byte counts";
		}

		stream.Seek(entry.Value, SeekOrigin.Begin);
		// The header size must lie between 12 and 804 bytes and start with the Magic value.
		if (!MathUtil.Between(p.ImageJByteCounts[0], 12, 804)) {
			return StringUtil.With("Invalid ImageJ binary metadata header size ({})", p.ImageJByteCounts[0]);
		}
		if (ByteUtil.Read32(stream, bigendian) != Magic) {
			return "Invalid ImageJ binary metadata";
		}

		// After the 4-byte magic, the header holds 8-byte pairs of block type and block count; the
		// blocks follow in that order with sizes from ImageJByteCounts starting at index 1.
		int numTypes = (p.ImageJByteCounts[0] - 4) / 8;
		int[] types = new int[numTypes];
		int[] counts = new int[numTypes];
		for (int i = 0; i < numTypes; i++) {
			types[i] = ByteUtil.Read32(stream, bigendian);
			counts[i] = ByteUtil.Read32(stream, bigendian);
		}

		int index = 1;
		int dataOffset = 0;
		long dataStart = stream.Position;

		for (int i = 0; i < numTypes; i++) {
			// Labels are used only when there is one per plane, and only the first Channels labels
			// become channel names.
			if (types[i] == Labels && counts[i] == meta.SizeZTC) {
				meta.LayerNames = new List<string>();
				stream.Seek(dataStart + dataOffset, SeekOrigin.Begin);
				for (int c = 0; c < meta.Channels; c++) {
					name.Clear();
					// Each label is UTF-16, so its byte size halves into a character count.
					int chars = p.ImageJByteCounts[index + c] / 2;
					for (int j = 0; j < chars; j++) {
						int ch = ByteUtil.Read16(stream, bigendian);
						if (ch >= 32) {
							name.Append(Convert.ToChar(ch));
						}
						else {
							// At the first control character the rest of the label is skipped so
							// the stream lands at the next label.
							stream.Seek((chars - (j + 1)) * 2, SeekOrigin.Current);
							j = chars;
						}
					}
					// Trims file extensions and then a "_001" suffix from each name.
					StringUtil.TrimEnd(StringUtil.TrimEnd(StringUtil.TrimEnd(StringUtil.TrimEnd(name, ".tif"), ".tiff"), ".bmp"), ".png");
					StringUtil.TrimEnd(name, "_001");
					meta.LayerNames.Add(name.ToString());
				}
			}

			if (types[i] == Luts && counts[i] == meta.Channels) {
				bool colored = false;
				meta.LayerColors = new List<Color>(new Color[meta.Channels]);
				meta.LayerTags = new List<IDictionary>(new IDictionary[meta.Channels]);
				long lutOffset = dataStart + dataOffset;

				for (int c = 0; c < meta.Channels; c++) {
					meta.LayerColors[c] = Color.White;
					meta.LayerTags[c] = new Hashtable();

					int lutSize = p.ImageJByteCounts[index + c];
					// Each table holds 256 red, then 256 green, then 256 blue bytes; buf[0..2]
					// receive the first entry's red, green and blue, and buf[3..5] the last
					// entry's.
					if (lutSize >= 768) {
						stream.Seek(lutOffset, SeekOrigin.Begin);
						buf[0] = (byte)stream.ReadByte();
						stream.Seek(lutOffset + 255, SeekOrigin.Begin);
						buf[3] = (byte)stream.ReadByte();
						buf[1] = (byte)stream.ReadByte();
						stream.Seek(lutOffset + 511, SeekOrigin.Begin);
						buf[4] = (byte)stream.ReadByte();
						buf[2] = (byte)stream.ReadByte();
						stream.Seek(lutOffset + 767, SeekOrigin.Begin);
						buf[5] = (byte)stream.ReadByte();

						// A table starting at black and ending at a color gives that color, e.g. a
						// red ramp yields (255, 0, 0); when no channel qualifies, colors and tags
						// are dropped.
						if (buf[0] == 0 && buf[1] == 0 && buf[2] == 0 && (buf[3] != 0 || buf[4] != 0 || buf[5] != 0)) {
							meta.LayerColors[c] = Color.FromArgb(buf[3], buf[4], buf[5]);
							meta.LayerTags[c] = new Hashtable { { "SelectedCombinedChannel", true } };
							colored = true;
						}
					}
					lutOffset += lutSize;
				}

				if (!colored) {
					meta.LayerColors = null;
					meta.LayerTags = null;
				}
			}

			// Advances past every block of this type, used or not, so the next type's data offset
			// stays correct.
			for (int j = 0; j < counts[i]; j++) {
				dataOffset += p.ImageJByteCounts[index++];
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the first "prop=" in the description and parses up to the next whitespace; NaN when
	/// the key is absent or the value does not parse.
	/// </summary>
	private static double ReadIJProperty(string sheet, string prop) {
		int start = sheet.IndexOf(prop + "=");
		if (start == -1) {
			return double.NaN;
		}
		start += prop.Length + 1;

		int len = start;
		while (len < sheet.Length && !char.IsWhiteSpace(sheet[len])) { len++; }
		len -= start;

		double value;
		if (double.TryParse(sheet.Substring(start, len), out value)) {
			return value;
		}
		return double.NaN;
	}

	/// <summary>
	/// Walks 8-byte (id, value) records; ids 1 and 2 set the two gray-range values, and id 7 reads
	/// 4 bytes at the given offset and only notes a short read.
	/// </summary>
	private void ReadUic1(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		if (entry.Type != TiffDataType.Long) {
			return;
		}

		int count = (int)entry.Count;
		long offset = entry.Value;
		if (buf == null || buf.Length < 8) {
			buf = new byte[8];
		}

		while (count > 0 && offset < stream.Length) {
			stream.Seek(offset, SeekOrigin.Begin);
			int read = stream.Read(buf, 0, 8);
			if (read < 8) {
				Note(memo, p, "Cannot read next UIC1 tag.");
				return;
			}

			int value = ByteUtil.Read32(buf, 4, bigendian);
			switch (ByteUtil.Read32(buf, 0, bigendian)) {
				case 1:
					if (p.grayRange == null) {
						p.grayRange = new ushort[2];
					}
					p.grayRange[1] = (ushort)value;
					break;
				case 2:
					if (p.grayRange == null) {
						p.grayRange = new ushort[2];
					}
					p.grayRange[0] = (ushort)value;
					break;
				case 7:
					stream.Seek(value, SeekOrigin.Begin);
					read = stream.Read(buf, 0, 4);
					if (read < 4) {
						Note(memo, p, "Cannot read UIC1 Name.");
					}
					break;
			}

			count--;
			offset += 8;
		}
	}

	/// <summary>
	/// The entry count is taken as the number of planes in each page.
	/// </summary>
	private void ReadUic2(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		p.numPlanes = (int)entry.Count;
	}

	/// <summary>
	/// Runs only with tracing on and walks tagged records until tag 0 or an unknown tag, moving the
	/// offset by each record's size.
	/// </summary>
	private void ReadUic4(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		if (!Msg.TraceOn) {
			return;
		}

		int count = (int)entry.Count;
		long offset = entry.Value;
		stream.Seek(offset, SeekOrigin.Begin);
		if (buf == null || buf.Length < 16) {
			buf = new byte[16];
		}

		int read = stream.Read(buf, 0, 2);
		if (read < 2) {
			Note(memo, p, "Cannot read next UIC4 tag.");
			return;
		}
		int tag = ByteUtil.Read16(buf, 0, bigendian);
		offset += 2;

		while (tag != 0 && offset < stream.Length) {
			switch (tag) {
				case 28:
					// Tags 28 and 29 are read as 16 bytes per plane, 37 as length-prefixed
					// strings, 40 and 46 skip 8 bytes per plane and 41 skips 4.
					for (int i = 0; i < count && offset < stream.Length; offset += 16, i++) {
						stream.Seek(offset, SeekOrigin.Begin);
						read = stream.Read(buf, 0, 16);
						if (read < 16) {
							Note(memo, p, "Cannot read UIC4 Stage Position.");
							break;
						}
					}
					break;
				case 29:
					for (int i = 0; i < count && offset < stream.Length; offset += 16, i++) {
						stream.Seek(offset, SeekOrigin.Begin);
						read = stream.Read(buf, 0, 16);
						if (read < 16) {
							Note(memo, p, "Cannot read UIC4 Camera Chip Offset.");
							break;
						}
					}
					break;
				case 37:
					for (int i = 0; i < count && offset < stream.Length; i++) {
						stream.Seek(offset, SeekOrigin.Begin);
						read = stream.Read(buf, 0, 4);
						if (read < 4) {
							Note(memo, p, "Cannot read UIC4 Stage Label length.");
							break;
						}
						int len = ByteUtil.Read32(buf, 0, bigendian);
						if (buf.Length < len) {
							buf = new byte[len];
						}
						stream.Read(buf, 0, len);
						offset += len + 4;
					}
					break;
				case 40:
					offset += 8 * count;
					break;
				case 41:
					offset += 4 * count;
					break;
				case 46:
					offset += 8 * count;
					break;
				default:
					tag = 0;
					continue;
			}

			stream.Seek(offset, SeekOrigin.Begin);
			read = stream.Read(buf, 0, 2);
			if (read < 2) {
				Note(memo, p, "Cannot read next UIC4 tag.");
				return;
			}
			tag = ByteUtil.Read16(buf, 0, bigendian);
			offset += 2;
		}
	}

	/// <summary>
	/// Reads a block of at least 96 bytes at fixed offsets for the z, time and channel counts, scan
	/// type, data type, voxel sizes and time interval; a second block at offset 108 holds channel
	/// colors and names.
	/// </summary>
	private unsafe string ReadLsmInfo(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p, ImageMetaData meta) {
		string error = "Cannot read Carl Zeiss LSM info";
		int size, val, read;

		try {
			size = (int)entry.Count;
			if (size < 96) {
				return error;
			}
			stream.Seek(entry.Value, SeekOrigin.Begin);
			if (buf == null || buf.Length < size) {
				buf = new byte[size];
			}
			read = stream.Read(buf, 0, size);
			if (read < size) {
				return error;
			}

			// The leading value is checked only when tracing is on.
			if (Msg.TraceOn) {
				val = ByteUtil.Read16(buf, 0);
				if (val != 18764) {
					return error;
				}
			}

			p.zPages = ParseLsmInt(buf, 16, "DimensionZ", memo, p);
			p.tPages = ParseLsmInt(buf, 24, "DimensionTime", memo, p);
			meta.Channels = ParseLsmInt(buf, 20, "DimensionChannels", memo, p);

			// Scan types 3 clear the time pages, while 0, 1, 4 and 6 clear the z pages; any other
			// value returns a message.
			val = ParseLsmInt(buf, 88, "ScanType", memo, p) & 0xFFFF;
			switch (val) {
				case 3:
					p.tPages = 0;
					break;
				case 0:
				case 1:
				case 4:
				case 6:
					p.zPages = 0;
					break;
				default:
					return string.Format("Carl Zeiss LSM Scan Type {0} not supported.", val);
			}

			val = ParseLsmInt(buf, 28, "DataType", memo, p);
			// Data type 1 requires 8-bit and 2 requires 16-bit pages, the latter also setting
			// DeviceMax to 4095; 0 is accepted as is.
			if (val == 1) {
				if (meta.Precision != 8) {
					return "CZLSM mixed DataTypes not supported";
				}
			}
			else if (val == 2) {
				if (meta.Precision != 16) {
					return "CZLSM mixed DataTypes not supported";
				}
				meta.DeviceMax = 4095;
			}
			else if (val != 0) {
				return string.Format("CZLSM DataType {0} not supported", val);
			}

			// Voxel sizes are scaled by 1e6 and the interval by 1000, e.g. 2e-7 becomes 0.2 in
			// Xum.
			meta.Xum = ParseLsmDbl(buf, 40, "VoxelSizeX", memo, p) * 1e6;
			meta.Yum = ParseLsmDbl(buf, 48, "VoxelSizeY", memo, p) * 1e6;
			meta.Zum = ParseLsmDbl(buf, 56, "VoxelSizeZ", memo, p) * 1e6;
			meta.Tms = ParseLsmDbl(buf, 112, "TimeInterval", memo, p) * 1000d;
		}
		catch (Exception x) {
			Msg.Debug(x);
			return error;
		}

		// A failure here only loses colors or names; the dimensions set above are kept and null is
		// returned.
		try {
			int offset = ParseLsmInt(buf, 108, "OffsetChannelColors", memo, p);
			if (offset <= 0) {
				return null;
			}

			stream.Seek(offset, SeekOrigin.Begin);
			size = ByteUtil.Read32(stream);
			if (buf.Length < size) {
				buf = new byte[size];
			}
			read = stream.Read(buf, 0, size);
			if (read < size) {
				return null;
			}

			size = ByteUtil.Read32(buf, 0) * 4;
			if (size != meta.Channels * 4) {
				return null;
			}
			// Offsets inside the block are counted from its start, but the 4-byte size prefix was
			// not read into buf, hence the -4.
			offset = ByteUtil.Read32(buf, 8) - 4;
			if (offset > 0) {
				meta.LayerColors = new List<Color>();
				meta.LayerTags = new List<IDictionary>();
				for (int i = 0; i < size; i += 4) {
					// Each color takes 4 bytes of which the first three are used as red, green and
					// blue.
					meta.LayerColors.Add(Color.FromArgb(buf[offset + i], buf[offset + i + 1], buf[offset + i + 2]));
					meta.LayerTags.Add(new Hashtable { { "SelectedCombinedChannel", true } });
				}
			}

			size = ByteUtil.Read32(buf, 4);
			if (size != meta.Channels) {
				return null;
			}
			offset = ByteUtil.Read32(buf, 12) - 4;
			if (offset > 0) {
				fixed (byte* p0 = buf) {
					sbyte* chars = (sbyte*)p0;
					meta.LayerNames = new List<string>();
					StringBuilder name = new StringBuilder();
					for (int i = 0; i < size; i++) {
						// Each name is a 4-byte length followed by that many bytes, of which only
						// characters 32 and above are kept.
						int len = ByteUtil.Read32(buf, offset);
						offset += 4;
						for (int j = 0; j < len; j++) {
							sbyte ch = chars[offset];
							if (ch >= 32) {
								name.Append(Convert.ToChar(ch));
							}
							offset++;
						}
						meta.LayerNames.Add(name.ToString());
						name.Clear();
					}
				}
			}
		}
		catch (Exception x) {
			Msg.Debug(x);
		}
		return null;
	}

	/// <summary>
	/// Reads a 32-bit integer at a fixed offset of the info block.
	/// </summary>
	private static int ParseLsmInt(byte[] buf, int offset, string tag, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		int value = ByteUtil.Read32(buf, offset);
		return value;
	}

	/// <summary>
	/// Reads a double at a fixed offset in the host's byte order.
	/// </summary>
	private static double ParseLsmDbl(byte[] buf, int offset, string tag, Dictionary<TiffTag, object> memo, PageSeriesInfo p) {
		double value = BitConverter.ToDouble(buf, offset);
		return value;
	}

	/// <summary>
	/// Accepts a ColorMap of exactly 2^prec entries per color and at least 256, e.g. 8 bits needs a
	/// count of 768, and fills pal from the red, green and blue blocks of 2-byte values.
	/// </summary>
	private string ReadPalette(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p, int prec) {
		string error = "Cannot read ColoMap palette";
		try {
			int numEntries = (int)entry.Count / 3;
			if (numEntries * 3 != (int)entry.Count || numEntries < 256) {
				return error;
			}
			if (numEntries != 1 << prec) {
				return string.Format("Expected {0} index palette, got {1}", 1 << prec, numEntries);
			}

			stream.Seek(entry.Value, SeekOrigin.Begin);
			int size = (int)entry.Count * 2;
			if (buf == null || buf.Length < size) {
				buf = new byte[size];
			}
			int read = stream.Read(buf, 0, size);
			if (read < size) {
				return error;
			}

			// Green starts 2 * numEntries bytes in and blue 4 * numEntries bytes in, because each
			// value takes 2 bytes.
			int green = numEntries * 2;
			int blue = numEntries * 4;
			pal = new byte[3, numEntries, 2];
			byte hi;
			byte highBits = 0;
			for (int i = 0, offs = 0; i < numEntries; i++, offs += 2) {
				pal[0, i, 0] = buf[offs];
				hi = buf[offs + 1];
				highBits |= hi;
				pal[0, i, 1] = hi;
				pal[1, i, 0] = buf[offs + green];
				hi = buf[offs + green + 1];
				highBits |= hi;
				pal[1, i, 1] = hi;
				pal[2, i, 0] = buf[offs + blue];
				hi = buf[offs + blue + 1];
				highBits |= hi;
				pal[2, i, 1] = hi;
			}

			// palDst16 is set when the second byte of any value is nonzero; palSrc16 when pixels
			// hold 16-bit indices.
			palDst16 = highBits != 0;
			palSrc16 = prec == 16;
		}
		catch (Exception x) {
			Msg.Debug(x);
			return error;
		}
		return null;
	}

	/// <summary>
	/// Reads a 512-byte header, taking big-endian 16-bit values at 260 as the frame count and at
	/// 310 as the stack type.
	/// </summary>
	private string ReadNihImageInfo(TiffEntry64 entry, Stream stream, byte[] buf, Dictionary<TiffTag, object> memo, PageSeriesInfo p, ImageMetaData meta) {
		string error = "Cannot read NIH Image info";
		try {
			if (entry.Count * LookupByteCount(entry.Type) != 512) {
				return error;
			}
			stream.Seek(entry.Value, SeekOrigin.Begin);
			if (buf == null || buf.Length < 512) {
				buf = new byte[512];
			}
			int read = stream.Read(buf, 0, 512);
			if (read < 512) {
				return error;
			}

			int frames = ByteUtil.Read16(buf, 260, true);
			int stackType = ByteUtil.Read16(buf, 310, true);
			// Stack types 0 and 2 give frames along z and t, while 1 and 3 give three channel
			// pages; anything else returns the error.
			switch (stackType) {
				case 0:
					p.zPages = frames;
					break;
				case 1:
					p.cPages = 3;
					break;
				case 2:
					p.tPages = frames;
					break;
				case 3:
					p.cPages = 3;
					break;
				default:
					return error;
			}
		}
		catch (Exception x) {
			Msg.Debug(x);
			return error;
		}
		return null;
	}

	/// <summary>
	/// Causes incremental stream to be read in its entirety and saved as a static array.
	/// </summary>
	private void Disconnect() {
		// Runs once; a second call returns immediately.
		if (disconnectedReader != null) {
			return;
		}

		Msg.Info("Disconnecting TiffReader from stream base...");
		// All frames are read through the stream before it is closed, so this step must come
		// first.
		disconnectedReader = new RawImageReader(GetFrames(), info);
		
		if (info.StreamHandle != null) {
			info.StreamHandle.Close();
			info.StreamHandle = null;
		}
		// The strip layout is released because no stream is left to read it from.
		stripOffsets = null;
		stripByteCounts = null;
		sampleCounts = null;
		compression = null;
		predictor = null;
		rowsPerStrip = null;
        frameMaps = null;
		Msg.Info("Done.");
	}


	/// <summary>
	/// Closes the stream and disposes the mask reader; the disconnected reader is left as is.
	/// </summary>
	protected override void Cleanup() {
		if (info != null && info.StreamHandle != null) {
			info.StreamHandle.Close();
			info.StreamHandle = null;
		}
		if (MaskReader != null) {
			MaskReader.Dispose();
		}
	}

	/// <summary>
	/// Deep-copies the layout arrays, palette and metadata, and gives the clone its own data
	/// source: a cloned disconnected reader, a cloned stream, or a new read-only FileStream on the
	/// same path.
	/// </summary>
	public override object Clone() {
		TiffReader clone = new TiffReader();

		clone.bigendian = bigendian;
		if (stripOffsets != null) { clone.stripOffsets = Array.ConvertAll(stripOffsets, cloneOffsets); }
		if (stripByteCounts != null) { clone.stripByteCounts = Array.ConvertAll(stripByteCounts, cloneByteCounts); }
		if (sampleCounts != null) { clone.sampleCounts = (int[])sampleCounts.Clone(); }
		if (compression != null) { clone.compression = (TiffCompression[])compression.Clone(); }
		if (predictor != null) { clone.predictor = (TiffPredictor[])predictor.Clone(); }
		if (rowsPerStrip != null) { clone.rowsPerStrip = (int[])rowsPerStrip.Clone(); }
		if (frameMaps != null) { clone.frameMaps = Array.ConvertAll(frameMaps, cloneFrameMap); }
		clone.planeDim = planeDim;
		clone.pageDim = pageDim;
		clone.pc = pc;
		if (pal != null) { clone.pal = (byte[, ,])pal.Clone(); }
		clone.palSrc16 = palSrc16;
		clone.palDst16 = palDst16;
		clone.fp = fp;
		clone.inverted = inverted;
		clone.alpha = alpha;
		// The dictionary is copied but its long[] address arrays are shared with the original.
		if (blocks != null) { clone.blocks = new Dictionary<TiffTag, long[]>(blocks); }
		if (info != null) { clone.info = info.Clone(); }

		if (disconnectedReader != null) {
			clone.disconnectedReader = (RawImageReader)disconnectedReader.Clone(); 
		} else if (info.StreamHandle is ICloneable) {
			clone.info.StreamHandle = (Stream)((ICloneable)info.StreamHandle).Clone();
		} else if (info.StreamHandle is FileStream) {
			FileStream fs = (FileStream)info.StreamHandle;
			clone.info.StreamHandle = new FileStream(fs.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
		}	

		if (MaskReader != null) { clone.MaskReader = (ImageReader)MaskReader.Clone(); }

		return clone;
	}

	public bool Bigendian { get { return bigendian; } }

	/// <summary>
	/// Also switches tag parsing in Load: once maps exist, per-page size, precision and name tags
	/// are skipped.
	/// </summary>
	public bool IsMapped { get { return frameMaps != null; } }

	public int AlphaChannel { get { return alpha; } }

	public Dictionary<TiffTag, long[]> EmbeddedData { get { return blocks; } }

	/// <summary>
	/// Prefers the recorded location, then the name of an underlying FileStream, else an empty
	/// array.
	/// </summary>
	public override string[] Connections {
		get {
			if (info.Location != null) {
				return new string[] { info.Location };
			}
			FileStream fs = info.StreamHandle as FileStream;
			if (fs != null) {
				return new string[] { fs.Name };
			}
			return new string[0];
		}
	}

	/// <summary>
	/// Any exception while resolving the frame reads as not available.
	/// </summary>
	public override bool IsFrameAvailable(int z, int t, int c) {
		try {
			if (disconnectedReader != null) {
				return disconnectedReader.IsFrameAvailable(z, t, c);
			}
			if (MaskReader != null && c >= Info.Channels) {
				return MaskReader.IsFrameAvailable(z, t, c - Info.Channels);
			}
			else {
				return !GetFrameInfo(z, t, c).IsEmpty;
			}
		}
		catch {
		}
		return false;
	}

	/// <summary>
	/// Gets a value indicating whether this instance is row bundled. Ie. it's compressed
	/// </summary>
	public override bool IsRowBundled(int layer) {
		// Layer is used as the page index for the predictor and compression lookups.
		return (GetPredictor(layer) == TiffPredictor.HorizontalDifferencing ||
				GetCompression(layer) != TiffCompression.None ||
				(MaskReader != null && layer >= Info.Channels && MaskReader.IsRowBundled(layer - Info.Channels)));
	}

	/// <summary>
	/// ApplicationExceptions pass through unchanged, while other errors are wrapped as an
	/// unsupported or invalid format.
	/// </summary>
	public override byte[] GetFrame(int z, int t, int c) {
        if (disconnectedReader != null) {
            return disconnectedReader.GetFrame(z, t, c);
        }

		try {
			if (MaskReader != null && c >= Info.Channels) {
				return MaskReader.GetFrame(z, t, c - Info.Channels);
			}

			else {
				return GetFrame(info.StreamHandle, GetFrameInfo(z, t, c), bigendian);
			}
		} 
		catch (ApplicationException) {
			throw;
		}
		catch (Exception x) {
			throw new ApplicationException("Unsupported or invalid TIFF format.", x);
		}
	}

	/// <summary>
	/// Maps (z, t, c) to a page, a plane inside that page and a sample, then clamps the sample to
	/// what the page holds.
	/// </summary>
	private FrameInfo GetFrameInfo(int z, int t, int c) {
		if (z < 0 || t < 0 || c < 0) {
			throw new ArgumentException("Image plane coordinates are out of bounds.");
		}

		if (MaskReader != null && c >= Info.Channels) {
			throw new InvalidOperationException("TIFF-format mask data does not exist.  Use GetFrame() instead.");
		}

		int page = 0, plane = 0, numPlanes = 1, layer = -1;
		
		if (IsMapped) {
			if (c >= frameMaps.Length) {
				throw new ArgumentException("Channel offset is out of bounds.");
			}
			int[,] frameMap = frameMaps[c];

			if (frameMap == null || frameMap.Length == 0) {
				throw new Exception("Missing frame map.");
			}
			else if (frameMap.Length == 1) {
				// A single-entry map marks a contiguous run of pages, e.g. start 40, Depth 5, t 2,
				// z 1 gives page 51.
				page = frameMap[0, 0] + t * Info.Depth + z;
			}
			else {
				if (z >= frameMap.GetLength(0) || t >= frameMap.GetLength(1)) {
					throw new ArgumentException("Image plane coordinates are out of bounds.");
				}

				page = frameMap[z, t];
			}

			layer = c;
		}

		else {
			if (t >= Info.Span || z >= Info.Depth) {
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			}
			else if ((planeDim & Dimension.T) != 0) {
				if ((planeDim & Dimension.Z) != 0) {
					// With both Z and T as planes, every plane sits in page 0 at index t * Depth +
					// z.
					plane = t * Info.Depth + z;
					numPlanes = Info.Span * Info.Depth;
				}
				else {
					plane = t;
					page = z;
					numPlanes = Info.Span;
				}
			}
			else if ((planeDim & Dimension.Z) != 0) {
				plane = z;
				page = t;
				numPlanes = Info.Depth;
			}
			else if ((pageDim & Dimension.C) != 0) {
				// Channel-major pages, e.g. Span 1 and Depth 1 put channel 2 in page 2.
				page = c * Info.Span * Info.Depth + t * Info.Depth + z;
			}
			else if ((pageDim & Dimension.Z) != 0) {
				page = z * Info.Span + t;
			}
			else {
                // This is the most common scenario - page (frame) is time.  Plane (frame slice) is z.
                page = t * Info.Depth + z;
			}
		}
        
		int sampleCount = GetSampleCount(page);
		// Palette data keeps one stored sample, so c picks a palette column from 0 to 2; otherwise
		// c is clamped to the page's samples, e.g. c 4 with 3 samples gives 2.
		if (pal != null && sampleCount <= 1) {
			c = MathUtil.Clamp(c, 0, 2);
		}
		else if (sampleCount > 0) {
			c = MathUtil.Clamp(c, 0, sampleCount - 1);
		}
		else if (c < 0) {
			c = 0;
		}

		return GetFrameInfo(page, plane, numPlanes, layer, c, sampleCount);
	}

	/// <summary>
	/// Computes the strip range, strip sizes and decoder for one plane of one page; returns
	/// FrameInfo.Empty for blank or unusable layouts.
	/// </summary>
	private FrameInfo GetFrameInfo(int page, int plane, int numPlanes, int layer, int sample, int sampleCount) {
		// Figure out which IFD goes with Image Data requested, and compensate for non-uniform components per pixel.

		if (info.StreamHandle == null) {
			throw new InvalidOperationException("No stream to supply image data.");
		}

		if (stripOffsets == null || page >= stripOffsets.Length || ArrayUtil.IsNullOrEmpty(stripOffsets[page])
			|| ArrayUtil.IsNullOrEmpty(stripByteCounts) || ArrayUtil.IsNullOrEmpty(stripByteCounts[0])) {
			throw new ApplicationException("Missing TIFF strip layout information.");
		}
		// With a single shared StripByteCounts array every page uses index 0.
		int vec = (stripByteCounts.Length == 1) ? 0 : page;
		if (vec >= stripByteCounts.Length || stripOffsets[page].Length != stripByteCounts[vec].Length) {
			throw new ApplicationException("Invalid TIFF format. Mismatched strip info.");
		}

		int bitsPerPixel, width, height;
		// Mapped files look up sizes by layer and unmapped ones by page.
		info.GetLayerInfo(layer < 0 ? page : layer, out bitsPerPixel, out width, out height);
		if (width * height == 0 || (stripOffsets[page][0] == 0 && stripByteCounts[vec][0] == 0)) {
			return FrameInfo.Empty;
		}

		if (bitsPerPixel < 1) {
			bitsPerPixel = 8;
		}
		if (bitsPerPixel % 8 != 0) {
			throw new ApplicationException(string.Format("{0}-bit TIFF not supported.", bitsPerPixel));
		}
		// Bits become bytes, e.g. 16 gives 2.
		bitsPerPixel = (bitsPerPixel + 7) / 8;

		if (sampleCount < 1) {
			if (sample == 0) {
				sampleCount = 1;
			}
			else {
				throw new ApplicationException("Missing TIFF pixel format information.");
			}
		}

		bool differencing = false;

		if (pal != null) {
			bitsPerPixel = palSrc16 ? 2 : 1;
		}
		else if (pc == TiffPlanarConfiguration.Planar) {
			// Planar data stores each sample as its own planes, e.g. 3 samples with plane 1 and
			// sample 2 give plane 5 out of numPlanes * 3.
			numPlanes *= sampleCount;
			plane *= sampleCount;
			plane += sample;

			sampleCount = 1;
			sample = 0;
		}

		// Bytes per decoded row, e.g. width 512 with 3 samples of 2 bytes gives 3072.
		long stripSizeL = width * sampleCount * bitsPerPixel;
		Action<byte[], long, int, byte[], int, int> decode = null;
		TiffCompression compr = GetCompression(page);
		switch (compr) {
			case TiffCompression.None:
				break;
			case TiffCompression.Lzw:
				decode = TiffLzw.Decode;
				break;
			case TiffCompression.PackBits:
				decode = TiffPackBits.Decode;
				break;
			case TiffCompression.LZ4:
				decode = (src, srcOffset, srcCount, dst, dstOffset, dstCount) => LZ4mm.LZ4Codec.Decode64(src, (int)srcOffset, srcCount, dst, dstOffset, dstCount, true);
				break;
			case TiffCompression.Unknown:
				decode = GuessDecode;
				break;
			default:
				throw new ApplicationException(string.Format("TIFF compression {0} not supported.", compr));
		}

		int stripsPerFrame, rows;
		int firstStrip = 0;
		long frameOffset = 0;

		if (decode == null) {
			// Uncompressed strips must hold whole rows, e.g. 30720 bytes / 3072 gives 10 rows; any
			// remainder returns Empty.
			rows = (int)(stripByteCounts[vec][0] / stripSizeL);
			if ((rows * stripSizeL) != stripByteCounts[vec][0] || rows < 1) {
				Msg.Note("The TIFF strip size ({0}) is not divisible by image row size ({1}).", stripByteCounts[vec][0], stripSizeL);
				return FrameInfo.Empty;
			}

			// Rounds up, e.g. height 25 with 10 rows gives 3 strips per frame.
			stripsPerFrame = (height + rows - 1) / rows;
			if (stripOffsets[page].Length == stripsPerFrame) {
				// Planes follow each other contiguously after the strips of the page
				frameOffset = plane * height * stripSizeL;
			}
			else {
				firstStrip = stripsPerFrame * plane;
			}
		}
		else {
			// Compressed strips must split evenly among the planes, otherwise the frame is Empty.
			stripsPerFrame = (stripOffsets[page].Length + numPlanes - 1) / numPlanes;
			if ((stripsPerFrame * numPlanes) != stripOffsets[page].Length || stripsPerFrame < 1) {
				return FrameInfo.Empty;
			}
			firstStrip = stripsPerFrame * plane;

			rows = GetRowsPerStrip(page);
			// RowsPerStrip is kept only when it agrees with the strip count, e.g. height 100 with
			// 4 strips keeps 32 but replaces 10 by ceil(100 / 4) = 25.
			if (rows < 1 || rows * (stripsPerFrame - 1) >= height || rows * (stripsPerFrame - 1) < height - rows) {
				rows = (height + stripsPerFrame - 1) / stripsPerFrame;
			}
		}

		long stripSize = rows * stripSizeL;
		// The final strip holds the leftover rows, e.g. height 25 with 10 rows gives 5 rows, or a
		// full strip when the division is exact.
		long lastStripSize = (height % rows) * stripSizeL;
		if (lastStripSize == 0) {
			lastStripSize = stripSize;
		}

		switch (GetPredictor(page)) {
			case TiffPredictor.HorizontalDifferencing:
				differencing = true;
				break;
			case TiffPredictor.None:
				break;
			default:
				Msg.Note("Ignoring TIFF {0} compression post processing.", predictor[page]);
				break;
		}

		// bpp covers every interleaved sample while bpc is one component, so readers can extract
		// one sample per pixel.
		return new FrameInfo(stripByteCounts[vec], stripOffsets[page],
			frameOffset, firstStrip, firstStrip + stripsPerFrame - 1, stripSize, lastStripSize, decode, width, height,
			sampleCount * bitsPerPixel, bitsPerPixel, sample, differencing, inverted, pal, palDst16, info.ImageMin, info.ImageMax);
	}

	/// <summary>
	/// Reads every strip of the plane into one buffer of width * height * bpc bytes, decoding and
	/// extracting one component as needed, then undoes horizontal differencing and applies Map.
	/// </summary>
	private static byte[] GetFrame(Stream stream, FrameInfo f, bool bigendian) {
		if (f.width * f.height == 0) {
			return null;
		}

		byte[] arr;
		byte[] buf = null;

		// Simplest case - all data in strips is contiguous and ready to dump into one array

		if (f.bpp == f.bpc && (f.bpc == 1 || !bigendian)) {
			if (f.decode == null) {
				arr = new byte[f.width * f.height * f.bpc];
				for (int i = f.firstStrip, offs = 0; i <= f.lastStrip; i++) {
					// Only this local copy changes, since the struct was passed by value.
					if (i == f.lastStrip) { f.stripSize32 = f.lastStripSize32; }

					stream.Seek(f.StripAddr(i), SeekOrigin.Begin);
					int ll = stream.Read(arr, offs, f.stripSize32);

					if (ll != f.stripSize32) {
						throw new ApplicationException(string.Format(
												"Read error. Unable to finish reading TIFF image strip (got {0} of {1} bytes).", ll, f.stripSize));
					}

					offs += f.stripSize32;
				}
			} else {
				arr = new byte[f.width * f.height * f.bpc];
				int offs = 0;
                int size = (int)f.stripByteCounts[f.firstStrip];
                // Scratch space is the first strip's compressed size plus up to half again, capped
                // at 1 MiB; Read grows it when a later strip is larger.
                buf = new byte[size + Math.Min(size / 2, 1048576)];

				for (int i = f.firstStrip; i <= f.lastStrip; ++i) {
					size = (int)f.stripByteCounts[i];
					Read(stream, f.StripAddr(i), size, ref buf);

					try {
						f.decode(buf, 0, size, arr, offs, i == f.lastStrip ? f.lastStripSize32 : f.stripSize32);
					}
					catch (Exception x) {
						throw new ApplicationException("Error during TIFF image data decompression.", x);
					}

					// Offsets advance by a full strip, which leaves the final, shorter strip at
					// the end of the buffer.
					offs += f.stripSize32;
				}
			}
		}
		else {
			// Next, worst case - strips have multiple components per sample, or byte order needs reversing

			arr = new byte[f.width * f.height * f.bpc];

			unsafe {
				fixed (byte* p0 = arr) {
					byte* ptr = p0;

					if (f.decode == null) {
						buf = new byte[Math.Max(f.stripSize, f.lastStripSize)];
						for (int i = f.firstStrip; i <= f.lastStrip; ++i) {
							int size = i == f.lastStrip ? f.lastStripSize32 : f.stripSize32;
							Read(stream, f.StripAddr(i), size, ref buf);
							ExtractComponent(buf, 0, size, f.bpp, f.bpc, f.sample, bigendian, ref ptr);
						}
					} else {
						int size = (int)f.stripByteCounts[f.firstStrip];
						buf = new byte[size + Math.Min(size / 2, 1048576)];
						// Holds one decoded strip before its component is copied out.
						byte[] row32 = new byte[Math.Max(f.stripSize, f.lastStripSize)];

						for (int i = f.firstStrip; i <= f.lastStrip; ++i) {
							size = (int)f.stripByteCounts[i];
							Read(stream, f.StripAddr(i), size, ref buf);

							try {
								size = i == f.lastStrip ? f.lastStripSize32 : f.stripSize32;
								f.decode(buf, 0, (int)f.stripByteCounts[i], row32, 0, size);
							}
							catch (Exception x) {
								throw new ApplicationException("Error during TIFF image data decompression.", x);
							}

							ExtractComponent(row32, 0, size, f.bpp, f.bpc, f.sample, bigendian, ref ptr);
						}
					}
				}
			}
		}

		if (f.differencing) {
			// Differencing works on the extracted single-component frame, with component width in
			// bits, e.g. bpc 2 gives 16.
			ImageUtil.DecodeHorizontalDifference(arr, f.width32, f.height32, f.bpc * 8);
		}

		// Map may return a different array, such as a doubled one for 16-bit palette output.
		return f.Map(arr);
	}

	/// <summary>
	/// The row index is cast to int for the stream path.
	/// </summary>
	public override byte[] GetRow(long row, int z, int t, int c) {
		if (disconnectedReader != null) {
			return disconnectedReader.GetRow(row, z, t, c);
		}
		
		if (MaskReader != null && c >= Info.Channels) {
			return MaskReader.GetRow(row, z, t, c - Info.Channels);
		}

		try {
			return GetRow(info.StreamHandle, GetFrameInfo(z, t, c), (int)row, bigendian);
		}
		catch (ApplicationException) {
			throw;
		}
		catch (Exception x) {
			throw new ApplicationException("Unsupported or invalid TIFF format.", x);
		}
	}

	/// <summary>
	/// Yields a bundle of rows around y: one row when uncompressed or disconnected, the whole frame
	/// from row 0 when differencing, or every row of the compressed strip containing y.
	/// </summary>
	public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c) {
		if (disconnectedReader != null) {
			yield return new RowData(y, disconnectedReader.GetRow(y, z, t, c));
			yield break;
		}
		
		if (MaskReader != null && c >= Info.Channels) {
			foreach (RowData row in MaskReader.GetRowBundleIter(y, z, t, c - Info.Channels)) {
				yield return row;
			}
			yield break;
		}
		
		FrameInfo f = GetFrameInfo(z, t, c);
		if (f.width * f.height == 0) {
			yield return new RowData(y, null);
			yield break;
		}
		
		if (f.differencing) {
			byte[] frame = GetFrame(info.StreamHandle, f, bigendian);

			for (y = 0; y < f.height; ++y) {
                byte[] row = new byte[f.width * f.bpc];
                Buffer.BlockCopy(frame, y * row.Length, row, 0, row.Length);
				yield return new RowData(y, row);
			}
			yield break;
		}
		
		if (f.decode == null) {
			yield return new RowData(y, GetRow(info.StreamHandle, f, y, bigendian));
			yield break;
		}
		
		int rowsPerStrip = f.RowsPerStrip32;
		// Rounds y down to the strip start, e.g. 16 rows per strip and y 37 yield rows 32 to 47.
		int strip = f.firstStrip + y / rowsPerStrip;
		y = (strip - f.firstStrip) * rowsPerStrip;
		
		int strips = rowsPerStrip;
		if (strip == f.lastStrip) {
			// The final strip yields only the rows left in the frame.
			strips = f.height32 - y;
		}
		// Sized for all interleaved samples, because the decoder produces whole pixels.
		byte[] arr = new byte[strips * f.WidthInBytes32];
		
		int size = (int)f.stripByteCounts[strip];
		byte[] buf = new byte[size];
		Read(info.StreamHandle, f.StripAddr(strip), size, ref buf);
		
		try {
			f.decode(buf, 0, size, arr, 0, arr.Length);
		}
		catch (Exception x) {
			throw new ApplicationException("Error during TIFF image data decompression.", x);
		}
		
		// Single-component data in the right byte order is copied row by row without extraction.
		if (f.bpp == f.bpc && (f.bpc == 1 || !bigendian)) {
			
			for (int i = 0; i < strips; ++i) {
				byte[] row = new byte[f.width * f.bpc];
				Buffer.BlockCopy(arr, i * row.Length, row, 0, row.Length);
				yield return new RowData(y + i, f.Map(row));
			}
			yield break;
		}

		// Worst case - strip has multiple components per sample, or byte order needs reversing
		
		for (int i = 0; i < strips; ++i) {
			byte[] row = new byte[f.width * f.bpc];

			ExtractComponent(arr, i * f.WidthInBytes32, f.WidthInBytes32, f.bpp, f.bpc, f.sample, bigendian, row);
			yield return new RowData(y + i, f.Map(row));
		}
	}
            
	/// <summary>
	/// Reads one row, decoding the whole frame when differencing and otherwise only the strip that
	/// holds it.
	/// </summary>
	private static byte[] GetRow(Stream stream, FrameInfo f, int row, bool bigendian) {
		if (f.width * f.height == 0) {
			return null;
		}
		byte[] buf = null;
		
		if (f.differencing) {
			byte[] src = GetFrame(stream, f, bigendian);
			byte[] dst = new byte[f.width * f.bpc];
			
			Buffer.BlockCopy(src, row * dst.Length, dst, 0, dst.Length);
			return dst;
		}
		
		int strip = f.firstStrip + row / f.RowsPerStrip32;
		
		// Simplest case - no other data in strip other than start of row...
		
		if (f.bpp == f.bpc && (f.bpc == 1 || !bigendian)) {
			int size;
			
			if (f.decode == null) {
				byte[] row0 = new byte[f.width * f.bpc];
				// The row's offset inside its uncompressed strip, e.g. row 37 with 16 rows per
				// strip is 5 rows in.
				int offs = row % f.RowsPerStrip32 * row0.Length;
				
				Read(stream, f.StripAddr(strip) + offs, row0.Length, ref row0);
				return f.Map(row0);
			}
			else {
				byte[] row0 = new byte[f.width * f.bpc];
				// Compressed strips decode from their start, so only the rows up to and including
				// the requested one are produced, e.g. row 37 decodes 6 rows and copies the last.
				int strips = row % f.RowsPerStrip32;
				byte[] arr = new byte[(strips + 1) * f.width * f.bpc];
				
				size = (int)f.stripByteCounts[strip];
				byte[] compressed = new byte[size];
				Read(stream, f.StripAddr(strip), size, ref compressed);
				
				try {
					f.decode(compressed, 0, size, arr, 0, arr.Length);
				}
				catch (Exception x) {
					throw new ApplicationException("Error during TIFF image data decompression.", x);
				}
				
				Buffer.BlockCopy(arr, strips * row0.Length, row0, 0, row0.Length);
				return f.Map(row0);
			}
		}
		
		// Worst case - strip has multiple components per sample, or byte order needs reversing
		
		byte[] row1 = new byte[f.width * f.bpc];
		
		unsafe {
			fixed (byte* p0 = row1) {
				byte* ptr = p0;
				
				if (f.decode == null) {
					int size = f.WidthInBytes32;
					// Reads just the raw row of all samples, then extracts the requested
					// component.
					int offs = row % f.RowsPerStrip32 * size;
					buf = new byte[size];
					
					Read(stream, f.StripAddr(strip) + offs, size, ref buf);
					ExtractComponent(buf, 0, size, f.bpp, f.bpc, f.sample, bigendian, ref ptr);
				}
				else {
					int strips = row % f.RowsPerStrip32;
					byte[] arr = new byte[(strips + 1) * f.WidthInBytes32];
					int size = (int)f.stripByteCounts[strip];
					buf = new byte[size];
					Read(stream, f.StripAddr(strip), size, ref buf);
					
					try {
						f.decode(buf, 0, size, arr, 0, arr.Length);
					}
					catch (Exception x) {
						throw new ApplicationException("Error during TIFF image data decompression.", x);
					}
					
					ExtractComponent(arr, strips * f.WidthInBytes32, f.WidthInBytes32, f.bpp, f.bpc, f.sample, bigendian, ref ptr);
				}
			}
		}
		
		return f.Map(row1);
	}

	/// <summary>
	/// A count of 0 reads nothing; a too small dst is replaced with headroom, and a short read
	/// throws.
	/// </summary>
	private static void Read(Stream stream, long offset, int count, ref byte[] dst) {
		if (count == 0) { return; }
		if (count > dst.Length) {
			dst = new byte[count + Math.Min(count / 2, 1048576)];
		}

		stream.Seek(offset, SeekOrigin.Begin);
		int ll = stream.Read(dst, 0, count);

		if (ll != count) {
			throw new ApplicationException(string.Format(
								   "Read error. Unable to finish reading from TIFF image (got {0} of {1} bytes).", ll, count));
		}
	}

	/// <summary>
	/// Copies component c (bpc bytes) of each bpp-byte pixel in src[offset, offset + count) to ptr,
	/// in little-endian byte order, and advances ptr past what was written.
	/// </summary>
	private static unsafe void ExtractComponent(byte[] src, int offset, int count, int bpp, int bpc, int c, bool bigendian, ref byte* ptr) {
		int end = offset + count;
		// Starts at the requested component and steps by whole pixels, e.g. bpp 6, bpc 2, c 1
		// starts 2 bytes in; the loop stops before a partial component at the end.
		for (int i = offset + c * bpc; i + bpc <= end; i += bpp) {
			if (bigendian) for (int k = bpc - 1; k >= 0; k--) *ptr++ = src[i + k];
			else for (int k = 0; k < bpc; k++) *ptr++ = src[i + k];
		}
	}

	/// <summary>
	/// Wraps the pointer overload so callers can pass an array and start at index 0.
	/// </summary>
	private static unsafe void ExtractComponent(byte[] src, int offset, int count, int bpp, int bpc, int c, bool bigendian, byte[] dst) {
		fixed (byte* p0 = dst) {
			byte* ptr = p0;
			ExtractComponent(src, offset, count, bpp, bpc, c, bigendian, ref ptr);
		}
	}

	/// <summary>
	/// Conditional on DEBUG, so calls vanish from other builds; it only updates memo and writes
	/// nothing.
	/// </summary>
	[Conditional("DEBUG")]
	private static void Trace(Dictionary<TiffTag, object> memo, PageSeriesInfo p, string message, params object[] args) {
		if (message != null) {
			AllowOutput(memo, p.numPages, TiffTag.NoTag, null, Msg.TraceOn);
		}
	}

	/// <summary>
	/// Writes the note only when notes are on and AllowOutput approves the message for this page.
	/// </summary>
	private static void Note(Dictionary<TiffTag, object> memo, PageSeriesInfo p, string message, params object[] args) {
		if (message != null && AllowOutput(memo, p.numPages, TiffTag.NoTag, null, Msg.NoteOn)) {
			Msg.Note(message, args);
		}
	}

	[Conditional("DEBUG")]
	private static void Trace(Dictionary<TiffTag, object> memo, PageSeriesInfo p, TiffTag tag, object val, string message, params object[] args) {
		if (message != null) {
			AllowOutput(memo, p.numPages, tag, val ?? message, Msg.TraceOn);
		}
	}

	private static void Note(Dictionary<TiffTag, object> memo, PageSeriesInfo p, TiffTag tag, object val, string message, params object[] args) {
		if (message != null && AllowOutput(memo, p.numPages, tag, val ?? message, Msg.NoteOn)) {
			Msg.Note(message, args);
		}
	}

	[Conditional("DEBUG")]
	private static void TraceWithData(Dictionary<TiffTag, object> memo, PageSeriesInfo p, string message, params object[] args) {
		if (message != null) {
			AllowOutput(memo, p.numPages, TiffTag.NoTag, null, Msg.TraceOn);
		}
	}

	private static void NoteWithData(Dictionary<TiffTag, object> memo, PageSeriesInfo p, string message, params object[] args) {
		if (message != null && AllowOutput(memo, p.numPages, TiffTag.NoTag, null, Msg.NoteOn)) {
			Msg.NoteWithData(message, args);
		}
	}

	[Conditional("DEBUG")]
	private static void TraceWithData(Dictionary<TiffTag, object> memo, PageSeriesInfo p, TiffTag tag, object val, string message, params object[] args) {
		if (message != null) {
			AllowOutput(memo, p.numPages, tag, val ?? message, Msg.TraceOn);
		}
	}

	private static void NoteWithData(Dictionary<TiffTag, object> memo, PageSeriesInfo p, TiffTag tag, object val, string message, params object[] args) {
		if (message != null && AllowOutput(memo, p.numPages, tag, val ?? message, Msg.NoteOn)) {
			Msg.NoteWithData(message, args);
		}
	}

	/// <summary>
	/// Allows output when the precondition holds and the tag's remembered value differs from val,
	/// then records val and the page; e.g. the same unknown compression noted on two pages prints
	/// once, and messages under tag 0 are never suppressed because nothing is stored under it.
	/// </summary>
	private static bool AllowOutput(Dictionary<TiffTag, object> memo, int page, TiffTag tag, object val, bool prereq) {
		if (prereq && (!memo.ContainsKey(tag) || !object.Equals(val, memo[tag]))) {
			if (tag != 0) { memo[tag] = val; }
			if (!memo.ContainsKey(TiffTag.PageNumber) || !object.Equals(memo[TiffTag.PageNumber], page)) {
				memo[TiffTag.PageNumber] = page;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looks up the tag's (offset, length) pairs and deserializes one gzip-compressed object at
	/// each valid pair, restoring the stream position afterwards.
	/// </summary>
	public override object GetEmbeddedData(object key) {
		if (key == null) {
			return null;
		}

		Stream data;
		long[] addr;
		long saveStreamPos;
		Array vec;
		object obj;
		Type t = null;
		object[] arr = null;
		TiffTag tag = (TiffTag)key;

		if ((data = info.StreamHandle) != null && EmbeddedData != null && EmbeddedData.TryGetValue(tag, out addr)) {
			if (addr == null || addr.Length == 0) {
				return null;
			}
			// Pairs need an even count, so an odd-length descriptor throws.
			if (addr.Length % 2 != 0) {
				throw new ApplicationException(string.Format("Invalid embedded data decriptor for {0}.", tag));
			}

			arr = new object[addr.Length / 2];
			saveStreamPos = data.Position;
			for (int i = 0; i < addr.Length; i += 2) {
				if (addr[i] >= 0 && addr[i] < data.Length && addr[i + 1] > 0) {
					data.Seek(addr[i], SeekOrigin.Begin);
					using (Stream clear = StreamUtil.GetDecoder(data, CompressionType.Gzip, false)) {
						// StoredTypesBinder decides which types BinaryFormatter may resolve while
						// deserializing.
						obj = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new StoredTypesBinder() }.Deserialize(clear);
					}

					if (t == null) {
						if (obj != null) { t = obj.GetType(); }
					}
					else {
						// Objects of mixed types make the result an object[].
						if (obj != null && obj.GetType() != t) { t = typeof(object); }
					}
					arr[i / 2] = obj;
				}
				else {
					// Invalid pairs leave a null in their slot.
					Msg.Note("Invalid address or byte length given for embedded data {0}", tag);
				}
			}
			data.Position = saveStreamPos;

			// A single object is returned as is; several of one type become a typed array, e.g.
			// three strings give a string[].
			if (arr.Length == 1) {
				return arr[0];
			}
			if (t == null || t == typeof(object)) {
				return arr;
			}

			vec = Array.CreateInstance(t, arr.Length);
			Array.Copy(arr, vec, vec.Length);
			return vec;
		}
		return null;
	}

	/// <summary>
	/// Pages beyond the array report -1, meaning unknown.
	/// </summary>
	private int GetSampleCount(int page) {
		if (sampleCounts == null || page >= sampleCounts.Length) {
			return -1;
		}
		return sampleCounts[page];
	}

	/// <summary>
	/// Pages without an entry count as uncompressed.
	/// </summary>
	private TiffCompression GetCompression(int page) {
		if (compression == null || page >= compression.Length) {
			return TiffCompression.None;
		}
		return compression[page];
	}

	/// <summary>
	/// Pages without an entry have no predictor.
	/// </summary>
	private TiffPredictor GetPredictor(int page) {
		if (predictor == null || page >= predictor.Length) {
			return TiffPredictor.None;
		}
		return predictor[page];
	}

	/// <summary>
	/// Pages without an entry report -1, which GetFrameInfo replaces with a computed row count.
	/// </summary>
	private int GetRowsPerStrip(int page) {
		if (rowsPerStrip == null || page >= rowsPerStrip.Length) {
			return -1;
		}
		return rowsPerStrip[page];
	}

	/// <summary>
	/// Wraps both buffers in MemoryStreams and lets StreamUtil.Decode detect the format, reading
	/// from srcOffset to the end of src and writing from dstOffset; output past dst's end makes the
	/// fixed-size MemoryStream throw.
	/// </summary>
	public static void GuessDecode(byte[] src, long srcOffsetL, int srcCutoff, byte[] dst, int dstOffset, int dstCutoff) {
		using (MemoryStream srcMem = new MemoryStream(src)) {
			using (MemoryStream dstMem = new MemoryStream(dst)) {
				srcMem.Seek(srcOffsetL, SeekOrigin.Begin);
				dstMem.Seek(dstOffset, SeekOrigin.Begin);
				StreamUtil.Decode(srcMem, dstMem);
			}
		}
	}
} // end+class

}
