namespace DravoNia.Imaging.Readers
{
    /// <summary>Field types of TIFF directory entries (TIFF 6.0 and BigTIFF codes).</summary>
    public enum TiffDataType : ushort
    {
        NoType = 0, Byte = 1, Ascii = 2, Short = 3, Long = 4, Rational = 5, Sbyte = 6, Undefined = 7,
        SShort = 8, SLong = 9, SRational = 10, Float = 11, Double = 12, Ifd = 13, Indirect = 14,
        Long8 = 16, SLong8 = 17, Ifd8 = 18
    }

    /// <summary>TIFF compression schemes. Unknown asks the reader to guess; LZ4 is this program's own code.</summary>
    public enum TiffCompression : ushort
    {
        Unknown = 0, None = 1, Uncompressed = None, Lzw = 5, PackBits = 32773, LZ4 = 34925
    }
}
