using DravoNia.Modeling;

namespace DravoNia.Imaging.Codecs.Embedded
{
  /// <summary>
  /// Compression method applied to mask chunks.
  /// </summary>
  public enum MaskCompression : ushort
  {
    /// <summary>
    /// Stored as a ushort in each chunk. Only the LZ4 and LZ4HC values cause the encoder to
    /// compress.
    /// </summary>
    Unknown = 0,
    NoCompression = 1,
    LZ4 = 2,
    LZ4HC = 3
  }
}
