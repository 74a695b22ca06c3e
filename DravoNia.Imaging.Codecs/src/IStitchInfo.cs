using System.Drawing;

namespace DravoNia.Imaging.Codecs
{
  /// <summary>
  /// Store parameters and methods describing how to piece together
  /// a rectangular mosaic image from multiple tiled files.
  /// </summary>
  public interface IStitchInfo
  {

    /// <summary>
    /// The width or height of the assembled rectangle. Once assembled,
    /// all files share this boundary, whether or not each file [based
    /// on its dimensions] would itself occupy that space.
    /// </summary>
    int Width { get; }

    /// <summary>
    /// The width or height of a tile file, before assembly.
    /// </summary>
    int ShotWidth { get; }
 
    /// <summary>
    /// Width and Height are the assembled size; ShotWidth and ShotHeight are the size of one tile
    /// file.
    /// </summary>
    int NumCols { get; }
   
    int Height { get; }
    int NumRows  { get; }

    int ShotHeight { get; }

    /// <summary>
    /// Number of horizontal pixels to overlap between tiles.
    /// </summary>
    int Overlap { get; }

    string BasePath { get; }

    /// <summary>
    /// z, t and c select the plane; col and row pick the tile within the mosaic.
    /// </summary>
    bool IsMissing (int z, int t, int c);

    Point GetOffset(int z, int t, int c, int col, int row);
    string GetOffsetPath(int z, int t, int c, int col, int row);
    IStitchInfo Clone ();


  }

  /// <summary>
  /// Sources of stitch information.
  /// </summary>
  public enum StitchAlignment
  {
    User = 0,
       
    Auto,

    Fixed,

    Default
  }
}
