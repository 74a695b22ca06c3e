namespace DravoNia.Utility
{
	/// <summary>
	/// Degree of a measured unit (length 1, area 2, volume 3...), see DegreeInfo. Lower-case
	/// names and Sq are the same values; PowE and LogE mark exponential and logarithm results.
	/// </summary>
	public enum Degree
	{
		None = 0,
		zero = None,
		Scalar = 1,
		one = Scalar,
		Square = 2,
		squared = Square,
		Sq = Square,
		Cube = 3,
		cubed = Cube,
		Fourth = 4,
		quad = Fourth,
		High = 5,
		Poly = 6,
		Other = 7,
		PowE = 8,
		LogE = 9,
	}
}
