/*
 * Reads pixel planes and rows from an image whose layout is described in a text header and whose
 * raw samples sit in a companion IDS file. Load parses the header into a key table and derives an
 * order map from the x, y, z, t and channel axes to their file positions, along with file-order
 * sizes and offsets; it then swaps the stream for the IDS file. GetRow and GetFrame use that state
 * to compute a byte offset, seek and read. When the channel axis is listed first, they read whole
 * interleaved pixels and ExtractComponent keeps one channel. GetNexComponents separately lists
 * image names found in a NEX XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DravoNia.Utility;
using System.IO;
using System.Runtime;
using System.Drawing;

namespace DravoNia.Imaging.Readers
{
	/// <summary>
	/// Allows you to read image data from IDS+ICS image files.
	/// </summary>
	[Serializable]
	public class IcsReader : ImageReader
	{
		internal static LogMessenger Msg = new LogMessenger("IcsReader");
		/// <summary>
		/// order[j] holds the file position of axis j, where j indexes x, y, z, t and channel in
		/// that sequence; axes absent from the header are placed after the listed ones.
		/// </summary>
		private int[] order;
		/// <summary>
		/// Axis sizes arranged in file order; together with orderedDimSteps, which SpacesToOffsets
		/// derives from them, they let CoordinatesToIndexL turn file-order coordinates into an
		/// element index.
		/// </summary>
		private int[] orderedDims;
		private int[] orderedDimSteps;

		#region Constructors
		public override string[] Connections
		{
			get
			{
				// After Load, Location names the IDS file. A reader without a location falls back
				// to its file stream's name, and otherwise reports no connections.
				if (info.Location != null)
					return new string[] { info.Location };
				var fs = info.StreamHandle as FileStream;
				if (fs != null)
					return new string[] { fs.Name };
				return new string[0];
			}
		}

		private IcsReader()
		{
		}

		public IcsReader(ImageMetaData info)
		{
			Load(info);
		}
		#endregion

		protected override void Cleanup()
		{
			// Nulling the handle afterwards makes GetRow and GetFrame throw
			// InvalidOperationException instead of using a closed stream.
			if (info != null && info.StreamHandle != null)
			{
				info.StreamHandle.Close();
				info.StreamHandle = null;
			}
		}

		public override object Clone()
		{
			var r = new IcsReader();
			r.info = info.Clone();
			r.order = (int[])order.Clone();
			r.orderedDims = (int[])orderedDims.Clone();
			r.orderedDimSteps = (int[])orderedDimSteps.Clone();

			// A cloneable stream is cloned first. Otherwise a file stream is reopened read-only on
			// the same path, so the copy seeks independently of the original.
			if (info.StreamHandle is ICloneable)
				r.info.StreamHandle = (Stream)((ICloneable)info.StreamHandle).Clone();
			else if (info.StreamHandle is FileStream)
			{
				var fs = (FileStream)info.StreamHandle;
				r.info.StreamHandle = new FileStream(fs.Name, FileMode.Open,
					FileAccess.Read, FileShare.Read);
			}

			return r;
		}

		/// <summary>
		/// Determines if a stream contains an ICS image file.
		/// </summary>
		/// <param name="stream">Seekable input stream to check</param>
		/// <returns>Returns true if the stream contains an ICS image file</returns>
		public static bool IsIcs(Stream stream)
		{
			// Compares the first five bytes with a fixed signature and restores the caller's
			// position in every case, including when reading fails.
			long pos = stream.Position;
			try
			{
				stream.Seek(0, SeekOrigin.Begin);
				byte[] b = new byte[5];
				int n = stream.Read(b, 0, 5);
				return n == 5 && b[0] == 0x09 && b[1] == 0x0A &&
					b[2] == 0x69 && b[3] == 0x63 && b[4] == 0x73;
			}
			catch { return false; }
			finally { stream.Position = pos; }
		}

		#region IImageReader Members

		public override byte[] GetRow(long row, int z, int t, int c)
		{
			if (z < 0 || t < 0 || c < 0 || z >= info.Depth ||
				t >= info.Span || c >= info.Channels)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (row < 0 || row >= info.Height)
				throw new ArgumentException("Image row coordinate out of bounds.");
			if (info.StreamHandle == null)
				throw new InvalidOperationException("No stream to supply image data.");

			int pixelBytes = info.Precision / 8;
			int pixelWidth = pixelBytes;

			// The plane coordinates, with x and y at 0, are put into file order with the same map
			// used for orderedDims, so the index points at the plane's first sample; multiplying
			// by bytes per sample turns it into a byte offset.
			long pos = (long)pixelBytes *
				ArrayUtil.CoordinatesToIndexL(ArrayUtil.Reorder((new int[]
					{ 0, 0, z, t, c }), order), orderedDims, orderedDimSteps);

			// With the channel axis listed first, the channel index added c samples to the offset.
			// Removing them points at the pixel's first component, and each pixel then spans all
			// channels: for 16-bit data with 3 channels and c = 2, 4 bytes are subtracted and
			// pixelWidth becomes 6.
			bool cfolded = order[4] == 0;
			if (cfolded)
			{
				//Move back to first component of pixel
				pos -= c * pixelBytes;
				pixelWidth *= info.Channels;
			}

			var bytes = new byte[info.Width * pixelWidth];
			// Rows lie one after another within a plane, so row r starts r whole rows later: with
			// 100 pixels of 6 bytes, row 5 begins 3000 bytes past the plane start.
			pos += bytes.Length * row;
			info.StreamHandle.Seek(pos, SeekOrigin.Begin);
			int n = info.StreamHandle.Read(bytes, 0, bytes.Length);
			if (n != bytes.Length)
				throw new ApplicationException(string.Format(
					"Unable to read a row of image data from the input stream (got {0} of {1} bytes).",
					n, bytes.Length));

			return ExtractComponent(c, cfolded, pixelBytes, pixelWidth, bytes);
		}

		public override byte[] GetFrame(int z, int t, int c)
		{
			if (z < 0 || t < 0 || c < 0 || z >= info.Depth ||
				t >= info.Span || c >= info.Channels)
				throw new ArgumentException("Image plane coordinates are out of bounds.");
			if (info.StreamHandle == null)
				throw new InvalidOperationException("No stream to supply image data.");

			int pixelBytes = info.Precision / 8;
			int pixelWidth = pixelBytes;

			long pos = (long)pixelBytes *
				ArrayUtil.CoordinatesToIndexL(ArrayUtil.Reorder((new int[]
					{ 0, 0, z, t, c }), order), orderedDims, orderedDimSteps);

			bool cfolded = order[4] == 0;
			if (cfolded)
			{
				//Move back to first component of pixel
				pos -= c * pixelBytes;
				pixelWidth *= info.Channels;
			}

			info.StreamHandle.Seek(pos, SeekOrigin.Begin);

			// Load rejects sizes whose Width, Height, bytes per sample and Channels multiply past
			// int.MaxValue, so this allocation size cannot overflow.
			var plane = new byte[info.Width * info.Height * pixelWidth];
			int n = info.StreamHandle.Read(plane, 0, plane.Length);
			if (n != plane.Length)
				throw new ApplicationException(string.Format(
					"Unable to read a page of image data from the input stream (got {0} of {1} bytes).",
					n, plane.Length));

			return ExtractComponent(c, cfolded, pixelBytes, pixelWidth, plane);
		}

		private byte[] ExtractComponent(int c, bool cfolded, int Bpc, int pixelWidth, byte[] data)
		{
			// Unless channels are interleaved and there is more than one, the data already holds
			// only the requested channel.
			if (info.Channels == 1 || !cfolded)
				return data;

			// Output holds one component for each pixel in data, whether a row or a whole
			// plane.
			var result = new byte[data.Length / pixelWidth * Bpc];

			if (Bpc == 1)
			{
				for (int i = c, j = 0; i < data.Length; i += pixelWidth, ++j)
					result[j] = data[i];
			}
			else
			{
				// Starts at component c of the first pixel and steps one whole pixel at a time,
				// copying Bpc bytes each step. With Bpc 2, 3 channels and c = 1, it copies bytes 2
				// to 3, then 8 to 9, and so on, so a 600-byte row yields 200 bytes.
				for (int i = c * Bpc, j = 0; i < data.Length; i += pixelWidth, j+= Bpc)
					for (int k = 0; k < Bpc; ++k)
						result[j + k] = data[i + k];
			}

			return result;
		}

		#endregion

		#region Utilities

		//Load an ICS header from an open text reader
		protected void Load(ImageMetaData meta)
		{
			//Load corresponding IDS
			string fileName = FileUtil.ChangeExtension(meta.Location, "ids");

			// The IDS file must exist before the header is parsed at all.
			if (!File.Exists(fileName))
				throw new ApplicationException("Unable to find IDS file companion to " +
					Path.GetFileName(meta.Location) + ".");

			var ops = new Dictionary<string, string>();
			string s;
			char sep;

			// Disposing the StreamReader also closes the header stream; the handle is replaced
			// with the IDS stream at the end of Load.
			using (var reader = new StreamReader(meta.StreamHandle))
			{
				//Load IDS into dictionary
				s = reader.ReadLine();
				if (string.IsNullOrEmpty(s))
					throw new ApplicationException("Unexpected end of file.");

				// The first character of the first line is the field separator for the whole
				// header.
				sep = s[0];

				while ((s = reader.ReadLine()) != null)
				{
					// A line needs a non-empty key before the first separator and some text after
					// it. k is the second field, or null when no second separator exists: with |
					// as separator, "layout|sizes|16|512|512" stores "16|512|512" under "layout
					// sizes".
					int i = s.IndexOf(sep);
					if (i < 1 || i == s.Length - 1)
						continue;
					int j = s.IndexOf(sep, i + 1);

					string k = j == -1 ? null : s.Substring(i + 1, j - (i + 1)).Trim();

					switch (s.Substring(0, i).Trim().ToLower())
					{
						case "filename":
							// A filename line with only one separator takes the rest of the line
							// as the name.
							meta.Name = k ?? s.Substring(i + 1, s.Length - (i + 1)).Trim();
							break;
						case "layout":
							if (k == null)
								continue;
							ops["layout " + k] = s.Substring(j + 1).Trim();
							break;
						case "parameter":
							if (k == null)
								continue;
							k = k.ToLower();
							// These parameter lines set LayerNames, trimmed; their positions are
							// later matched to channels when tone curves are applied.
							if (k == "ch" || k == "probe" || k == "channels")
								meta.LayerNames = new List<string>(
									Array.ConvertAll(s.Substring(j + 1).Trim().Split(sep), (v) => v.Trim()));
							break;
						case "history":
							if (k == null || k.ToLower() != "tone-curve")
								continue;

							// For tone-curve history lines, the third field names the layer and
							// the untrimmed remainder holds the curve values.
							i = s.IndexOf(sep, j + 1);
							string n = i == -1 ? null : s.Substring(j + 1, i - (j + 1)).Trim();
							if (n != null)
								ops["history tone-curve " + n] = s.Substring(i + 1);
							break;
					}
				}
			}

			{
				// int.MaxValue marks an axis that was never looked up. IndexOf later sets z or t
				// to -1 when missing, while cdim keeps int.MaxValue unless a channel axis is
				// listed; both fail the range checks below, so those sizes default to 1.
				int xdim = int.MaxValue;
				int ydim = int.MaxValue;
				int zdim = int.MaxValue;
				int tdim = int.MaxValue;
				int cdim = int.MaxValue;
				string[] dimNames;

				//Parse layout order
				if (ops.TryGetValue("layout order", out s))
				{
					s = s.ToLower();

					//Verify bits prefix
					if (!s.StartsWith("bits") || s.Length < 5 || s[4] != sep)
						throw new ApplicationException("Invalid dimension order specification.");

					//Split ordered dimension names
					dimNames = Array.ConvertAll(s.Substring(5).Split(sep), (v) => v.Trim());

					xdim = Array.IndexOf(dimNames, "x");
					ydim = Array.IndexOf(dimNames, "y");
					zdim = Array.IndexOf(dimNames, "z");
					tdim = Array.IndexOf(dimNames, "t");

					// x must be listed first or second with y right after it, so at most one axis
					// comes before x.
					if (dimNames.Length < 2 ||
						(xdim != 0 && xdim != 1) ||
						(ydim != 1 && ydim != 2) ||
						(ydim != xdim + 1))
						throw new ApplicationException("Invalid dimension order specification.");

					//Reorder dimension list
					order = new int[] { -1, -1, -1, -1, -1 };
					var u = new List<char>("xyztc");

					int i = 0;
					for (; i < dimNames.Length; ++i)
					{
						// Names outside xyztc map to the channel axis, so "bits|ch|x|y" gives the
						// channel position 0. A second unrecognised name would also map to the
						// channel axis and fail the duplicate check.
						int j = "xyztc".IndexOf(dimNames[i]);

						//Unrecognized dimension names are treated as channels
						if (j == -1)
							j = 4;

						//Duplicated dimensions are an error
						if (order[j] != -1)
							throw new ApplicationException("Invalid dimension order specification.");

						order[j] = i;
						u.Remove("xyztc"[j]);

						//Save last channel dimension index
						if (j == 4)
							cdim = i;
					}

					//Fill in the rest of the order with omitted dimensions
					for (int j = 0; j < u.Count; ++j)
						order["xyztc".IndexOf(u[j])] = i++;
				}
				else
					throw new ApplicationException("Missing dimension order specification.");

				//Parse layout sizes
				if (ops.TryGetValue("layout sizes", out s))
				{
					try
					{
						//Parse first element (pixel precision)
						int i = s.IndexOf(sep);

						if (i == -1)
							throw new ApplicationException("Invalid dimension sizes specification.");

						// The first size field is the sample precision in bits.
						meta.Precision = int.Parse(s.Substring(0, i).Trim());

						//Parse remaining elements (dimensions)
						int n = dimNames.Length;
						// The axis-name array is reused for the size strings, which must have one
						// entry per listed axis.
						dimNames = s.Substring(i + 1).Split(sep);

						if (dimNames.Length != n)
							throw new ApplicationException("Invalid dimension sizes specification.");

						meta.Width = int.Parse(dimNames[xdim].Trim());
						meta.Height = int.Parse(dimNames[ydim].Trim());

						meta.Depth = zdim > -1 && zdim < dimNames.Length ? int.Parse(dimNames[zdim].Trim()) : 1;
						meta.Span = tdim > -1 && tdim < dimNames.Length ? int.Parse(dimNames[tdim].Trim()) : 1;
						meta.Channels = cdim > -1 && cdim < dimNames.Length ? int.Parse(dimNames[cdim].Trim()) : 1;

						if (meta.Precision < 1 || meta.Width < 1 || meta.Height < 1 ||
							meta.Depth < 1 || meta.Span < 1 || meta.Channels < 1)
							throw new ApplicationException("Invalid dimension sizes specification.");

						//A whole plane with all interleaved channels must fit in a single buffer
						long planeBytes = (long)meta.Width * meta.Height *
							Math.Max(1, meta.Precision / 8) * meta.Channels;
						if (planeBytes > int.MaxValue)
							throw new ApplicationException("Invalid dimension sizes specification.");
					}
					catch (FormatException x)
					{
						throw new ApplicationException("Invalid dimension sizes specification.", x);
					}
					catch (OverflowException x)
					{
						throw new ApplicationException("Invalid dimension sizes specification.", x);
					}

					// Sizes are arranged with the same order map that GetRow and GetFrame apply to
					// coordinates.
					orderedDims = ArrayUtil.Reorder(new int[]
						{ meta.Width, meta.Height, meta.Depth, meta.Span, meta.Channels }, order);
					orderedDimSteps = ArrayUtil.SpacesToOffsets(orderedDims);
				}
				else
					throw new ApplicationException("Missing dimension size specification.");

				//Extract differing significant bits count
				if (ops.TryGetValue("layout significant_bits", out s))
				{
					try
					{
						int i = s.IndexOf(sep);
						if (i == -1)
							i = s.Length;
						int bits = int.Parse(s.Substring(0, i).Trim());

						// Each channel gets its own copy of a curve whose third entry is 2^bits −
						// 1, and DeviceMax gets that same value; 12 bits gives 4095. If parsing
						// fails, both stay unset.
						int[] curve = new int[] { 0, 0, (1 << bits) - 1, 255 };

						int[][] cm = new int[meta.Channels][];

						for (int j = 0; j < cm.Length; ++j)
							cm[j] = (int[])curve.Clone();

						meta.DisplayOptions = new DisplayMix(cm);
						meta.DeviceMax = (1 << bits) - 1;
					}
					catch { }
				}

				//Extract tone curves from history
				if (meta.LayerNames != null)
				{
					try
					{
						// Layer names match channels by index. A four-value curve with every value
						// under 256 becomes the output curve, and any other becomes the input
						// curve. A failure is logged, and curves applied before it remain.
						for (int i = 0; i < meta.LayerNames.Count; ++i)
						{
							string ln = meta.LayerNames[i];
							if (ops.TryGetValue("history tone-curve " + ln, out s))
							{
								string[] minmax = s.Split(sep);

								if (minmax.Length == 4)
								{
									if (meta.DisplayOptions == null)
										meta.DisplayOptions = new DisplayMix(meta.Channels);

									int lm = int.Parse(minmax[0].Trim());
									int sm = int.Parse(minmax[1].Trim());
									int mh = int.Parse(minmax[2].Trim());
									int sh = int.Parse(minmax[3].Trim());

									if (lm < 256 && sm < 256 && mh < 256 && sh < 256)
										meta.DisplayOptions.SetOutputCurve(i, new int[] { lm, sm, mh, sh});
									else
										meta.DisplayOptions.InputCurves[i] = new int[] { lm, sm, mh, sh};
								}
							}
						}
					}
					catch (Exception x)
					{
						Msg.DebugWithData("Unable to get tone curves.", x);
					}
				}

				// From here on, samples come from the IDS file, and Location names that file
				// rather than the header.
				meta.StreamHandle = new FileStream(fileName, FileMode.Open,
					FileAccess.Read, FileShare.Read);
				meta.Location = fileName;
				info = meta;
			}
		}

		public static string[] GetNexComponents(string nexFile)
		{
			var images = new List<string>();

			var settings = new XmlReaderSettings();
			// Fragment conformance allows several top-level elements, and the null resolver stops
			// external references from being fetched.
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.XmlResolver = null;

			try
			{
				using (var r = XmlReader.Create(nexFile, settings))
				{
					//Navigate to roundInfo element
					r.Read();
					r.Read();
					r.Read();

					while (!r.EOF)
					{
						if (r.IsStartElement("roundInfo"))
						{
							r.Read();
							break;
						}
						else
							r.Skip();
					}

					// Inside roundInfo, each pointInfo is searched for obSettings blocks. Each
					// block's filename text plus ".ics" is added once, in first-seen order, and
					// the loops end at the closing pointInfo and roundInfo nodes.
					while (!r.EOF)
					{
						if (r.IsStartElement("pointInfo"))
						{
							r.Read();

							while (!r.EOF)
							{
								if (r.IsStartElement("obSettings"))
								{
									r.Read();

									// Siblings are skipped until filename, the end of the block or
									// the end of the file is reached, so a block without filename
									// adds nothing.
									while (!r.IsStartElement("filename") &&
										r.NodeType != XmlNodeType.EndElement && !r.EOF)
										r.Skip();

									if (!r.IsStartElement("filename"))
										continue;

									r.Read();

									string filename = r.Value + ".ics";
									if (!images.Contains(filename))
										images.Add(filename);
								}
								else if (r.Name == "pointInfo")
									break;

								r.Skip();
							}
						}
						else if (r.Name == "roundInfo")
							break;

						r.Skip();
					}
				}
			}
			catch (XmlException x)
			{
				string warning = "Unable to parse NEX file.";
				// A message that mentions a 0x00 character gets an added hint that the file may be
				// incomplete.
				if (x.Message.Contains("hexadecimal value 0x00"))
					warning += "  The input file might be incomplete.";
				throw new ApplicationException(warning, x);
			}

			return images.ToArray();
		}

		#endregion
	}
}
