using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DravoNia.Imaging {

	/// <summary>
	/// Computing various statistics measures of lineages.
	/// </summary>
	public static class LineageCalc {
		// pseudo-measures...
		public const string TrackCounts = "Timepoint Track Count";
		public const string GenerationMins = "Timepoint Min Generation";
		public const string GenerationMaxes = "Timepoint Max Generation";
		public const string GenerationMeans = "Timepoint Mean Generation";
		public const string StatAvgTrackCount = "Average Timepoint Track Count";

		// lineage measures...
		public const string StatTotalTrackCount = "Total Track Count";
		public const string StatTotalDescendants = "Total Descendants";
		public const string StatMinDescent = "Min of " + "Descendant Generations";
		public const string StatMaxDescent = "Max of " + "Descendant Generations";
		public const string StatMeanDescent = "Mean of " + "Descendant Generations";
		public const string StatMinAge = "Min of " + "Track Ages";
		public const string StatMaxAge = "Max of " + "Track Ages";
		public const string StatMeanAge = "Mean of " + "Track Ages";
		public const string StatTMin = "First T";
		public const string StatTMax = "Last T";
		public const string StatTLen = "Age";

		// label/state measures...
		public const string StatLabelCount = "Types";
		public const string StatLabelChanges = "Type Changes";
		public const string StatLabelRules = "Type Rules";
		public const string StatLabelFates = "Terminal Types";
		public const string StatLabelRR = "RR";
		public const string StatLabelRR2 = "RR2";
		public const string StatLabelDE = "DE";
		public const string StatLabelUDE = "UDE";

		/// <summary>
		/// Measures that can be visualized per timepoint.
		/// </summary>
		public static readonly string[] SeriesMeasures = new string[] { TrackCounts, GenerationMins, GenerationMaxes, GenerationMeans };

		/// <summary>
		/// Measures that yield a scalar.
		/// </summary>
		public static readonly string[] StatMeasures = new string[] { StatAvgTrackCount, StatTotalTrackCount, StatTotalDescendants, StatMinDescent, StatMaxDescent, StatMeanDescent, StatMinAge, StatMaxAge, StatMeanAge, StatTMin, StatTMax, StatTLen, StatLabelCount, StatLabelChanges, StatLabelRules, StatLabelFates, StatLabelRR, StatLabelRR2, StatLabelDE, StatLabelUDE };

		/// <summary>
		/// Compute various statistics for the given lineage rooted at the given node.
		/// </summary>
		/// <param name="root">The root of the lineage.</param>
		/// <param name="measures">The measures to compute.</param>
		/// <returns>A dictionary lookup of measures to their associated values.</returns>
		public static Dictionary<string, double[]> Analyze(Feature root, IEnumerable<string> measures) {
			// Measures are handled in groups: one computation fills every measure of its group,
			// then the whole group is removed from the pending set. The result can therefore hold
			// measures that were not asked for.
			var ms = new HashSet<string>(measures);
			var d = new Dictionary<string, double[]>();
			while (ms.Count > 0) {
				var m = ms.First();
				switch (m) {
					case TrackCounts:
					case GenerationMins:
					case GenerationMaxes:
					case GenerationMeans:
					case StatAvgTrackCount:
						// The average track count is the mean over the per-timepoint counts, so it
						// is computed together with the series it depends on.
						ComputeGenData(root, out var tcs, out var gmins, out var gmaxes, out var gmeans);
						d[TrackCounts] = tcs;
						d[GenerationMins] = gmins;
						d[GenerationMaxes] = gmaxes;
						d[GenerationMeans] = gmeans;
						d[StatAvgTrackCount] = new double[] { Statistics.CalcMean(tcs) };
						ms.ExceptWith(new string[] { TrackCounts, GenerationMins, GenerationMaxes, GenerationMeans, StatAvgTrackCount });
						break;

					case StatTotalTrackCount:
					case StatMinAge:
					case StatMaxAge:
					case StatMeanAge:
					case StatTMin:
					case StatTMax:
					case StatTLen:
						var ages = ComputeAgeStats(root, out var maxT);
						d[StatTotalTrackCount] = new double[] { ages.N };
						d[StatMinAge] = new double[] { ages.Min };
						d[StatMaxAge] = new double[] { ages.Max };
						d[StatMeanAge] = new double[] { ages.Mean };
						d[StatTMin] = new double[] { root.T };
						d[StatTMax] = new double[] { maxT };
						// Age counts both ends inclusively, so a root at T 3 whose latest track
						// ends at T 7 gives 5.
						d[StatTLen] = new double[] { maxT - root.T + 1 };
						ms.ExceptWith(new string[] { StatTotalTrackCount, StatMinAge, StatMaxAge, StatMeanAge, StatTMin, StatTMax, StatTLen });
						break;

					case StatTotalDescendants:
					case StatMinDescent:
					case StatMaxDescent:
					case StatMeanDescent:
						var leaves = ComputeLeafStats(root);
						d[StatTotalDescendants] = new double[] { leaves.N };
						d[StatMinDescent] = new double[] { leaves.Min };
						d[StatMaxDescent] = new double[] { leaves.Max };
						d[StatMeanDescent] = new double[] { leaves.Mean };
						ms.ExceptWith(new string[] { StatTotalDescendants, StatMinDescent, StatMaxDescent, StatMeanDescent });
						break;

					case StatLabelCount:
					case StatLabelChanges:
					case StatLabelRules:
						double valueChanges, distinctValues, distinctRules;
						valueChanges = distinctValues = distinctRules = 0;
						// Without labels for the root's field, the three label measures are still
						// written, as zeros.
						if (DataManager.Instance.HasLabels(root.Field)) {
							ComputeProcessStats(
								f => DataManager.Instance.GetObjectLabel(f.SampleID),
								root,
								out valueChanges, out distinctValues, out distinctRules);
						}
						d[StatLabelCount] = new double[] { distinctValues };
						d[StatLabelChanges] = new double[] { valueChanges };
						d[StatLabelRules] = new double[] { distinctRules };
						ms.ExceptWith(new string[] { StatLabelCount, StatLabelChanges, StatLabelRules });
						break;

					case StatLabelFates:
					case StatLabelRR:
					case StatLabelRR2:
					case StatLabelDE:
					case StatLabelUDE:
						double count, rr, rr2, de, ude;
						rr = rr2 = count = de = ude = 0;
						// Without labels, the fate measures are still written as zeros so callers
						// find every key of the group.
						if (DataManager.Instance.HasLabels(root.Field)) {
							ComputeFateStats(
								f => DataManager.Instance.GetObjectLabel(f.SampleID),
								root,
								out count, out rr, out rr2, out de, out ude);
						}
						d[StatLabelFates] = new double[] { count };
						d[StatLabelRR] = new double[] { rr };
						d[StatLabelRR2] = new double[] { rr2 };
						d[StatLabelDE] = new double[] { de };
						d[StatLabelUDE] = new double[] { ude };
						ms.ExceptWith(new string[] { StatLabelFates, StatLabelRR, StatLabelRR2, StatLabelDE, StatLabelUDE });
						break;

					// Unknown measure names are dropped; without removing them the loop would
					// never end.
					default:
						ms.Remove(m);
						break;
				}
			}
			return d;
		}

		/// <summary>
		/// Compute the number of "tracks" in a specific generation.
		/// </summary>
		/// <param name="root">The root of the lineage.</param>
		/// <returns></returns>
		public static List<RunningStats> ComputeGenData(Feature root) {
			var stats = new List<RunningStats>();
			foreach (var v in new LineageTraversal(root)) {
				// Each track is counted at every timepoint from its start to its tail inclusive.
				// Generation is depth plus one, so the root track is generation 1.
				int a = v.Track.T, b = v.Track.TrajectoryTailCached.T;
				for (var t = a; t <= b; t += 1) {
					var i = t - root.T;
					// Index is the offset from the root's timepoint. A new slot is appended only
					// when the index equals the current count, which relies on the traversal
					// reaching each next timepoint before any later one.
					if (i == stats.Count) stats.Add(new RunningStats());
					stats[i].Push(v.Depth + 1);
				}
			}
			return stats;
		}

		/// <summary>
		/// Condensed version of <see cref="ComputeGenData(Feature)"/>
		/// </summary>
		/// <param name="root">The root of the lineage.</param>
		/// <param name="branchCounts">A tally of how many "tracks"/branches are active at every timepoint.</param>
		/// <param name="mins">The minimum generation number seen at each timepoint.</param>
		/// <param name="maxes">The maximum generation number seen at each timepoint.</param>
		/// <param name="means">The arithmetic mean generation number seen at each timepoint.</param>
		public static void ComputeGenData(Feature root,
			out double[] branchCounts, out double[] mins, out double[] maxes, out double[] means) {
			var stats = ComputeGenData(root);
			branchCounts = new double[stats.Count];
			mins = new double[stats.Count];
			maxes = new double[stats.Count];
			means = new double[stats.Count];
			for (var i = 0; i < stats.Count; ++i) {
				branchCounts[i] = stats[i].N;
				mins[i] = stats[i].Min;
				maxes[i] = stats[i].Max;
				means[i] = stats[i].Mean;
			}
		}

		/// <summary>
		/// Compute the summary statistics for lifetimes of nodes in a lineage.
		/// </summary>
		/// <param name="root">The root of the lineage.</param>
		/// <param name="maxT">The latest timepoint reached by any track found in the lineage.</param>
		/// <returns>Summary statistics regarding the lifetimes of features found in the lineage, rooted at the given node.</returns>
		public static RunningStats ComputeAgeStats(Feature root, out double maxT) {
			// Starts at -1, so an empty sub-lineage leaves maxT at -1 and the returned stats
			// empty.
			maxT = -1;
			var stats = new RunningStats();
			foreach (var v in root.GetSubLineage()) {
				maxT = Math.Max(maxT, v.TrajectoryTailCached.T);
				var age = v.TrajectoryTailCached.T - v.T + 1;
				stats.Push(age);
			}
			return stats;
		}

		/// <summary>
		/// Compute the summary statistics for leaves of a lineage.
		/// </summary>
		/// <param name="root">The root of the lineage.</param>
		/// <returns>Summary statistics regarding the rate of terminal divisions in the lineage, rooted at the given node.</returns>
		public static RunningStats ComputeLeafStats(Feature root) {
			var stats = new RunningStats();
			foreach (var v in new LineageTraversal(root)) {
				// Only terminal tracks are counted, each at generation depth plus one, so N is the
				// number of leaf tracks.
				if (v.IsTerminal)
					stats.Push(v.Depth + 1);
			}
			return stats;
		}

		/// <summary>
		/// Compute the change timing of a per-track value.
		/// </summary>
		/// <typeparam name="T">The type of value being tracked.</typeparam>
		/// <param name="getValue">A delegate that returns the value of a track (e.g., its Cell Type or State).</param>
		/// <param name="root">The root of the lineage.</param>
		/// <param name="valueChanges">The total number of times the value changed between tracks, after a division.</param>
		/// <param name="distinctValues">The total number of distinct values seen in the lineage.</param>
		/// <param name="distinctRules">The total number of distinct value change post-mitosis pairings seen in the lineage.</param>
		public static void ComputeProcessStats<T>(Func<Feature, T> getValue, Feature root,
			out double valueChanges, out double distinctValues, out double distinctRules) {
			var values = new List<T>();
			var rules = new HashSet<Point3I>();
			valueChanges = 0;

			// traverse children before parents
			foreach (var v in new LineageTraversalPostOrder<int>(root)) {
				// associate a distinct number with each new process state
				var d1 = getValue(v.Track);
				// Values are numbered in order of first appearance; IndexOf uses the type's
				// default equality, so the search is linear in the number of distinct values.
				var i = values.IndexOf(d1);
				if (i == -1) { i = values.Count; values.Add(d1); }

				if (v.IsInternal) {
					// look at children's data
					var fates = new int[] { v.HasChild1 ? v.Info1 : -1, v.HasChild2 ? v.Info2 : -1 };
					if (fates[0] != i || fates[1] != i) ++valueChanges;
					// The child pair is sorted so that a rule does not depend on which child is
					// first; (2, 1, 3) and (2, 3, 1) become one rule.
					MathUtil.Sort(ref fates[0], ref fates[1]);
					rules.Add(new Point3I(i, fates[0], fates[1]));
				}

				v.Info = i;
			}

			distinctValues = values.Count;
			distinctRules = rules.Count;
		}

		private class SubtreeInfo {
			public int Pattern;
			public HashSet<int> Fates;
		}

		/// <summary>
		/// Compute the distribution of terminal states in the sub-tree rooted at a particular node.
		/// </summary>
		/// <typeparam name="T">The type of process state being tracked (e.g., a cell type or state).</typeparam>
		/// <param name="getValue">A delegate that returns the value of a track (e.g., its Cell Type or State).</param>
		/// <param name="root">The root node of the lineage to investigate.</param>
		/// <param name="count">The total number of distinct terminal states.</param>
		/// <param name="rr">The number of distinct sub-tree pair terminal state re-arrangements (rows in the process grid).</param>
		/// <param name="rr2">The total number of distinct sub-tree pair terminal re-arrangements (cells in the process grid).</param>
		/// <param name="de">The number of terminal lineages with no other process state representative in their terminal leaf-pair sub-tree</param>
		/// <param name="ude">The number of terminal lineages with no other process state representative in their terminal child sub-tree</param>
		public static void ComputeFateStats<T>(Func<Feature, T> getValue, Feature root,
			out double count, out double rr, out double rr2, out double de, out double ude) {
			var values = new List<T>();
			var rules = new List<Point>();
			var dirtyPairs = new List<int>();

			// traverse children before parents
			foreach (var v in new LineageTraversalPostOrder<SubtreeInfo>(root)) {
				// Patterns share one index space: leaf states are stored as (valueIndex, -1) and
				// internal nodes as the sorted pair of their children's pattern indices. Equal
				// subtree shapes therefore get equal indices.
				int i;
				if (v.IsTerminal) {
					// associate a distinct number with each new terminal state
					var val = getValue(v.Track);
					var j = values.IndexOf(val);
					if (j == -1) {
						i = rules.Count;
						rules.Add(new Point(values.Count, -1));
						values.Add(val);
					}
					else i = rules.IndexOf(new Point(j, -1));

					v.Info = new SubtreeInfo() { Pattern = i, Fates = new HashSet<int>(new int[] { i }) };
				}
				else {
					// look at children's data
					var patterns = new int[] { v.HasChild1 ? v.Info1.Pattern : -2, v.HasChild2 ? v.Info2.Pattern : -2 };
					MathUtil.Sort(ref patterns[0], ref patterns[1]);
					var pat = new Point(patterns[0], patterns[1]);
					i = rules.IndexOf(pat);
					if (i == -1) {
						i = rules.Count;
						rules.Add(pat);
					}
					// The first child's set is reused and grown in place by UnionWith, so that
					// child's Info.Fates also changes. This is harmless only because children are
					// never read again after their parent.
					var fates = v.HasChild1 ? v.Info1.Fates : new HashSet<int>();
					var fates2 = v.HasChild2 ? v.Info2.Fates : new HashSet<int>();

					// A pair is recorded each time its two subtrees reach different terminal
					// states; duplicates are kept, so de counts occurrences and ude counts
					// distinct patterns.
					if (!fates.SetEquals(fates2)) dirtyPairs.Add(i);

					fates.UnionWith(fates2);
					v.Info = new SubtreeInfo() { Pattern = i, Fates = fates };
				}
			}

			count = values.Count;
			// Each distinct terminal value adds exactly one leaf pattern, so subtracting count
			// leaves only the division patterns.
			rr = rules.Count - count; //remove rules that involve only leaf processes (these are uninformative)
			rr2 = rules.Count;
			de = dirtyPairs.Count;
			ude = dirtyPairs.Distinct().Count();
		}
	}
}
