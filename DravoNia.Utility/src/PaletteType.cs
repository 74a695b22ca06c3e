namespace DravoNia.Utility
{
	/// <summary>
	/// Kind of a bitmap palette (ImageUtil.GetPaletteType): none, gray levels equal to their
	/// index (Regular), other gray levels (Grayscale), or any colour (Color).
	/// </summary>
	public enum PaletteType
	{
		None,
		Regular,
		Grayscale,
		Color,
	}
}
