namespace DravoNia.Utility.Values
{
	/// <summary>
	/// Who sees a recipe parameter. Levels above None are shown when they are at most the current
	/// view level, so lower levels are more basic: All and ALWAYS_VISIBLE show everywhere,
	/// Advanced only in the advanced view. Hide and REPORT_HIDDEN are never shown.
	/// </summary>
	public enum ParameterVisibility
	{
		Hide = -2,
		REPORT_HIDDEN = -1,
		None = 0,
		ALWAYS_VISIBLE = 1,
		All = 2,
		Primary = 3,
		Default = 4,
		FullByPriority = 5,
		Advanced = 6,
	}
}
