using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// Converts measurement values between sample units and calibrated units by the degree of the
	/// measure: a value of distance degree d and time degree e is multiplied by
	/// distanceFactor^d * timeFactor^e (divided with inverse). Also holds the names of the neuron
	/// measures whose degrees are registered by name.
	/// </summary>
	public static class ScaleConverter
	{
		public const string SpineLengthName = "Spine Length";
		public const string NeckLengthName = "Neck Length";
		public const string SpineVolumeName = "Spine Volume";
		public const string SpineVolumeSurfaceName = "Spine Surface Area";
		public const string SpineCrossSectionAreaName = "Spine Cross Section Area";
		public const string ActiveZonesVolumeName = "Active Zones Volume";
		public const string ActiveZonesSurfaceName = "Active Zones Surface Area";
		public const string BoutonVolumeName = "Bouton Volume";
		public const string ThrombusVolumeName = "Thrombus Volume";

		static int Exp(DegreeInfo d) => d == null || !d.IsExponent ? 0 : d.Exponent;

		static double Apply(double val, double factor, bool inverse) => inverse ? val / factor : val * factor;

		/// <summary>One factor for a single-axis degree.</summary>
		public static double Scale(double val, double factor, DegreeInfo degree, bool inverse)
		{
			return Apply(val, Math.Pow(factor, Exp(degree)), inverse);
		}

		public static double Scale(double val, double distanceFactor, double timeFactor, DegreeCombo degree)
		{
			return Scale(val, distanceFactor, timeFactor, degree, false);
		}

		public static double Scale(double val, double distanceFactor, double timeFactor, DegreeCombo degree, bool inverse)
		{
			if (degree == null) return val;
			double f = Math.Pow(distanceFactor, Exp(degree.Distance)) * Math.Pow(timeFactor, Exp(degree.Time));
			return Apply(val, f, inverse);
		}

		/// <summary>
		/// Separate XY and Z factors: a length uses the XY factor, an area XY squared, a volume XY
		/// squared times Z; other distance degrees use the XY factor.
		/// </summary>
		public static double Scale(double val, double xyFactor, double zFactor, double timeFactor, DegreeCombo degree)
		{
			if (degree == null) return val;
			int d = Exp(degree.Distance);
			double dist = d == 3 ? xyFactor * xyFactor * zFactor : d == -3 ? 1 / (xyFactor * xyFactor * zFactor) : Math.Pow(xyFactor, d);
			return val * dist * Math.Pow(timeFactor, Exp(degree.Time));
		}
	}
}
