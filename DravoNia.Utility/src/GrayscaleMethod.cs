namespace DravoNia.Utility
{
	/// <summary>
	/// How ImageUtil.GetGrayscale turns colour into gray. Y, ITU and Default are the luma
	/// weighting (ISO); Intensity and Equal the plain average (Avg).
	/// </summary>
	public enum GrayscaleMethod
	{
		ISO = 0,
		Y = ISO,
		ITU = ISO,
		Default = ISO,
		Avg = 1,
		Intensity = Avg,
		Equal = Avg,
		MinMax = 2,
		Max = 3,
		Red = 4,
		Green = 5,
		Blue = 6,
	}
}
