using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SvgNet;
using SvgNet.SvgElements;
using SvgNet.SvgTypes;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace DravoNia.Utility {

	// drawing utility class/functions
	public static class DrawUtil {

		internal static LogMessenger Msg = new LogMessenger("DrawUtil");

        #region Constants
        public readonly static PointF NaPointF = new PointF(float.NaN, float.NaN);
        public readonly static RectangleF NaRectF = new RectangleF(float.NaN, float.NaN, float.NaN, float.NaN);
        public readonly static RectangleF MaxRectF = new RectangleF(float.MinValue, float.MinValue, float.PositiveInfinity, float.PositiveInfinity);
        public readonly static SizeF NaSizeF = new SizeF(float.NaN, float.NaN);
        public readonly static Point NaPoint = new Point(int.MinValue, int.MinValue);
        public readonly static Rectangle NaRect = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
        public readonly static Size NaSize = new Size(int.MinValue, int.MinValue);

        private readonly static Color[] contrastColorsForLightBg = new Color[] {
            Color.FromArgb(0, 204, 0),
            Color.FromArgb(204, 0, 204),
            Color.FromArgb(204, 204, 0),
            Color.FromArgb(0, 204, 204),
            Color.FromArgb(117, 0, 204),
            Color.FromArgb(204, 117, 0),
            Color.FromArgb(204, 0, 0),
            Color.FromArgb(0, 0, 204),
            Color.FromArgb(0, 153, 0),
            Color.FromArgb(153, 0, 153),
            Color.FromArgb(153, 153, 0),
            Color.FromArgb(0, 153, 153),
            Color.FromArgb(87, 0, 153),
            Color.FromArgb(153, 87, 0),
            Color.FromArgb(153, 0, 0),
            Color.FromArgb(0, 0, 153),
            Color.FromArgb(0, 102, 0),
            Color.FromArgb(102, 0, 102),
            Color.FromArgb(102, 102, 0),
            Color.FromArgb(0, 102, 102),
            Color.FromArgb(58, 0, 102),
            Color.FromArgb(102, 58, 0),
            Color.FromArgb(102, 0, 0),
            Color.FromArgb(0, 0, 102),
            Color.FromArgb(0, 255, 0),
            Color.FromArgb(255, 0, 255),
            Color.FromArgb(255, 255, 0),
            Color.FromArgb(0, 255, 255),
            Color.FromArgb(146, 0, 255),
            Color.FromArgb(255, 146, 0),
            Color.FromArgb(255, 0, 0),
            Color.FromArgb(0, 0, 255),
        };
        private readonly static Color[] contrastColorsForDarkBg = new Color[] {
            Color.FromArgb(0, 204, 0),
            Color.FromArgb(204, 0, 204),
            Color.FromArgb(204, 204, 0),
            Color.FromArgb(0, 204, 204),
            Color.FromArgb(117, 0, 204),
            Color.FromArgb(204, 117, 0),
            Color.FromArgb(204, 0, 0),
            Color.FromArgb(0, 0, 204),
            Color.FromArgb(0, 255, 0),
            Color.FromArgb(255, 0, 255),
            Color.FromArgb(255, 255, 0),
            Color.FromArgb(0, 255, 255),
            Color.FromArgb(146, 0, 255),
            Color.FromArgb(255, 146, 0),
            Color.FromArgb(255, 0, 0),
            Color.FromArgb(0, 0, 255),
            Color.FromArgb(0, 153, 0),
            Color.FromArgb(153, 0, 153),
            Color.FromArgb(153, 153, 0),
            Color.FromArgb(0, 153, 153),
            Color.FromArgb(87, 0, 153),
            Color.FromArgb(153, 87, 0),
            Color.FromArgb(153, 0, 0),
            Color.FromArgb(0, 0, 153),
            Color.FromArgb(0, 102, 0),
            Color.FromArgb(102, 0, 102),
            Color.FromArgb(102, 102, 0),
            Color.FromArgb(0, 102, 102),
            Color.FromArgb(58, 0, 102),
            Color.FromArgb(102, 58, 0),
            Color.FromArgb(102, 0, 0),
            Color.FromArgb(0, 0, 102)
        };

        private readonly static Color[] newContrastColorsForLightBg = new Color[] {
			Color.FromArgb(  0, 120,   0),
			Color.FromArgb(215,   0, 225),
			Color.FromArgb( 70, 100, 200),
			Color.FromArgb(220, 130,   0),
			Color.FromArgb(  0, 150, 160),
			Color.FromArgb(255,   0,   0),
			Color.FromArgb(  0, 150,  90),
			Color.FromArgb(140, 125,   0),
			Color.FromArgb( 20,  80,  20),
			Color.FromArgb(170,  30, 240),
			Color.FromArgb(  0,   0, 255),
			Color.FromArgb(200,  70,   0),
			Color.FromArgb( 20, 100,  90),
			Color.FromArgb(180,   0,   0),
			Color.FromArgb(200, 100, 200),
			Color.FromArgb(110, 100,   0),
        };

        private readonly static Color[] newContrastColorsForDarkBg = new Color[] {
			Color.FromArgb(  0, 255,   0),
			Color.FromArgb(255,   0, 255),
			Color.FromArgb(100, 150, 255),
			Color.FromArgb(255, 150,   0),
			Color.FromArgb(  0, 255, 255),
			Color.FromArgb(255,   0,   0),
			Color.FromArgb(  0, 255, 150),
			Color.FromArgb(255, 255,   0),
			Color.FromArgb(  0, 150,   0),
			Color.FromArgb(200,  80, 255),
			Color.FromArgb( 90, 120, 255),
			Color.FromArgb(255,  90,   0),
			Color.FromArgb( 60, 160,  50),
			Color.FromArgb(190,  50,  50),
			Color.FromArgb(255, 150, 255),
			Color.FromArgb(150, 150,  50)
        };

        public readonly static Color[] heatMapColors = new Color[] {
			Color.FromArgb(  0,   0,   0), // black
			Color.FromArgb(  0,   0, 128), // indigo
			Color.FromArgb(128,   0, 255), // violet
			Color.FromArgb(255,   0,  64), // red
			Color.FromArgb(255,  64,   0), // orange (more red)
			Color.FromArgb(255, 128,   0), // orange (more yellow)
			Color.FromArgb(255, 255,   0), // yellow
			Color.FromArgb(255, 255, 128), // pale yellow
			Color.FromArgb(255, 255, 255), // white
        };
        public readonly static Color[] heatMapColorsLight = new Color[] {
			ControlPaint.LightLight(Color.FromArgb(  0,   0, 128)), // indigo
			ControlPaint.LightLight(Color.FromArgb(128,   0, 255)), // violet
			ControlPaint.LightLight(Color.FromArgb(255,   0,  64)), // red
			ControlPaint.LightLight(Color.FromArgb(255,  64,   0)), // orange (more red)
			ControlPaint.LightLight(Color.FromArgb(255, 128,   0)), // orange (more yellow)
			ControlPaint.LightLight(Color.FromArgb(255, 255,   0)), // yellow
			ControlPaint.LightLight(Color.FromArgb(255, 255, 128)), // pale yellow
			ControlPaint.LightLight(Color.FromArgb(255, 255, 255)), // white
        };

        public readonly static int[][] staticColorTable = new int[17][] {
            new int[]{ 165,   0,   0},
            new int[]{   0, 255, 255},
            new int[]{ 214,  82,   0},
            new int[]{ 214,  16,  81},
            new int[]{ 255, 165, 165},
            new int[]{ 255,  99,   0},
            new int[]{   0, 132,   0},
            new int[]{   0, 165, 255},
            new int[]{ 255,   0, 255},
            new int[]{ 255,  82, 123},
            new int[]{ 132, 214, 165},
            new int[]{ 255, 148,   0},
            new int[]{   0,  82, 214},
            new int[]{ 230,   0,  82},
            new int[]{  82, 255,  82},
            new int[]{   0,  74,   0},
            new int[]{   0, 181,   0},
        };
        #endregion

		public static Color[] ContrastColorsLight {
			get {
				Color[] c = new Color[newContrastColorsForLightBg.Length];
				Array.Copy(newContrastColorsForLightBg, c, c.Length);
				return c;
			}
		}

		public static Color[] ContrastColorsDark {
			get {
				Color[] c = new Color[newContrastColorsForDarkBg.Length];
				Array.Copy(newContrastColorsForDarkBg, c, c.Length);
				return c;
			}
		}

		public static Color[] ColorTable {
			get {
				return new Color[] {
					Color.FromArgb(255, 255,   0),
					Color.FromArgb(165,   0,   0),
					Color.FromArgb(189, 173, 197),
					Color.FromArgb(  0, 255, 255),
					Color.FromArgb(214,  82,   0),
					Color.FromArgb(214,  16,  81),
					Color.FromArgb(255, 165, 165),
					Color.FromArgb(255,  99,   0),
					Color.FromArgb(  0, 132,   0),
					Color.FromArgb(  0, 165, 255),
					Color.FromArgb(255,   0, 255),
					Color.FromArgb(255,  82, 123),
					Color.FromArgb(132, 214, 165),
					Color.FromArgb(255, 148,   0),
					Color.FromArgb(  0,  82, 214),
					Color.FromArgb(230,   0,  82),
					Color.FromArgb( 82, 255,  82),
					Color.FromArgb(  0,  74,   0),
					Color.FromArgb(  0, 181,   0)
				};
			}
		}
        /// <summary>
        /// Provides a random color based on a fixed palette
        /// </summary>
        /// <param name="i">Dictates the color to return. Will roll over with the extremely high index</param>
        /// <returns></returns>
        public static Color GetRandomColor(int i) {
            // Non-negative i wraps through the 17 fixed entries, so i = 17 gives the same colour
            // as i = 0. A negative i gives a negative remainder in C#, which is not a valid index.
            int rand = i % staticColorTable.Length;
            return Color.FromArgb(staticColorTable[rand][0], staticColorTable[rand][1], staticColorTable[rand][2]);
        }

		/// <summary>
		/// Returns the ith color in a series of contrast colors, rolling over
		/// at the end. Offset must be nonnegative.
		/// </summary>
		/// <param name="offset">Index into contrast colors (will be rolled over)</param>
		/// <param name="darkBg">True if for dark background, false for light background</param>
		/// <returns></returns>
		public static Color GetContrastColor(int offset, bool darkBg) {
			// A negative offset returns Color.Empty rather than a palette entry, because the
			// modulo below would otherwise produce a negative index.
			if (offset < 0) {
				return Color.Empty;
			}
			// Only the newer 16-entry palettes are used here. The older 32-entry arrays are not
			// read by this method.
			return darkBg ? newContrastColorsForDarkBg[offset % newContrastColorsForDarkBg.Length] : newContrastColorsForLightBg[offset % newContrastColorsForLightBg.Length];
		}
		/// <summary>
		/// Returns the ith destinct color from a series of related named colors, rolling
		/// over at the end. Offset must be nonnegative.
		/// </summary>
		/// <param name="offset">Index into contrast colors (will be rolled over)</param>
		/// <param name="colors">Array of colors to choose from (assumed distinct)</param>
		/// <returns></returns>
		public static Color GetArrayColor(int offset, Color[] colors) {
			// An empty or null palette has no entry to return, so Color.Empty is the result.
			// Callers can test for it with IsEmpty.
			if (offset < 0 || colors == null || colors.Length < 1) {
				return Color.Empty;
			}
			return colors[offset % colors.Length];
		}
		/// <summary>
		/// Returns the ith contrast colors, rolling over at the end, skipping the
		/// encountered excluded color(s). This is useful for providing a color that
		/// contrasts with a specific background color, for example. Offset must be
		/// nonnegative.
		/// </summary>
		/// <param name="offset">Index into contrast colors (will be rolled over)</param>
		/// <param name="darkBg">True if for dark background, false for light background</param>
		/// <param name="exclude">Color to exclude from returned value</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public static Color GetContrastColor(int offset, bool darkBg, Color exclude) {
			return GetContrastColor(offset, darkBg, new Color[]{ exclude });
		}
		/// <summary>
		/// Returns the ith contrast colors, rolling over at the end, skipping the
		/// encountered excluded color(s). This is useful for providing a color that
		/// contrasts with a specific background color set, for example. Offset must be
		/// nonnegative.
		/// </summary>
		/// <param name="offset">Index into contrast colors (will be rolled over)</param>
		/// <param name="darkBg">True if for dark background, false for light background</param>
		/// <param name="exclude">Colors to exclude from returned value (can be null)</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public static Color GetContrastColor(int offset, bool darkBg, IList<Color> exclude) {
			// Picks the offset-th colour that is not in the exclusion list, counting only the
			// allowed colours. For example, if index 0 is excluded and offset is 1, the walk skips
			// index 0 and counts index 1 as the first allowed colour. The method then returns the
			// next allowed colour after it, index 2.
			Color[] contrasts = darkBg ? newContrastColorsForDarkBg : newContrastColorsForLightBg;
			// The offset is reduced to one palette length before the walk. The loop below
			// therefore makes at most about one pass past the start before it can detect that
			// nothing is allowed.
			offset %= contrasts.Length;
			if (exclude == null) {
				// fast return
				return contrasts[offset];
			}
			int curr = offset;
			int i = 0;
			// curr counts down once for each allowed colour passed, and i is the palette position.
			// With offset 0 the loop never runs, and the first allowed colour from index 0 is
			// chosen below.
			while (curr > 0) {
				if (i == contrasts.Length) {
					// At a wrap, if curr still equals offset, a whole pass found no allowed
					// colour. Continuing would loop forever, so the method throws.
					if (curr == offset) {
						// we've wrapped around twice, meaning that there are no colors that aren't excluded
						throw new ArgumentException("Exclusion list contains all contrast colors.", "exclude");
					}
					i = 0;
				}
				if (!exclude.Contains(contrasts[i])) {
					// we found a valid color, so decrement our index
					curr--;
				}
				i++;
			}
			// move on from the found index to the next color that isn't excluded
			i %= contrasts.Length;
			// The walk is bounded to one palette length. If every colour were excluded here, the
			// last visited entry would be returned rather than the loop running forever.
			for (int n = 0; n < contrasts.Length && exclude.Contains(contrasts[i]); n++) {
				i = (i + 1) % contrasts.Length;
			}
			return contrasts[i];
		}

		public static bool AssertRgbEqual(Color c1, Color c2) {
			// XOR leaves only the bits that differ. Masking with 0x00ffffff drops the alpha byte,
			// so two colours that differ only in transparency still compare equal.
			return ((c1.ToArgb() ^ c2.ToArgb()) & 0x00ffffff) == 0;
		}

		/// <summary>
		/// Rescales c so that its strongest channel becomes i, keeping the ratios of the other
		/// channels. For example, i = 100 and c = (200, 100, 50) give (100, 50, 25).
		/// </summary>
		public static Color Colorize(int i, Color c) {
			byte r = c.R;
			byte g = c.G;
			byte b = c.B;
			// this catches r = g = b, r = g > b, r = b > g, r > g = b
			if (r == g && g == b) {
				return c;
			} else if (r >= g && r >= b) {
				// Integer division truncates, and i must stay within 0..255, or Color.FromArgb
				// throws.
				return Color.FromArgb(i, i * g / r, i * b / r);
			} else if (g >= r && g >= b) {
				return Color.FromArgb(i * r / g, i, i * b / g);
			} else {
				return Color.FromArgb(i * r / b, i * g / b, i);
			}
		}

		public static Color GetVectorColor(PointF p1, PointF p2, Color[] range) {
			if (range == null || range.Length < 2) {
				throw new ArgumentException("range");
			}
			// The angle in [0, 2π) is mapped to an index over the range. An angle near 2π rounds
			// to range.Length, which the modulo turns back into 0.
			int i = (int)Math.Round(range.Length * GetAngle(GetVector(p1, p2)) / (2 * Math.PI));
			return range[i % range.Length];
		}

		public static Color GetVectorColor(PointF p1, PointF p2, bool darkBg) {
			Color[] colors = darkBg ? newContrastColorsForDarkBg : newContrastColorsForLightBg;
			// x is the angle in quarter turns, from 0 up to just under 4. The two neighbouring
			// palette entries are blended by the fractional part. For example, an angle of π/4
			// gives x = 0.5, an even mix of entries 0 and 1.
			double x = 2 * GetAngle(GetVector(p1, p2)) / Math.PI;
			int left = (int)Math.Floor(x);
			int right = (int)Math.Ceiling(x);
			// When x is a whole number, left equals right, and the blend returns that one entry.
			return Blend(colors[left], colors[right], x - left);
		}

		public static Color GetColorLinear(float scale, Color[] range) {
			if (range == null || range.Length < 1) {
				throw new ArgumentException("range");
			}
			// The scale is clamped to [0, 1], so out-of-range input lands on the first or last
			// colour. For example, scale 0.5 over 9 colours gives x = 4, which is exactly entry 4.
			double x = MathUtil.Clamp((double)scale, 0d, 1d) * (range.Length - 1);
			int left = (int)Math.Floor(x);
			int right = (int)Math.Ceiling(x);
			return Blend(range[left], range[right], x - left);
		}

		public static Color Blend(Color c1, Color c2) {
			return Color.FromArgb(
				(int)Math.Round((c1.R + c2.R) / 2.0),
				(int)Math.Round((c1.G + c2.G) / 2.0),
				(int)Math.Round((c1.B + c2.B) / 2.0));
		}

		public static Color Blend(Color c1, Color c2, double pos) {
			// pos is the weight of c2. pos = 0 returns c1, and pos = 1 returns c2.
			return Blend(c1, c2, 1 - pos, pos);
		}

		/// <summary>
		/// Mixes two colors.
		/// </summary>
		/// <param name="c1">First color (first component of mix)</param>
		/// <param name="c2">Second color (second component of mix)</param>
		/// <param name="w1">Weighting of first color, between 0 and 1 (0 is first pos, 1 is second pos)</param>
		/// <param name="w2">Weighting of second color, between 0 and 1</param>
		/// <returns></returns>
		public static Color Blend(Color c1, Color c2, double w1, double w2) {
			// Weights are not normalised or clamped here. If the result falls outside 0..255,
			// Color.FromArgb throws; BlendClamped is the variant that clamps.
			return Color.FromArgb(
				(int)Math.Round((c1.R * w1) + (c2.R * w2)),
				(int)Math.Round((c1.G * w1) + (c2.G * w2)),
				(int)Math.Round((c1.B * w1) + (c2.B * w2)));
		}

		/// <summary>
		/// Same as the weighted Blend, but each channel is clamped to at most 255 before
		/// Color.FromArgb, so weights above 1 can brighten without throwing.
		/// </summary>
		public static Color BlendClamped(Color c1, Color c2, double w1, double w2) {
			return Color.FromArgb(
				MathUtil.Clamp((int)Math.Round((c1.R * w1) + (c2.R * w2)), 255),
				MathUtil.Clamp((int)Math.Round((c1.G * w1) + (c2.G * w2)), 255),
				MathUtil.Clamp((int)Math.Round((c1.B * w1) + (c2.B * w2)), 255));
		}

		/// <summary>
		/// Makes an array of colors that has up to maxCount members by successively averaging
		/// each two neighboring members in sequence. This is useful because it helps preserve
		/// slopes when plotting values with heatMapColors (which interpolates missing colors).
		/// </summary>
		/// <param name="keys">Pure colors in order</param>
		/// <param name="maxCount">Maximum number of colors in returned list</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public static Color[] BlendColors(Color[] keys, int maxCount) {
			if (keys == null || keys.Length < 2) {
				throw new ArgumentException("keys");
			}
			// If there is no room for at least one blended colour after each key, the keys are
			// returned as-is. The same array instance is returned, not a copy.
			if (maxCount < 2 * keys.Length) {
				return keys;
			}
			// count is the number of in-between colours placed after each key. For example, 3 keys
			// with maxCount = 9 give count = floor(6 / 3) = 2, for 9 colours in total.
			int count = (int)Math.Floor((maxCount - keys.Length) / (double)keys.Length);
			Color[] c2 = new Color[count * keys.Length + keys.Length];
			int i = 0;
			for (int j = 0; j < keys.Length; j++) {
				c2[i++] = keys[j];
				// The last key blends toward the first key, so the result is cyclic. It ends with
				// steps leading back to keys[0].
				Color mate = keys[(j + 1) % keys.Length];
				double r = keys[j].R;
				double g = keys[j].G;
				double b = keys[j].B;
				// The step divides by count + 1 so that the mate itself is not repeated. The next
				// outer iteration writes the mate as its own key.
				double dr = (mate.R - r) / (count + 1);
				double dg = (mate.G - g) / (count + 1);
				double db = (mate.B - b) / (count + 1);
				for (int k = 0; k < count; k++) {
					r += dr;
					g += dg;
					b += db;
					c2[i++] = Color.FromArgb((int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b));
				}
			}
			return c2;
		}
		/// <summary>
		/// Tests equality between a PointF and NaPointF.
		/// </summary>
		/// <param name="p">Point to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaPoint(this PointF p) {
			return float.IsNaN(p.X) || float.IsNaN(p.Y);
		}
		/// <summary>
		/// Tests equality between a Point and NaPoint.
		/// </summary>
		/// <param name="p">Point to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaPoint(this Point p) {
			// Integer points have no NaN, so int.MinValue in either coordinate serves as the
			// not-available marker. A real coordinate of int.MinValue is indistinguishable from
			// it.
			return p.X == NaPoint.X || p.Y == NaPoint.Y;
		}

		/// <summary>
		/// Tests equality between a RectangleF and NaRectF.
		/// </summary>
		/// <param name="r">Rect to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaRect(this RectangleF r) {
			return float.IsNaN(r.X) || float.IsNaN(r.Y) || float.IsNaN(r.Width) || float.IsNaN(r.Height);
		}
		/// <summary>
		/// Tests equality between a Rectangle and NaRect.
		/// </summary>
		/// <param name="r">Rect to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaRect(this Rectangle r) {
			// Only the location is checked, matching how NaRect is built. A rectangle with a real
			// location and int.MinValue size counts as available.
			return r.X == NaRect.X || r.Y == NaRect.Y;
		}

		public static bool IsMaxRectF(this RectangleF r) {
			return r.X == MaxRectF.X && r.Y == MaxRectF.Y && float.IsPositiveInfinity(r.Width) && float.IsPositiveInfinity(r.Height);
		}

		/// <summary>
		/// Tests whether a RectangleF with a position of [x, y] and a size of
		/// [width, height] defines a valid region (i.e., has x, y, width,
		/// height more than zero).
		/// </summary>
		/// <param name="r">RectangleF to test for validity</param>
		/// <returns></returns>
		public static bool IsValid(this RectangleF r) {
			// Width and height must be strictly positive, and NaN fails both comparisons. The
			// location only has to be finite.
			return MathUtil.IsNumeric(r.X) && MathUtil.IsNumeric(r.Y) && r.Width > 0 && r.Height > 0;
		}

		/// <summary>
		/// Tests whether a Rectangle with a position of [x, y] and a size of
		/// [width, height] defines a valid region (i.e., has x, y, width,
		/// height more than zero).
		/// </summary>
		/// <param name="r">Rectangle to test for validity</param>
		/// <returns></returns>
		public static bool IsValid(this Rectangle r) {
			// Only the size is checked, so a rectangle at any location, including the NaRect
			// marker's, counts as valid if it has positive size. NaRect itself has negative size
			// and fails.
			return r.Width > 0 && r.Height > 0;
		}

		/// <summary>
		/// Tests equality between a SizeF and NaSizeF.
		/// </summary>
		/// <param name="v">Size to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaSize(this SizeF v) {
			return float.IsNaN(v.Width) || float.IsNaN(v.Height);
		}
		/// <summary>
		/// Tests equality between a Size and NaSize.
		/// </summary>
		/// <param name="v">Size to test for NaN-ness</param>
		/// <returns></returns>
		public static bool IsNaSize(this Size v) {
			return v.Width == NaSize.Width || v.Height == NaSize.Height;
		}

		/// <summary>
		/// Tests whether a Size with a position of [x, y] and a size of
		/// [width, height] defines a valid region (i.e., has x, y, width,
		/// height more than zero).
		/// </summary>
		/// <param name="v">Size to test for validity</param>
		/// <returns></returns>
		public static bool IsValid(this SizeF v) {
			return MathUtil.IsNumeric(v.Width) && MathUtil.IsNumeric(v.Height) && v.Width > 0 && v.Height > 0;
		}

		/// <summary>
		/// Tests whether a Size with a position of [x, y] and a size of
		/// [width, height] defines a valid region (i.e., has x, y, width,
		/// height more than zero).
		/// </summary>
		/// <param name="v">Size to test for validity</param>
		/// <returns></returns>
		public static bool IsValid(this Size v) {
			return v.Width > 0 && v.Height > 0;
		}

        public static bool IsNumeric(this PointF p) {
            return !Single.IsInfinity(p.X) && !Single.IsNaN(p.X) && !Single.IsInfinity(p.Y) && !Single.IsNaN(p.Y);
        }
		/// <summary>
		/// Rounds a double to a less extreme number if it is decimal-only (i.e., 0.9999999 is
		/// rounded up to 1), or rounds that number to the floor (i.e., 12.99999 is rounded down
		/// to 12). This method kicks in when the precision of the number exceeds 13 decimal places.
		/// </summary>
		/// <param name="value">Double number to check.</param>
		/// <returns>Number, possibly rounded.</returns>
		public static double RoundToZero(double value) {
            // Values of 1e16 and above are returned as they are, because a double that large has
            // no fractional part to remove.
            double delta = Math.Abs(value);
            if (delta < 1e16) {
                // Truncation moves toward zero, and the fraction is then measured from what was
                // dropped. For example, 12.7 becomes 13, 12.4 becomes 12, -12.7 becomes -13, and
                // 12.5 becomes 12, since exactly .5 does not round away.
                int sign = Math.Sign(value);
                value = Math.Truncate(value);
                delta = delta - Math.Abs(value);
                if (delta > 0.5) {
                    value += sign;
                }
            }
            return value;
        }
		/// <summary>
		/// Rounds c to the nearest integer and returns result as int.
		/// This calls Round(c, Rounding.Default).
		/// </summary>
		/// <param name="c">Double to round</param>
		/// <returns>Rounded value as an int</returns>
		public static int Round(float c) {
			return Round(c, Rounding.Default);
		}
		/// <summary>
		/// Rounds c to the nearest integer using the Rounding method provided and
		/// returns result as int. If c is NaN, return int.MinValue. If c is positive
		/// infinity, return int.MaxValue. If c is negative infinity, return
		/// int.MinValue.
		/// </summary>
		/// <param name="c">Double to round</param>
		/// <param name="method">Method to use when rounding c</param>
		/// <returns>Rounded value as an int</returns>
		public static int Round(float c, Rounding method) {
			// NaN and negative infinity both map to int.MinValue, so NaN input becomes the
			// NaPoint/NaSize marker value after rounding. Positive infinity maps to int.MaxValue.
			if (float.IsNaN(c) || float.IsNegativeInfinity(c)) {
				return int.MinValue;
			}
			if (float.IsPositiveInfinity(c)) {
				return int.MaxValue;
			}
			switch (method) {
				case Rounding.Default:
					// Math.Round defaults to round-half-to-even, so Default and Bankers give the
					// same results: 2.5 becomes 2 and 3.5 becomes 4.
					return (int)Math.Round(c);
				case Rounding.Truncate:
					// These cases first round to 3 decimals so that float noise does not push a
					// near-integer across a boundary. For example, 2.0000001 floors and ceils to 2
					// rather than ceiling to 3.
					return (int)Math.Truncate(Math.Round((double)c, 3));
				case Rounding.Floor:
					return (int)Math.Floor(Math.Round((double)c, 3));
				case Rounding.Ceiling:
					return (int)Math.Ceiling(Math.Round((double)c, 3));
				case Rounding.Bankers:
					// Values outside the int range give an unspecified result when cast. Only the
					// infinities are handled above.
					return (int)Math.Round(c, MidpointRounding.ToEven);
				case Rounding.Common:
					return (int)Math.Round(c, MidpointRounding.AwayFromZero);
				case Rounding.DrawImage:
					// DrawImage rounds to 3 decimals, then rounds half toward zero via
					// RoundToZero. For example, 4.5 becomes 4 while 4.5004 becomes 5.
					return (int)DrawUtil.RoundToZero(Math.Round((double)c, 3));
				default:
					return (int)Math.Round(c);
			}
		}
		/// <summary>
		/// Rounds x and y to the nearest integer and returns result as a Point.
		/// This calls Round(x, y, Rounding.Default).
		/// </summary>
		/// <param name="x">Double x value to round</param>
		/// <param name="y">Double y value to round</param>
		/// <returns>Rounded values as a Point</returns>
		public static Point Round(float x, float y) {
			return new Point(Round(x, Rounding.Default), Round(y, Rounding.Default));
		}
		/// <summary>
		/// Rounds x and y to the nearest integer using the Rounding method
		/// provided and returns result as a Point.
		/// </summary>
		/// <param name="x">Double x value to round</param>
		/// <param name="y">Double y value to round</param>
		/// <param name="method">Method to use when rounding x and y</param>
		/// <returns>Rounded values as a Point</returns>
		public static Point Round(float x, float y, Rounding method) {
			return new Point(Round(x, method), Round(y, method));
		}

        public static Point Round(this PointF p) {
            return new Point(Round(p.X, Rounding.Default), Round(p.Y, Rounding.Default));
        }

        public static Point Round(this PointF p, Rounding method) {
            return new Point(Round(p.X, method), Round(p.Y, method));
        }

		public static PointF Round(this PointF p, float resolution) {
			// dx is the remainder within one resolution step, and it is snapped to the nearest
			// step. For example, X = 7.3 with resolution 2 gives dx = 1.3 and Math.Round(0.65) =
			// 1, so X becomes 6 + 2 = 8. A resolution of 0 makes dx NaN.
			float dx = p.X % resolution;
			float dy = p.Y % resolution;
			return new PointF(
				p.X - dx + (float)Math.Round(dx / resolution) * resolution,
				p.Y - dy + (float)Math.Round(dy / resolution) * resolution);
		}

        public static Size Round(this SizeF sz) {
            return new Size(Round(sz.Width), Round(sz.Height));
        }

        public static Size Round(this SizeF sz, Rounding method) {
            return new Size(Round(sz.Width, method), Round(sz.Height, method));
        }

        /// <summary>
        /// <para>Rounds r.X to the nearest integer and r.Width to a size that will span from that X deviation to r.X + r.Width. r.Y and
        /// r.Height are similarly rounded. With Rounding.DrawImage the effect is that in all rounding directions until the decimal
        /// limit approaches .5, the returned Rectangle will have a width of Math.Floor(r.Width) and a height of Math.Floor(r.Height).
        /// It may end up that the Size is larger, but each component will be clamped at a minimum of those numbers.</para>
        /// <para>If no rounding is applied (Rounding.Zero) then for rectangles approaching the position of Math.Floor(r.X), Math.Floor(r.Y)
        /// and the size Floor(r.Width), Floor(r.Height), the size will be precisely r.Width, r.Height.</para>
        /// </summary>
        /// <param name="r"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static Rectangle Round(RectangleF r, Rounding method) {
            // The edges, not the width, are rounded, so adjacent rectangles that share an edge
            // still share it after rounding. For example, X = 0.4 and Width = 1.2 give a left edge
            // of 0 and a right edge of Round(1.6) = 2, so the width is 2.
            if (r.IsNaRect()) {
                return NaRect;
            }
            int x2 = Round(r.X, method);
            int y2 = Round(r.Y, method);
            return new Rectangle(x2, y2, Round(r.X + r.Width, method) - x2, Round(r.Y + r.Height, method) - y2);
        }

		/// <summary>
		/// Rounds r.X and r.Y down, r.Width and r.Height up, and returns the result.
		/// </summary>
		/// <param name="r">Rectangle to convert</param>
		/// <returns></returns>
		public static Rectangle RoundOut(this RectangleF r) {
			if (r.IsNaRect()) {
				return NaRect;
			}
			// first round r.X and r.Y normally and store the results in two variables so we can calc right and bottom boundaries later
			int x1 = (int)Math.Floor(Math.Round((double)r.X, 3));
			int y1 = (int)Math.Floor(Math.Round((double)r.Y, 3));

			return new Rectangle(x1, y1,
				(int)Math.Ceiling(Math.Round((double)(r.X + r.Width), 3)) - x1,
				(int)Math.Ceiling(Math.Round((double)(r.Y + r.Height), 3)) - y1);
		}

		public static Rectangle RoundIn(this RectangleF r) {
			if (r.IsNaRect()) {
				return NaRect;
			}
			// first round r.X and r.Y normally and store the results in two variables so we can calc right and bottom boundaries later
			int x1 = (int)Math.Ceiling(Math.Round((double)r.X, 3));
			int y1 = (int)Math.Ceiling(Math.Round((double)r.Y, 3));

			return new Rectangle(x1, y1,
				(int)Math.Floor(Math.Round((double)(r.X + r.Width), 3)) - x1,
				(int)Math.Floor(Math.Round((double)(r.Y + r.Height), 3)) - y1);
		}

		/// <summary>
		/// Rounds c down to the nearest integer and returns result as int.
		/// This calls Round(c, Rounding.Floor).
		/// </summary>
		/// <param name="c">Double to round</param>
		/// <returns>Rounded value as an int</returns>
		public static int Floor(float c) {
			return Round(c, Rounding.Floor);
		}
		/// <summary>
		/// Rounds c up to the nearest integer and returns result as int.
		/// This calls Round(c, Rounding.Ceiling).
		/// </summary>
		/// <param name="c">Double to round</param>
		/// <returns>Rounded value as an int</returns>
		public static int Ceiling(float c) {
			return Round(c, Rounding.Ceiling);
		}
		/// <summary>
		/// Rounds x and y down to the nearest integer and returns result as a Point.
		/// This calls Round(x, y, Rounding.Floor).
		/// </summary>
		/// <param name="x">Double x-value to round</param>
		/// <param name="y">Double y-value to round</param>
		/// <returns>Rounded value as a Point</returns>
		public static Point Floor(float x, float y) {
			return Round(x, y, Rounding.Floor);
		}
		/// <summary>
		/// Rounds x and y down to the nearest integer and returns result as a Point.
		/// This calls Round(p, Rounding.Floor).
		/// </summary>
		/// <param name="p">PointF to round</param>
		/// <returns>Rounded value as a Point</returns>
		public static Point Floor(PointF p) {
			return Round(p, Rounding.Floor);
		}

		/// <summary>
		/// Rounds x and y up to the nearest integer and returns result as a Point.
		/// This calls Round(p, Rounding.Ceiling).
		/// </summary>
		/// <param name="p">PointF to round</param>
		/// <returns>Rounded value as a Point</returns>
		public static Point Ceiling(PointF p) {
			return Round(p, Rounding.Ceiling);
		}

		/// <summary>
		/// If c is an integer value, convert it to a float. If c is int.MinValue, the
		/// return value is NegativeInfinity; if c is int.MaxValue, the return value is Positive-Infinity.
		/// </summary>
		/// <param name="c">Integer value to convert</param>
		/// <returns></returns>
		public static float FloatMag(int c) {
			// Sizes use int.MinValue and int.MaxValue as magnitude markers. They map to the
			// infinities so that MaxRectF-like extents survive the conversion.
			if (c == int.MinValue) {
				return float.NegativeInfinity;
			}
			if (c == int.MaxValue) {
				return float.PositiveInfinity;
			}
			return (float)c;
		}
		/// <summary>
		/// If c is an integer value, convert it to a float. If c is int.MinValue, the
		/// return value is NaN.
		/// </summary>
		/// <param name="c">Integer value to convert</param>
		/// <returns></returns>
		public static float Float(int c) {
			// Coordinates map int.MinValue to NaN, the float not-available marker, so NaPoint
			// converts to a NaPointF-like value.
			if (c == int.MinValue) {
				return float.NaN;
			}
			return (float)c;
		}
		/// <summary>
		/// Converts x and y to floats and returns them as a PointF.
		/// </summary>
		/// <param name="x">X-coordinate</param>
		/// <param name="y">Y-coordinate</param>
		/// <returns></returns>
		public static PointF Float(int x, int y) {
			return new PointF(Float(x), Float(y));
		}
		/// <summary>
		/// Converts p.X and p.Y to floats and returns them as a PointF.
		/// </summary>
		/// <param name="p">Point to convert</param>
		/// <returns></returns>
		public static PointF Float(Point p) {
			return new PointF(Float(p.X), Float(p.Y));
		}
		/// <summary>
		/// Converts r.X, r.Y, r.Width, and r.Height to floats and returns them as a RectangleF.
		/// </summary>
		/// <param name="r">Rectangle to convert</param>
		/// <returns></returns>
        public static RectangleF Float(Rectangle r) {
            // The location uses the coordinate conversion and the size uses the magnitude
            // conversion. As a result, NaRect's int.MinValue size becomes negative infinity rather
            // than NaN.
            return new RectangleF(Float(r.X), Float(r.Y), FloatMag(r.Width), FloatMag(r.Height));
        }
        /// <summary>
        /// Returns four corners with (0,0) at the top left
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static PointF[] GetPoints(this Rectangle r) {
            return new PointF[] {
                new PointF(r.Left, r.Top),
                new PointF(r.Right, r.Top),
                new PointF(r.Right, r.Bottom),
                new PointF(r.Left, r.Bottom)
            };
        }

        /// <summary>
        /// Converts sz.Width and sz.Height to floats and returns them as a SizeF.
        /// </summary>
        /// <param name="sz">Size to convert</param>
        /// <returns></returns>
        public static SizeF Float(Size sz) {
            return new SizeF(FloatMag(sz.Width), FloatMag(sz.Height));
        }

		public static Size Scale(this Size sz, double scale) {
			// The cast truncates toward zero, not rounding. For example, width 5 with scale 0.5
			// gives 2.
			return new Size((int)(sz.Width * scale), (int)(sz.Height * scale));
		}

		/// <summary>
		/// Converts p.X and p.Y to floats and returns them as a PointF with uniform offset
		/// (0.5, 0.5) added to each component.
		/// </summary>
		/// <param name="p">Point to convert</param>
		/// <returns></returns>
		public static PointF Center(Point p) {
			return Float(p).Add(0.5f, 0.5f);
		}

		/// <summary>
		/// Returns true if both components of p have decimal-portion 0.5. This is
		/// typically appropriate for Graphics points that must be centered on 1x1
		/// pixels.
		/// </summary>
		/// <param name="p">Point to test for centeredness.</param>
		/// <returns>True if p is centered at a 1x1 pixel.</returns>
		public static bool IsCentered(PointF p) {
			// Each coordinate's part above its floor is rounded to 3 decimals and compared with
			// 0.5, so values such as 3.5 and -2.5 both count as centred.
			return (Math.Round(p.X - Math.Floor(p.X), 3) == 0.5) && (Math.Round(p.Y - Math.Floor(p.Y), 3) == 0.5);
		}

		/// <summary>
		/// Creates a closed circle path of 360 points. If Size or Angle are not normal (like if set to 0),
		/// WIERD THINGS MIGHT HAPPEN
		/// </summary>
		/// <param name="centerPoint">Pt at center</param>
		/// <param name="radialPoint">Pt on the outside of circle</param>
		/// <param name="radius">radius</param>
		/// <returns></returns>
        private static PointF[] CIRCLE_POINTS;
        public static PointF[] CreateUnitCircle(PointF centerPoint, PointF radialPoint, float radius) {
            // The 360 unit-circle points at one-degree steps are built once on first use and
            // shared by all later calls. The lazy setup is not synchronised between threads.
            if (CIRCLE_POINTS == null) {
                CIRCLE_POINTS = new PointF[360];
                for (int i = 0; i < CIRCLE_POINTS.Length; i++) {
                    // 0.017453292 is one degree in radians.
                    CIRCLE_POINTS[i] = new PointF((float)Math.Cos(i * 0.017453292f), (float)Math.Sin(i * 0.017453292f));
                }
            }
            // The path is the centre followed by 361 rim points. The extra point repeats the first
            // rim point, which closes the outline.
            PointF[] path = new PointF[CIRCLE_POINTS.Length + 2];
            path[0] = centerPoint;
            float x = centerPoint.X - radialPoint.X;
            float y = centerPoint.Y - radialPoint.Y;
            float angle = (float)GetAngle(x, y);
            // This adds 3π to the angle of the centre-to-radial vector, then converts to whole
            // degrees. The rim therefore starts at the radial point's direction, and the angle
            // stays non-negative before the modulo.
            angle += 9.42477798461914f;
            int shift = (int)(angle * 180 / Math.PI);
            for (int i = 0; i < (CIRCLE_POINTS.Length + 1); i++) {
                path[i + 1] = CIRCLE_POINTS[(i + shift) % CIRCLE_POINTS.Length];
                path[i + 1].X = path[i + 1].X * radius + centerPoint.X;
                path[i + 1].Y = path[i + 1].Y * radius + centerPoint.Y;
            }
            return path;
        }

		/// <summary>
		/// Returns the smaller of c1 and c2 while *not* treating NaNs as inflated
		/// numbers. If only c1 is NaN, returns c2. If only c2 is NaN, returns c1.
		/// If both c1 and c2 are NaN, returns NaN.
		/// </summary>
		/// <param name="c1">First value to compare</param>
		/// <param name="c2">Second value to compare</param>
		/// <returns></returns>
		public static float MinCoord(float c1, float c2) {
			// A NaN operand is skipped rather than propagated, which Math.Min does not do. This
			// lets a NaN coordinate act as "no value" when building bounds.
			if (float.IsNaN(c1)) {
				return c2;
			}
			if (float.IsNaN(c2)) {
				return c1;
			}
			return Math.Min(c1, c2);
		}

		/// <summary>
		/// Returns the smaller of coords[0] and coords[1] while *not* treating NaNs as inflated
		/// numbers. If only one of coords[0-1] is NaN, the other number is returned. If all numbers
		/// are NaN, returns NaN.
		/// </summary>
		/// <param name="coords">Pair of numbers to compare</param>
		/// <returns></returns>
		public static float MinCoord(params float[] coords) {
			if (coords == null) {
				throw new ArgumentNullException();
			}
			// NaN is used as "nothing yet", so the first non-NaN value becomes the running
			// minimum. An empty array returns NaN.
			float min = float.NaN;
			foreach (float coord in coords) {
				float cur = (float)coord;
				if (float.IsNaN(min)) {
					min = cur;
				} else if (!float.IsNaN(cur)) {
					min = Math.Min(cur, min);
				}
			}
			return min;
		}

		/// <summary>
		/// Returns the larger of c1 and c2 while *not* treating NaNs as inflated
		/// numbers. If only c1 is NaN, returns c2. If only c2 is NaN, returns c1.
		/// If both c1 and c2 are NaN, returns NaN.
		/// </summary>
		/// <param name="c1">First value to compare</param>
		/// <param name="c2">Second value to compare</param>
		/// <returns></returns>
		public static float MaxCoord(float c1, float c2) {
			if (float.IsNaN(c1)) {
				return c2;
			}
			if (float.IsNaN(c2)) {
				return c1;
			}
			return Math.Max(c1, c2);
		}

		/// <summary>
		/// Returns the larger of coords[0] and coords[1] while *not* treating NaNs as inflated
		/// numbers. If only one of coords[0-1] is NaN, the other number is returned. If all numbers
		/// are NaN, returns NaN.
		/// </summary>
		/// <param name="coords">Pair of numbers to compare</param>
		/// <returns></returns>
		public static float MaxCoord(params float[] coords) {
			if (coords == null) {
				throw new ArgumentNullException();
			}
			// NaN is used as "nothing yet", so the first non-NaN value becomes the running
			// maximum. An empty array returns NaN.
			float max = float.NaN;
			foreach (float coord in coords) {
				float cur = (float)coord;
				if (float.IsNaN(max)) {
					max = cur;
				} else if (!float.IsNaN(cur)) {
					max = Math.Max(cur, max);
				}
			}
			return max;
		}

		/// <summary>
		/// Returns a point which minimally contains both points p1 and p2.
		/// </summary>
		/// <param name="p1">PointF to measure; don't care if it's on the same side as p2</param>
		/// <param name="p2">PointF to measure; don't care if it's on the same side as p1</param>
		/// <returns></returns>
		public static PointF LCPoint(PointF p1, PointF p2) {
			return new PointF(MinCoord(p1.X, p2.X), MinCoord(p1.Y, p2.Y));
		}
		/// <summary>
		/// Returns a point which maximally contains both points p1 and p2.
		/// </summary>
		/// <param name="p1">PointF to measure; don't care if it's on the same side as p2</param>
		/// <param name="p2">PointF to measure; don't care if it's on the same side as p1</param>
		/// <returns></returns>
		public static PointF GCPoint(PointF p1, PointF p2) {
			return new PointF(MaxCoord(p1.X, p2.X), MaxCoord(p1.Y, p2.Y));
		}

		/// <summary>
		/// Tests whether sz contains provided coordinates.
		/// </summary>
		/// <param name="sz">Size to check against</param>
		/// <param name="x">X-coordinate</param>
		/// <param name="y">Y-coordinate</param>
		/// <returns><code>true</code> if the specified x-coordinate and y-coordinate are within
		/// the boundary of sz; otherwise <code>false</code>.</returns>
		public static bool Contains(this Size sz, int x, int y) {
			// Rectangle.Contains treats the right and bottom edges as exclusive, so (Width,
			// Height) itself is outside.
			return new Rectangle(0, 0, sz.Width, sz.Height).Contains(x, y);
		}

		/// <summary>
		/// Tests whether sz contains provided Point.
		/// </summary>
		/// <param name="sz">Size to check against</param>
		/// <param name="p">Point to test</param>
		/// <returns><code>true</code> if the specified Point is within the boundary of sz;
		/// otherwise <code>false</code>.</returns>
		public static bool Contains(this Size sz, Point p) {
            return new Rectangle(0, 0, sz.Width, sz.Height).Contains(p);
        }

		/// <summary>
		/// Tests whether sz contains provided Rectangle.
		/// </summary>
		/// <param name="sz">Size to check against</param>
		/// <param name="r">Rectangle to test</param>
		/// <returns><code>true</code> if the specified Rectangle is within the boundary of sz;
		/// otherwise <code>false</code>.</returns>
		public static bool Contains(this Size sz, Rectangle r) {
			return new Rectangle(0, 0, sz.Width, sz.Height).Contains(r);
		}

		/// <summary>
		/// Tests whether p is within a rectangle centered around 0, 0 with width w and height h.
		/// </summary>
		/// <param name="p">Point to test</param>
		/// <param name="w">Width of rectangle</param>
		/// <param name="h">Height of rectangle</param>
		/// <returns></returns>
		public static bool Within(this Point p, int w, int h) {
			// The rectangle starts at (0, 0), not centred on it. The right and bottom edges are
			// exclusive.
			return new Rectangle(0, 0, w, h).Contains(p);
		}
		/// <summary>
		/// Tests whether r is within a rectangle centered around 0, 0 with width w and height h.
		/// </summary>
		/// <param name="r">Point to test</param>
		/// <param name="w">Width of rectangle</param>
		/// <param name="h">Height of rectangle</param>
		/// <returns></returns>
		public static bool Within(this Rectangle r, int w, int h) {
			return new Rectangle(0, 0, w, h).Contains(r);
		}

		/// <summary>
		/// Tests whether r contains provided PointF. This method treats infinite RectFs
		/// specially -- if a RectF contains "inflated" infinite coordinates, it'll always
		/// contain a point in-between.
		/// </summary>
		/// <param name="r">RectangleF to check against</param>
		/// <param name="p">PointF to test</param>
        /// <returns><code>true</code> if the specified p is within the boundary of r;
        /// otherwise <code>false</code>.</returns>
        public static bool Contains(RectangleF r, PointF p) {
            // The checks are ordered. A NaN point is never contained, even by MaxRectF, and the
            // max rectangle contains every real point before the validity check rejects it.
            if (p.IsNaPoint()) {
                return false;
            }
            if (r.IsMaxRectF()) {
                return true;
            }
            if (r.IsNaRect() || !r.IsValid()) {
                return false;
            }
            return r.Contains(p);
        }
		/// <summary>
		/// Tests whether innerBounds is within outerBounds.
		/// </summary>
		/// <param name="innerBounds">Rect to check against</param>
		/// <param name="outerBounds">Rect to test</param>
		/// <returns>True if inner is contained by outer, false if not</returns>
		public static bool Within(RectangleF innerBounds, RectangleF outerBounds) {
			// Both edges are inclusive here, unlike RectangleF.Contains. A rectangle exactly
			// filling outerBounds is within it. Comparisons with NaN are false, so NaN values pass
			// as within.
			return !(innerBounds.X + innerBounds.Width > outerBounds.X + outerBounds.Width ||
				innerBounds.X < outerBounds.X || innerBounds.Y + innerBounds.Height
				> outerBounds.Y + outerBounds.Height || innerBounds.Y < outerBounds.Y);
		}
		/// <summary>
		/// Tests whether innerPoint is within outerBounds.
		/// </summary>
		/// <param name="innerPoint">Point to check against</param>
		/// <param name="outerBounds">Rect to test</param>
		/// <returns><code>true</code> if the specified p is within the boundary of outerBounds;
		/// otherwise <code>false</code>.</returns>
		public static bool Within(PointF innerPoint, RectangleF outerBounds) {
			// The right and bottom edges count as inside, so a point on outerBounds.Right is
			// within.
			return !(innerPoint.X > outerBounds.X + outerBounds.Width ||
				innerPoint.X < outerBounds.X || innerPoint.Y
				> outerBounds.Y + outerBounds.Height || innerPoint.Y < outerBounds.Y);
		}

		/// <summary>
		/// Returns the intersection of r1 and r2.
		/// </summary>
		/// <param name="r1">RectangleF to compare</param>
		/// <param name="r2">Rectangle to compare</param>
		/// <returns>Intersection as a RectangleF</returns>
		public static RectangleF Intersect(RectangleF r1, Rectangle r2) {
			// The copy is needed because RectangleF.Intersect mutates in place, and r1 is a
			// by-value parameter. The Rectangle converts implicitly to RectangleF.
			RectangleF res = new RectangleF(r1.Location, r1.Size);
			res.Intersect(r2);
			return res;
		}

		/// <summary>
		/// Performs a bounding box operation on p1 and p2 while *not* treating NaNs as
		/// inflated numbers. If either point has a NaN component, it is discarded; if
		/// one point is discarded, the bounding box of the other point is returned; if
		/// both points are discarded, an empty Rectangle is returned. The resulting Rectangle's
		/// edges may have some NaN components.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="minDim">Minimum width or height for a non-invalid range</param>
        /// <returns></returns>
        public static Rectangle Frame(Point p1, Point p2, int minDim) {
            if (p1.IsNaPoint()) {
                if (p2.IsNaPoint()) {
                    return NaRect;
                } else {
                    // With only one usable point, the result is a minDim-by-minDim box anchored at
                    // that point. It is not centred on it.
                    return new Rectangle(p2.X, p2.Y, minDim, minDim);
                }
            } else if (p2.IsNaPoint()) {
                return new Rectangle(p1.X, p1.Y, minDim, minDim);
            }
            int x1 = Math.Min(p1.X, p2.X);
            int y1 = Math.Min(p1.Y, p2.Y);
            int x2 = Math.Max(p1.X, p2.X);
            int y2 = Math.Max(p1.Y, p2.Y);
            // Widths are raised to minDim, so two identical points still produce a minDim box.
            return new Rectangle(x1, y1, Math.Max(x2 - x1, minDim), Math.Max(y2 - y1, minDim));
		}

		/// <summary>
		/// Performs a bounding box operation on p1 and p2 while *not* treating NaNs as
		/// inflated numbers. If either point has a NaN component, it is discarded; if
		/// one point is discarded, the bounding box of the other point is returned; if
		/// both points are discarded, an empty RectangleF is returned. The resulting RectangleF's
		/// edges may have some NaN components.
		/// </summary>
		/// <param name="p1">PointF for comparison</param>
		/// <param name="p2">PointF for comparison</param>
		/// <returns>Bounding box of p1 and p2 as a RectangleF</returns>
		public static RectangleF Frame(PointF p1, PointF p2) {
			// A minDim of 0 lets a single usable point produce a zero-size rectangle at that
			// point.
			return Frame(p1, p2, 0);
		}
		
		/// <summary>
        /// Performs a bounding box operation on p1 and p2 while *not* treating NaNs as
        /// inflated numbers. If either point has a NaN component, it is discarded; if
        /// one point is discarded, the bounding box of the other point is returned; if
        /// both points are discarded, an empty RectangleF is returned. The resulting RectangleF's
        /// edges may have some NaN components.
        /// </summary>
        /// <param name="p1">PointF for comparison</param>
        /// <param name="p2">PointF for comparison</param>
        /// <param name="minDim">Minimum width or height for a non-invalid range</param>
        /// <returns>Bounding box of p1 and p2 as a RectangleF</returns>
        public static RectangleF Frame(PointF p1, PointF p2, float minDim) {
            if (p1.IsNaPoint()) {
                if (p2.IsNaPoint()) {
                    return NaRectF;
                } else {
                    return new RectangleF(p2.X, p2.Y, minDim, minDim);
                }
            } else if (p2.IsNaPoint()) {
                return new RectangleF(p1.X, p1.Y, minDim, minDim);
            }
            float x1 = MinCoord(p1.X, p2.X);
            float y1 = MinCoord(p1.Y, p2.Y);
            float x2 = MaxCoord(p1.X, p2.X);
            float y2 = MaxCoord(p1.Y, p2.Y);
            return new RectangleF(x1, y1, Math.Max(x2 - x1, minDim), Math.Max(y2 - y1, minDim));
        }

		/// <summary>
		/// Performs a bounding box operation on r1 while *not* treating NaNs
		/// as inflated numbers. If either point has a NaN component, it is
		/// discarded; if one point is discarded, the bounding box of the other
		/// point is returned; if both points are discarded, an empty RectangleF
		/// is returned. The resulting RectangleF's edges may have some NaN components.
		/// </summary>
		/// <param name="p1">First PointF (will be box's starting corner if symmetric is false)</param>
		/// <param name="p2">Second PointF (will be box's ending corder if symmetric is false)</param>
		/// <param name="symmetric">If true, dimensions of the boxcare identical, and box's LCPoint is p1</param>
		/// <returns>Minimum box of r1 as anchored on p2</returns>
		public static RectangleF Frame(PointF p1, PointF p2, bool symmetric) {
			if (p1.IsNaPoint()) {
				if (p2.IsNaPoint()) {
					return NaRectF;
				} else {
					return new RectangleF(p2.X, p2.Y, 0, 0);
				}
			} else if (p2.IsNaPoint()) {
				return new RectangleF(p1.X, p1.Y, 0, 0);
			}
            // The symmetric box is anchored at the lower coordinate on each axis. Its side is the
            // smaller of the two spans, so it may not reach the farther point.
            float x1 = MinCoord(p1.X, p2.X);
            float y1 = MinCoord(p1.Y, p2.Y);
            float dx = Math.Abs(p1.X - p2.X);
            float dy = Math.Abs(p1.Y - p2.Y);
            if (symmetric) {
                return new RectangleF(x1, y1, Math.Min(dx, dy), Math.Min(dx, dy));
            } else {
                return new RectangleF(x1, y1, dx, dy);
            }
		}

		/// <summary>
		/// Performs a bounding box operation on r and p while *not* treating NaNs
		/// as inflated numbers. If either r or p has a NaN component, it is
		/// discarded; if one point is discarded, the bounding box of the other
		/// point is returned; if both points are discarded, an empty Rectangle
		/// is returned. The resulting Rectangle's edges can't have any NaN components.
		/// </summary>
		/// <param name="r">RectangleF for comparison</param>
		/// <param name="p">PointF for comparison</param>
		/// <returns>Minimum box of r and p as a RectangleF</returns>
		public static RectangleF Frame(RectangleF r, PointF p) {
			return Frame(r, p, 0);
		}
		
		/// <summary>
        /// Performs a bounding box operation on r and p while *not* treating NaNs
        /// as inflated numbers. If either r or p has a NaN component, it is
        /// discarded; if one point is discarded, the bounding box of the other
        /// point is returned; if both points are discarded, an empty Rectangle
        /// is returned. The resulting Rectangle's edges can't have any NaN components.
        /// </summary>
        /// <param name="r">RectangleF for comparison</param>
        /// <param name="p">PointF for comparison</param>
        /// <param name="minDim">Minimum width or height for a non-invalid range</param>
        /// <returns>Minimum box of r and p as a RectangleF</returns>
        public static RectangleF Frame(RectangleF r, PointF p, float minDim) {
            // A NaN rectangle is replaced by a minDim box at p. A NaN point leaves r unchanged,
            // without applying minDim.
            if (r.IsNaRect()) {
                if (p.IsNaPoint()) {
                    return NaRectF;
                } else {
                    return new RectangleF(p.X, p.Y, minDim, minDim);
                }
            } else if (p.IsNaPoint()) {
                return r;
            }
            float x1 = MinCoord(r.Left, p.X);
            float y1 = MinCoord(r.Top, p.Y);
            float x2 = MaxCoord(r.Right, p.X);
            float y2 = MaxCoord(r.Bottom, p.Y);
            return new RectangleF(x1, y1, Math.Max(x2 - x1, minDim), Math.Max(y2 - y1, minDim));
        }

		/// <summary>
		/// Performs a bounding box operation on a sequence of PointFs and returns
		/// a RectangleF that contains all of them.
		/// </summary>
		/// <param name="pts">PointFs to compare</param>
		/// <returns>RectangleF that contains all PointFs</returns>
		public static RectangleF Frame(params PointF[] pts) {
			return Frame(0, pts);
		}

		/// <summary>
		/// Performs a bounding box operation on a sequence of PointFs and returns
		/// a RectangleF that contains all of them.
		/// </summary>
		/// <param name="minDim">Minimum width or height for a non-invalid range</param>
		/// <param name="pts">PointFs to compare</param>
		/// <returns>RectangleF that contains all PointFs</returns>
		public static RectangleF Frame(float minDim, params PointF[] pts) {
			if (pts == null) {
				throw new ArgumentNullException();
			}
			// The extremes start at opposite infinities, so the first usable point sets all four.
			// If every point is NaN, or the array is empty, they stay infinite and NaRectF is
			// returned.
			float x1 = float.PositiveInfinity;
			float y1 = float.PositiveInfinity;
			float x2 = float.NegativeInfinity;
			float y2 = float.NegativeInfinity;
			foreach (PointF p in pts) {
				if (!p.IsNaPoint()) {
					x1 = MinCoord(x1, p.X);
					y1 = MinCoord(y1, p.Y);
					x2 = MaxCoord(x2, p.X);
					y2 = MaxCoord(y2, p.Y);
				}
			}
			if (MathUtil.IsNumeric(x1) && MathUtil.IsNumeric(y1) && MathUtil.IsNumeric(x2) && MathUtil.IsNumeric(y2)) {
				return new RectangleF(x1, y1, Math.Max(x2 - x1, minDim), Math.Max(y2 - y1, minDim));
			}
			return NaRectF;
		}

		/// <summary>
		/// Performs a bounding box operation on oldBounds and newBounds while *not* treating NaNs
		/// as inflated numbers. If either rect has a NaN component, it is discarded; if one rect is
		/// discarded, the bounding box of the other rect is returned; if both rects are
		/// discarded, an empty Rectangle is returned. The resulting Rectangle's edges
		/// can't have any NaN components.
		/// </summary>
		/// <param name="oldBounds">Rectangle to compare</param>
        /// <param name="newBounds">Rectangle to compare</param>
        /// <returns>Bounding box of r1 and r2 as a Rectangle</returns>
        public static Rectangle Frame(Rectangle oldBounds, Rectangle newBounds) {
            return Frame(oldBounds, newBounds, 0);
        }

        /// <summary>
        /// Performs a bounding box operation on r1 and r2 while *not* treating NaNs
        /// as inflated numbers. If either rect has a NaN component, it is discarded; if one rect is
        /// discarded, the bounding box of the other rect is returned; if both rects are
        /// discarded, an empty Rectangle is returned. The resulting Rectangle's edges
        /// can't have any NaN components.
        /// </summary>
        /// <param name="oldBounds">Rectangle to compare</param>
        /// <param name="newBounds">Rectangle to compare</param>
        /// <param name="pad">Amount to inflate the resulting rect</param>
        /// <returns>Bounding box of r1 and r2 as a Rectangle</returns>
        public static Rectangle Frame(Rectangle oldBounds, Rectangle newBounds, int pad) {
            // The result starts as the marker, and is returned unpadded when both inputs are not
            // available.
            Rectangle rect = NaRect;
            if (oldBounds.IsNaRect()) {
                if (!newBounds.IsNaRect()) {
                    rect = newBounds;
                } else {
                    return rect;
                }
            } else if (newBounds.IsNaRect()) {
                rect = oldBounds;
            } else {
                // Rectangle.Union spans both rectangles, including any gap between them.
                rect = Rectangle.Union(oldBounds, newBounds);
            }
            // Only positive padding inflates. Zero or negative pad leaves the union as it is.
            if (pad > 0) {
                rect.Inflate(pad, pad);
            }
            return rect;
        }

		/// <summary>
		/// Performs a bounding box operation on r1 and r2 while *not* treating NaNs
		/// as inflated numbers. If either rect has a NaN component, it is discarded; if one rect is
		/// discarded, the bounding box of the other rect is returned; if both rects are
		/// discarded, an empty RectangleF is returned. The resulting RectangleF's edges
		/// may have some NaN components.
		/// </summary>
		/// <param name="oldBounds">RectangleF to compare</param>
		/// <param name="newBounds">RectangleF to compare</param>
		/// <returns>Bounding box of r1 and r2 as a RectangleF</returns>
		public static RectangleF Frame(RectangleF oldBounds, RectangleF newBounds) {
			RectangleF rect = NaRectF;
			if (oldBounds.IsNaRect()) {
				if (!newBounds.IsNaRect()) {
					rect = newBounds;
				}
			} else if (newBounds.IsNaRect()) {
				rect = oldBounds;
			} else {
				rect = RectangleF.Union(oldBounds, newBounds);
			}
			return rect;
		}

		/// <summary>
        /// Returns points such that each point p lies on the interval [0, width - 1] in the X-direction
        /// and [0, height - 1] in the Y-direction.
        /// </summary>
        /// <param name="srcPoints"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static PointF[] GetPixelBoundedPoints(PointF[] srcPoints, int width, int height) {
            if (srcPoints == null) {
                return new PointF[0];
            }
            // The input is copied, so the caller's array is not changed. Clamping keeps each
            // coordinate within 0 to the last pixel index.
            PointF[] points = new PointF[srcPoints.Length];
            srcPoints.CopyTo(points, 0);
            for (int i = 0; i < points.Length; i++) {
                points[i].X = MathUtil.Clamp(points[i].X, (float)(width - 1));
                points[i].Y = MathUtil.Clamp(points[i].Y, (float)(height - 1));
            }
            return points;
        }

		/// <summary>
		/// Performs a bounding box operation on a Rectangle and PointFs while *not*
		/// treating NaNs as inflated numbers. If either the Rectangle or a PointF
		/// has a NaN component, it is discarded; if a source is discarded, that
		/// source is ignored in the calculation; if all sources are
		/// discarded, an empty Rectangle is returned. The resulting Rectangle's
		/// edges can't have any NaN components.
		/// </summary>
		/// <param name="pts">PointFs for comparison</param>
		/// <param name="bounds">Rectangle for comparison</param>
		/// <returns></returns>
		public static RectangleF Frame(RectangleF bounds, params PointF[] pts) {
			// The points are framed first, and then unioned with bounds. If either side is
			// NaRectF, the other is returned alone.
			return Frame(bounds, Frame(pts));
		}

		/// <summary>
		/// Return the path as a list of points traversing around rectangle.
		/// </summary>
		/// <param name="r">Rectangle to represent as a path</param>
		/// <returns></returns>
		public static Point[] GetPath(Rectangle r) {
			return new Point[] {
				r.Location,
				new Point(r.Right, r.Top),
				new Point( r.Right, r.Bottom),
				new Point( r.Left, r.Bottom)
			};
		}

		/// <summary>
		/// Return the path as a list of points traversing around rectangle.
		/// </summary>
		/// <param name="r">RectangleF to represent as a path</param>
		/// <returns></returns>
		public static PointF[] GetPath(RectangleF r) {
			return new PointF[] {
				r.Location,
				new PointF(r.Right, r.Top),
				new PointF( r.Right, r.Bottom),
				new PointF( r.Left, r.Bottom)
			};
		}

        public static PointD[] GetPathD(RectangleF r) {
            return new PointD[] {
				new PointD(r.Left, r.Top),
				new PointD(r.Right, r.Top),
				new PointD( r.Right, r.Bottom),
				new PointD( r.Left, r.Bottom)
			};
        }

		/// <summary>
		/// Returns a rectangle of specified width and height centered at x and y.
		/// </summary>
		/// <param name="centerPoint">The point that will be at the center of the rectangle.</param>
		/// <param name="width">Width of new rectangle.</param>
		/// <param name="height">Height of new rectangle.</param>
		/// <returns></returns>
		public static RectangleF CreateRectAroundCenter(PointF centerPoint, float width, float height) {
			// The rectangle's location is offset back by half its size from centerPoint.
			return new RectangleF(centerPoint.X - (width / 2), centerPoint.Y - (height / 2), width, height);
		}
		/// <summary>
		/// Creates a 4 point path which represents a 2d rectangle with center as provided coordinates
		/// </summary>
		/// <param name="X">X coordinate value for center of rectangle</param>
		/// <param name="Y">Y coordinate value for center of rectangle</param>
		/// <param name="width">Width of rectangle</param>
		/// <param name="height">Height of rectangle</param>
		/// <returns>Array of 4 2D Points</returns>
		public static PointF[] CreateRectPointsAroundCenter(float X, float Y, float width, float height) {
			RectangleF rect = CreateRectFromCenterPoint(X, Y, width, height);
			return new PointF[]{
								   new PointF(rect.X, rect.Y) // top left
								   , new PointF(rect.X + rect.Width, rect.Y) //top right
								   , new PointF(rect.X + rect.Width, rect.Y + rect.Height) //bottom right
								   , new PointF(rect.X, rect.Y + rect.Height) //bottom left
			};
		}
		/// <summary>
		/// Creates a rectangle from provided size and center position.
		/// </summary>
		/// <param name="X">X value of center point</param>
		/// <param name="Y">Y value of center point</param>
		/// <param name="width">Width of returned rectangle</param>
		/// <param name="height">Height of returned rectangle</param>
		/// <returns>Rectangle centered on point x, y with size width, height</returns>
		public static RectangleF CreateRectFromCenterPoint(float X, float Y, float width, float height) {
			// Subtracting half the size puts the given point at the centre. For example, a centre
			// of (10, 10) and a size of 4 by 6 give a location of (8, 7).
			return new RectangleF(X - (width / 2), Y - (height / 2), width, height);
		}

		/// <summary>
		/// Returns a rectangle of specified width and height centered at p.
		/// </summary>
		/// <param name="centerPoint"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static Rectangle CreateRectAroundCenter(Point centerPoint, int width, int height) {
			// Integer halving truncates, so an odd size puts the centre half a pixel up-left of
			// the true middle. For example, a centre of (10, 10) with width 5 gives X = 8,
			// covering 8..12.
			return new Rectangle(centerPoint.X - (width / 2), centerPoint.Y - (height / 2), width, height);
		}

		/// <summary>
		/// Returns midpoint of sz between 0, 0 (upper left), and sz.Width and sz.Height (lower right) as a Point.
		/// </summary>
		/// <param name="sz">Size to evaluate</param>
		/// <returns></returns>
		public static Point MidPoint(this Size sz) {
			if (sz.IsNaSize()) {
				return NaPoint;
			}
			// The half-size is rounded to 3 decimals and then floored. For example, width 5 gives
			// 2.
			return Floor((float)Math.Round(sz.Width / 2f, 3), (float)Math.Round(sz.Height / 2f, 3));
		}

		/// <summary>
		/// Returns midpoint of sz between 0, 0 (upper left), and sz.Width and sz.Height (lower right) as a PointF.
		/// </summary>
		/// <param name="sz">SizeF to evaluate</param>
		/// <returns></returns>
		public static PointF MidPoint(this SizeF sz) {
			return new PointF(sz.Width / 2f, sz.Height / 2f);
		}

		/// <summary>
		/// Returns midpoint of r between the upper left coordinates of r and r.Right and r.Bottom as a Point.
		/// </summary>
		/// <param name="r">Rectangle to evaluate</param>
		/// <returns></returns>
		public static Point MidPoint(this Rectangle r) {
			if (r.IsNaRect()) {
				return NaPoint;
			}
			// The midpoint rounds down in the integer version.
			return r.Location.Add(r.Size.MidPoint());
		}

		/// <summary>
		/// Returns midpoint of r between the upper left coordinates of r and r.Right and r.Bottom as a PointF.
		/// </summary>
		/// <param name="r">RectangleF to evaluate</param>
		/// <returns></returns>
		public static PointF MidPoint(this RectangleF r) {
			if (r.IsNaRect()) {
				return NaPointF;
			}
			// Halves are kept exactly in the float version, so the result can lie on a half pixel.
			return r.Location.Add(r.Size.MidPoint());
		}

		/// <summary>
		/// Scales p by multiplying X and Y with factor and returning the result as a PointF.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to multiply p by</param>
		/// <returns>Scaled PointF</returns>
		public static PointF Scale(this PointF p, float factor) {
			return new PointF(p.X * factor, p.Y * factor);
		}

		/// <summary>
		/// The array is modified in place. A null path is ignored.
		/// </summary>
		public static void Scale(PointF[] path, float factor) {
			if (path == null) {
				return;
			}
			for (int i = 0; i < path.Length; i++) {
				path[i].X *= factor;
				path[i].Y *= factor;
			}
		}

		/// <summary>
		/// Scales p by multiplying X and Y with factor and returning the result as a PointF with
		/// factor.Width multiplied into p.X and factor.Height multiplied into p.Y.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factors to multiply p by</param>
		/// <returns>Scaled PointF</returns>
		public static PointF Scale(this PointF p, SizeF factor) {
			return new PointF(p.X * factor.Width, p.Y * factor.Height);
		}

		/// <summary>
		/// Scales p by multiplying X and Y with factor and returning the result as a Point.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to multiply p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point Scale(this PointF p, float factor, Rounding method) {
			return Round(p.X * factor, p.Y * factor, method);
		}

		/// <summary>
		/// Scales p by multiplying X and Y with factor and returning the result as a Point, where p.X
		/// is multiplied by factor.Width and p.Y is multiplied by factor.Height.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factors to multiply p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point Scale(this PointF p, SizeF factor, Rounding method) {
			return Round(p.X * factor.Width, p.Y * factor.Height, method);
		}

		/// <summary>
		/// Scales p by multiplying X and Y with factor and returning the result as a Point (or NaPoint if p is NaPoint).
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to multiply p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point Scale(this Point p, float factor, Rounding method) {
			// The NaPoint marker is passed through unscaled, because multiplying int.MinValue
			// would lose the marker.
			if (p.IsNaPoint()) {
				return p;
			}
			return Round(Float(p.X) * factor, Float(p.Y) * factor, method);
		}

		/// <summary>
		/// Scales sz by multiplying Width and Height with factor and returning the result as a Size (or NaSize if sz is NaSize).
		/// </summary>
		/// <param name="sz">Size to scale</param>
		/// <param name="factor">Factor to multiply w and h by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Size</returns>
		public static Size Scale(this Size sz, float factor, Rounding method) {
			if (sz.IsNaSize()) {
				return sz;
			}
			// FloatMag turns the int.MaxValue and int.MinValue magnitudes into infinities. Round
			// maps those back to int.MaxValue and int.MinValue, so the markers survive scaling.
			return new Size(Round(FloatMag(sz.Width) * factor, method), Round(FloatMag(sz.Height) * factor, method));
		}

        public static Size Scale(this SizeF sz, float factor, Rounding method) {
            if (sz.IsNaSize()) {
                return NaSize;
            }
            return new Size(Round(sz.Width * factor, method), Round(sz.Height * factor, method));
        }

		/// <summary>
		/// Scales sz by multiplying Width and Height with factor and returning the result as a SizeF.
		/// </summary>
		/// <param name="sz">SizeF to scale</param>
		/// <param name="factor">Factor to multiply Width and Height by</param>
		/// <returns>Scaled SizeF</returns>
		public static SizeF Scale(this SizeF sz, float factor) {
			return new SizeF(sz.Width * factor, sz.Height * factor);
		}

		/// <summary>
		/// Scales sz.Width by factor.Width and sz.Height by factor.Height and returns the result as a SizeF.
		/// </summary>
		/// <param name="sz">SizeF to scale</param>
		/// <param name="factor">Factors to multiply Width and Height by</param>
		/// <returns>Scaled SizeF</returns>
		public static SizeF Scale(this SizeF sz, SizeF factor) {
			return new SizeF(sz.Width * factor.Width, sz.Height * factor.Height);
		}

		/// <summary>
		/// Scales r by factor and returns the result with scaled X, Y, Width, and Height components. Returns r if r is NaRect.
		/// </summary>
		/// <param name="r">Rectangle to scale</param>
		/// <param name="factor">Factor to multiply r by</param>
		/// <param name="method">Rounding method applied to scaled values</param>
		/// <returns>Scaled Rectangle</returns>
		public static Rectangle Scale(this Rectangle r, float factor, Rounding method) {
			if (r.IsNaRect()) {
				return r;
			}
			// Edges are scaled and then rounded together, so the rounded width follows the rounded
			// right edge rather than the rounded original width.
			return Round(Scale(Float(r), factor), method);
		}

		/// <summary>
		/// Scales r by factor and returns the result with scaled X, Y, Width, and Height components. Returns r if r is NaRect.
		/// </summary>
		/// <param name="r">Rectangle to scale</param>
		/// <param name="factor">Factor to multiply r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF Scale(this Rectangle r, float factor) {
			if (r.IsNaRect()) {
				// NaRect converts implicitly to a RectangleF holding int.MinValue values, not to
				// NaRectF.
				return r;
			}
			return Scale(Float(r), factor);
		}

		/// <summary>
		/// Scales r by factor and returns the result with scaled X, Y, Width, and Height components. Returns r if r is NaRect.
		/// </summary>
		/// <param name="r">RectangleF to scale</param>
		/// <param name="factor">Factor to multiply r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF Scale(this RectangleF r, float factor) {
			return new RectangleF(r.X * factor, r.Y * factor, r.Width * factor, r.Height * factor);
		}

		/// <summary>
		/// Scales r by factor and returns the result with scaled X, Y, Width, and Height components,
		/// where Width is multiplied against factor.Width and Height is multiplied against factor.Height.
		/// </summary>
		/// <param name="r">RectangleF to scale</param>
		/// <param name="factor">Factors to multiply r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF Scale(this RectangleF r, SizeF factor) {
			return new RectangleF(r.X * factor.Width, r.Y * factor.Height, r.Width * factor.Width, r.Height * factor.Height);
		}

		/// <summary>
		/// Scales p by dividing X and Y with factor and returning the result as a PointF.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to divide p by</param>
		/// <returns>Scaled PointF</returns>
		public static PointF ScaleBack(this PointF p, float factor) {
			// A factor of 0 gives infinities, or NaN for a zero coordinate. Nothing here guards
			// against it.
			return new PointF(p.X / factor, p.Y / factor);
		}

		/// <summary>
		/// Scales p by dividing X and Y with factor and returning the result as a PointF, where
		/// p.X is divided by factor.Width and p.Y is divided by factor.Height.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factors to divide p by</param>
		/// <returns>Scaled PointF</returns>
		public static PointF ScaleBack(this PointF p, SizeF factor) {
			return new PointF(p.X / factor.Width, p.Y / factor.Height);
		}

		/// <summary>
		/// Scales p by dividing X and Y with factor and returning the result as a Point.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to divide p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point ScaleBack(this PointF p, float factor, Rounding method) {
			return Round(p.X / factor, p.Y / factor, method);
		}

		/// <summary>
		/// Scales p by dividing X and Y with factor and returning the result as a Point, where
		/// p.X is divided by factor.Width and p.Y is divided by factor.Height.
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to divide p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point ScaleBack(this PointF p, SizeF factor, Rounding method) {
			return Round(p.X / factor.Width, p.Y / factor.Height, method);
		}

		/// <summary>
		/// Scales sz by dividing Width and Height with factor and returning the result as a Size (or NaSize if p is NaPoint).
		/// </summary>
		/// <param name="p">PointF to scale</param>
		/// <param name="factor">Factor to divide p by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Point</returns>
		public static Point ScaleBack(this Point p, float factor, Rounding method) {
			if (p.IsNaPoint()) {
				return p;
			}
			return Round((Float(p.X) / factor), (Float(p.Y) / factor), method);
		}

		/// <summary>
		/// Scales sz by dividing Width and Height with factor and returning the result as a Size (or NaSize if sz is NaSize).
		/// </summary>
		/// <param name="sz">Size to scale</param>
		/// <param name="factor">Factor to divide w and h by</param>
		/// <param name="method">Rounding method used to adjust values</param>
		/// <returns>Scaled Size</returns>
		public static Size ScaleBack(this Size sz, float factor, Rounding method) {
			if (sz.IsNaSize()) {
				return sz;
			}
			return new Size(Round(FloatMag(sz.Width) / factor, method), Round(FloatMag(sz.Height) / factor, method));
		}

        public static Size ScaleBack(this SizeF sz, float factor, Rounding method) {
            if (sz.IsNaSize()) {
                return NaSize;
            }
            return new Size(Round(sz.Width / factor, method), Round(sz.Height / factor, method));
        }

		/// <summary>
		/// Scales sz by dividing Width and Height with factor and returning the result as a SizeF.
		/// </summary>
		/// <param name="sz">SizeF to scale</param>
		/// <param name="factor">Factor to divide Width and Height by</param>
		/// <returns>Scaled SizeF</returns>
		public static SizeF ScaleBack(this SizeF sz, float factor) {
			return new SizeF(sz.Width / factor, sz.Height / factor);
		}

		/// <summary>
		/// Scales sz.Width by dividing by factor.Width and sz.Height by dividing by factor.Height and returns the result as a SizeF.
		/// </summary>
		/// <param name="sz">SizeF to scale</param>
		/// <param name="factor">Factors to divide Width and Height by</param>
		/// <returns>Scaled SizeF</returns>
		public static SizeF ScaleBack(this SizeF sz, SizeF factor) {
			return new SizeF(sz.Width / factor.Width, sz.Height / factor.Height);
		}

		/// <summary>
		/// Scales r by dividing factor and returns the result with scaled X, Y, Width, and Height components. returns r if r is NaRect.
		/// </summary>
		/// <param name="r">Rectangle to scale</param>
		/// <param name="factor">Factor to divide r by</param>
		/// <param name="method">Rounding method applied to scaled values</param>
		/// <returns>Scaled Rectangle</returns>
		public static Rectangle ScaleBack(this Rectangle r, float factor, Rounding method) {
			if (r.IsNaRect()) {
				return r;
			}
			// This is the inverse of Scale, with the same edge-based rounding.
			return Round(ScaleBack(Float(r), factor), method);
		}

		/// <summary>
		/// Scales r by dividing factor and returns the result with scaled X, Y, Width, and Height components. returns r if r is NaRect.
		/// </summary>
		/// <param name="r">Rectangle to scale</param>
		/// <param name="factor">Factor to divide r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF ScaleBack(this Rectangle r, float factor) {
			if (r.IsNaRect()) {
				return r;
			}
			return ScaleBack(Float(r), factor);
		}

		/// <summary>
		/// Scales r by dividing factor and returns the result with scaled X, Y, Width, and Height components. returns r if r is NaRect.
		/// </summary>
		/// <param name="r">RectangleF to scale</param>
		/// <param name="factor">Factor to divide r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF ScaleBack(this RectangleF r, float factor) {
			return new RectangleF(r.X / factor, r.Y / factor, r.Width / factor, r.Height / factor);
		}

		/// <summary>
		/// Scales r by dividing factor and returns the result with scaled X, Y, Width, and Height components,
		/// where Width is divided by factor.Width and Height is divided by factor.Height.
		/// </summary>
		/// <param name="r">RectangleF to scale</param>
		/// <param name="factor">Factors to divide r by</param>
		/// <returns>Scaled RectangleF</returns>
		public static RectangleF ScaleBack(this RectangleF r, SizeF factor) {
			return new RectangleF(r.X / factor.Width, r.Y / factor.Height, r.Width / factor.Width, r.Height / factor.Height);
		}

		/// <summary>
		/// Adds x to p.X and y to p.Y and returns the result.
		/// </summary>
		/// <param name="p">Point to adjust</param>
		/// <param name="x">Horizontal amount to add</param>
		/// <param name="y">Vertical amount to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static Point Add(this Point p, int x, int y) {
            // Adding to the NaPoint marker leaves it unchanged, so a not-available point stays
            // marked.
            if (p.IsNaPoint()) {
                return p;
            }
            return new Point(p.X + x, p.Y + y);
        }
		/// <summary>
		/// Adds sz.Width to p.X and s.Height to p.Y and returns the result.
		/// </summary>
		/// <param name="p">Point to adjust</param>
		/// <param name="sz">Amounts to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static Point Add(this Point p, Size sz) {
            if (p.IsNaPoint() || sz.IsNaSize()) {
                return NaPoint;
            }
            return new Point(p.X + sz.Width, p.Y + sz.Height);
        }
		/// <summary>
		/// Adds each component of p2 to p and returns the result.
		/// </summary>
		/// <param name="p">Point to adjust</param>
		/// <param name="p2">Amounts to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static Point Add(this Point p, Point p2) {
            if (p.IsNaPoint() || p2.IsNaPoint()) {
                return NaPoint;
            }
            return new Point(p.X + p2.X, p.Y + p2.Y);
        }
		/// <summary>
		/// Adds x to p.X and y to p.Y and returns the result.
		/// </summary>
		/// <param name="p">PointF to adjust</param>
		/// <param name="x">Horizontal amount to add</param>
		/// <param name="y">Vertical amount to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static PointF Add(this PointF p, int x, int y) {
			// This returns the not-available marker only when both offsets are int.MinValue. The
			// Point marker converts implicitly to a PointF holding int.MinValue values.
			if (x == NaPoint.X && y == NaPoint.Y) {
				return NaPoint;
			}
			return new PointF(p.X + x, p.Y + y);
		}
		/// <summary>
		/// Adds each component of p2 to p and returns the result.
		/// </summary>
		/// <param name="p">PointF to adjust</param>
		/// <param name="p2">Amounts to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static PointF Add(this PointF p, PointF p2) {
			// This passes through the float overload, because p2's components are floats.
			return p.Add(p2.X, p2.Y);
		}
		/// <summary>
		/// Adds sz.Width to p.X and s.Height to p.Y and returns the result as a PointF.
		/// </summary>
		/// <param name="p">PointF to adjust</param>
		/// <param name="sz">Amounts to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static PointF Add(this PointF p, Size sz) {
            if (p.IsNaPoint() || sz.IsNaSize()) {
                return NaPointF;
            }
            return new PointF(p.X + sz.Width, p.Y + sz.Height);
        }
		/// <summary>
		/// Adds x to p.X and y to p.Y and returns the result.
		/// </summary>
		/// <param name="p">PointF to adjust</param>
		/// <param name="x">Horizontal amount to add</param>
		/// <param name="y">Vertical amount to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static PointF Add(this PointF p, float x, float y) {
			return new PointF(p.X + x, p.Y + y);
		}
		/// <summary>
		/// Adds sz.Width to p.X and s.Height to p.Y and returns the result as a PointF.
		/// </summary>
		/// <param name="p">PointF to adjust</param>
		/// <param name="sz">Amounts to add</param>
		/// <returns>Value of p after adjustment</returns>
		public static PointF Add(this PointF p, SizeF sz) {
            return new PointF(p.X + sz.Width, p.Y + sz.Height);
        }
		/// <summary>
		/// Adds x to r.X and y to r.Y and returns the result.
		/// </summary>
		/// <param name="r">Rectangle to adjust</param>
		/// <param name="x">Horizontal location amount to add</param>
		/// <param name="y">Vertical location amount to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static Rectangle Add(this Rectangle r, int x, int y) {
			// && binds tighter than ||, so this is true for NaRect, or when both offsets are the
			// marker value.
			if (r.IsNaRect() || x == NaPoint.X && y == NaPoint.Y) {
				return NaRect;
			}
			return new Rectangle(r.X + x, r.Y + y, r.Width, r.Height);
		}
		/// <summary>
		/// Adds width to r.X and height to r.Y and returns the result.
		/// </summary>
		/// <param name="r">Rectangle to adjust</param>
		/// <param name="sz">Horizontal and vertical amounts to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static Rectangle Add(this Rectangle r, Size sz) {
			if (r.IsNaRect() || sz.IsNaSize()) {
				return NaRect;
			}
			return new Rectangle(r.X + sz.Width, r.Y + sz.Height, r.Width, r.Height);
		}

		/// <summary>
		/// Adds x to r.X and y to r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="x">Horizontal location amount to add</param>
		/// <param name="y">Vertical location amount to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Add(this RectangleF r, int x, int y) {
			if (r.IsNaRect() || x == NaPoint.X && y == NaPoint.Y) {
				return NaRectF;
			}
			return new RectangleF(r.X + x, r.Y + y, r.Width, r.Height);
		}
		/// <summary>
		/// Adds width to r.X and height to r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="sz">Horizontal and vertical amounts to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Add(this RectangleF r, Size sz) {
			if (r.IsNaRect() || sz.IsNaSize()) {
				return NaRectF;
			}
			return new RectangleF(r.X + sz.Width, r.Y + sz.Height, r.Width, r.Height);
		}
		/// <summary>
		/// Adds x to r.X and y to r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="x">Horizontal location amount to add</param>
		/// <param name="y">Vertical location amount to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Add(this RectangleF r, float x, float y) {
			return new RectangleF(r.X + x, r.Y + y, r.Width, r.Height);
		}
		/// <summary>
		/// Adds width to r.X and height to r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="sz">Horizontal and vertical amounts to add</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Add(RectangleF r, SizeF sz) {
			return new RectangleF(r.X + sz.Width, r.Y + sz.Height, r.Width, r.Height);
		}
		/// <summary>
		/// Adds Width and Height components of sz1 and sz2 and returns the result.
		/// </summary>
		/// <param name="sz1">Size to adjust</param>
		/// <param name="sz2">Width and height to apply to sz1</param>
		/// <returns>Amount sz is adjusted</returns>
		public static Size Add(this Size sz1, Size sz2) {
			if (sz1.IsNaSize() || sz2.IsNaSize()) {
				return NaSize;
			}
			return new Size(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
		}
		/// <summary>
		/// Adds Width and Height components of sz1 and sz2 and returns the result.
		/// </summary>
		/// <param name="sz1">SizeF to adjust</param>
		/// <param name="sz2">Width and height to apply to sz1</param>
		/// <returns>Amount sz is adjusted</returns>
		public static SizeF Add(this SizeF sz1, SizeF sz2) {
			return new SizeF(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
		}
		/// <summary>
		/// Adds width and height to sz1 and returns the result.
		/// </summary>
		/// <param name="sz1">Size to adjust</param>
		/// <param name="width">Amount of width to add</param>
		/// <param name="height">Amount of height to add</param>
		/// <returns>Amount sz is adjusted</returns>
		public static Size Add(this Size sz1, int width, int height) {
			if (sz1.IsNaSize()) {
				return NaSize;
			}
			return new Size(sz1.Width + width, sz1.Height + height);
		}
		/// <summary>
		/// Adds width and height to sz1 and returns the result.
		/// </summary>
		/// <param name="sz1">SizeF to adjust</param>
		/// <param name="width">Amount of width to add</param>
		/// <param name="height">Amount of height to add</param>
		/// <returns>Amount sz is adjusted</returns>
		public static SizeF Add(this SizeF sz1, float width, float height) {
			return new SizeF(sz1.Width + width, sz1.Height + height);
		}

		/// <summary>
		/// Subtracts Width and Height components of p2 from p and returns the result.
		/// </summary>
		/// <param name="point">Point to adjust</param>
		/// <param name="p2">Horizontal and vertical amounts to subtract</param>
		/// <returns>Amount r is adjusted</returns>
		public static Point Subtract(this Point point, Point p2) {
			// Subtraction does not check the NaPoint marker. Subtracting from or with NaPoint can
			// overflow and wrap.
			return new Point(point.X - p2.X, point.Y - p2.Y);
		}
		/// <summary>
		/// Subtracts width and height from p and returns the result.
		/// </summary>
		/// <param name="point">Point to adjust</param>
		/// <param name="width">Horizontal amount to subtract</param>
		/// <param name="height">Vertical amount to subtract</param>
		/// <returns>Amount r is adjusted</returns>
		public static Point Subtract(this Point point, int width, int height) {
			return new Point(point.X - width, point.Y - height);
		}

		/// <summary>
		/// Returns the result of subtracting width and height from point.
		/// </summary>
		/// <param name="point">PointF to subtract from</param>
		/// <param name="width">Amount to subtract</param>
		/// <param name="height">Amount to subtract</param>
		/// <returns>Difference</returns>
		public static PointF Subtract(this PointF point, float width, float height) {
			return new PointF(point.X - width, point.Y - height);
		}

		/// <summary>
		/// Returns the result of subtracting width and height from sz1.
		/// </summary>
		/// <param name="sz1">SizeF to subtract from</param>
		/// <param name="width">Amount to subtract</param>
		/// <param name="height">Amount to subtract</param>
		/// <returns>Difference</returns>
		public static SizeF Subtract(this SizeF sz1, float width, float height) {
			return new SizeF(sz1.Width - width, sz1.Height - height);
		}
		/// <summary>
		/// Returns the result of subtracting sz2.Width and sz2.Height from sz1.
		/// </summary>
		/// <param name="sz1">SizeF to subtract from</param>
		/// <param name="sz2">Amounts to subtract</param>
		/// <returns>Difference</returns>
		public static SizeF Subtract(this SizeF sz1, SizeF sz2) {
			return new SizeF(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
		}
		/// <summary>
		/// Returns the result of subtracting width and height from sz1.
		/// </summary>
		/// <param name="sz1">Size to subtract from</param>
		/// <param name="width">Amount to subtract</param>
		/// <param name="height">Amount to subtract</param>
		/// <returns>Difference</returns>
		public static Size Subtract(this Size sz1, int width, int height) {
			return new Size(sz1.Width - width, sz1.Height - height);
		}
		/// <summary>
		/// Returns the result of subtracting sz2.Width and sz2.Height from sz1.
		/// </summary>
		/// <param name="sz1">Size to subtract from</param>
		/// <param name="sz2">Amounts to subtract</param>
		/// <returns>Difference</returns>
		public static Size Subtract(this Size sz1, Size sz2) {
			return new Size(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
		}

		/// <summary>
		/// Subtracts X and Y components of p from r.X and r.Y and returns the result.
		/// </summary>
		/// <param name="r">Rectangle to adjust</param>
		/// <param name="p">Horizontal and vertical components to subtract</param>
		/// <returns>Amount r is adjusted</returns>
		public static Rectangle Subtract(this Rectangle r, Point p) {
			return new Rectangle(r.X - p.X, r.Y - p.Y, r.Width, r.Height);
		}
		/// <summary>
		/// Subtracts sz from r.X and r.Y and returns the result.
		/// </summary>
		/// <param name="r">Rectangle to adjust</param>
		/// <param name="sz">Horizontal and vertical amounts to subtract</param>
		/// <returns>Amount p is adjusted</returns>
		public static Rectangle Subtract(this Rectangle r, Size sz) {
			return new Rectangle(r.X - sz.Width, r.Y - sz.Height, r.Width, r.Height);
		}

		/// <summary>
		/// Subtracts X and Y components of p from r.X and r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="p">Horizontal and vertical components to subtract</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Subtract(this RectangleF r, PointF p) {
			return new RectangleF(r.X - p.X, r.Y - p.Y, r.Width, r.Height);
		}
		/// <summary>
		/// Subtracts Width and Height components of sz from r.X and r.Y and returns the result.
		/// </summary>
		/// <param name="r">RectangleF to adjust</param>
		/// <param name="sz">Horizontal and vertical amounts to subtract</param>
		/// <returns>Amount r is adjusted</returns>
		public static RectangleF Subtract(this RectangleF r, SizeF sz) {
			return new RectangleF(r.X - sz.Width, r.Y - sz.Height, r.Width, r.Height);
		}

		/// <summary>
		/// Returns the coordinates of the corner of r opposite of r.Location (ie r.X + r.Width, r.Y + r.Height) as a Point.
		/// </summary>
		/// <param name="r">Rectangle to evaluate</param>
		/// <returns></returns>
		public static Point EndPoint(this Rectangle r) {
			return new Point(r.Right, r.Bottom);
		}

		/// <summary>
		/// Returns a copy of r with the right-most coordinate set to val (r.X + r.Width = val).
		/// </summary>
		/// <param name="r"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static Rectangle WithRight(this Rectangle r, int val) {
			if (r.IsNaRect()) {
				return NaRect;
			}
			// FromLTRB keeps the left edge fixed and recomputes the width. A val left of r.Left
			// gives a negative width.
			return Rectangle.FromLTRB(r.Left, r.Top, val, r.Bottom);
		}

		/// <summary>
		/// Returns a copy of r with the bottom-most coordinate set to val (r.Y + r.Height = val).
		/// </summary>
		/// <param name="r"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static Rectangle WithBottom(this Rectangle r, int val) {
			if (r.IsNaRect()) {
				return NaRect;
			}
			return Rectangle.FromLTRB(r.Left, r.Top, r.Right, val);
		}

		/// <summary>
		/// Returns the horizontal pixel range covered by r.
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public static Range GetX(this Rectangle r) {
			if (r.IsNaRect()) {
				return Range.Invalid;
			}
			// Empty rectangles produce an empty range, because the inclusive form Left..Right-1
			// would be reversed.
			if (r.Width < 1) {
				return Range.Empty;
			}
			// The pixel range is inclusive. For example, X = 3 and Width = 4 give 3..6.
			return new Range(r.Left, r.Right - 1);
		}

		/// <summary>
		/// Returns the vertical pixel range covered by r.
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public static Range GetY(this Rectangle r) {
			if (r.IsNaRect()) {
				return Range.Invalid;
			}
			if (r.Height < 1) {
				return Range.Empty;
			}
			return new Range(r.Top, r.Bottom - 1);
		}

		public static Range<double> GetX(this RectangleF r) {
			// Float ranges use the exclusive right edge directly, unlike the inclusive integer
			// pixel ranges above.
			return new Range<double>(r.Left, r.Right);
		}

		public static Range<double> GetY(this RectangleF r) {
			return new Range<double>(r.Top, r.Bottom);
		}

		/// <summary>
		/// Returns a copy of r with r.X = xr.Min and r.Width = xr.Max - xr.Min.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="xr"></param>
		/// <returns></returns>
		public static Rectangle WithX(this Rectangle r, Range xr) {
			if (r.IsNaRect() || xr.IsNotBounded) {
				return NaRect;
			}
			// Max + 1 turns the inclusive pixel range back into an exclusive right edge, so
			// WithX(GetX()) returns the same rectangle.
			return Rectangle.FromLTRB(xr.Min, r.Top, xr.Max + 1, r.Bottom);
		}

		/// <summary>
		/// Returns a copy of r with r.Y = yr.Min and r.Height = yr.Max - yr.Min.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="yr"></param>
		/// <returns></returns>
		public static Rectangle WithY(this Rectangle r, Range yr) {
			if (r.IsNaRect() || yr.IsNotBounded) {
				return NaRect;
			}
			return Rectangle.FromLTRB(r.Left, yr.Min, r.Right, yr.Max + 1);
		}

		/// <summary>
		/// Returns a copy of r with r.X, r.Y, r.Width, and r.Height inflated by val.
		/// Apply a negative val to deflate.
		/// </summary>
		/// <param name="r">Rectangle to inflate</param>
		/// <param name="val">Amount to inflate in four directions</param>
		/// <returns>Deflated or inflated Rectangle</returns>
		public static Rectangle GetInflated(this Rectangle r, int val) {
			return GetInflated(r, val, val, val, val);
		}

        public static Rectangle GetUnion(this Rectangle r, Rectangle other) {
            // This builds the union through edges. Unlike Frame, it does no marker checks, so
            // NaRect values take part as ordinary numbers.
            int left = Math.Min(r.Left, other.Left);
            int top = Math.Min(r.Top, other.Top);
            int right = Math.Max(r.Right, other.Right);
            int bottom = Math.Max(r.Bottom, other.Bottom);
            return new Rectangle(left, top, right - left, bottom - top);
        }

		/// <summary>
		/// Returns a copy of r with r.X, r.Y, r.Width, and r.Height inflated by amt.
		/// Apply a negative amt to deflate.
		/// </summary>
		/// <param name="r">Rectangle to inflate</param>
		/// <param name="leftAmt">Amount to inflate left side only (x will also be decreased by this amount)</param>
		/// <param name="topAmt">Amount to inflate top side only (y will also be decreased by this amount)</param>
		/// <param name="rightAmt">Amount to inflate right side only (width will also be increased by this amount)</param>
		/// <param name="bottomAmt">Amount to inflate bottom side only (height will also be increased by this amount)</param>
		/// <returns>Deflated or inflated Rectangle</returns>
		public static Rectangle GetInflated(this Rectangle r, int leftAmt, int topAmt, int rightAmt, int bottomAmt) {
			if (r.IsNaRect()) {
				return NaRect;
			}
			// Each side moves independently, and a negative amount moves that side inward.
			return Rectangle.FromLTRB(r.Left - leftAmt, r.Top - topAmt, r.Right + rightAmt, r.Bottom + bottomAmt);
		}

		/// <summary>
		/// Constructs a new SizeF that contains the absolute value of each component of sz.
		/// </summary>
		/// <param name="sz">SizeF to take absolute value of</param>
		/// <returns></returns>
		public static SizeF Abs(this SizeF sz) {
			return new SizeF(Math.Abs(sz.Width), Math.Abs(sz.Height));
		}

		/// <summary>
		/// Returns a vector from p1 to p2, calculated as (p2.X - p1.X, p2.Y - p1.Y).
		/// </summary>
		/// <param name="p1">First vector point</param>
		/// <param name="p2">Second vector point</param>
		/// <returns></returns>
		public static SizeF GetVector(PointF p1, PointF p2) {
			if (p1.IsNaPoint() || p2.IsNaPoint()) {
				return NaSizeF;
			}
			return new SizeF(p2.X - p1.X, p2.Y - p1.Y);
		}

		/// <summary>
		/// Returns a vector from p1 to p2, calculated as (p2.X - p1.X, p2.Y - p1.Y).
		/// </summary>
		/// <param name="p1">First vector point</param>
		/// <param name="p2">Second vector point</param>
		/// <returns></returns>
		public static Size GetVector(Point p1, Point p2) {
			if (p1.IsNaPoint() || p2.IsNaPoint()) {
				return NaSize;
			}
			return new Size(p2.X - p1.X, p2.Y - p1.Y);
		}

		/// <summary>
		/// Returns magnitude of v, calculated as Sqrt(v.Width ^ 2 + v.Height ^ 2).
		/// </summary>
		/// <param name="v">Vector to evaluate</param>
		/// <returns>Magnitude of v</returns>
		public static double GetMag(SizeF v) {
			if (v.IsNaSize()) {
				return double.NaN;
			}
			return Math.Sqrt(v.Width * v.Width + v.Height * v.Height);
		}
		/// <summary>
		/// Returns magnitude of v, calculated as Sqrt(v.Width ^ 2 + v.Height ^ 2).
		/// </summary>
		/// <param name="v">Vector to evaluate</param>
		/// <returns>Magnitude of v</returns>
		public static double GetMag(Size v) {
			if (v.IsNaSize()) {
				return double.NaN;
			}
			// Width * Width is computed in int, so components above about 46340 overflow before
			// Math.Sqrt.
			return Math.Sqrt(v.Width * v.Width + v.Height * v.Height);
		}
		/// <summary>
		/// Returns distance between p1 and p2, calculated thus: dist = vec.GetMag() where
		/// vec = DrawUtil.GetVector(p1, p2). If either p1 or p2 is NaPoint, the result is NaN.
		/// </summary>
		/// <param name="p1">PointF to evaluate</param>
		/// <param name="p2">PointF to evaluate</param>
		/// <returns>Magnitude of v</returns>
		public static double GetDist(PointF p1, PointF p2) {
			return GetMag(GetVector(p1, p2));
		}
		/// <summary>
		/// Returns distance between p1 and p2, calculated thus: dist = vec.GetMag() where
		/// vec = DrawUtil.GetVector(p1, p2). If either p1 or p2 is NaPoint, the result is NaN.
		/// </summary>
		/// <param name="p1">Point to evaluate</param>
		/// <param name="p2">Point to evaluate</param>
		/// <returns>Magnitude of v</returns>
		public static double GetDist(Point p1, Point p2) {
			return GetMag(GetVector(p1, p2));
		}

		public static double GetAngle(PointF p1, PointF p2) {
			// This measures the direction from p2 toward p1 with Atan2, giving (-π, π]. The
			// GetAngle(x, y) overload gives [0, 2π) instead.
			return Math.Atan2(p1.Y - p2.Y, p1.X - p2.X);
		}

		public static double GetAngle(SizeF v) {
			return GetAngle(v.Width, v.Height);
		}

		public static double GetAngle(Size v) {
			if (v.IsNaSize()) {
				return double.NaN;
			}
			return GetAngle(v.Width, v.Height);
		}

		/// <summary>
		/// The result is in [0, 2π), with 0 along +X. For example, (-1, -1) gives π + π/4 and (1,
		/// -1) gives 2π - π/4.
		/// </summary>
		public static double GetAngle(double x, double y) {
			if (double.IsNaN(x) || double.IsNaN(y)) {
				return double.NaN;
			}
			// Axis-aligned vectors skip the Atan quadrant logic. (0, 0) falls through to π/2.
			if (Math.Abs(x) > 0.0) {
				if (Math.Abs(y) > 0.0) {
					if (x < 0.0 && y > 0.0) {
						return Math.PI + Math.Atan(y / x);
					}
					if (x > 0.0 && y > 0.0) {
						return Math.Atan(y / x);
					}
					if (x < 0.0 && y < 0.0) {
						return Math.PI + Math.Atan(y / x);
					}
					if (x > 0.0 && y < 0.0) {
						return (2 * Math.PI) + Math.Atan(y / x);
					}
				}
				return (x < 0.0) ? Math.PI : 0.0;
			}
			return (y < 0.0) ? (3.0 * Math.PI / 2.0) : (Math.PI / 2.0);
		}

        public static int RadCmp(double a, double b) {
            // A difference beyond π is treated as a wrap across 0. For example, a = 0.1 and b =
            // 6.2 give d = -6.1, so 0.1 sorts after 6.2 as the smaller turn onward. This ordering
            // is not transitive over a full circle.
            double d = a - b;
            if (d > Math.PI) {
                return -1;
            }
            if (d < -Math.PI) {
                return 1;
            }
            if (a == b) {
                return 0;
            }
            return a > b ? 1 : -1;
        }

		/// <summary>
		/// Returns a GraphicsPath which describes a filled rounded rectangle.
		/// </summary>
		/// <param name="x">X-coordinate of rect location</param>
		/// <param name="y">Y-coordinate of rect location</param>
		/// <param name="w">Width of rect</param>
		/// <param name="h">Height of rect</param>
		/// <param name="r">Rounding radius in same coordinates as size/location</param>
		/// <returns></returns>
		public static GraphicsPath GetRoundRect(float x, float y, float w, float h, float r) {
			// A radius of half the shorter side or more would make the corner arcs overlap, so a
			// capsule with fully round ends is drawn instead.
			if (r >= Math.Min(w, h) / 2) {
				return GetCapsule(x, y, w, h);
			}
            GraphicsPath gp = new GraphicsPath();
			// A zero or negative radius means square corners. A plain rectangle avoids zero-size
			// arcs, which GDI+ rejects.
			if (r <= 0) {
				gp.AddRectangle(new RectangleF(x, y, w, h));
				gp.CloseFigure();
				return gp;
			}
			float d = r * 2;
			RectangleF corner = new RectangleF(x, y, d, d);
			// The arcs are added clockwise from the top-left, starting at 180°. GraphicsPath joins
			// consecutive arcs with straight edges.
			gp.AddArc(corner, 180, 90);
			corner.X = x + w - d;
			gp.AddArc(corner, 270, 90);
			corner.Y = y + h - d;
			gp.AddArc(corner, 0, 90);
			corner.X = x;
			gp.AddArc(corner, 90, 90);
			gp.CloseFigure();
			return gp;
		}

		public static GraphicsPath GetCapsule(float x, float y, float w, float h) {
            GraphicsPath gp = new GraphicsPath();
			try {
				// The semicircle diameter is the shorter side. The straight sides come from the
				// lines GraphicsPath draws between the two arcs.
				if (w > h) {
					RectangleF corner = new RectangleF(x, y, h, h);
					gp.AddArc(corner, 90, 180);
					corner.X = x + w - h;
					gp.AddArc(corner, 270, 180);
				} else if (w < h) {
					RectangleF corner = new RectangleF(x, y, w, w);
					gp.AddArc(corner, 180, 180);
					corner.Y = y + h - w;
					gp.AddArc(corner, 0, 180);
				} else {
					gp.AddEllipse(x, y, w, h);
				}
			} catch (Exception) {
				// If an arc cannot be added, for example because of zero or negative sizes, the
				// method falls back to an ellipse over the same box. finally closes the figure
				// either way.
				gp.AddEllipse(x, y, w, h);
			} finally {
				gp.CloseFigure();
			}
			return gp;
		}

		/// <summary>
		/// Returns a GraphicsPath which describes a filled rounded rectangle.
		/// </summary>
		/// <param name="rect">Rectangle to make round</param>
		/// <param name="r">Rounding radius in same coordinates as size/location</param>
		/// <returns></returns>
		public static GraphicsPath GetRoundRect(RectangleF rect, float r) {
			return GetRoundRect(rect.X, rect.Y, rect.Width, rect.Height, r);
		}

		/// <summary>
		/// Draws a rounded rectangle.
		/// </summary>
		/// <param name="g">Graphics object to draw into</param>
		/// <param name="x">X-coordinate of rect location</param>
		/// <param name="y">Y-coordinate of rect location</param>
		/// <param name="w">Width of rect</param>
		/// <param name="h">Height of rect</param>
		/// <param name="r">Rounding radius in same coordinates as size/location</param>
		/// <param name="pen">Pen to use for outline</param>
		/// <param name="fill">Brush to use for fill</param>
		public static void DrawRoundRect(Graphics g, float x, float y, float w, float h, float r, Pen pen, Brush fill) {
			if (g == null) {
				throw new ArgumentNullException("g");
			}
			// The path is disposed after drawing. The fill is drawn before the outline so the pen
			// is not covered.
			using (GraphicsPath gp = GetRoundRect(x, y, w, h, r)) {
				if (fill != null) {
					g.FillPath(fill, gp);
				}
				if (pen != null) {
					g.DrawPath(pen, gp);
				}
			}
		}

		/// <summary>
		/// Draws a rounded rectangle.
		/// </summary>
		/// <param name="g">Graphics object to draw into</param>
		/// <param name="rect">Rectangle to round</param>
		/// <param name="r">Rounding radius in same coordinates as size/location</param>
		/// <param name="pen">Pen to use for outline</param>
		/// <param name="fill">Brush to use for fill</param>
		public static void DrawRoundRect(Graphics g, RectangleF rect, float r, Pen pen, Brush fill) {
			if (g == null) {
				throw new ArgumentNullException("g");
			}
			DrawRoundRect(g, rect.X, rect.Y, rect.Width, rect.Height, r, pen, fill);
		}

		/// <summary>
		/// Draws an image into a destination rectangle without Graphics scaling it down the way
		/// overrides with SrcRect work.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="image"></param>
		/// <param name="destRect"></param>
		public static void DrawImage(Graphics g, Image image, Rectangle destRect) {
			// Giving the full image as the source rectangle in pixels draws the image at its pixel
			// size mapped to destRect, ignoring the image's DPI.
			g.DrawImage(image, destRect, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Returns a rect that represents the result of an original rect that has been
		/// transformed by a transformation matrix.
		/// </summary>
		/// <param name="rect">Original rectangle</param>
		/// <param name="transform">Transformation to apply to original rectangle</param>
		public static RectangleF Transform(RectangleF rect, Matrix transform) {
			PointF[] srcPts = new PointF[] { rect.Location, new PointF(rect.Right, rect.Bottom) };
			transform.TransformPoints(srcPts);
			// Only two corners are transformed. This is only an exact bounding box for scale and
			// translate matrices, not rotation or shear.
			return new RectangleF(srcPts[0].X, srcPts[0].Y, srcPts[1].X - srcPts[0].X, srcPts[1].Y - srcPts[0].Y);
		}

		/// <summary>
		/// Transforms a rect's width, height, x, and y values.
		/// </summary>
		/// <param name="rect">Rectangle to transpose</param>
		/// <returns>Transposed rectangle</returns>
		public static Rectangle Transpose(Rectangle rect) {
			return new Rectangle(rect.Y, rect.X, rect.Height, rect.Width);
		}

		public static float MinScale(this Matrix transform) {
			if (transform != null) {
				// Elements[0] and Elements[3] are the X and Y scale terms of the matrix. A null
				// matrix counts as scale 1.
				return Math.Min(transform.Elements[0], transform.Elements[3]);
			}
			return 1;
		}

		/// <summary>Constrain with a minimum only (no maximum).</summary>
		public static float Constrain(float w, float min) {
			return Constrain(w, min, float.NaN);
		}

		public static float Constrain(float w, float min, float max) {
			// Zero and NaN pass through unchanged, so "no value" is never forced to the minimum. A
			// NaN limit is ignored.
			if (w == 0 || float.IsNaN(w)) {
				return w;
			}
			if (!float.IsNaN(min) && w <= min) {
				return min;
			}
			if (!float.IsNaN(max) && w >= max) {
				return max;
			}
			return w;
		}

		public static PointF Constrain(PointF pt, float min, float max) {
			if (pt.IsNaPoint()) {
				return pt;
			}
			// force pt to lie within dead zone
			if (!float.IsNaN(min)) {
				if (pt.X < min) {
					pt.X = min;
				}
				if (pt.Y < min) {
					pt.Y = min;
				}
			}
			if (!float.IsNaN(max)) {
				if (pt.X > max) {
					pt.X = max;
				}
				if (pt.Y > max) {
					pt.Y = max;
				}
			}
			return pt;
		}

		public static RectangleF Constrain(RectangleF r, float min, float max) {
			if (r.IsNaRect()) {
				return r;
			}
			// prevent width and height from getting too small
			if (!float.IsNaN(min)) {
				if (r.Width < min) {
					// Growth is split evenly on both sides, so the rectangle keeps its centre. For
					// example, width 2 with min 6 moves X left by 2.
					r.X -= (min - r.Width) / 2;
					r.Width = min;
				}
				if (r.Height < min) {
					r.Y -= (min - r.Height) / 2;
					r.Height = min;
				}
			}
			// prevent width and height from getting too big
			if (!float.IsNaN(max)) {
				if (r.Width > max) {
					r.X += ((r.Width - max) / 2);
					r.Width = max;
				}
				if (r.Height > max) {
					r.Y += (r.Height - max) / 2;
					r.Height = max;
				}
			}
			return r;
		}

		public static Point Clamp(this Point position, Rectangle rectangle) {
			return new Point(MathUtil.Clamp(position.X, rectangle.Left, rectangle.Right), MathUtil.Clamp(position.Y, rectangle.Top, rectangle.Bottom));
		}

		public static PointF Clamp(this PointF position, RectangleF rectangle) {
			return new PointF(MathUtil.Clamp(position.X, rectangle.Left, rectangle.Right), MathUtil.Clamp(position.Y, rectangle.Top, rectangle.Bottom));
		}

		public static Rectangle ToRect(this Size size) {
			return new Rectangle(0, 0, size.Width, size.Height);
		}

		public static Rectangle ToRect(this RectangleF rect) {
			// The casts truncate each component toward zero separately. A fractional location and
			// size can therefore lose up to one pixel at the right edge.
			return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}

		public static Point ToPoint(this Size size) {
			return new Point(size.Width, size.Height);
		}

		public static Size ToSize(this Point pt) {
			return new Size(pt.X, pt.Y);
		}

		public static RectangleF ToRect(this SizeF size) {
			return new RectangleF(0, 0, size.Width, size.Height);
		}

		public static PointF ToPoint(this SizeF size) {
			return new PointF(size.Width, size.Height);
		}

		public static SizeF ToSize(this PointF pt) {
			return new SizeF(pt.X, pt.Y);
		}

		public static int Area(this Size size) {
			// int multiplication can overflow for very large sizes.
			return size.Width * size.Height;
		}
		public static float Area(this SizeF size) {
			return size.Width * size.Height;
		}

		public static void ShiftHoriz(Control c, int delta) {
			c.Location = new Point(c.Left + delta, c.Top);
		}

		public static void ShiftVert(Control c, int delta) {
			c.Location = new Point(c.Left, c.Top + delta);
		}

		public static string CreateSvgPath(IList<PointF> points, int? id) {
			if (points == null) {
				throw new ArgumentNullException("points");
			}
			StringBuilder sb = new StringBuilder();
			// points must contain at least one entry, because index 0 is read without a check. An
			// empty list throws.
			PointF p = points[0];
			// AppendFormat uses the current culture. In a culture with a decimal comma, the
			// numbers are written with commas.
			sb.AppendFormat("M {0} {1}", p.X, p.Y);
			for (int i = 1; i < points.Count; i++) {
				p = points[i];
				sb.AppendFormat(" L {0} {1}", p.X, p.Y);
			}
			// Every path is closed with "z", so a polyline becomes a polygon in the output.
			sb.Append(" z");
			if (id == null) {
				return string.Format("<path d=\"{0}\"/>", sb);
			} else {
				return string.Format("<path id=\"{0}\" d=\"{1}\"/>", id, sb);
			}
		}

		public static string CreateSvgDoc(IList<IList<PointF>> paths) {
			// This is a single unnamed group drawn in red, with no ID, description or background.
			return CreateSvgDoc(new string[] { "" }, new IList<IList<PointF>>[] { paths }, new Color[] { Color.Red }, null, null, SizeF.Empty, (string)null);
		}

		/// <summary>
		/// Format a list of numeric point path descriptors into a string containing an svg document.
		/// </summary>
		/// <param name="groups">If you provide 1 group names, it will be assigned to all the path, otherwise groupname[n] corresponds with paths[n]</param>
		/// <param name="paths">Outer list corresponds to a certain group for use in a CSS class descriptor for color. Middle list is always a list of many paths within the group. Inner list is a specific list of points to define a path</param>
		/// <param name="colors">Numeric string descriptor of R:G:B where R/G/B range from 0 to 255. Define 1 to apply it to all groups, or use a list to correspond with colors to groups.</param>
		/// <param name="docID">Not required, gives the resulting svg a document ID</param>
		/// <param name="description">Gives the whole SVG doc a place for notation, does not get used to program editor</param>
		/// <returns>A unicode string in the form of an XML svg file</returns>
		public static string CreateSvgDoc(IList<string> groups, IList<IList<IList<PointF>>> paths, IList<Color> colors, string docID, string description) {
			return CreateSvgDoc(groups, paths, colors, docID, description, SizeF.Empty, Color.Empty, null);
		}

		public static string CreateSvgDoc(IList<string> groups, IList<IList<IList<PointF>>> paths, IList<Color> colors, string docID
			, string description, SizeF bgSize, Color bgColor) {
			return CreateSvgDoc(groups, paths, colors, docID, description, bgSize, bgColor, null);
		}

		public static string CreateSvgDoc(IList<string> groups, IList<IList<IList<PointF>>> paths, IList<Color> colors, string docID
			, string description, SizeF bgSize, string bgLocation) {
			return CreateSvgDoc(groups, paths, colors, docID, description, bgSize, Color.Empty, bgLocation);
		}

		private static string CreateSvgDoc(IList<string> groups, IList<IList<IList<PointF>>> paths, IList<Color> colors, string docID
			, string description, SizeF bgSize, Color bgColor, string bgLocation) {
			// colors may be null or of a different length, in which case every group is stroked
			// red.
			if (groups == null || paths == null) {
				throw new ArgumentNullException(groups == null ? "groups" : "paths");
			}
			if (groups.Count != paths.Count) {
				throw new ArgumentException("Group name list must match path list");
			}
			StringBuilder sb = new StringBuilder();
			// The standalone declaration and SVG 1.0 DOCTYPE come first. ReadSvgPaths loads such
			// documents with the XML resolver disabled, so the DTD is not fetched.
			sb.Append("<?xml version=\"1.0\" standalone=\"yes\"?>\n<!DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.0//EN\"\n\"http://www.w3.org/TR/2001/REC-SVG-20010904/DTD/svg10.dtd\">\n<svg\n");
			if (docID != null && docID != "") {
				sb.AppendFormat("\tid=\"{0}\"\n", docID);
			}
			sb.Append("\txmlns=\"http://www.w3.org/2000/svg\"\n\txmlns:xlink=\"http://www.w3.org/1999/xlink\"");
			// width and height are written only when a background size is given. The background
			// rect is added only when a colour is also given.
			if (!bgSize.IsEmpty) {
				if (!bgColor.IsEmpty) {
					sb.AppendFormat("\n\twidth=\"{0}\" height=\"{1}\">\n", bgSize.Width, bgSize.Height);
					sb.AppendFormat("\t<rect width=\"{0}\" height=\"{1}\" style=\"fill:rgb({2},{3},{4});stroke-width:1;stroke:rgb({2},{3},{4})\"/>\n", bgSize.Width
						, bgSize.Height, bgColor.R, bgColor.G, bgColor.B);
				} else {
					sb.AppendFormat("\n\twidth=\"{0}\" height=\"{1}\">\n", bgSize.Width, bgSize.Height);
				}
			} else {
				sb.Append(">\n");
			}
			// The description is inserted as raw text without XML escaping. A "<" or "&" in it
			// produces invalid XML.
			sb.Append("\t<desc>" + description + "</desc>\n");
			if (!bgSize.IsEmpty && bgLocation != null) {
				// The background image is emitted only when both a size and a location are given.
				// The file path is converted to a URL for xlink:href.
				sb.AppendFormat("\t<image width=\"{0}\" height=\"{1}\" xlink:href=\"{2}\"></image>\n", bgSize.Width, bgSize.Height, FileUtil.PathToUrl(bgLocation));
			}
			for (int i = 0; i < groups.Count; i++) {
				if (colors != null && colors.Count == groups.Count) {
					sb.AppendFormat("\t<g fill=\"none\" stroke=\"rgb({0},{1},{2})\" stroke-width=\"1\">\n", colors[i].R, colors[i].G, colors[i].B);
				} else {
					sb.Append("\t<g fill=\"none\" stroke=\"red\" stroke-width=\"1\">\n");
				}
				// The group name is written as the first child <title>. ReadSvgPaths looks for it
				// in that position to recover the group.
				if (groups[i] != null && groups[i] != "") {
					sb.AppendFormat("\t\t<title>{0}</title>\n", groups[i]);
				}
				for (int j = 0; j < paths[i].Count; j++) {
					sb.Append("\t\t" + CreateSvgPath(paths[i][j], null) + "\n");
				}
				sb.Append("\t</g>\n");
			}
			sb.Append("</svg>\n");

			return sb.ToString();
		}

		/// <summary>
		/// Reads the paths out of an SVG document. Paths are read from the top of the document
		/// to the bottom, then left to right/north westwardly across the document.
		/// </summary>
		/// <param name="svg">SVG document which contains path information</param>
		/// <param name="groups">R return value -- s-group names taken in order from svg doc</param>
		/// <param name="paths">R return value -- Outer list corresponds to a list of paths,
		/// grouped together. Inner list is a specific list of points to define a path.</param>
		public static void ReadSvgPaths(string svg, out List<string> groups, out List<List<List<PointF>>> paths) {
			if (svg == null) {
				throw new ArgumentNullException("svg");
			}

			groups = new List<string>();
			paths = new List<List<List<PointF>>>();

			XmlDocument xd = new XmlDocument();
			// disable retrieving the DTD externally, which introduces a major vulnerability
			xd.XmlResolver = null;
			xd.LoadXml(svg);

			// in order to maintain the given order and not produce empty paths, fill the dict as we go along
			Dictionary<string, List<List<PointF>>> dict = new Dictionary<string, List<List<PointF>>>();
			// Paths outside any titled <g> are collected under "No Group". That entry is created
			// first, so its key is present before any named group.
			string name = "No Group";
			dict[name] = new List<List<PointF>>();

			XmlNodeList nodes = xd.GetElementsByTagName("path");
			foreach (XmlElement elem in nodes) {
				name = "No Group";
				// A group name is taken only when the title element is the first child of the
				// path's parent <g>. Any other layout falls back to "No Group".
				if (elem.ParentNode.Name == "g" && elem.ParentNode.FirstChild.Name == "title") {
					name = elem.ParentNode.FirstChild.InnerText;
					if (!dict.ContainsKey(name)) {
						dict[name] = new List<List<PointF>>();
					}
				}
				SvgPathElement p = new SvgPathElement();
				((SvgElement)p).ReadXmlElement(xd, elem);
				List<PointF> list = new List<PointF>(p.D.Count);
				for (int i = 0; i < p.D.Count; i++) {
					PathSeg d = p.D[i];
					// Only moveto and lineto segments give points. Curves, arcs and closepath are
					// dropped, so curved outlines are flattened to their end points only.
					if (d.Type != SvgPathSegType.SVG_SEGTYPE_MOVETO && d.Type != SvgPathSegType.SVG_SEGTYPE_LINETO) {
						continue;
					}
					list.Add(new PointF(d.Data[0], d.Data[1]));
				}
				dict[name].Add(list);
			}
			// remove empty paths and reference them in order into the output
			foreach (KeyValuePair<string, List<List<PointF>>> pair in dict) {
				// Groups with no paths, including an unused "No Group", are left out of the
				// output.
				if (pair.Value.Count > 0) {
					groups.Add(pair.Key);
					paths.Add(pair.Value);
				}
			}
		}

		/// <summary>
		/// Sorts (in-place) input array in clockwise order for a closed polygon -- that is, the
		/// first NON-EQUAL vertex needed for sorting (I think the first point after the first
		/// sort by PointComparer.Compare) is guaranteed to be an extreme vertex and therefore
		/// the start of a clockwise sort.
		/// </summary>
		/// <param name="pts">PointFs to sort</param>
		/// <returns>pts</returns>
		public static PointF[] SortClockwise(params PointF[] pts) {
			if (pts == null) {
				throw new ArgumentNullException();
			}
			// A clone is sorted, so the caller's array is left as it is. The summary's claim of
			// sorting in place does not hold for the argument.
			PointF[] sorted = (PointF[])pts.Clone();
			if (sorted.Length < 2) {
				return sorted;
			}
			// Ordering by Y and then X makes sorted[0] the top-most, then left-most, point. That
			// point is the pivot the other points are ordered around by angle.
			Array.Sort(sorted, new PointFComparer());
			if (sorted[0].IsNaPoint()) {
				throw new ArgumentException("NaPoint encountered.");
			}
			PointF[] shell = new PointF[sorted.Length - 1];
			double[] theta = new double[shell.Length];
			for (int i = 0; i < shell.Length; i++) {
				if (sorted[i + 1].IsNaPoint()) {
					throw new ArgumentException("NaPoint encountered.");
				}
				shell[i] = sorted[i + 1];
				theta[i] = GetAngle(GetVector(sorted[0], shell[i]));
			}
			// theta and shell are sorted together by angle from the pivot, using the wrap-aware
			// RadCmp ordering.
			Array.Sort(theta, shell, new ClockwiseComparer());
			for (int i = 0; i < shell.Length; i++) {
				sorted[i + 1] = shell[i];
			}
			return sorted;
		}

		public static Point[] ReadCoordsFile(string path) {
			string[] lines = File.ReadAllLines(path);
			Point[] pts = new Point[lines.Length];
			if (lines.Length == 0) {
				return pts;
			}
			// The first line decides the separator for the whole file, either commas or any
			// whitespace. A file mixing the two fails on the lines that differ.
			bool usesCsv = lines[0].Contains(",");
			for (int i = 0; i < lines.Length; i++) {
				string[] s;
				if (usesCsv) {
					s = lines[i].Split(',');
				} else {
					s = lines[i].Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
				}
				if (s.Length != 2) {
					// The reported line number is zero-based. int.Parse uses the current culture
					// and throws on non-integer text.
					throw new FormatException("Expected two comma-separated integers on line " + i);
				}
				pts[i] = new Point(int.Parse(s[0]), int.Parse(s[1]));
			}
			return pts;
		}

		public static void WriteCoordsFile(string path, Point[] pts) {
			// Empty output is refused, so an empty coordinate file is never written.
			if (pts == null || pts.Length == 0) {
				throw new ArgumentException("No coordinates provided");
			}
			File.WriteAllLines(path, pts.Select(pt => StringUtil.With("{},{}", new object[] { pt.X, pt.Y })));
		}

		public static void Blit(Graphics g, Rectangle dst, Bitmap buffer, int srcX, int srcY, ImageAttributes attrs) {
			// if we specified ImageAttributes, use it
			if (attrs != null) {
				// The source rectangle is the same size as dst starting at (srcX, srcY). This is a
				// 1:1 pixel copy through the given attributes.
				g.DrawImage(buffer, dst, srcX, srcY, dst.Width, dst.Height, GraphicsUnit.Pixel, attrs);
			} else {
				Blit(g, dst, buffer, srcX, srcY);
			}
		}
		public static void Blit(Graphics g, Rectangle dst, Bitmap buffer, int srcX, int srcY) {
			// A zero source offset takes the simplest path, which can draw without scaling.
			if (srcX == 0 && srcY == 0) {
				Blit(g, dst, buffer);
			} else {
				g.DrawImage(buffer, dst, new Rectangle(srcX, srcY, dst.Width, dst.Height), GraphicsUnit.Pixel);
			}
		}
		public static void Blit(Graphics g, Rectangle dst, Bitmap buffer) {
			if (buffer.Width == dst.Width && buffer.Height == dst.Height) {
				// With matching sizes, the buffer is drawn at dst's location without scaling.
				// DrawImageUnscaled still uses the image's DPI, unlike an explicit pixel source
				// rectangle.
				g.DrawImageUnscaled(buffer, dst.X, dst.Y);
			} else {
				// With differing sizes, the buffer is clipped to dst rather than stretched to fit
				// it.
				g.DrawImageUnscaledAndClipped(buffer, dst);
			}
		}

		public static Graphics GetGraphics(Image image, Rectangle src) {
			// The caller owns the returned Graphics and must dispose it. The translation makes
			// drawing at src's coordinates land at the image origin.
			Graphics g = Graphics.FromImage(image);
			g.TranslateTransform(-src.X, -src.Y);
			return g;
		}

		public static Point AlignOutside(ContentAlignment alignment, Size content, Point pivot, int pad = 0) {
			return AlignOutside(alignment, content, new Rectangle(pivot, Size.Empty), new Size(pad, pad));
		}
		public static Point AlignOutside(ContentAlignment alignment, Size content, Point pivot, Size pad) {
			return AlignOutside(alignment, content, new Rectangle(pivot, Size.Empty), pad);
		}
		public static Point AlignOutside(ContentAlignment alignment, Size content, Rectangle area, int pad = 0) {
			return AlignOutside(alignment, content, area, new Size(pad, pad));
		}
		public static Point AlignOutside(ContentAlignment alignment, Size content, Rectangle area, Size pad) {
			// Growing the area by the content size plus padding on every side turns inside
			// alignment into outside placement. For example, TopLeft puts the content just above
			// and to the left of the area, offset by the padding.
			Rectangle outsideArea = Rectangle.Inflate(area, content.Width + pad.Width, content.Height + pad.Height);
			return AlignInside(alignment, content, outsideArea);
		}

		public static Point AlignInside(ContentAlignment alignment, Size content, Rectangle area, int pad = 0) {
			return AlignInside(alignment, content, area, new Size(pad, pad));
		}
		public static Point AlignInside(ContentAlignment alignment, Size content, Rectangle area, Size pad) {
			// Centre and middle ignore the padding and use integer halving. An odd leftover space
			// puts the content one pixel toward the top-left.
			return GetAlignment(alignment,
				area.X + pad.Width,
				area.X + ((area.Width - content.Width) / 2),
				area.Right - content.Width - pad.Width,
				area.Y + pad.Height,
				area.Y + ((area.Height - content.Height) / 2),
				area.Bottom - content.Height - pad.Height);
		}

		static Point GetAlignment(ContentAlignment alignment, int left, int center, int right, int top, int middle, int bottom) {
			switch (alignment) {
				case ContentAlignment.TopLeft:
					return new Point(left, top);
				case ContentAlignment.TopCenter:
					return new Point(center, top);
				case ContentAlignment.TopRight:
					return new Point(right, top);
				case ContentAlignment.MiddleLeft:
					return new Point(left, middle);
				case ContentAlignment.MiddleCenter:
					return new Point(center, middle);
				case ContentAlignment.MiddleRight:
					return new Point(right, middle);
				case ContentAlignment.BottomLeft:
					return new Point(left, bottom);
				case ContentAlignment.BottomCenter:
					return new Point(center, bottom);
				case ContentAlignment.BottomRight:
					return new Point(right, bottom);
			}
			// An undefined ContentAlignment value returns NaPoint instead of throwing.
			return NaPoint;
		}

		public static PointF AlignOutside(ContentAlignment alignment, SizeF content, PointF pivot, float pad = 0) {
			return AlignOutside(alignment, content, new RectangleF(pivot, SizeF.Empty), new SizeF(pad, pad));
		}
		public static PointF AlignOutside(ContentAlignment alignment, SizeF content, PointF pivot, SizeF pad) {
			return AlignOutside(alignment, content, new RectangleF(pivot, SizeF.Empty), pad);
		}
		public static PointF AlignOutside(ContentAlignment alignment, SizeF content, RectangleF area, float pad = 0) {
			return AlignOutside(alignment, content, area, new SizeF(pad, pad));
		}
		public static PointF AlignOutside(ContentAlignment alignment, SizeF content, RectangleF area, SizeF pad) {
			RectangleF outsideArea = RectangleF.Inflate(area, content.Width + pad.Width, content.Height + pad.Height);
			return AlignInside(alignment, content, outsideArea);
		}

		public static PointF AlignInside(ContentAlignment alignment, SizeF content, RectangleF area, float pad = 0) {
			return AlignInside(alignment, content, area, new SizeF(pad, pad));
		}
		public static PointF AlignInside(ContentAlignment alignment, SizeF content, RectangleF area, SizeF pad) {
			return GetAlignment(alignment,
				area.X + pad.Width,
				area.X + ((area.Width - content.Width) / 2),
				area.Right - content.Width - pad.Width,
				area.Y + pad.Height,
				area.Y + ((area.Height - content.Height) / 2),
				area.Bottom - content.Height - pad.Height);
		}

		static PointF GetAlignment(ContentAlignment alignment, float left, float center, float right, float top, float middle, float bottom) {
			switch (alignment) {
				case ContentAlignment.TopLeft:
					return new PointF(left, top);
				case ContentAlignment.TopCenter:
					return new PointF(center, top);
				case ContentAlignment.TopRight:
					return new PointF(right, top);
				case ContentAlignment.MiddleLeft:
					return new PointF(left, middle);
				case ContentAlignment.MiddleCenter:
					return new PointF(center, middle);
				case ContentAlignment.MiddleRight:
					return new PointF(right, middle);
				case ContentAlignment.BottomLeft:
					return new PointF(left, bottom);
				case ContentAlignment.BottomCenter:
					return new PointF(center, bottom);
				case ContentAlignment.BottomRight:
					return new PointF(right, bottom);
			}
			// An undefined ContentAlignment value returns NaPointF.
			return NaPointF;
		}

        public class PointComparer : IComparer<Point> {
            public int Compare(Point p, Point q) {
                // Ordering is row-major, by Y and then X. SortClockwise relies on the first
                // element being the top-left point.
                return p.Y == q.Y ? ((IComparable<int>)p.X).CompareTo(q.X) : p.Y.CompareTo(q.Y);
            }
        }
        public class PointFComparer : IComparer<PointF> {
            public int Compare(PointF p, PointF q) {
                // NaN coordinates compare as unordered, so a NaN point's sorted position is
                // undefined. SortClockwise rejects NaN pivots after sorting.
                return p.Y == q.Y ? ((IComparable<float>)p.X).CompareTo(q.X) : p.Y.CompareTo(q.Y);
            }
        }
        public class ClockwiseComparer : IComparer<double> {

            public int Compare(double x, double y) {
                // This delegates to RadCmp, so angles more than π apart are ordered as if wrapping
                // around the circle.
                return RadCmp(x, y);
            }
        }
	}
}
