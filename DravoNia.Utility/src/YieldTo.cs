namespace DravoNia.Utility
{
	/// <summary>
	/// Which threads Runtime.SwitchThread lets run: None returns at once.
	/// </summary>
	public enum YieldTo
	{
		None,
		SameProcessor,
		SameOrHigherPriority,
		Any,
		AnyOrKeepSlice,
	}
}
