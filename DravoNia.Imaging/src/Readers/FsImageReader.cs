/*
 * Assembles a multi-plane image whose Z, T and channel planes live in separate files on disk or in
 * entries of zip archives. The paths are kept in one array in XYZTC order, with Z varying fastest,
 * and GetPath turns (z, t, c) into an index into it. A dimension marked folded is held inside each
 * file, so its coordinate collapses to 0 for the lookup and is passed to the component file's own
 * reader instead. The constructor calls GetFolding, which opens the first file to fill in missing
 * sizes and decide which dimensions are folded, then reorders the paths into standard order.
 * ParseAndSort builds readers from file names carrying _z, _t and _c or _w number markers,
 * grouping them through ZtwBuilder and ZtwComponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
	public class FsImageReader : ImageReader
	{
		#region Ztw

		/// <summary>
		/// Collects the parsed files that share one image name. The components are kept sorted, so
		/// enumeration gives W outermost, then T, then Z innermost, which is the XYZTC order
		/// ToReader needs. AddXY updates the Z and T bounds and the set of wave values, and these
		/// give the extents.
		/// </summary>
		public class ZtwBuilder : IComparable, IEnumerable<ZtwComponent>
		{
			public string Name;

			public int NumXY { get { return XY.Count; } }
			/// <summary>
			/// The bounds start at opposite extremes so the first AddXY sets both of them. With no
			/// components, MaxZ stays below MinZ and DimZ reports 1.
			/// </summary>
			public int MinZ = int.MaxValue;
			public int MaxZ = int.MinValue;
			public int MinT = int.MaxValue;
			public int MaxT = int.MinValue;
			/// <summary>
			/// Used as a set of the distinct wave values seen; each key and its value are the same
			/// number.
			/// </summary>
			private Dictionary<int, int> waves = new Dictionary<int, int>();

			private SortedList<ZtwComponent, ZtwComponent> XY = new SortedList<ZtwComponent, ZtwComponent>();

			public ZtwBuilder(string name)
			{
				Name = name;
			}

			/// <summary>
			/// The extent comes from the spread of indices, not from a count. Z values 3 through 7
			/// give 5, whether or not every value in between was added.
			/// </summary>
			public int DimZ { get { return (MaxZ > MinZ) ? (MaxZ - MinZ + 1) : 1; } }
			public int DimT { get { return (MaxT > MinT) ? (MaxT - MinT + 1) : 1; } }
			/// <summary>
			/// Zero or one distinct wave value both give one channel.
			/// </summary>
			public int DimW { get { return (waves.Count > 1) ? waves.Count : 1; } }

			public int[] WaveLens
			{
				get
				{
					// Returns the distinct wave values sorted in ascending order.
					int[] w = new int[waves.Count];
					waves.Keys.CopyTo(w, 0);
					Array.Sort(w);
					return w;
				}
				// Replaces the whole set, so DimW follows the new values. The Z and T bounds are
				// left as they are.
				set
				{
					waves = new Dictionary<int, int>();
					for (int i = 0; i < value.Length; i++)
					{
						waves[value[i]] = value[i];
					}
				}
			}

			public void AddXY(string path, bool requireMarkers)
			{
				AddXY((new ZtwComponent(path, requireMarkers)));
			}

			public void AddXY(ZtwComponent xy)
			{
				// SortedList.Add throws ArgumentException for a key equal to one already held.
				// Under ZtwComponent.CompareTo, that means the same name, W, T, Z and path.
				XY.Add(xy, xy);

				MinZ = (xy.Z < MinZ) ? xy.Z : MinZ;
				MaxZ = (xy.Z > MaxZ) ? xy.Z : MaxZ;
				MinT = (xy.T < MinT) ? xy.T : MinT;
				MaxT = (xy.T > MaxT) ? xy.T : MaxT;
				waves[xy.W] = xy.W;
			}

			/// <summary>
			/// Hands over the paths in enumeration order together with this group's extents. The
			/// reader's constructor then checks the path count against DimZ×DimT×DimW through
			/// GetFolding.
			/// </summary>
			public FsImageReader ToReader()
			{
				List<string> paths = new List<string>(XY.Count);
				foreach (ZtwComponent component in this)
				{
					paths.Add(component.Path);
				}

				return new FsImageReader(paths.ToArray(), StandardOrder, DimZ, DimT, DimW);
			}

			#region IComparable Members

			public int CompareTo(object obj)
			{
				ZtwBuilder component = obj as ZtwBuilder;
				if (component == null)
				{
					throw new ArgumentException("Cannot compare ZtwBuilder to " + (obj == null ? "null" : obj.GetType().Name + "."), "obj");
				}

				// Builders are ordered by name, then by how many files they hold.
				if (Name != component.Name) return Name.CompareTo(component.Name);
				if (NumXY != component.NumXY) return NumXY.CompareTo(component.NumXY);

				return 0;
			}

			#endregion

			#region IEnumerable<ZtwComponent> Members

			public IEnumerator<ZtwComponent> GetEnumerator()
			{
				foreach (ZtwComponent component in XY.Keys)
				{
					yield return component;
				}
			}

			#endregion

			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion
		}

		/// <summary>
		/// One file's place in a 5D set, read from its base name. The name part groups files, and
		/// Z, T and W come from markers such as _z4, _t12 and _c1.
		/// </summary>
		public class ZtwComponent : IComparable
		{
			public string Name;
			public string Path;

			public ZtwComponent(string path)
				: this(path, false)
			{
			}

			public int Z = -1;
			public int T = -1;
			public int W = -1;

			public ZtwComponent(string path, bool requireMarkers)
			{
				Path = path;
				string baseText = FileUtil.GetBaseName(path);

				// The name keeps its original case, while markers are matched on a lowercase copy,
				// so _Z3 and _z3 both count.
				Name = ExtractName(baseText);
				baseText = baseText.ToLower();
				Z = ExtractMarker("z", baseText);
				T = ExtractMarker("t", baseText);
				W = ExtractMarker("c", baseText);
				// A _w marker is looked for only when no _c marker is present, so _c takes
				// precedence.
				if (W == -1) W = ExtractMarker("w", baseText);

				// Absent markers default to 0 below, so a file with none becomes plane 0,0,0
				// unless requireMarkers rejects it.
				if (Z == -1 && T == -1 && W == -1)
				{
					if (requireMarkers)
					{
						throw new FormatException("No markers found in " + path);
					}
				}

				if (Z == -1) Z = 0;
				if (T == -1) T = 0;
				if (W == -1) W = 0;
			}

			/// <summary>
			/// With no underscore, the whole text is the name. With two to four parts, the name is
			/// the text before the first underscore, so cell_z3_c1 gives cell. With five or more
			/// parts, the index of the first occurrence of the third-from-last part (z1 in
			/// a_b_z1_t2_c3) is passed to Slice.
			/// </summary>
			public static string ExtractName(string s)
			{
				string[] split = s.Split('_');
				if (split.Length == 1) return s;
				else if (split.Length < 5) return s.Substring(0, s.IndexOf("_"));
				return s.Slice(s.IndexOf(split[split.Length - 3]));
			}

			/// <summary>
			/// Finds the last occurrence of underscore plus marker and parses the text up to the
			/// next underscore or the end. For cell_z12_t3 and marker z, the match is at 4, i moves
			/// to 6, the next underscore is at 8, and 12 is returned. Returns -1 when the marker is
			/// absent. int.Parse throws FormatException when what follows is not a number, as with
			/// a part like _ch for marker c.
			/// </summary>
			public static int ExtractMarker(string marker, string text)
			{
				int i = text.LastIndexOf("_" + marker);
				if (i == -1) return -1;

				i += marker.Length + 1;
				int next = text.IndexOf("_", i);

				// An underscore straight after the marker, as in _z_, means an empty value.
				if (next == i)
				{
					throw new FormatException("Marker " + marker + " has no value in " + text);
				}

				if (next == -1)
				{
					return int.Parse(text.Substring(i));
				}

				return int.Parse(text.Substring(i, next - i));
			}

			#region IComparable Members

			/// <summary>
			/// Orders by name, then W, T and Z, so a sorted group runs Z fastest within T within W.
			/// The path breaks ties, so distinct files with equal markers can share one sorted
			/// list. A string argument is compared with Path instead.
			/// </summary>
			public int CompareTo(object obj)
			{
				ZtwComponent component = obj as ZtwComponent;
				if (component == null)
				{
					string s = obj as string;
					if (s == null)
					{
						throw new ArgumentException("Cannot compare ZtwComponent to " + (obj == null ? "null" : obj.GetType().Name + "."), "obj");
					}

					return s.CompareTo(Path);
				}

				if (Name != component.Name) return Name.CompareTo(component.Name);
				if (W != component.W) return W.CompareTo(component.W);
				if (T != component.T) return T.CompareTo(component.T);
				if (Z != component.Z) return Z.CompareTo(component.Z);
				if (Path != component.Path) return Path.CompareTo(component.Path);

				return 0;
			}

			#endregion
		}

		protected static LogMessenger Msg = new LogMessenger("FsImageReader");

		#endregion

		#region "Fields and Properties"

		/// <summary>
		/// Gets and sets the name for the assembled image.
		/// </summary>
		public new string Name
		{
			// The is test also covers a null info, which returns null instead of throwing.
			get { return (info is ImageMetaData) ? info.Name : null; }
			set
			{
				if (info is ImageMetaData)
				{
					info.Name = value;
				}
			}
		}

		/// <summary>
		/// Gets and sets the location of the assembled image.
		/// </summary>
		public new string Location
		{
			get { return (info is ImageMetaData) ? info.Location : null; }
			set
			{
				if (info is ImageMetaData)
				{
					info.Location = value;
				}
			}
		}

		/// <summary>
		/// Gets the paths of the source images in XYZTC order.
		/// 
		/// If the files have been assembled from a Zip archive, the Paths will
		/// be specifications of entries in the Zip file itself.
		/// </summary>
		public string[] Paths
		{
			get
			{
				// Returns a copy, so callers cannot reorder or replace the stored entries.
				string[] copy = new string[array.Length];
				Array.Copy(array, copy, copy.Length);
				return copy;
			}
		}

		/// <summary>
		/// Implements ImageReader.Connections.  
		/// Connections are unneccesary if the files are on disk (not Zip archives).
		/// </summary>
		public override string[] Connections
		{
			// Plain files are listed as connections; entries inside zip archives give an empty
			// list.
			get { return (zips == null) ? Paths : new string[0]; }
		}

		public string[] ZipFiles { get { return zips; } }

		#endregion

		#region "Attributes"

		/// <summary>
		/// Paths are kept in this order: X and Y inside each file, then Z varying fastest, then T,
		/// then channel. Each StandardOrder constant below is its letter's position in this string.
		/// </summary>
		public const string StandardOrder = "XYZTC";

		public const int StandardOrderX = 0;
		public const int StandardOrderY = 1;
		public const int StandardOrderZ = 2;
		public const int StandardOrderT = 3;
		public const int StandardOrderC = 4;

		/// <summary>
		/// The zip archive for each entry, or null for plain files. GetPath uses zips[i] for entry
		/// i and falls back to zips[0] when the list is shorter.
		/// </summary>
		protected string[] zips;
		/// <summary>
		/// Entries in XYZTC order, one for each unfolded (z, t, c) combination.
		/// </summary>
		protected string[] array;

		/// <summary>
		/// A folded dimension is held whole inside each file, so its coordinate selects a plane
		/// within the file rather than a file.
		/// </summary>
		protected bool zFolded;
		protected bool tFolded;
		protected bool cFolded;
		#endregion

		#region "Constructors and Destructors"

		/// <summary>
		/// Used only by Clone, which fills in the fields itself so that no file is opened.
		/// </summary>
		private FsImageReader()
		{
		}

		public FsImageReader(string[] paths, string order, int zLen, int tLen, int cLen)
			: this(null, paths, order, zLen, tLen, cLen, false, false, false, -1, -1, -1)
		{
		}

		public FsImageReader(string[] zipPaths, string[] entries, string order, int zLen, int tLen, int cLen)
			: this(zipPaths, entries, order, zLen, tLen, cLen, false, false, false, -1, -1, -1)
		{
		}

		public FsImageReader(string[] paths, string order, int zLen, int tLen, int cLen, int width, int height, int bpp)
			: this(null, paths, order, zLen, tLen, cLen, false, false, false, width, height, bpp)
		{
		}

		public FsImageReader(string[] zipPaths, string[] entries, string order, int zLen, int tLen, int cLen, int width, int height, int bpp)
			: this(zipPaths, entries, order, zLen, tLen, cLen, false, false, false, width, height, bpp)
		{
		}

		public FsImageReader(string[] paths, string order, int zLen, int tLen, int cLen, bool zFolded, bool tFolded, bool cFolded, int width, int height, int bpp)
			: this(null, paths, order, zLen, tLen, cLen, zFolded, tFolded, cFolded, width, height, bpp)
		{
		}

		/// <summary>
		/// GetFolding runs first and may fill in width, height, bpp and any extent below 1, and may
		/// set the folding flags, before anything else uses them. Entries given in another order
		/// are rearranged into XYZTC. Folded dimensions count as extent 1 in that step, because a
		/// single file covers them.
		/// </summary>
		public FsImageReader(string[] zipPaths, string[] entries, string order, int zLen, int tLen, int cLen, bool zFolded, bool tFolded, bool cFolded, int width, int height, int bpp)
		{
			if (entries == null || entries.Length == 0)
			{
				throw new ArgumentException("Empty path list.");
			}

			this.zips = zipPaths;

			GetFolding(zips, entries, ref width, ref height, ref bpp, ref zLen, ref tLen, ref cLen, ref zFolded, ref tFolded, ref cFolded);

			int[] stdMap = GetOrderMapping(order);
			// Only the exact string XYZTC skips reordering. GetOrderMapping has already rejected
			// an invalid order either way, and a lowercase standard order goes through the
			// reordering branch.
			if (order == StandardOrder)
			{
				array = entries;
			}
			else
			{
				int[] dims = new int[3] { (zFolded) ? 1 : zLen, (tFolded) ? 1 : tLen, (cFolded) ? 1 : cLen };
				int[] sort = ArrayUtil.Reorder<int>(dims, stdMap);
				array = ArrayUtil.Reorder<string>(entries, sort, ArrayUtil.GetInverseMap(stdMap));
			}

			info = new ImageMetaData(width, height, zLen, tLen, cLen, bpp);

			// If ArrayUtil.FirstNotNull yields an archive path from zips, Location becomes that
			// archive's parent folder; otherwise it becomes the parent of the metadata's own
			// Location.
			string zipLoc = ArrayUtil.FirstNotNull(zips);
			if (zipLoc != null)
			{
				info.Location = FileUtil.GetParentDirectory(zipLoc);
			}
			else
			{
				info.Location = FileUtil.GetParentDirectory(info.Location);
			}

			this.zFolded = zFolded;
			this.tFolded = tFolded;
			this.cFolded = cFolded;
		}

		#endregion

		protected override void Cleanup()
		{
		}

		/// <summary>
		/// Copies the path arrays and the metadata without going through the public constructor, so
		/// no file is reopened.
		/// </summary>
		public override object Clone()
		{
			FsImageReader copy = new FsImageReader();
			if (zips != null)
			{
				copy.zips = (string[])zips.Clone();
			}
			copy.array = (string[])array.Clone();
			copy.zFolded = zFolded;
			copy.tFolded = tFolded;
			copy.cFolded = cFolded;
			copy.info = info.Clone();

			return copy;
		}

		#region "Image Access"

		/// <summary>
		/// Inverts index = z + Depth×t + Depth×Span×c, using the full Depth and Span. With Depth 4
		/// and Span 3, index 17 gives z = 1. The leftover 16 % 12 = 4 then gives t = 1, and 12 / 12
		/// gives c = 1.
		/// </summary>
		public void GetCoords(int pathIndex, out int z, out int t, out int c)
		{
			if (array == null)
			{
				throw new InvalidOperationException("Not initialized.");
			}

			if (pathIndex < 0 || pathIndex >= array.Length)
			{
				throw new ArgumentException("Index is out of bounds");
			}

			int zLen = info.Depth;
			int tRun = info.Depth * info.Span;

			z = pathIndex % zLen;

			pathIndex -= z;
			int leftover = pathIndex % tRun;

			t = leftover / zLen;

			pathIndex -= leftover;
			c = pathIndex / tRun;
		}

		public string GetPath(int z, int t, int c)
		{
			string _;

			return GetPath(z, t, c, out _);
		}

		public string GetPath(int z, int t, int c, out string zipFile)
		{
			zipFile = null;

			if (array == null)
			{
				throw new InvalidOperationException("Not initialized.");
			}

			// A folded dimension contributes no stride and its coordinate is forced to 0, because
			// one file holds all of its planes. With Depth 5, T folded and (z, t, c) = (3, 7, 2),
			// the index is 5×1×2 + 0 + 3 = 13.
			int zSpan = zFolded ? 1 : info.Depth;
			int tSpan = tFolded ? 1 : info.Span;

			z = zFolded ? 0 : z;
			t = tFolded ? 0 : t;
			c = cFolded ? 0 : c;
			
			int ind = zSpan * tSpan * c + zSpan * t + z;
			if (!ArrayUtil.IsNullOrEmpty(zips))
			{
				// A single zip archive, or any list shorter than the index, serves the entry
				// through zips[0].
				zipFile = zips[(ind < zips.Length) ? ind : 0];
			}

			// Coordinates past the end of the array throw IndexOutOfRangeException here, and
			// IsFrameAvailable turns that into false.
			return array[ind];
		}
		
		public Stream GetStream(int z, int t, int c)
		{
			string _;

			return GetStream(z, t, c, out _);
		}

		public Stream GetStream(int z, int t, int c, out string path)
		{
			string zipFile;

			path = GetPath(z, t, c, out zipFile);
			return GetStream(zipFile, path);
		}

		public static Stream GetStream(string zipFile, string entry)
		{
			// Plain files are opened read-only and allow other readers to share them.
			return (zipFile == null) ?
				new FileStream(entry, FileMode.Open, FileAccess.Read, FileShare.Read) :
				FileUtil.ReadUnpacked(zipFile, entry);
		}

		/// <summary>
		/// The per-index form used by EnforceDims. An entry is read from its own archive when zips
		/// has a non-null item at i; otherwise it is read as a plain file.
		/// </summary>
		private static Stream GetStream(string[] zips, string[] paths, int i)
		{
			return (zips != null && i < zips.Length && zips[i] != null) ?
				FileUtil.ReadUnpacked(zips[i], paths[i]) :
				new FileStream(paths[i], FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Clamps each coordinate to the component file's own extents. A single-plane file turns
		/// any z into 0, while a file folded in Z keeps z as the plane to read from it.
		/// </summary>
		private void GetOffsets(ImageReader reader, ref int z, ref int t, ref int c)
		{
			z = Math.Min(z, reader.Info.Depth - 1);
			t = Math.Min(t, reader.Info.Span - 1);
			c = Math.Min(c, reader.Info.Channels - 1);
		}

		public override bool IsFrameAvailable(int z, int t, int c)
		{
			try
			{
				// Any failure in the path lookup, including an index out of range, reports the
				// frame as unavailable.
				return base.IsFrameAvailable(z, t, c) && !string.IsNullOrEmpty(GetPath(z, t, c));
			}
			catch { }

			return false;
		}

		public override byte[] GetFrame(int z, int t, int c)
		{
			ImageReader reader = null;
			Stream stream = null;
			string path = null;

			try
			{
				// Fast path for plain, unfolded .tif files whose byte length equals the size
				// QuickTiff.GetLength computes for this image's width, height and precision. The
				// file is read with QuickTiff, and if that yields null the same open stream is
				// given to TiffReader. Other files take the general path below.
				if (zips == null && !cFolded && !tFolded && !zFolded)
				{
					path = GetPath(z, t, c);
					if (path.EndsWith(".tif"))
					{
						FileInfo fi = new FileInfo(path);
						if (fi.Length == QuickTiff.GetLength(info.Width, info.Height, info.Precision))
						{
							using (FileStream fs = fi.OpenRead())
							{
								byte[] buffer = QuickTiff.Read(fs, info.Width, info.Height, info.Precision);
								if (buffer != null)
								{
									return buffer;
								}
								else
								{
									return (new TiffReader(new ImageMetaData(null, null) { Location = path, StreamHandle = fs })).GetFrame(0, 0, 0);
								}
							}
						}
					}
				}

				// General path: loads a reader for the component file and reads the plane at the
				// clamped coordinates.
				stream = GetStream(z, t, c, out path);

				reader = ImagingUtility.Load(stream, path);
				GetOffsets(reader, ref z, ref t, ref c);

				return reader.GetFrame(z, t, c);
			}
			catch (Exception e)
			{
				if (e is FileNotFoundException)
				{
					throw new DravoNiaException("Component file not found: " + path, true, e);
				}

				// The expected ZTC figures in the message are the full extent for each folded
				// dimension and 1 for each unfolded one, since an unfolded file should hold a
				// single plane along it.
				if (reader != null && e is ArgumentException)
				{
					throw new DravoNiaException(string.Format(
						"Component file ZTC dimensions ({0}×{1}×{2}) do not match those expected ({3}×{4}×{5})",
						reader.Info.Depth, reader.Info.Span, reader.Info.Channels,
						zFolded ? info.Depth : 1, tFolded ? info.Span : 1, cFolded ? info.Channels : 1), true, e);
				}

				throw new DravoNiaException("Error reading component file", true, e);
			}
			finally
			{
				// The reader is disposed before the stream it was loaded from.
				if (reader != null) reader.Dispose();
				if (stream != null) stream.Dispose();
			}
		}

		public override byte[][] GetChannels(int z, int t)
		{
			byte[][] buffers = null;
			ImageReader[] readers = null;
			Stream stream = null;
			string path;

			int c = 0;

			try
			{
				// With channels folded, one file holds them all, so it must have at least the
				// image's channel count.
				if (cFolded)
				{
					stream = GetStream(z, t, c, out path);

					readers = new ImageReader[] { ImagingUtility.Load(stream, path) };
					GetOffsets(readers[0], ref z, ref t, ref c);
					if (readers[0].Info.Channels < info.Channels)
					{
						// The handler below catches this like any other exception and rethrows it
						// as the inner exception of a new DravoNiaException.
						throw new DravoNiaException("Component file has incorrect number of channels.", true);
					}
					buffers = readers[0].GetChannels(z, t);
				}
				else
				{
					buffers = new byte[info.Channels][];
					readers = new ImageReader[buffers.Length];

					// z and t are restored on every pass, because GetOffsets overwrites them with
					// values clamped to the previous file.
					int z0 = z;
					int t0 = t;

					for (int i = 0; i < readers.Length; i++)
					{
						c = i;
						z = z0;
						t = t0;

						stream = GetStream(z, t, c, out path);

						readers[i] = ImagingUtility.Load(stream, path);
						GetOffsets(readers[i], ref z, ref t, ref c);

						buffers[i] = readers[i].GetFrame(z, t, c);
					}
				}

				return buffers;
			}
			catch (Exception e)
			{
				// The first loaded reader supplies the dimensions quoted in the mismatch message.
				ImageReader reader = ArrayUtil.FirstNotNull(readers);
				if (reader != null && e is ArgumentException)
				{
					throw new DravoNiaException(string.Format(
						"Component file ZTC dimensions ({0}×{1}×{2}) do not match those expected ({3}×{4}×{5})",
						reader.Info.Depth, reader.Info.Span, reader.Info.Channels,
						zFolded ? info.Depth : 1, tFolded ? info.Span : 1, cFolded ? info.Channels : 1), true, e);
				}

				throw new DravoNiaException("Error reading component file", true, e);
			}
			finally
			{
				// Every reader loaded before a failure is disposed.
				if (readers != null)
				{
					for (int i = 0; i < readers.Length; i++)
					{
						if (readers[i] != null) readers[i].Dispose();
					}
				}
				if (stream != null) stream.Dispose();
			}
		}

		public void SetFrame(int z, int t, int c, byte[] buffer)
		{
			if (zips != null)
			{
				throw new InvalidOperationException("Cannot overwrite archived image data.");
			}

			// A file folded in Z or T holds several planes, and only one plane can be saved to it.
			if (zFolded || tFolded)
			{
				throw new InvalidOperationException("Cannot overwrite one plane of a multi-plane image file.");
			}

			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			string path = GetPath(z, t, c);

			byte[][] buffers = null;
			// A file holding all channels is rewritten whole. The current channels are read,
			// channel c is replaced, and all of them are saved back to that one file, since
			// GetPath maps any c to it when channels are folded.
			if (cFolded)
			{
				buffers = GetChannels(z, t);
				buffers[c] = buffer;
			}
			else
			{
				buffers = new byte[][] { buffer };
			}

			ImagingUtility.Save(buffers, info.Width, info.Height, path);
		}

		public void SetChannels(int z, int t, byte[][] buffers)
		{
			if (zips != null)
			{
				throw new InvalidOperationException("Cannot overwrite archived image data.");
			}

			// A file folded in Z or T holds several planes, and only one plane can be saved to it.
			if (zFolded || tFolded)
			{
				throw new InvalidOperationException("Cannot overwrite one plane of a multi-plane image file.");
			}

			// The buffer count must equal the image's channel count, whether the buffers go into
			// one file or one file per channel.
			if (buffers == null || buffers.Length != info.Channels)
			{
				throw new ArgumentException(string.Format("Expected {0} channels of data.", info.Channels));
			}

			if (cFolded)
			{
				ImagingUtility.Save(buffers, info.Width, info.Height, GetPath(z, t, 0));
			}
			else
			{
				for (int c = 0; c < buffers.Length; c++)
				{
					ImagingUtility.Save(new byte[][] { buffers[c] }, info.Width, info.Height, GetPath(z, t, c));
				}
			}
		}

		#endregion

		#region "Row-bundling"

		/// <summary>
		/// Every layer is offered as row bundles, each read from a single component file.
		/// </summary>
		public override bool IsRowBundled(int layer)
		{
			return true;
		}

		/// <summary>
		/// An iterator: the component file is opened on the first MoveNext, and the finally block
		/// disposes the reader and stream when enumeration ends or the enumerator is disposed. Rows
		/// are numbered from 0, in the order GetRowIter yields them for the single plane at the
		/// clamped z, t and c.
		/// </summary>
		public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c)
		{
			ImageReader reader = null;
			Stream stream = null;


			try
			{
				string path;

				stream = GetStream(z, t, c, out path);
				reader = ImagingUtility.Load(stream, path);
				GetOffsets(reader, ref z, ref t, ref c);

				int n = 0;
				foreach (byte[] rdata in reader.GetRowIter(z, z, t, t, c, null))
				{
					yield return new RowData(n++, rdata);
				}
			}
			finally
			{
				if (reader != null) reader.Dispose();
				if (stream != null) stream.Dispose();
			}
		}

		#endregion

		#region "Static"

		/// <summary>
		/// Returns, for Z, T and C in turn, that letter's position within the ZTC part of the
		/// order, after upper-casing and dropping the two leading characters of a five-letter
		/// string. XYCZT gives Z at 3−2 = 1, T at 2 and C at 0, so {1, 2, 0}. A missing or
		/// misplaced letter leaves some position below 0 and is rejected, so an accepted result is
		/// a permutation of 0, 1, 2. The two leading characters of a five-letter string are not
		/// checked.
		/// </summary>
		public static int[] GetOrderMapping(string order)
		{
			if (order == null)
			{
				throw new ArgumentNullException("order");
			}

			order = order.ToUpper();

			int[] map = null;
			if (order.Length == 3)
			{
				map = new int[] { order.IndexOf('Z'), order.IndexOf('T'), order.IndexOf('C') };
			}
			else if (order.Length == 5)
			{
				map = new int[] { order.IndexOf('Z') - 2, order.IndexOf('T') - 2, order.IndexOf('C') - 2 };
			}
			else
			{
				throw new ArgumentException("Order string must be some permutation of ZTC with XY optionally prepended.");
			}

			if (map[0] < 0 || map[0] > 2
				|| map[1] < 0 || map[1] > 2
				|| map[2] < 0 || map[2] > 2)
			{
				throw new ArgumentException("Order string must be some permutation of ZTC with XY optionally prepended.");
			}

			return map;
		}

		/// <summary>
		/// Writes, at position i + 2 after XY, the StandardOrder letter that order[i] selects, so
		/// {1, 2, 0} gives XYTCZ.
		/// </summary>
		public static string GetOrderString(int[] order)
		{
			return new string(new char[] { 'X', 'Y', StandardOrder[order[0] + 2], StandardOrder[order[1] + 2], StandardOrder[order[2] + 2] });
		}

		/// <summary>
		/// Reorders an ZTC path-sequence from one order to another.
		/// </summary>
		/// <param name="xy">The XY-only path sequence.</param>
		/// <param name="oldOrder">The present ZTC order.</param>
		/// <param name="newOrder">The desired ZTC order.</param>
		/// <param name="zLen">The z extent.</param>
		/// <param name="tLen">The t extent.</param>
		/// <param name="cLen">The c extent.</param>
		/// <returns></returns>
		public static string[] Reorder(string[] xy, string oldOrder, string newOrder, int zLen, int tLen, int cLen)
		{
			return Reorder(xy, GetOrderMapping(oldOrder), GetOrderMapping(newOrder), zLen, tLen, cLen);
		}

		/// <summary>
		/// Reorders an ZTC path-sequence from one order to another.
		/// </summary>
		/// <param name="xy">The XY-only path sequence.</param>
		/// <param name="oldOrder">A mapping array of zero-indexed dimension indices.</param>
		/// <param name="newOrder">A mapping array of zero-indexed dimension indices.</param>
		/// <param name="zLen">The z extent.</param>
		/// <param name="tLen">The t extent.</param>
		/// <param name="cLen">The c extent.</param>
		/// <returns></returns>
		public static string[] Reorder(string[] xy, int[] oldOrder, int[] newOrder, int zLen, int tLen, int cLen)
		{
			if (xy == null || oldOrder == null || newOrder == null)
			{
				throw new ArgumentNullException(xy == null ? "xy" : ((oldOrder == null) ? "oldOrder" : "newOrder"));
			}

			if (zLen < 1 || tLen < 1 || cLen < 1)
			{
				throw new ArgumentException("Dimensional extents must be greater than zero");
			}

			// Every (z, t, c) must have exactly one path, so extents of 2×3×4 need 24 paths.
			if (zLen * tLen * cLen != xy.Length)
			{
				throw new ArgumentException(string.Format(
					"Path array length ({0}) does not match dimensional extents ({1}*{2}*{3})",
					xy.Length, zLen, tLen, cLen));
			}

			if (oldOrder.Length != 3)
			{
				throw new ArgumentException("oldOrder array must contain three dimension indexes.");
			}

			if (newOrder.Length != 3)
			{
				throw new ArgumentException("newOrder array must contain three dimension indexes.");
			}

			// The map is built in a new array, so the caller's arrays are left as they are.
			int[] lengths = ArrayUtil.Reorder<int>(new int[] { zLen, tLen, cLen }, oldOrder);
			// map sends each dimension's position in the old order to its position in the new
			// order. Old {1, 2, 0} and new {0, 1, 2} give map {2, 0, 1}.
			int[] map = new int[3];
			map[oldOrder[0]] = newOrder[0];
			map[oldOrder[1]] = newOrder[1];
			map[oldOrder[2]] = newOrder[2];

			return ArrayUtil.Reorder<string>(xy, lengths, map);
		}

		/// <summary>
		/// Decides which dimensions each file holds internally. Only the first file is opened; its
		/// size fills in width, height or bpp given below 1, and any extent below 1 marks that
		/// dimension folded with the file's extent. The product of the unfolded extents must then
		/// equal the path count or be a whole multiple of it. In the multiple case, a set of
		/// dimensions whose extents multiply to that factor is folded.
		/// </summary>
		public static void GetFolding(string[] zips, string[] paths, ref int width, ref int height, ref int bpp, ref int zLen, ref int tLen, ref int cLen, ref bool zFolded, ref bool tFolded, ref bool cFolded)
		{
			if (paths == null || paths.Length < 1)
			{
				throw new ArgumentException("paths");
			}

			ImageMetaData info = null;
			try
			{
				// The first file is read from the archive that ArrayUtil.First selects from zips,
				// or as a plain file when that selection is null.
				info = ImagingUtility.Load(GetStream(ArrayUtil.First(zips), paths[0]), paths[0]).Info;
				if (info != null && info.StreamHandle != null)
				{
					info.StreamHandle.Close();
				}
			}
			catch (Exception e)
			{
				// Exceptions already of these types pass through unchanged; anything else is
				// wrapped.
				if (e is ApplicationException || e is DravoNiaException)
				{
					throw;
				}
				throw new DravoNiaException("Unable to get metadata from the first image in the path list.", false, e);
			}
			
			if (width < 1)
			{
				width = info.Width;
			}

			if (height < 1)
			{
				height = info.Height;
			}

			if (bpp < 1)
			{
				bpp = info.Precision;
			}

			int total = paths.Length;

			int extra = 1;
			zFolded |= zLen < 1;
			tFolded |= tLen < 1;
			cFolded |= cLen < 1;
			if (zFolded)
			{
				zLen = info.Depth;
			}
			else
			{
				extra *= zLen;
			}
			if (tFolded)
			{
				tLen = info.Span;
			}
			else
			{
				extra *= tLen;
			}
			if (cFolded)
			{
				cLen = info.Channels;
			}
			else
			{
				extra *= cLen;
			}

			// Each path already covers exactly one unfolded combination, so no further folding is
			// needed.
			if (extra == total)
			{
				return;
			}

			if (extra < total)
			{
				throw new DravoNiaException("The specified ZTC dimensions do not account for the full path list.", false);
			}

			// funique is the number of (z, t, c) combinations each file must cover.
			int funique = extra / total;
			if (total * funique != extra)
			{
				throw new DravoNiaException(string.Format("The specified ZTC dimensions ({0}×{1}×{2} = {3}) are not divisible by the list size ({4}).",
					Math.Max(1, zLen), Math.Max(1, tLen), Math.Max(1, cLen), extra, total), false);
			}

			// p holds the requested extent and f the first file's extent for each dimension. Both
			// are 1 for a dimension already folded, so it adds nothing to a product.
			int[] p = new int[3];
			int[] f = new int[3];

			Dimension Z = Dimension.Z;
			p[0] = (!zFolded) ? zLen : 1;
			f[0] = (!zFolded) ? info.Depth : 1;

			Dimension T = Dimension.T;
			p[1] = (!tFolded) ? tLen : 1;
			f[1] = (!tFolded) ? info.Span : 1;

			Dimension C = Dimension.C;
			p[2] = (!cFolded) ? cLen : 1;
			f[2] = (!cFolded) ? info.Channels : 1;

			Func<int, bool> allow = null;
			Dimension matchDims = Dimension.None;
			Dimension N = Dimension.None;
			// Multiplies the requested extents of the dimensions in dims that allow passes, with a
			// disallowed one counting as 1. When the product equals funique, dims is recorded in
			// matchDims.
			Func<Dimension, Dimension> check = (dims) =>
			{
				int factor = 1;
				if((dims & Z) == Z && allow(0)) factor *= p[0];
				if((dims & T) == T && allow(1)) factor *= p[1];
				if((dims & C) == C && allow(2)) factor *= p[2];

				return (matchDims = (factor == funique ? (dims) : N));
			};

			// Candidates are tried smallest first, channel before Z before T, and the first match
			// wins.
			Dimension[] test = new Dimension[]
			{
				C, Z, C | Z, T, C | T, Z | T, C | Z | T
			};

			// The first pass prefers dimensions whose requested extent equals the first file's
			// extent; the second pass accepts ones the file holds more of than requested. Example:
			// 10 files, each with 5 Z planes and 2 channels, requested as 5×10×2, give extra 100
			// and funique 10. C alone gives 2, Z alone gives 5, and C|Z gives 10, so Z and C
			// become folded.
			allow = (d) => p[d] == f[d];
			foreach (Dimension dim in test)
			{
				if (check(dim) != N) break;
			}
			
			if (matchDims == N) 
			{
				allow = (d) => p[d] < f[d];
				foreach (Dimension dim in test)
				{
					if (check(dim) != N) break;
				}
			}

			// Matched dimensions become folded but keep their requested extents.
			if ((matchDims & Z) == Z) zFolded = true;
			if ((matchDims & T) == T) tFolded = true;
			if ((matchDims & C) == C) cFolded = true;

			// Guards against the extents left unfolded needing more paths than the list holds.
			if ((zFolded ? 1 : zLen) * (tFolded ? 1 : tLen) * (cFolded ? 1 : cLen) > total)
			{
				throw new DravoNiaException("The specified ZTC dimensions exceed the path list count.", false);
			}
		}

		/// <summary>
		/// Opens every component file and requires its width, height and precision to equal the
		/// given values exactly, and each folded dimension to hold at least the given extent.
		/// Unfolded dimensions are not checked. The first file that fails stops the check with a
		/// message naming its position and file name.
		/// </summary>
		public static void EnforceDims(string[] zips, string[] paths, int width, int height, int bpp, int zLen, int tLen, int cLen, bool zFolded, bool tFolded, bool cFolded)
		{
			ImageMetaData info = null;

			for (int i = 0; i < paths.Length; i++)
			{
				try
				{
					info = ImagingUtility.Load(GetStream(zips, paths, i), paths[i]).Info;
					if (info != null && info.StreamHandle != null)
					{
						info.StreamHandle.Close();
					}
				}
				catch (Exception e)
				{
					string msg = "Failed to verify dimensions of component images.";
					// For access failures, the message adds which file could not be opened.
					if (e is IOException || e is UnauthorizedAccessException)
					{
						msg += string.Format("  Unable to access image {0} of {1} ({2}).", i + 1, paths.Length, Path.GetFileName(paths[i]));
					}
					throw new DravoNiaException(msg, true, e);
				}

				if (info.Width != width || info.Height != height || info.Precision != bpp)
				{
					throw new DravoNiaException(string.Format(
						"The dimensions of image {0} of {1} ({2}) are {3}×{4}×{5}.  \n\nThe expected dimensions are {6}×{7}×{8}.",
						i + 1, paths.Length, Path.GetFileName(paths[i]), info.Width, info.Height, info.Precision, width, height, bpp), true);

				}

				if ((zFolded && info.Depth < zLen)
					|| (tFolded && info.Span < tLen)
					|| (cFolded && info.Channels < cLen))
				{
					throw new DravoNiaException(string.Format(
						"The ZTC dimensions of image {0} of {1} ({2}) are {3}×{4}×{5}.  \n\nThe expected dimensions are {6}×{7}×{8}.",
						i + 1, paths.Length, Path.GetFileName(paths[i]), info.Depth, info.Span, info.Channels,
						zFolded ? zLen : 1, tFolded ? tLen : 1, cFolded ? cLen : 1), true);
				}
			}
		}

		/// <summary>
		/// Groups paths by the name parsed from each file name and builds one reader per group, in
		/// the sorted order of the names. The caller's array is rewritten in place with each
		/// group's paths in XYZTC order, group after group, matching the readers. Any parse
		/// failure, such as a missing marker when requireMarkers is set, is reported as a single
		/// DravoNiaException.
		/// </summary>
		public static FsImageReader[] ParseAndSort(bool requireMarkers, ref string[] paths)
		{
			if (paths == null || paths.Length == 0)
			{
				throw new ArgumentException("Empty image list.", "paths");
			}

			SortedDictionary<string, ZtwBuilder> zstw = new SortedDictionary<string, ZtwBuilder>();
			try
			{
				foreach (string path in paths)
				{
					ZtwComponent component = new ZtwComponent(path, requireMarkers);
					string name = component.Name;

					ZtwBuilder assemblage;
					if (!zstw.TryGetValue(name, out assemblage))
					{
						zstw[name] = assemblage = new ZtwBuilder(name);
					}

					assemblage.AddXY(component);
				}
			}
			catch (Exception e)
			{
				throw new DravoNiaException("Unable to interpret file list as XYZTC-style 5D image planes", false, e);
			}


			if (zstw.Count == 0)
			{
				return new FsImageReader[0];
			}
			else
			{
				FsImageReader[] readers = null;

				// When every file has its own name and there is more than one, the names give no
				// shared grouping. The paths are sorted and read as a single series, with each
				// file as one T step.
				if (zstw.Count == paths.Length && paths.Length > 1)
				{
					//special-case for guessy load
					Array.Sort(paths);
					return new FsImageReader[] { new FsImageReader(paths, StandardOrder, 1, paths.Length, 1) };
				}
				else
				{
				readers = new FsImageReader[zstw.Count];
				int count = 0;
				{
					int i = 0;
					foreach (ZtwBuilder t in zstw.Values)
					{
						foreach (ZtwComponent c in t)
						{
							// Overwrites the caller's array so its order matches the readers'
							// entries.
							paths[i++] = c.Path;
						}
						readers[count++] = t.ToReader();
					}
				}
				}

				return readers;
			}
		}

		/// <summary>
		/// Works on a copy, so the caller's array keeps its order.
		/// </summary>
		public static FsImageReader[] Parse(bool requireMarkers, string[] paths)
		{
			string[] clone = new string[paths.Length];
			paths.CopyTo(clone, 0);
			return ParseAndSort(requireMarkers, ref clone);
		}

		#endregion
	}
}
