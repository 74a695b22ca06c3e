/*
 * Supplies stitching geometry for a grid of shots. Image and shot sizes come from the constructor,
 * while grid size and overlap come from the region info. Each shot's position is read from a
 * per-channel offset table when one is given, and otherwise computed from the grid.
 */
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using System.Drawing;

namespace DravoNia.Imaging.Codecs.AeJson
{
    class ShotProvider : IStitchInfo
    {
        private StitchRegionInfo Info;
        private PathProvider Paths;
        /// <summary>
        /// Indexed by channel, then by [col, row]; it may be null.
        /// </summary>
        private Point[][,] Offsets;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int ShotWidth { get; private set; }
        public int ShotHeight { get; private set; }
        public int NumCols { get { return Info.ColCount; } }
        public int NumRows { get { return Info.RowCount; } }
        public int Overlap { get { return Info.OverlapWidth; } }
        public string BasePath { get { return Paths.BasePath; } }

        private ShotProvider() { }

        public ShotProvider(StitchRegionInfo info, PathProvider paths, Point[][,] offsets,
            int shotWidth, int shotHeight, int totalWidth, int totalHeight)
        {
            this.Info = info;
            this.Paths = paths;
            this.Offsets = offsets;
            this.ShotWidth = shotWidth;
            this.ShotHeight = shotHeight;
            this.Width = totalWidth;
            this.Height = totalHeight;
        }

        /// <summary>
        /// Only z 0 and t 0 with a channel passing Between(0, 2) count as present.
        /// </summary>
        public bool IsMissing(int z, int t, int c)
        {
            return (z != 0 || t != 0 || !c.Between(0, 2));
        }

        public Point GetOffset(int z, int t, int c, int col, int row)
        {
            if (Offsets == null)
            {
                // Shots step by their size minus the overlap, e.g. ShotWidth 1000, OverlapWidth
                // 100, col 3 gives x 2700.
                return new Point(col * (ShotWidth - Info.OverlapWidth), row * (ShotHeight - Info.OverlapHeight));
            }
            else
            {
                // The channel is passed through Clamp with the last table index before indexing.
                c = c.Clamp(Offsets.Length - 1);
                return Offsets[c][col, row];
            }
        }

        public string GetOffsetPath(int z, int t, int c, int col, int row)
        {
            // z, t and c are ignored, so the path depends only on grid position.
            return Paths.GetOffsetPath(col, row);
        }

        /// <summary>
        /// Returns this same instance, so a "clone" shares all state with the original.
        /// </summary>
        public IStitchInfo Clone() { return this; }
    }
}
