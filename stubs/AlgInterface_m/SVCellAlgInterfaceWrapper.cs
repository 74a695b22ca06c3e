// Stands in for AlgInterface_m.SVCellAlgInterfaceWrapper, the managed face of the native algorithm library.
// Members are those the parts call; each says whether it computes for real or is a plain stand-in.
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        /// <summary>
        /// Plain stand-in for automatic tile stitching (no image registration): tiles, ordered column by column
        /// (index = col * numRows + row), are placed at their nominal stage positions on the grid, each step being
        /// the tile size less the given overlap. Fills xCoords/yCoords with the tiles' top-left corners.
        /// </summary>
        public static bool AutoImageStitching(SVImage[] images, int numCols, int numRows, int overlapX, int overlapY, int[] xCoords, int[] yCoords)
        {
            if (images == null || xCoords == null || yCoords == null || numCols <= 0 || numRows <= 0)
                return false;
            int n = numCols * numRows;
            if (images.Length < n || xCoords.Length < n || yCoords.Length < n || images[0] == null)
                return false;
            int stepX = images[0].Width - overlapX, stepY = images[0].Height - overlapY;
            if (stepX <= 0 || stepY <= 0)
                return false;
            for (int col = 0, i = 0; col < numCols; ++col)
                for (int row = 0; row < numRows; ++row, ++i)
                {
                    xCoords[i] = col * stepX;
                    yCoords[i] = row * stepY;
                }
            return true;
        }
    }
}
