namespace DravoNia.Utility.Interfaces
{
	/// <summary>
	/// Marks an object placed in the four-dimensional (x, y, z, time) imaging space; the imaging
	/// model's FourDimensional implements it. No members are used through it.
	/// </summary>
	public interface IFourDimensional
	{
	}
}
