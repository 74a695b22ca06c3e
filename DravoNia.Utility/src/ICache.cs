using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// A Cache seen without its key and value types, as CacheMonitor shows and tunes it.
	/// </summary>
	public interface ICache
	{
		event EventHandler<CacheEventArgs> Hit, Miss, Insertion, Removal;
		Type KeyType { get; }
		Type ValueType { get; }
		bool Enabled { get; set; }
		int Count { get; }
		int TotalCost { get; }
		int MaxCount { get; set; }
		int TargetCount { get; set; }
		TimeSpan MaxAge { get; set; }
		TimeSpan TargetAge { get; set; }
		int MaxTotalCost { get; set; }
		int TargetTotalCost { get; set; }
		int GcThreshold { get; set; }
		bool SuspendTrimDuringTx { get; set; }
		bool SpillWhenTrimSuspended { get; set; }
		bool IsTrimSuspended { get; }
		CacheStats History { get; }
		TimeSpan GetStaleness();
		TimeSpan GetFreshness();
		void Clear();
		void TrimCount(int count);
		void TrimCost(int cost);
		void Expire(TimeSpan age);
		void SuspendTrim();
		void ResumeTrim();
	}
}
