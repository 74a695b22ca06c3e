using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// A cache hit, miss, insertion or removal: the key, its last access time and its cost.
	/// </summary>
	public class CacheEventArgs : EventArgs
	{
		public CacheEventArgs(object key, DateTime access, int cost)
		{
			Key = key;
			Access = access;
			Cost = cost;
		}

		public object Key { get; private set; }
		public DateTime Access { get; private set; }
		public int Cost { get; private set; }
	}
}
