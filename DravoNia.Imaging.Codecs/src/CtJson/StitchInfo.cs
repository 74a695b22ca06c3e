using System.Drawing;
using DravoNia.Imaging.Codecs.AeJson;

namespace DravoNia.Imaging.Codecs.CtJson {
  // Describes how the separate tiled TIFFs of a single channel are stitched together into a whole.
  public class StitchInfo : IStitchInfo {
    /// <summary>
    /// Built from the channel and base path in the public constructor, so it is only null when the
    /// private constructor is used.
    /// </summary>
    internal PathProvider Paths; // This is the class which will calculate a path to the right tif
    // The various properties are wrappers around the data read from the json file
    public Channel Chan { get; private set; }
    public int Width { get { return Chan.Fov.Width; } }
    public int Height { get { return Chan.Fov.Height; } }
    public int ShotWidth { get { return Chan.Fov.TileWidth; } }
    public int ShotHeight { get { return Chan.Fov.TileHeight; } }
    public int NumCols { get { return Chan.Fov.TileCols; } }
    public int NumRows { get { return Chan.Fov.TileRows; } }
    public int Overlap { get { return Chan.Fov.TileOverlap; } }
    public string BasePath { get { return Paths.BasePath; } } // The base path the tile paths are resolved against
    public bool GetPathRequiresSearch { get { return Paths.IsSearchRequired; } } // True if the path pattern needs a search to resolve
    private StitchInfo() { }
    // Creates a new StitchInfo, which will know how to find the right tif and can calculate the offset
    // Chan contains data read from the json file
    public StitchInfo(Channel chan, string basePath) {
      Chan = chan;
      Paths = new PathProvider(chan, basePath);
    }
    // Doesn't copy anything. Simply returns itself.
    public IStitchInfo Clone() { return this; }

    //This informs the tiled image what indexes (z,t,c) are missing
    public bool IsMissing(int z, int t, int c) {
      // The channel index is ignored, because a StitchInfo describes a single channel and only z
      // and t can be missing.
      return Chan.IsMissing(z, t);
    }
    // This function calculates the offset for a tile.
    public Point GetOffset(int z, int t, int c, int col, int row) {
      // Each step is one tile minus the overlap, so with 512-pixel tiles and a 64-pixel overlap,
      // column 2 starts at x = 2 * 448 = 896.
      return new Point(col * (Chan.Fov.TileWidth - Chan.Fov.TileOverlap), row * (Chan.Fov.TileHeight - Chan.Fov.TileOverlap));
    }
    // This simply invokes GetPath of the internal PathProvider
    public string GetOffsetPath(int z, int t, int c, int col, int row) { return Paths.GetPath(z, t, col, row); }
  } // class
} // namespace
