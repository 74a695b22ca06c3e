namespace DravoNia.Utility
{
	/// <summary>
	/// Stream compression known to StreamUtil. Any (also All and Unknown) detects the format when
	/// decoding and writes Gzip when encoding; Compressed is the default compression, Gzip.
	/// </summary>
	public enum CompressionType
	{
		None = 0,
		Uncompressed = None,
		Gzip = 1,
		GZip = Gzip,
		Compressed = Gzip,
		Zlib = 2,
		Deflate = 3,
		Bzip2 = 4,
		Lzma = 5,
		LZMA = Lzma,
		Lz4 = 6,
		Lempel_Ziv_Oberhumer = 7,
		Any = 8,
		All = Any,
		Unknown = Any,
	}
}
