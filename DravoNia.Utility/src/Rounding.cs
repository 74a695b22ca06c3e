namespace DravoNia.Utility
{
	/// <summary>
	/// How DrawUtil rounds a coordinate. DownExact and RoundIn round down, Expand, Out and
	/// AnyNonZero round up, NearestInt rounds to the nearest integer.
	/// </summary>
	public enum Rounding
	{
		Default = 0,
		NearestInt = Default,
		Truncate = 1,
		Floor = 2,
		DownExact = Floor,
		RoundIn = Floor,
		Ceiling = 3,
		Expand = Ceiling,
		Out = Ceiling,
		AnyNonZero = Ceiling,
		Bankers = 4,
		Common = 5,
		DrawImage = 6,
	}
}
