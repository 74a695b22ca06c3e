/*
 * Models a rectangular well plate as a grid of sample positions built once in the constructor.
 * Each well gets a label and a centre point from its row and column. Wells are laid edge to edge,
 * with a pitch equal to the well diameter. Callers read wells back through GetPosition, which
 * bounds-checks the indexes.
 */
using System.Windows.Media;

namespace ValbeVio.MainGUI.Model.BioCT
{
    public class WellPlateVessel : Vessel
    {
        #region Private Fields
        private SamplePosition[,] positions;
        #endregion

        #region Public Properties

        public override VesselType ContainerType
        {
            get
            {
                return VesselType.Well;
            }
        }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        public override int ItemCount
        {
            get
            {
                return RowCount * ColumnCount;
            }
        }

        public float WellDiameter { get; private set; }
        #endregion
        
        #region Construtors
        public WellPlateVessel(string id, string name, float width, float height, ImageSource macroImage, int rows, int columns, float diameter)
            : base(id, name, width, height, diameter, diameter, macroImage)
        {
            RowCount = rows;
            ColumnCount = columns;
            WellDiameter = diameter;

            // The array is filled in full here and never resized, so RowCount and ColumnCount stay
            // in step with it.
            positions = new SamplePosition[rows, columns];

            float sampleWidth = WellDiameter;
            float sampleHeight = WellDiameter;
            // Offsetting by half a diameter puts each coordinate at a well's centre, not its
            // corner.
            float offsetX = WellDiameter / 2;
            float offsetY = WellDiameter / 2;

            //For calculating the number of digits for alphanumeric identification of position
            int numberOfColume = ColumnCount;
            // Builds the numeric format for the column part of the label; for 12 columns the loop
            // runs once and gives "00", so labels read A01 to A12, while 9 columns keeps "0" and
            // gives A1 to A9.
            string zeroConcat = "0";
            while (numberOfColume >= 10)
            {
                zeroConcat += "0";
                numberOfColume = numberOfColume % 10;
            }

            // Plates of up to six wells use plain row-major numbers, so a 2x3 plate gives 1 to 6;
            // larger plates use a row letter plus a column number.
            bool useAlphaNumericIdent = this.ItemCount > 6;

            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    string sampleID;
                    if (useAlphaNumericIdent)
                    {
                        sampleID = string.Format("{0}{1:" + zeroConcat + "}", (char)(r + 'A'), c + 1);
                    }
                    else
                    {
                        sampleID = (r * ColumnCount + c + 1).ToString();
                    }
                    
                    // For diameter 9, well (row 1, column 2) gets centre x = 4.5 + 9*2 = 22.5 and
                    // y = 4.5 + 9*1 = 13.5.
                    positions[r, c] = new SamplePosition(sampleID, offsetX + sampleWidth * c, offsetY + sampleHeight * r, 
                                                         diameter, diameter);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns null instead of throwing when either index falls outside the grid.
        /// </summary>
        public SamplePosition GetPosition(int row, int column)
        {
            if (isValidPosition(row, column))
            {
                return positions[row, column];
            }

            return null;
        }
        #endregion

        #region Private Methods
        private bool isValidPosition(int row, int column)
        {
            return (row >= 0 && column >= 0) && (row < positions.GetLength(0) && column < positions.GetLength(1));
        }
        #endregion
    }
}
