namespace DravoNia.Utility
{
	/// <summary>
	/// A colour component of a 32-bit bitmap; the value is its byte offset in a BGRA pixel.
	/// Luminance is no offset: ImageUtil computes it from the three colours.
	/// </summary>
	public enum RGB
	{
		Luminance = -1,
		Blue = 0,
		Green = 1,
		Red = 2,
		Alpha = 3,
	}
}
