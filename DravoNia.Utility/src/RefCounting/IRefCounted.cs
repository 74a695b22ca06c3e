namespace DravoNia.Utility.RefCounting
{
	/// <summary>
	/// A resource that counts the Handles held on it.
	/// </summary>
	public interface IRefCounted
	{
		void Addref();
		void Deref();
	}
}
