using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Utility
{
	/// <summary>
	/// Count, sum, extremes and mean of a set of values, and the static Calc helpers. The static
	/// helpers skip NaN values; an empty set gives NaN (0 for a sum).
	/// </summary>
	[Serializable]
	public class Statistics
	{
		public static readonly Statistics Empty = new Statistics(new double[0]);

		/// <param name="skipNaN">True leaves NaN values out; false lets them through, so any NaN
		/// makes the extremes and the mean NaN.</param>
		public Statistics(IEnumerable<double> values, bool skipNaN = true)
		{
			double min = double.PositiveInfinity, max = double.NegativeInfinity, sum = 0;
			bool nan = false;
			int n = 0;
			var used = new List<double>();
			if (values != null)
				foreach (double v in values)
				{
					if (double.IsNaN(v)) { if (skipNaN) continue; nan = true; }
					used.Add(v);
					n++;
					sum += v;
					if (v < min) min = v;
					if (v > max) max = v;
				}
			Count = n;
			Sum = sum;
			Min = n == 0 || nan ? double.NaN : min;
			Max = n == 0 || nan ? double.NaN : max;
			Mean = n == 0 ? double.NaN : sum / n;
			this.values = used.ToArray();
		}

		private readonly double[] values;

		/// <summary>
		/// The statistic of the values: StdDev is the sample deviation, StdDevPop the population
		/// one; Skewness and Kurtosis are the population moments (kurtosis not in excess).
		/// </summary>
		public double this[Stat stat]
		{
			get
			{
				switch (stat)
				{
					case Stat.Count: return Count;
					case Stat.Sum: return Sum;
					case Stat.Min: return Min;
					case Stat.Max: return Max;
					case Stat.Mean: return Mean;
				}
				int n = values.Length;
				if (n == 0) return double.NaN;
				double m2 = 0, m3 = 0, m4 = 0;
				foreach (double v in values)
				{
					double d = v - Mean;
					m2 += d * d; m3 += d * d * d; m4 += d * d * d * d;
				}
				switch (stat)
				{
					case Stat.StdDev: return n < 2 ? double.NaN : Math.Sqrt(m2 / (n - 1));
					case Stat.StdDevPop: return Math.Sqrt(m2 / n);
					case Stat.Skewness: return m2 == 0 ? double.NaN : (m3 / n) / Math.Pow(m2 / n, 1.5);
					case Stat.Kurtosis: return m2 == 0 ? double.NaN : (m4 / n) / Math.Pow(m2 / n, 2);
				}
				throw new ArgumentOutOfRangeException("stat");
			}
		}

		public int Count { get; private set; }
		public double Sum { get; private set; }
		public double Min { get; private set; }
		public double Max { get; private set; }
		public double Mean { get; private set; }

		static IEnumerable<double> Valid(IEnumerable<double> values)
		{
			return values == null ? Enumerable.Empty<double>() : values.Where(v => !double.IsNaN(v));
		}

		public static double CalcSum(IEnumerable<double> values) { return Valid(values).Sum(); }

		public static double CalcMean(IEnumerable<double> values) { return new Statistics(values).Mean; }

		public static double CalcMin(IEnumerable<double> values) { return new Statistics(values).Min; }

		public static double CalcMax(IEnumerable<double> values) { return new Statistics(values).Max; }

		/// <summary>The middle value; for an even count, the mean of the two middle values.</summary>
		public static double CalcMedian(IEnumerable<double> values)
		{
			double[] v = Valid(values).OrderBy(x => x).ToArray();
			if (v.Length == 0) return double.NaN;
			int m = v.Length / 2;
			return v.Length % 2 == 1 ? v[m] : (v[m - 1] + v[m]) / 2;
		}

		/// <summary>Standard deviation of the sample (n - 1), or of the population (n).</summary>
		public static double CalcStdDev(IEnumerable<double> values, bool population)
		{
			double[] v = Valid(values).ToArray();
			int d = population ? v.Length : v.Length - 1;
			if (d < 1) return v.Length == 1 && population ? 0 : double.NaN;
			double mean = v.Average();
			return Math.Sqrt(v.Sum(x => (x - mean) * (x - mean)) / d);
		}

		/// <summary>Count, sum (not the mean), minimum and maximum of the values that are not NaN.</summary>
		public static void CalcStats(IEnumerable<double> values, ref int count, ref double sum, ref double min, ref double max)
		{
			var s = new Statistics(values);
			count = s.Count;
			sum = s.Sum;
			min = s.Min;
			max = s.Max;
		}

		/// <summary>
		/// The values from index start to end (both included) that lie between min and max
		/// (bounds included when inclusive); NaN values are kept only when keepNaN.
		/// </summary>
		public static double[] Filter(double[] values, int start, int end, double min, double max, bool inclusive, bool keepNaN)
		{
			if (values == null) throw new ArgumentNullException("values");
			start = Math.Max(0, start);
			end = Math.Min(values.Length - 1, end);
			var result = new List<double>();
			for (int i = start; i <= end; i++)
			{
				double v = values[i];
				if (double.IsNaN(v)) { if (keepNaN) result.Add(v); continue; }
				if (inclusive ? v >= min && v <= max : v > min && v < max) result.Add(v);
			}
			return result.ToArray();
		}

		/// <summary>The values scaled to [0, 1] between their minimum and maximum (all 0 when they are equal).</summary>
		public static double[] Normalize(double[] values)
		{
			if (values == null) return null;
			var s = new Statistics(values);
			double range = s.Max - s.Min;
			return values.Select(v => range > 0 ? (v - s.Min) / range : double.IsNaN(v) ? v : 0).ToArray();
		}
	}
}
