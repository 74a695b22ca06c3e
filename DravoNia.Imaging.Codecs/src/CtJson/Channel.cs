using System;
using System.Drawing;
using System.Linq;
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.CtJson
{
	/// <summary>
	/// A hierarchical description of a time sequence of Z stacks for any number of wavelengths.
	/// </summary>
	public class Channel
	{
		public int Index;
		public String Name;

		public int[] ZHome;                         //! Zero-based index of the home Z plane per T

		public DateTimeOffset[] Stamps;             //! An array of UTC values with offsets
		public int ZCount;                          //! The number of z-images taken for this channel
		public int TCount;                          //! The number of time-points (observations of dynamics)
		public double[][] Z;                        //!0:z focal planes collected; outer list for T, inner list for Z[T]
		public int[] T;                             //!0:time-point indices covered by this channel
		public string PathTemplate;                 //! 0:filename pattern
		public double[][] Offsets;

		public string[] FocusTypes;
		public string[] FocusTeaching;

		public LightSource[] Lights;

		public int BitDepth = 8;
		public Color Color = Color.White;
		public bool Grayscale => Color.R == Color.G && Color.G == Color.B;

		public Scope Fov;

		public bool ZExists => !ArrayUtil.IsNullOrEmpty(Z);

		public Channel() { }

		public Channel(Channel template)
		{
			Index = template.Index;
			Name = template.Name;
			BitDepth = template.BitDepth;
			Color = template.Color;
			Z = template.Z;
			T = template.T;
			PathTemplate = template.PathTemplate;
			Offsets = template.Offsets;
			FocusTypes = template.FocusTypes;
			FocusTeaching = template.FocusTeaching;
			Lights = template.Lights;
		}

		public override string ToString()
		{
			if (string.IsNullOrWhiteSpace(Name))
				return "Empty";

			StringBuilder builder = new StringBuilder().AppendFormat("\"{0}\"", Name);
			if (!Grayscale)
				builder.AppendFormat(", color:{0}", StringUtil.ToHexRgb(Color));
			if (BitDepth != 8)
				builder.AppendFormat(", bits:{0}", BitDepth);
			if (Lights != null)
			{
				if (Lights.Length == 1) // show abbreviated syntax
					builder.AppendFormat(", {0}", Lights[0]);
				else
				{
					builder.Append(", lights:[");
					for (int i = 0; i < Lights.Length; ++i)
					{
						if (i > 0) builder.Append(", ");
						builder.AppendFormat("{{{0}}}", Lights[i]);
					}
					builder.Append("]");
				}
			}
			if (T != null)
				builder.AppendFormat(", t:{0}", StringUtil.FormatRanges(T, "..", ","));
			if (ZExists)
			{
				builder.Append(", z:[");
				for (int i = 0; i < Z.Length; ++i)
					builder.AppendFormat("[{0}]", StringUtil.FormatList(Z[i]));
				builder.Append("]");
			}
			return builder.ToString();
		}

		// Rebases the stamps and Z offsets of this Channel on the given field-of-view.
		public Channel Commit(Scope fov)
		{
			if (string.IsNullOrWhiteSpace(PathTemplate))
			{
				PathTemplate = fov.PathTemplate;
				if (string.IsNullOrWhiteSpace(PathTemplate))
					throw new FormatException(StringUtil.With("Missing path pattern for position at line {}.", fov.LineNumber));
			}

			// Fill in missing time stamps. If mapping t -> k is partial,
			// remap into a complete list.
			int remapDestCount = -1;
			// If T is missing or covers every time point of the fov, its stamps are taken as they
			// are; otherwise only the listed indices are filled.
			if (T == null || (fov.T != null && T.Length == fov.T.Length))
				Stamps = fov.T ?? new DateTimeOffset[0];
			else
			{
				Stamps = new DateTimeOffset[fov.T.Length];
				for (int i = 0; i < T.Length; ++i)
					Stamps[T[i]] = fov.T[T[i]];
				remapDestCount = T.Length;
			}

			// Same as with timestamps
			if (!ZExists)
				Z = fov.Z;
			else if (Z.Length == remapDestCount)
			{
				double[][] values = new double[Stamps.Length][];
				for (int i = 0; i < T.Length; ++i)
					values[T[i]] = Z[i];
				Z = values;
			}

			ZHome = GetZHome(Z);
			ZCount = GetZMaxLen(Z);
			// At least one time point is always reported, even when both T and fov.T are empty.
			TCount = Math.Max(1, Math.Max(T.CountElements(), fov.T.CountElements()));

			Fov = fov;
			return this;
		}

		public void ClearZ()
		{
			Z = null;
			ZHome = null;
			ZCount = 1;
		}

		public static int GetZMaxLen(double[][] z)
		{
			return !z.IsNullOrEmpty()
				? z.Max(arr => arr.IsNullOrEmpty() ? 1 : arr.Length)
				: 1;
		}
		public static int[] GetZHome(double[][] z)
		{
			if (z.IsNullOrEmpty())
				return null;

			// If every time point has the same plane count and 0 at the middle plane, ZHome stays
			// null and GetZHome(t) falls back to the middle index.
			if (!z[0].IsNullOrEmpty() && z[0][z[0].Length / 2] == 0)
			{
				int lockCenter = z[0].Length / 2;
				for (int t = 1; t < z.Length; ++t)
					if (z[t] == null || z[t].Length != z[0].Length || z[t][lockCenter] != 0)
					{
						lockCenter = -1;
						break;
					}
				if (lockCenter != -1)
					return null;
			}

			int[] home = new int[z.Length];
			for (int t = 0; t < z.Length; ++t)
				home[t] = GetZHome(z[t]);
			return home;
		}
		/// <summary>
		/// Returns the plane nearest 0; on ties the first wins, e.g. {-1, 1, 2} gives 0.
		/// </summary>
		public static int GetZHome(double[] z)
		{
			if(z.IsNullOrEmpty())
				return 0;

			int focus = 0;
			double min = Math.Abs(z[0]);
			for (int k = 1; k < z.Length; ++k)
			{
				double dist = Math.Abs(z[k]);
				if (dist < min)
				{
					focus = k;
					min = dist;
				}
			}
			return focus;
		}

		public DateTimeOffset GetT(int t)
		{
			return Stamps.GetOrCreateDefault(t);
		}
		public double GetZ(int z, int t)
		{
			if (t < 0 || t >= Stamps.Length)
				return double.NaN;

			if (!ZExists)
				return double.NaN;

			return Z[t].GetOrUseDefault(z, double.NaN);
		}
		public int GetZHome(int t)
		{
			if (ZHome.IsNullOrEmpty())
				return !Z.IsNullOrEmpty() ? Z[0].Length / 2 : 0;
			if (t < 0 || t >= ZHome.Length)
				return 0;
			return ZHome[t];
		}

		public bool IsMissing(int z, int t)
		{
			return (t < 0 || t >= Stamps.Length) ||
			       (ZExists && (Z[t] == null || z < 0 || z >= Z[t].Length));
		}
	}
}
