using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// Counters a Cache keeps over its life (Cache.History).
	/// </summary>
	[Serializable]
	public class CacheStats
	{
		public long Hits;
		public long Misses;
		public long Inserted;
		public long InsertedCosts;
		public long Replaced;
		/// <summary>
		/// Net cost change over all replacements; ToString prints it signed, e.g. +5, -3 or 0.
		/// </summary>
		public long ReplacedCostDifference;
		public long Removed;
		public long RemovedCosts;
		public TimeSpan RemovedAges;
		public int MaxCount;
		public int MaxSize;
		public int GcForced;
		public int GcUnforced;

		/// <summary>Hits over lookups; 0 before the first lookup.</summary>
		public double HitRate { get { return Hits + Misses == 0 ? 0 : (double)Hits / (Hits + Misses); } }
		/// <summary>
		/// Cost per insertion, 0 before the first insert; e.g. 3 inserts costing 30 in all give 10.
		/// </summary>
		public double AverageInsertedCost { get { return Inserted == 0 ? 0 : (double)InsertedCosts / Inserted; } }
		/// <summary>
		/// Integer tick division truncates, e.g. 10 ticks over 3 removals gives 3 ticks; zero when
		/// nothing was removed.
		/// </summary>
		public TimeSpan AverageRemovedAge { get { return Removed == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(RemovedAges.Ticks / Removed); } }

		public override string ToString()
		{
			return string.Format("hits {0}, misses {1}, inserted {2} (cost {3}), replaced {4} (cost {5:+0;-0;0}), removed {6} (cost {7}, avg age {8}), max count {9}, max size {10}, gc forced {11}, unforced {12}",
				Hits, Misses, Inserted, InsertedCosts, Replaced, ReplacedCostDifference, Removed, RemovedCosts, AverageRemovedAge, MaxCount, MaxSize, GcForced, GcUnforced);
		}
	}
}
