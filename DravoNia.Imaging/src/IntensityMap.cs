using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging {

	/// <summary>
	/// A visualization mapping from luminance values to display values of an image.
	/// </summary>
	public sealed class IntensityMap : ICloneable {
		/// <summary>
		/// Defaults describe an 8-bit map with window 0 to 255.
		/// </summary>
		private int byteDepth = 1;
		private int deviceMax = 255;

		private PointD[] linearPts;
		private Range window = new Range(0, 255);
		private int[] mapping;

		private ColorScale coloring;
		private Color colorOver = Color.Empty;
		private Color colorUnder = Color.Empty;
		private bool colorInclusive;

		/// <summary>
		/// Flag indicating that this map is an automatically determined mapping (as opposed to a user-specified one).
		/// </summary>
		public bool Auto;

		#region Properties
		/// <summary>
		/// Required bits per value to hold mapped raw data.
		/// </summary>
		public int ByteDepth {
			get => byteDepth;
		}
		/// <summary>
		/// Maximum value of a byte at the current depth.
		/// </summary>
		public int DeviceMax {
			get => deviceMax;
		}

		public Range Window {
			get => window;
			// Clears the cached integer curve so the next GetIntCurve recomputes it against the
			// new window.
			set { mapping = null; window = value; }
		}
		public ColorScale Coloring {
			get => coloring;
			set => coloring = value;
		}
		public Color ColorOver {
			get => colorOver;
			set => colorOver = value;
		}
		public Color ColorUnder {
			get => colorUnder;
			set => colorUnder = value;
		}
		public bool ColorInclusive {
			get => colorInclusive;
			set => colorInclusive = value;
		}
		/// <summary>
		/// Does this map yield a specific color display?
		/// </summary>
		public bool IsPseudocolor => coloring != null || !colorOver.IsEmpty || !colorUnder.IsEmpty;
		/// <summary>
		/// Does this map yield an image entirely consisting of zeros?
		/// </summary>
		public bool IsZeroMapping => ImageUtil.IsZeroMapping(GetIntCurve());
		/// <summary>
		/// Will this map leave an unadmjusted image unchanged?
		/// </summary>
		public bool IsSimpleMapping => ImageUtil.IsSimpleMapping(GetIntCurve(), byteDepth * 8, 8);
		#endregion

		/// <summary>
		/// Constructs a default 8-bit mapping.
		/// </summary>
		public IntensityMap() {
		}
		/// <summary>
		/// Constructs a default mapping with the given parameters.
		/// </summary>
		/// <param name="byteDepth">Required bits per value to hold mapped raw data.</param>
		/// <param name="deviceMax">Maximum value of a byte at the current depth.
		/// Use -1 (or anything negative) to indicate that it should default to (1 << bits per value) - 1.</param>
		public IntensityMap(int byteDepth, int deviceMax = -1) {
			this.byteDepth = byteDepth;
			// Bytes are turned into bits, so a depth of 2 gives (1 << 16) - 1 = 65535.
			this.deviceMax = deviceMax < 0 ? (1 << byteDepth * 8) - 1 : deviceMax;
			this.window = new Range(0, this.deviceMax);
		}
		/// <summary>
		/// Create a custom map with the given parameters.
		/// </summary>
		/// <param name="deviceMax">Maximum value of a byte at the current depth. Must be a legal depth.</param>
		/// <param name="lower">The lower clamp of input luminance values. Values lower than this will be displayed as 0 values.</param>
		/// <param name="upper">The upper clamp of input luminance values. Values greater than this will be displayed as deviceMax values.</param>
		/// <param name="map">A series of (input, output) points used to map input luminance values to output values.
		/// </param>
		/// <param name="scale">A special pseduocolor display scale to use.</param>
		/// <param name="over">An optional color to always paint over values higher than the upper clamp.</param>
		/// <param name="under">An optional color to always paint over values lower than the upper clamp.</param>
		/// <param name="inclusive">Specifies whether special colors should also color values within (inclusive)
		/// or outside (exclusive) the specified clamps.</param>
		public IntensityMap(int deviceMax, int lower, int upper, PointD[] map, ColorScale scale, Color over, Color under, bool inclusive)
			: this(deviceMax, lower, upper, map) {
			coloring = scale;
			colorOver = over;
			colorUnder = under;
			colorInclusive = inclusive;
		}
		/// <summary>
		/// Create a simple map with the given parameters.
		/// </summary>
		/// <param name="deviceMax">Maximum value of a byte at the current depth.</param>
		/// <param name="lower">The lower clamp of input luminance values. Values lower than this will be displayed as 0 values.</param>
		/// <param name="upper">The upper clamp of input luminance values. Values greater than this will be displayed as deviceMax values.</param>
		/// <param name="map">A series of (input, output) points used to map input luminance values to output values.
		/// If null, the range [lower, upper] will be mapped to the range [0, 255].</param>
		public IntensityMap(int deviceMax, int lower, int upper, PointD[] map = null) {
			// Depth follows deviceMax: anything up to 255 is one byte, anything larger is two.
			byteDepth = deviceMax < 256 ? 1 : 2;
			this.deviceMax = deviceMax;
			window = new Range(lower, upper);
			// With no points, the window maps linearly onto 0 to 255 whatever deviceMax is.
			SetCurveSpec(map ?? new PointD[] { new PointD(lower, 0), new PointD(upper, 255) });
		}
		/// <summary>
		/// Create a custom map with the given parameters.
		/// </summary>
		/// <param name="deviceMax">Maximum value of a byte at the current depth. Must be a legal depth.</param>
		/// <param name="map">A series of consequtive (input, output)  integer points used to map input luminance values to output values.
		/// The full accociated luminance range is defined by the input of the first and second-to-last pair.
		/// </param>
		public IntensityMap(int deviceMax, int[] map) {
			byteDepth = deviceMax < 256 ? 1 : 2;
			this.deviceMax = deviceMax;
			// The array is flat (x0, y0, x1, y1, ...), so the last x sits at Length - 2. Example:
			// {10, 0, 200, 255} gives window 10 to 200.
			window = new Range(map[0], map[map.Length - 2]);
			var ps = new PointD[map.Length / 2];
			for (var i = 0; i < ps.Length; ++i) ps[i] = new PointD(map[i * 2], map[i * 2 + 1]);
			SetCurveSpec(ps);
			// Assigned after SetCurveSpec, which clears mapping, so the given integers become the
			// cached curve as they are.
			this.mapping = map;
		}
		/// <summary>
		/// Construct a special pseudocolor map.
		/// </summary>
		/// <param name="scale">A special pseduocolor display scale to use.</param>
		/// <param name="over">An optional color to always paint over values higher than the upper clamp.</param>
		/// <param name="under">An optional color to always paint over values lower than the upper clamp.</param>
		/// <param name="inclusive">Specifies whether special colors should also color values within (inclusive)
		/// or outside (exclusive) the specified clamps.</param>
		public IntensityMap(ColorScale scale, Color over, Color under, bool inclusive) {
			this.coloring = scale;
			this.colorOver = over;
			this.colorUnder = under;
			this.colorInclusive = inclusive;
		}
		/// <summary>
		/// Clone another mapping.
		/// </summary>
		/// <param name="template">The IntenstyMap to duplicate.</param>
		public IntensityMap(IntensityMap template) {
			byteDepth = template.byteDepth;
			deviceMax = template.deviceMax;
			if (template.linearPts != null) linearPts = (PointD[])template.linearPts.Clone();
			window = template.window;
			// The integer curve array is shared with the template, not copied, while points and
			// coloring are duplicated.
			mapping = template.mapping;
			if (template.coloring != null) coloring = template.coloring.Clone();
			colorOver = template.colorOver;
			colorUnder = template.colorUnder;
			colorInclusive = template.colorInclusive;
			Auto = template.Auto;
		}
		/// <summary>
		/// Duplicates this mapping.
		/// </summary>
		/// <returns></returns>
		public IntensityMap Clone() => new IntensityMap(this);
		object ICloneable.Clone() => new IntensityMap(this);

		/// <summary>
		/// Determines whether this map can be applied to a image of a given precision.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public bool IsApplicableTo(Image image) {
			// Maps are accepted for any image above 8 bits. For others, a guessed deviceMax must
			// match exactly, and byte depth is compared only when no guess is available.
			if (image.Precision > 8) return true;    // 16t wins the compromise match
			int deviceMax = DataManager.Instance.GuessDeviceMax(image);
			if (deviceMax > 0) return deviceMax == this.deviceMax;
			// fail-soft
			return image != null && this.ByteDepth == image.Bpp;
		}

		/// <summary>
		/// Gets the set of points that define this mapping.
		/// </summary>
		/// <returns>A sequence of (input, output) points defining an piecwise-linear mapping.</returns>
		public PointD[] GetCurveSpec() => Fit(linearPts);
		private PointD[] Fit(PointD[] pts) {
			// With no points, the identity ramp over the current window is returned.
			if (pts == null || pts.Length == 0) return new PointD[] { new PointD(window.Min, 0), new PointD(window.Max, 255) };

			var a = (int)Math.Round(pts[0].X);
			var b = (int)Math.Round(pts[pts.Length - 1].X);
			if (a == window.Min && b == window.Max) return pts;
			// A single-x curve has no width to scale, so it becomes a two-point ramp from the
			// first y to the last y across the window.
			if (a == b) return new PointD[] { new PointD(window.Min, pts[0].Y), new PointD(window.Max, pts[pts.Length - 1].Y) };

			// rescale the existing series of points to fit the (current) curve domain
			var scaled = new PointD[pts.Length];
			// The rounded x span is stretched to the window and y is kept. Example: points at x 0
			// and 100 with window 50 to 250 give m = 2, and x 100 goes to 250.
			var m = (window.Max - window.Min) / (double)(b - a);
			for (int i = 0; i < pts.Length; ++i)
				scaled[i] = new PointD(window.Min + (Math.Round(pts[i].X) - a) * m, pts[i].Y);
			return scaled;
		}
		/// <summary>
		/// Sets the set of points that define this mapping.
		/// </summary>
		/// <param name="pts">A sequence of (input, output) points defining an piecwise-linear mapping.</param>
		/// <returns></returns>
		public IntensityMap SetCurveSpec(PointD[] pts) {
			mapping = null;
			linearPts = pts;
			return this;
		}

		/// <summary>
		/// Gets the set of integral points that define this mapping.
		/// </summary>
		/// <returns>A sequence of (input, output) integral points defining an piecwise-linear mapping.</returns>
		public int[] GetIntCurve() {
			// Cached until the window or the curve points change.
			if (mapping != null) return mapping;
			var pts = GetCurveSpec();
			if (pts == null) { mapping = new int[0];  return mapping; }
			mapping = new int[pts.Length * 2];
			for (var i = 0; i < pts.Length; i++) {
				var m = pts[i];
				mapping[i * 2] = (int)Math.Round(m.X);
				mapping[i * 2 + 1] = (int)Math.Round(m.Y);
			}
			return mapping;
		}

		/// <summary>
		/// Configures specials colors in this mapping.
		/// </summary>
		/// <param name="scale">A special pseduocolor display scale to use.</param>
		/// <param name="over">An optional color to always paint over values higher than the upper clamp.</param>
		/// <param name="under">An optional color to always paint over values lower than the upper clamp.</param>
		/// <param name="inclusive">Specifies whether special colors should also color values within (inclusive)
		/// or outside (exclusive) the specified clamps.</param>
		/// <returns>This IntensityMap instance.</returns>
		public IntensityMap SetColoring(ColorScale scale, Color over, Color under, bool inclusive) {
			Coloring = scale;
			ColorOver = over; ColorUnder = under; ColorInclusive = inclusive;
			return this;
		}

		/// <summary>
		/// Applies this mapping to an raw input value.
		/// </summary>
		/// <param name="val">An raw input value.</param>
		/// <returns>An appropriately-mapped display value.</returns>
		public double Map(double val) => Map(val, GetIntCurve());

		/// <summary>
		/// Applies a given mapping to an raw input value.
		/// </summary>
		/// <param name="val">An raw input value.</param>
		/// <param name="mapping">A sequence of (input, output) integral points defining an piecwise-linear mapping.</param>
		/// <returns>An appropriately-mapped display value.</returns>
		public double Map(double val, int[] mapping) {
			if (mapping == null) return val;

			var ind = -1;
			int i;
			// The first segment whose inclusive range holds val wins, so a value on a shared
			// breakpoint uses the left segment.
			for (i = 0; i < mapping.Length - 2; i += 2) {
				if (val >= mapping[i] && val <= mapping[i + 2]) { ind = i; break; }
			}
			// Values outside every segment, and curves with fewer than two points, pass through
			// unchanged.
			if (ind == -1) return val;
			var dx = mapping[ind + 2] - mapping[ind];
			var dy = mapping[ind + 3] - mapping[ind + 1];
			// A vertical segment, where both x are equal, gives dx 0 and an infinite or NaN slope.
			var slope = dy / (double)dx;
			var offset = mapping[ind + 1] - slope * mapping[ind];
			return slope * val + offset;
		}

		public override string ToString() {
			var sb = new StringBuilder();
			sb.Append(StringUtil.With("{}{}: {}Bpp/{}", Auto ? "[AUTO] " : "", GetType().Name, byteDepth, deviceMax));
			// The window is shown only when it differs from the full device range.
			if (window.Min != 0 || window.Max != deviceMax) sb.Append(StringUtil.With(", {}-{}", window.Min, window.Max));
			if (!ArrayUtil.IsNullOrEmpty(linearPts) && linearPts.Length / 2 > 2) sb.Append(StringUtil.With(", {}pts", linearPts.Length / 2));
			if (coloring != null && coloring.Count > 0) sb.Append(StringUtil.With(", {}", !string.IsNullOrWhiteSpace(coloring.Name) ? coloring.Name : coloring.ToString()));
			return sb.ToString();
		}

		/// <summary>
		/// Makes the exact state of this IntensityMap persistable by serializing it to a dictionary.
		/// </summary>
		/// <returns>A dictionary containing the exact state of this IntensityMap as strings and numbers.</returns>
		public System.Collections.IDictionary ToHashtable() {
			var ht = new Hashtable();
			ht["byteDepth"] = byteDepth;
			ht["deviceMax"] = deviceMax;
			ht["window.min"] = window.Min; ht["window.max"] = window.Max;
			if (linearPts != null) {
				var sb = new StringBuilder();
				for (int i = 0; i < linearPts.Length; ++i) {
					// Numbers use the current culture's format and the parse in FromHashtable does
					// the same, so a round trip assumes the same culture on both sides.
					sb.Append(linearPts[i].X).Append(';');
					sb.Append(linearPts[i].Y).Append(';');
				}
				ht["linearPts"] = sb.ToString();
			}
			if (coloring != null) {
				using (var ms = new MemoryStream()) {
					ColorScale.Write(ms, coloring);
					ht["coloring"] = Convert.ToBase64String(ms.ToArray());
				}
			}
			if (!colorOver.IsEmpty) ht["ColorOver"] = colorOver.ToHexRgb();
			if (!colorUnder.IsEmpty) ht["ColorUnder"] = colorUnder.ToHexRgb();
			if (colorInclusive) ht["ColorInclusive"] = colorInclusive.ToString();

			return ht;
		}

		/// <summary>
		/// Re-initializes and returns a replication of an IntensityMap that had been serialized to a dictiory.
		/// </summary>
		/// <param name="ht">A dictiory containing the serialized form of an IntensityMap.</param>
		/// <returns>The restored IntensityMap, or null if the dictionary could not be read.</returns>
		public static IntensityMap FromHashtable(System.Collections.IDictionary ht) {
			IntensityMap map = null;
			try {
				var byteDepth = 1;
				var deviceMax = 255;
				// Stored values may be boxed ints or strings; a missing key falls back to the
				// default.
				Func<string, int, int> ki = (key, fallback) => {
					var o = ht[key];
					return o != null ? (o is int) ? (int)o : int.Parse(o.ToString()) : fallback;
				};
				byteDepth = ki("byteDepth", 1);
				deviceMax = ki("deviceMax", 255);
				// The default upper window bound uses the deviceMax already read, so that key must
				// be read first.
				var window = new Range(ki("window.min", 0), ki("window.max", deviceMax));

				string src = ht["linearPts"] as string;
				PointD[] linearPts = null;
				if (string.IsNullOrEmpty(src)) linearPts = null;
				else {
					var xys = src.Split(';');
					// A trailing ';' leaves an empty last element, and integer division discards
					// it.
					linearPts = new PointD[xys.Length / 2];
					for (int i = 0; i < linearPts.Length; ++i)
						linearPts[i] = new PointD(double.Parse(xys[i * 2]), double.Parse(xys[i * 2 + 1]));
				}

				// Built through the depth constructor, then given the window and points, because
				// the constructor resets the window to the full device range.
				map = new IntensityMap(byteDepth, deviceMax);
				map.Window = window;
				map.SetCurveSpec(linearPts);

				src = ht["coloring"] as string;
				if (src != null) map.coloring = ColorScale.Read(new MemoryStream(Convert.FromBase64String(src)));
				src = ht["ColorOver"] as string;
				if (src != null) map.colorOver = StringUtil.DecodeHexColor(src);
				src = ht["ColorUnder"] as string;
				if (src != null) map.colorUnder = StringUtil.DecodeHexColor(src);
				src = ht["ColorInclusive"] as string;
				if (src != null) map.colorInclusive = bool.Parse(src);
			}
			catch { }
			return map;
		}
	}
}
