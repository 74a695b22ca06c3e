/*
 * Wraps one imaging feature as a cell on a track plot, taking its column from the feature's T
 * value and its row from the line that owns it.
 */
namespace ValbeVio.SVTracking.TrackEditing
{
    using DravoNia.Imaging;
    using System.Drawing;

    public class TrackPlotCell
    {
        private TrackPlotLine _parentLine;
        private DravoNia.Imaging.Feature _parentRef;
        private Color _color;
        private int _col;

        public TrackPlotCell(DravoNia.Imaging.Feature feature, TrackPlotLine parentLine)
        {
            this._parentRef = feature;
            // The column starts at the feature's T but can later be reassigned through Col without
            // changing the feature.
            this._col = feature.T;
            this._parentLine = parentLine;
            this._color = Color.Black;
        }

        public int Col
        {
            get
            {
                return this._col;
            }
            set
            {
                this._col = value;
            }
        }

        public DravoNia.Imaging.Feature ParentFeature
        {
            get
            {
                return this._parentRef;
            }
        }

        public int Row
        {
            get
            {
                // A cell without a parent line reports row 0 instead of throwing.
                if (this._parentLine == null)
                {
                    return 0;
                }
                return this._parentLine.Row;
            }
        }
    }
}
