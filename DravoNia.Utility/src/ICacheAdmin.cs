namespace DravoNia.Utility
{
	/// <summary>
	/// Registered in the call context as "CacheAdmin"; every Cache created on that path adds
	/// itself, and Unhook removes it.
	/// </summary>
	public interface ICacheAdmin
	{
		void Add(ICache cache);
		void Remove(ICache cache);
	}
}
