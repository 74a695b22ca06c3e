using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Linq;

namespace DravoNia.Imaging.Codecs.AeJson
{
  /// <summary>
  /// Store parameters and methods describing how to piece together
  /// a rectangular mosaic image from multiple tiled files.
  /// </summary>
  struct StitchRegionInfo
  {

    #region Boilerplate 
    /// <summary>
    /// Required.Always makes deserialization fail when any of path, tile_x, tile_y, tile_columns or
    /// tile_rows is absent.
    /// </summary>
    [JsonProperty ("name")]
    public string DocType;
    [JsonProperty ("version")]
    public string DocTypeVersion;
    [JsonProperty ("date")]
    public DateTimeOffset Date;
    #endregion


    /// <summary>
    /// The file path pattern. 
    /// </summary>
    [JsonProperty ("path", Required = Required.Always)]
    public string PathPattern;

    [JsonProperty ("tile_x", Required = Required.Always)]
    public int StartCol;

    [JsonProperty ("tile_y", Required = Required.Always)]
    public int StartRow;

    /// <summary>
    /// How many cols of tiles to stitch into one assembled unit.
    /// </summary>
    [JsonProperty ("tile_columns", Required = Required.Always)]
    public int ColCount;

    /// <summary>
    /// How many rows of tiles to stitch into one assembled unit.
    /// </summary>
    [JsonProperty ("tile_rows", Required = Required.Always)]
    public int RowCount;

    /// <summary>
    /// Tile size and overlap are optional and default to 0 when absent.
    /// </summary>
    [JsonProperty ("tile_width")]
    public int ShotWidth;

    [JsonProperty ("tile_height")]
    public int ShotHeight;

    /// <summary>
    /// Number of horizontal pixels to overlap between tiles.
    /// </summary>
    [JsonProperty ("overlap_width")]
    public int OverlapWidth;

    /// <summary>
    /// Number of vertical pixels to overlap between tiles.
    /// </summary>
    [JsonProperty ("overlap_height")]
    public int OverlapHeight;

    [JsonProperty ("mode")]
    public string Mode;

    /// <summary>
    /// Deserialization goes through Newtonsoft's conversion for System.Drawing.Color.
    /// </summary>
    [JsonProperty ("null_color")]
    public Color Background;
  }

}
