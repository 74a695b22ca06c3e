/*
 * Supplies a grid with one row per lineage of a field, using 1-based indices. Row 1 holds column
 * titles, column 1 holds lineage names, and data starts at row 2 and column 2. Columns begin with
 * the series and stat measures, followed by four statistics (Min, Max, Mean, StdDev) for each
 * track measure. Incoming display rows are remapped through Sorter before lookup. Time-series
 * values are read at the viewer's current time point relative to each lineage's start.
 */
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Utility;
using Syncfusion.Windows.Forms.Grid;

namespace ValbeVio.MainGUI.Views.Imaging
{
    internal class LineageGridSource : AGridSource
    {
        private FieldLineageInfo info;

        /// <summary>
        /// One extra row for the title row; the extra column holds names.
        /// </summary>
        public override int RowCount { get { return info.Lineages.Length + 1; } }
        public override int ColCount { get { return titles.Count + 1; } }

        private List<string> titles = new List<string>();
       
        public LineageGridSource(ExpDataViewer viewer, string name, FieldLineageInfo info)
        {
            Viewer = viewer;
            Name = name;
            Group = info.Fov;

            this.info = info;

            // Title order sets the column order: series measures, then stat measures, then four
            // entries per track measure.
            titles = new List<string>(info.SeriesMeasures.Concat(info.StatMeasures));

            for (int i = 0; i < info.TrackMeasures.Length; i++)
            {
                titles.Add(info.TrackMeasures[i] + " [Min]");
                titles.Add(info.TrackMeasures[i] + " [Max]");
                titles.Add(info.TrackMeasures[i] + " [Mean]");
                titles.Add(info.TrackMeasures[i] + " [StdDev]");
            }

            int[] ids = new int[info.Lineages.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                // Each lineage is identified to Init by its root's sample id, in lineage order.
                ids[i] = info.Lineages[i].Root.SampleID;
            }

            Init(ids);
        }
        
        public override DravoNia.Modeling.IModel GetModel(int row)
        {
            row = Sorter[row];

            var lin = GetLineage(row);

            if (lin != null)
                return lin.Root;

            return null;
        }

        private DravoNia.Imaging.LineageInfo GetLineage(int row)
        {
            // Row 2 is the first lineage; the title row and anything out of range give null.
            row -= 2;
            if (row < 0 || row >= info.Lineages.Length)
                return null;

            return ((FieldLineageInfo)info).Lineages[row];
        }

        public override bool IsColNumeric(int col)
        {
            return col.Between(2, ColCount);
        }

        public override double GetCellValue(int row, int col)
        {
            if (IsColNumeric(col))
            {
                row = Sorter[row];
                return GetNumeric(row, col);
            }

            return double.NaN;
        }

        public override string GetCellText(int row, int col, GridStyleInfo style)
        {
            row = Sorter[row];

            if (col == 1)
            {
                if (row == 1)
                {
                    return "Name";
                }

                var lin = GetLineage(row);

                if (lin != null)
                {
                    // Root names containing "Track" are shown with that word replaced by
                    // "Lineage"; other names become "Lineage" plus the root's sample id.
                    if (!lin.Root.Name.Contains("Track"))
                        return "Lineage " + lin.Root.SampleID;

                    return lin.Root.Name.Replace("Track", "Lineage");
                }

                return null;
            }

            if (row == 1)
            {
                return titles[col - 2];
            }

            double d = GetNumeric(row, col);

            return FormatVal(d, style);
        }

        protected double GetNumeric(int row, int col)
        {
            row -= 2;
            col -= 2;

            var lin = info.Lineages[row];

            // Counts the columns that are not track statistics. With 2 series, 1 stat and 2 track
            // measures, there are 11 titles and dataCols = 3.
            int dataCols = titles.Count - 4 * info.TrackMeasures.Length;

            // Columns below the series and stat measure count are looked up by title in the
            // per-lineage data; later columns are track statistics.
            if (col < dataCols)
            {
                double[] data;

                if (!lin.Data.TryGetValue(titles[col], out data))
                    return double.NaN;

                // A single value is shown no matter what the current time is.
                if (data.Length == 1)
                    return data[0];

                // map the current time point onto the lineage data relative to the lineage start time
                int frame = Viewer.t - lin.Root.T;

                // validate bounds
                if (frame >= 0 && frame < data.Length)
                    return data[frame];

                return double.NaN;
            }

            // Continuing the example, grid column 7 gives col 5 after the -2 offset and 2 after
            // subtracting dataCols. That selects track measure 0 (2 / 4) and statistic 2 (2 % 4),
            // its Mean.
            col -= dataCols;

            RunningStats stats;

            // The measure name comes from the lineage's own site and not from info.TrackMeasures.
            if (!lin.Stats.TryGetValue(lin.Site.TrackMeasures[col / 4], out stats))
                return double.NaN;

            switch (col % 4)
            {
                case 0: return stats.Min;
                case 1: return stats.Max;
                case 2: return stats.Mean;
                case 3: return stats.StdDev;

                default: return double.NaN;
            }
        }

        public override string FormatVal(double val, GridStyleInfo style)
        {
            // NaN and fractional values use the base formatting; whole numbers like 3.0 show as
            // "3" with the "Standard" style.
            if (double.IsNaN(val) || val != System.Math.Truncate(val))
                return base.FormatVal(val, style);

            if (style != null)
                style.BaseStyle = "Standard";

            return ((int)val).ToString();
        }

        /// <summary>
        /// Returns true only when this method has applied a style: "Title" for the header row,
        /// "Name" for the name column.
        /// </summary>
        public override bool FormatRange(int row, int col, GridStyleInfo style)
        {
            if (row == 1)
            {
                style.BaseStyle = "Title";
                return true;
            }

            if (col == 1)
            {
                style.BaseStyle = "Name";
                return true;
            }

            return false;
        }
    }
}
