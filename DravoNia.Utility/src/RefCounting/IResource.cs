namespace DravoNia.Utility.RefCounting
{
	/// <summary>
	/// A counted resource that hands out read-write handles of type HT.
	/// </summary>
	public interface IResource<HT> : IRefCounted where HT : Handle
	{
		HT CreateRWHandle();
	}
}
