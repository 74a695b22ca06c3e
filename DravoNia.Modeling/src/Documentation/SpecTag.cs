namespace DravoNia.Modeling.Documentation
{
	/// <summary>Named specification IDs for <see cref="SpecAttribute"/>; R73 is requirement 73.</summary>
	public static class SpecTag
	{
		public const int R73 = 73;
	}
}
