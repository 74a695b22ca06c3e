namespace DravoNia.Utility
{
	/// <summary>
	/// Colour space of image components (ImageUtil.ParseColorDomain). RGB and Grayscale are the
	/// same values as Rgb and Monochrome; SpatialRgb is RGB used for spatial (X, Y, Z) axes.
	/// </summary>
	public enum ColorDomain
	{
		None,
		Unknown,
		Monochrome,
		Grayscale = Monochrome,
		Rgb,
		RGB = Rgb,
		SpatialRgb,
		Hsv,
		Hsl,
		Cmyk,
		Xyz,
		Lab,
		Luv,
		Yuv,
	}
}
