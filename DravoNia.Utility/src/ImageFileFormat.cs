namespace DravoNia.Utility
{
	/// <summary>
	/// Image file formats. Callers spell them two ways (TIFF and Tiff); both names are the same
	/// value. OME is OME-TIFF, PIC is the Bio-Rad format.
	/// </summary>
	public enum ImageFileFormat
	{
		UNKNOWN = 0,
		Unknown = UNKNOWN,
		RAW,
		Raw = RAW,
		RLE,
		Rle = RLE,
		BMP,
		TIFF,
		Tiff = TIFF,
		Tif = TIFF,
		GIF,
		JPEG,
		PNG,
		Png = PNG,
		OME,
		OmeTiff = OME,
		ND2,
		Nd2 = ND2,
		ICS,
		Ics = ICS,
		PIC,
		BioRad = PIC,
		AVI,
		Avi = AVI,
	}
}
