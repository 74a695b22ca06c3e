namespace DravoNia.Utility
{
	/// <summary>
	/// How colourful a ColorScale is (ColorScale.Complexity), from Empty to High.
	/// </summary>
	public enum ColorLevel
	{
		Empty,
		Solid1,
		Solid2,
		Gray,
		Single1,
		Single2,
		Duo1,
		Duo2,
		Trio,
		High,
	}
}
