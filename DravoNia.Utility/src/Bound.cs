namespace DravoNia.Utility
{
	/// <summary>
	/// Which end of a range: Lower (Min), Upper (Max), Both or Neither.
	/// </summary>
	[System.Flags]
	public enum Bound
	{
		Neither = 0,
		Lower = 1,
		Min = Lower,
		Upper = 2,
		Max = Upper,
		Both = Lower | Upper,
	}
}
