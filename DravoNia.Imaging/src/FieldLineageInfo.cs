using System.Linq;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Lineage summary for one field of view, holding one entry per root trajectory.
	/// </summary>
	public class FieldLineageInfo
	{
		/// <summary>
		/// The set of object measurements recorded per trajectory.
		/// </summary>
		public string[] TrackMeasures;

		/// <summary>
		/// The set of time-series measurements per trajectory.
		/// </summary>
		public string[] SeriesMeasures = LineageCalc.SeriesMeasures;

		/// <summary>
		/// The set of measurement statistics per time-series measurement.
		/// </summary>
		public string[] StatMeasures = LineageCalc.StatMeasures;

		/// <summary>
		/// The field analyzed in this set.
		/// </summary>
		public Field Fov;

		/// <summary>
		/// Set of lineages in the field.
		/// </summary>
		public LineageInfo[] Lineages;

		public FieldLineageInfo(Field fov)
		{
			Fov = fov;
			// Only trajectory heads with no parent and at least one child start a lineage.
			Lineages = fov.Objects.Where(f => IsRoot(f)).Select(f => new LineageInfo(f, this)).ToArray();

			if (Lineages.Length == 0)
			{
				// An empty field yields no track measures and skips the data lookup.
				TrackMeasures = new string[0];
				return;
			}

			// Track measures are fetched once using the first lineage's sample, so all lineages
			// are taken to share that sample.
			TrackMeasures = DataManager.Instance.GetSeriesMeasures(Lineages[0].Root.SampleID, true);
			for (int i = 0; i < Lineages.Length; ++i)
				Lineages[i].AddTrackMeasureStats();
		}

		private static bool IsRoot(Feature f)
		{
			return f.Parent == null && f.Child1 != null && f.IsTrajectoryHead;
		}
	}
}
