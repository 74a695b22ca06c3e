namespace DravoNia.Utility.Interfaces
{
	/// <summary>
	/// An extent in x, y, z and time (the counterpart of <see cref="IFourCoord"/>). Its callers only hold it.
	/// </summary>
	public interface IFourSpace
	{
	}
}
