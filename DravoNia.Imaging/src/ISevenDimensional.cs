namespace DravoNia.Imaging
{
	/// <summary>
	/// An object placed in the seven dimensions of a field (mask, z, t, ...) through its SevenDimensional;
	/// SevenDimManager files overlays by SevenDim.MaskID, Z and T.
	/// </summary>
	public interface ISevenDimensional
	{
		SevenDimensional SevenDim { get; }
	}
}
