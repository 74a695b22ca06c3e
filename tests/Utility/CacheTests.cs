/*
 * Exercises the generic keyed cache: count and cost limits that evict least-recently-used entries
 * down to a lower target, expiry by idle age, the hit, miss and insertion events with the running
 * history, and the Enabled switch. Each test builds its own cache, so nothing carries between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	public class CacheTests
	{
		[Fact]
		public void CountLimitDropsLeastRecentlyUsedDownToTarget()
		{
			// Going over MaxCount trims down to TargetCount, not just back to MaxCount.
			var cache = new Cache<string, int> { MaxCount = 3, TargetCount = 2 };
			var removed = new List<object>();
			cache.Removal += (s, e) => removed.Add(e.Key);
			cache.Insert("a", 1);
			cache.Insert("b", 2);
			cache.Insert("c", 3);
			Assert.True(cache.GetValue("a", out _)); // "a" becomes most recent
			// Four entries exceed the limit of 3, so two go; by last use the order is b, c, a, d,
			// so b and then c are removed, in the order the expected list gives.
			cache.Insert("d", 4);

			Assert.Equal(2, cache.Count);
			Assert.Equal(new object[] { "b", "c" }, removed);
			Assert.True(cache.Contains("a") && cache.Contains("d"));
		}

		[Fact]
		public void CostLimitTrimsToTargetButKeepsTheNewEntry()
		{
			var cache = new Cache<int, string> { MaxTotalCost = 10, TargetTotalCost = 6 };
			cache.Insert(1, "x", 4);
			cache.Insert(2, "y", 4);
			Assert.Equal(8, cache.TotalCost);
			cache.Insert(3, "z", 4);   // 12 > 10: trimmed to 6 or less
			Assert.False(cache.Contains(1));
			Assert.False(cache.Contains(2));
			// After the third insert the total is 12; dropping entry 1 leaves 8, still above the
			// target of 6, so entry 2 goes too, leaving only entry 3 at cost 4.
			Assert.Equal(4, cache.TotalCost);

			cache.Insert(4, "big", 50); // alone above the limit, still kept
			Assert.True(cache.Contains(4));
			// The cost-50 entry pushes out entry 3, yet it is kept itself although its own cost is
			// above both limits.
			Assert.Equal(1, cache.Count);
		}

		[Fact]
		public void ExpireRemovesEntriesIdleLongerThanTheAge()
		{
			var cache = new Cache<string, int>();
			cache.Insert("old", 1);
			// The sleep leaves "old" idle for about 60 ms, longer than the 30 ms age passed to
			// Expire, while "new" was inserted just before the call.
			Thread.Sleep(60);
			cache.Insert("new", 2);
			cache.Expire(TimeSpan.FromMilliseconds(30));
			Assert.False(cache.Contains("old"));
			Assert.True(cache.Contains("new"));
		}

		[Fact]
		public void EventsAndHistoryCountHitsMissesAndInsertions()
		{
			var cache = new Cache<string, int>();
			int hits = 0, misses = 0, inserts = 0;
			cache.Hit += (s, e) => hits++;
			cache.Miss += (s, e) => misses++;
			cache.Insertion += (s, e) => inserts++;
			cache.Insert("a", 1, 5);
			Assert.Equal(1, cache["a"]);
			// A missing key reads as 0, the default int, and counts as a miss.
			Assert.Equal(0, cache["b"]);

			Assert.Equal(1, hits);
			Assert.Equal(1, misses);
			Assert.Equal(1, inserts);
			// One hit out of two lookups gives a hit rate of 0.5; the inserted cost is the 5 given
			// to Insert.
			Assert.Equal(0.5, cache.History.HitRate);
			Assert.Equal(5, cache.History.InsertedCosts);
		}

		[Fact]
		public void DisabledCacheStoresNothing()
		{
			var cache = new Cache<string, int> { Enabled = false };
			cache.Insert("a", 1);
			Assert.False(cache.GetValue("a", out _));
			Assert.Equal(0, cache.Count);
		}
	}
}
