using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Utility.Threading;
using DravoNia.Utility.Job;

using DravoNia.Imaging;
using DravoNia.Modeling;
using Syncfusion.Windows.Forms.Grid;

using ValbeVio.Imaging;
using ValbeVio.Presentation.Support;
using ValbeVio.MainGUI.Support;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Views.Imaging {
    // a source that contains the combined summary table with three header rows, object type colum and multiple result columns
    internal class SummaryGridSource : AGridSource {
        /// <summary>
        /// Shown in the Subset column for rows with no subset, which are the per-field total rows.
        /// </summary>
        private const string TotalString = "Total";

        // three rows that will eventually be interpreted as table header (first two)
        // and this is the row that will be involved in filtering
        internal List<RowInfo> Rows = new List<RowInfo>();

        // cached values (computed when data is being filtered)
        internal double[] ColStats;


        /// <summary>
        /// Column 0 is hidden; FOV, Subset, Count and Count % take columns 1 to 4 and measurements
        /// start at 5.
        /// </summary>
        public int FovCol = 1;
        public int SubsetCol = 2;
        public int CntCol = 3;
        public int CntPctCol = 4;
        public int MeasColOffset = 5; // add measurement columns starting from this column

        /// <summary>
        /// Gets the number of rows - minus 1 for the hidden row 0.
        /// </summary>
        public override int RowCount { 
            // Row 0 is hidden and not counted, so three initial rows give a count of 2.
            get { return Rows.Count - 1; }
        }

        /// <summary>
        /// Gets the number of cols.
        /// </summary>
        public override int ColCount {
            // With two measures and offset 5 this gives 6, the index of the last measurement
            // column, since column 0 is not counted.
            get { return Viewer.FieldMeasures.Count + MeasColOffset - 1; }
        }

        public int AllTotalCount
        {
            // Row 2 is the all-fields total row, so this count is the total over every field.
            get { return Rows[2].Count; }
            internal set { Rows[2].Count = value; }
        }

        public SummaryGridSource(ExpDataViewer viewer, GridControl grid, string name){
            Viewer = viewer;
            Grid = grid;
            Name = name;

            Ids = new HashSet<int>();
            Sel = new HashSet<int>();

            // Reinit needs Viewer and Grid, so it must run after they are assigned.
            Reinit();
        }

        protected override void Init(int[] ids) {
        }

        internal void Reinit() {
            using(new GridUpdateScope(Grid)) {
                // Starts with only the hidden row, the title row and the total row; data rows are
                // appended later.
                Rows = new List<RowInfo>(new RowInfo[]{new RowInfo(), new RowInfo(), new RowInfo()});
                // Every cached statistic is reset so new data cannot show stale totals.
                ColStats = new double[Viewer.FieldMeasures.Count];
                for (int i = 0; i < ColStats.Length; i++)
                {
                    ColStats[i] = double.NegativeInfinity;
                }

                Grid.ColHiddenEntries.Clear();
                Grid.RowHiddenEntries.Clear();
                // Subset, count and percentage columns start hidden; Update shows them once there
                // is data for them.
                Grid.HideCols[0] = true;
                Grid.HideCols[SubsetCol] = true;
                Grid.HideCols[CntCol] = true;
                Grid.HideCols[CntPctCol] = true;
                Grid.HideRows[0] = true;
                Grid.HideRows[1] = true;
                Grid.HideRows[2] = true;
            }
            // Hooking happens outside the update scope, after the grid layout is rebuilt.
            Viewer.HookupSummary(Grid);
            Hookup();
        }

        public override void UnhookGrid() {
            Viewer.UnhookSummary(Grid);
        }

        public override int GetId(int row) {
            // Rows 0 and 1 carry no data and out-of-range rows return -1; the total row 2 returns
            // its default Id.
            if(row<=1 || row>=Rows.Count) return -1;
            return Rows[row].Id;
        }

        public override IModel GetModel(int row) {
            if(row<=1 || row>=Rows.Count) return null;
            return Rows[row].Fov;
        }

        public override bool IsColNumeric(int col) {
            // Count, percentage and all measurement columns sort and align as numbers.
            return col.Between(CntCol,ColCount);
        }

        /// <summary>
        /// Examines the current cut-off values and hides/resets a row. Then it determines values for percentages and hides/displayes the percentages column.
        /// Also propagates the changes to all registered source controls
        /// </summary>
        internal void Update() {
            // redistribute percentages in each group
            int i = 2;
            // Each group is a total row (Sub null) followed by its subset rows; every subset row
            // gets its share of the group total.
            RowInfo ri; // rows of columns FOV, Subset, Count, Count %
            while (i < Rows.Count) {
                ri = Rows[i++]; // ++ because we want to skip the first row that will have the group value
                if (ri.Sub == null) { // .Sub is null for total row (content of this row is "first-willbe-total" for group first-willbe-total ) -- rows 2, 9, N in this exmaple (columns FOV, Subset, Count, Count % are here listed in this order for each row)
                    // A total of 3 with subsets of 1 and 2 gives percentages 1, 0.333 and 0.667; a
                    // zero total gives 0 everywhere to avoid dividing by zero.
                    int total = ri.Count;
                    ri.Pct = total > 0 ? 1 : 0;
                    for (; i < Rows.Count;i++) {
                        ri = Rows[i];
                        if(ri.Sub == null) break;
                        ri.Pct = total>0 ? (double)ri.Count / total : 0;
                    }
                }
            }

            // Update the grid
            Grid.ResetVolatileData();

            // auto-hide subset, pct, count (prevent annoying empty columns)
            bool some = AllTotalCount==0 || Viewer.sets.Count==0 || Viewer.xsets.ToArray().CountNotNull()==0;
            // The subset and percentage columns are hidden when nothing was counted or no subset
            // is defined, so they never show up empty.
            Grid.HideCols[SubsetCol] = some;
            Grid.HideCols[CntCol] = Viewer.ObjMeasures.Count==0;
            Grid.HideCols[CntPctCol] = some;
            Grid.HideRows[1] = Viewer.fovs.Count == 0;
            Grid.HideRows[2] = Viewer.fovs.Count == 0;
            // Shows every row again before the single-field case below hides the duplicate
            // all-fields rows.
            Grid.HideRows.ResetRange(1, Rows.Count - 1);
            // With one field, the all-fields total and its subset rows repeat that field's rows,
            // so they are hidden.
            if (Viewer.fovs.Count == 1) Grid.HideRows.SetRange(2, 2 + Viewer.xsets.ToArray().CountNotNull(), true);
            // Freezes the FOV column, and the Subset column too when it is shown.
            Grid.Cols.FrozenCount = Grid.HideCols[SubsetCol] ? 1 : 2;
            Grid.Rows.FrozenCount = 1;

            // resize the visible columns
            Grid.Model.ColWidths.ResizeToFit(GridRangeInfo.Cols(FovCol, CntPctCol));

            // need this (both branches) to force refresh (bug in grid control)
            Grid.SetRowHidden(Grid.RowCount, Grid.RowCount,true);
            Grid.SetRowHidden(Grid.RowCount, Grid.RowCount,false);
            if(Viewer.subs.Count==0 && Viewer.xsets.Count==0) {
                // Rows 3 to 9 are hidden and shown again to repaint the area beside the scroll bar
                // when there are no subsets.
                for(int lastRow = 3; lastRow<10; lastRow++) { // hack to clean behind the scrollbar
                    Grid.HideRows[lastRow] = true;
                    Grid.HideRows[lastRow] = false;
                }
            }
        }

        public override string GetCellText(int row, int col, GridStyleInfo style) {
            if (col >= MeasColOffset) {// figure out the measurement columns
                col -= MeasColOffset;
                // Underscores in measure names are shown as spaces in the title row.
                if (row == 1) return Viewer.FormatMeasureName(Viewer.FieldMeasures[col]).Replace('_', ' ');
                double val = Double.NaN;
                if (row == 2) {
                    // Row 2 shows the aggregate over all fields instead of a per-row value.
                    val = GetColStat(col);
                } else {
                    val = DataManager.Instance.GetValueAt(Viewer.FieldMeasures[col], Rows[row].Id, Viewer.z, Viewer.t);
					// "of XX" instead of "of Object"
					string fix = Viewer.FieldMeasures[col];
					// Scales using the text after the last " of ", e.g. "Mean of Area of Nucleus"
					// scales as "Nucleus".
					int lasttype = fix.ToLower().LastIndexOf( " of ");
					if( lasttype != -1)
						fix = fix.Slice(lasttype + 4);
					// GetCellValue scales with the full measure name instead, so the displayed and
					// sorted values may be scaled differently.
					val = Viewer.Scale(val, fix );
                }
                return FormatVal(val, style);
            }
            if (col == FovCol) { // Fov
                if (row == 1) return "FOV";
                if (Rows[row].Fov != null) {
                    if(style != null)
                        style.BaseStyle = "Name";
                    return Rows[row].Fov.Name;
                } else {
                    if(style != null)
                        style.BaseStyle = "Special";
                    // A row without a field is the combined row for all fields.
                    return "All";
                }
            }
            if (col == SubsetCol) { // Subset
                if (row == 1) return "Subset";
                if(style != null)
                    style.BaseStyle = "Special";
                if (Rows[row].Sub != null) {
                    return Rows[row].Sub.Name;
                } else {
                    return TotalString;
                }
            }
            if (col == CntCol) { // nObj
                if (row == 1) return "Count";
                int count = Rows[row].Count;
                // A negative count shows as an empty cell.
                return count >= 0 ? count.ToString() : null;
            }
            if (col == CntPctCol) { // % Match
                if (row == 1) return "Count %";
                double pct = Rows[row].Pct;
                // Percentages start at negative infinity for rows Update has not filled, and those
                // show as empty; NaN also passes this check.
                return !(pct < 0) ? FormatPct(pct, Rows[row].PctRounding) : null;
            }
            return null;
        }

        public override double GetCellValue(int row, int col) {
            // The title row has no numeric value.
            if (row == 1) return Double.NaN;

            double val = Double.NaN;

            if (col >= MeasColOffset) {
                col -= MeasColOffset; // shift to the measurement columns
                if (row == 2) {
					val = GetColStat( col );
				} else {
					val = DataManager.Instance.GetValueAt( Viewer.FieldMeasures[ col ], Rows[ row ].Id, Viewer.z, Viewer.t );
                    val = Viewer.Scale( val, Viewer.FieldMeasures[ col ] );
				}
                return val;
            }
            if (col == CntCol) {
                val = Rows[row].Count;
                return val >= 0 ? val : Double.NaN;
            }
            if (col == CntPctCol) {
                val = Rows[row].Pct;
                // Values are stored as fractions and returned scaled to 0 to 100.
                return val >= 0 ? 100 * val : Double.NaN;
            }
            return double.NaN;
        }

        private double GetColStat(int col) {
            double val = ColStats[col];
            if (double.IsNegativeInfinity(val)) {
                string measure = Viewer.FieldMeasures[col];
                var vals = new List<double>();
                // Only per-field total rows (field set, no subset) count, so subset rows never add
                // to the total twice.
                for (int i = 3; i < Rows.Count; i++) // row 0 is hidden, skip 1 (title) and 2 (metadata)
                    if (Rows[i].Fov != null && Rows[i].Sub == null) // skip total rows , sum (or average) only fov rows
                        vals.Add(Viewer.Scale(DataManager.Instance.GetValueAt(measure, Rows[i].Id, Viewer.z, Viewer.t)
                                , measure));
                // Measures named "Mean of" are averaged across fields, all others summed; no
                // matching rows gives NaN, which is cached and shown as empty.
                val = vals.Count > 0 ?
                          (measure.Contains("Mean of") ?
                              Statistics.CalcMean(vals) : Statistics.CalcSum(vals)) // average the means, sum the total sums
                          : Double.NaN;
                ColStats[col] = val;
            }
            return val;
        }

        public override string FormatVal(double val, GridStyleInfo style) {
            if (style != null)
                style.BaseStyle = "Standard";
            // NaN shows as an empty cell; other values use the viewer's number format.
            return !Double.IsNaN(val) ? val.ToString(Viewer.format) : "";
        }

        internal string FormatPct(double val) {
            // Zero or negative shows "0 %"; under 1 % keeps one decimal, so 0.0042 shows "0.4 %";
            // otherwise it rounds to a whole percent, so 0.256 shows "26 %".
            if (val <= 0)
                return "0 %";
            if (val < 0.01)
                return String.Format("{0:0.#} %",Math.Round(val * 100, 1));
            return String.Format("{0} %", Math.Round(val * 100));
        }
        internal string FormatPct(double val, int rounding) {
            // A negative rounding value falls back to the computed format; otherwise the rounding
            // number itself is printed in place of the value.
            if (rounding < 0) return FormatPct(val);
            if (val <= 0)
                return "0 %";
            if (val < 0.01)
                return String.Format("0.{0} %", rounding);
            return String.Format("{0} %", (rounding));
        }

        public override bool FormatRange(int row, int col, GridStyleInfo style) {
            if (row == 1) {
                style.BaseStyle = "Title";
                return true;
            }

            // Data rows take their own back colour before any column rule, so the column styles
            // below apply only to the title-free rows 0 and 2.
            if (row.Between(3,Rows.Count-1)) {
                style.BackColor = Rows[row].BackColor;
                return true;
            }

            // special formatting for Fov (or total rows) and Subset columns
            if (col == FovCol || col == SubsetCol) {
                style.BaseStyle = "Name";
                return true;
            }

            if (col == CntCol) {
                style.BaseStyle = "Count";
                return true;
            }

            return false;
        }
        public override SVAction GetActionDeleteColumn(int col) {
            if (col >= MeasColOffset) {
                col -= MeasColOffset; // shift to the measurement columns
                if (col < Viewer.FieldMeasures.Count) {
                    // Builds one delete action per data row, so the whole column is removed as a
                    // single action.
                    var list = new List<SVAction>(Rows.Count - 3);
                    for (int i = 3; i < Rows.Count; i++) {
                        list.Add(new DeleteMeasurementAction(GetModel(i), Viewer.FieldMeasures[col], "Delete Measurement"));
                    }
                    return new SVActionSequence("Delete Entire Column", list);
                }
            }
            return null;
        }
        public override void Sort(SortColumns sc) {
        }
    }


    /// <summary>
    /// Container used by SummaryGrid to sort the grid easily.
    /// Visual in nature, not useful for anything else.
    /// </summary>
    internal class RowInfo {
        public Field Fov;
        public Subset Sub;
        /// <summary>
        /// Int32.MinValue marks rows that carry no real Id, such as the header and total rows.
        /// </summary>
        public int Id = Int32.MinValue;
        public int Count;
        /// <summary>
        /// Negative infinity means the percentage is not computed yet and is shown as empty.
        /// </summary>
        public double Pct = Double.NegativeInfinity;
        /// <summary>
        /// -1 selects the computed percentage format in FormatPct.
        /// </summary>
        public int PctRounding = -1;
        public Color BackColor = Color.Empty;

        public RowInfo() { }

        public RowInfo(int id, Field fov, Subset sub, int count, Color color) {
            Id = id;
            Fov = fov;
            Sub = sub;
            Count = count;
            BackColor = color;
        }

        public override string ToString() {
            // Rows with Id below 1 print as empty brackets.
            return Id >= 1 ? 
                String.Format("[ {0} ][ {1} ][ {2} ][ {3} ]", Id, Fov == null ? "" : Fov.Name, Sub == null ? "" : Sub.Name, Count) // must be in order to match columns in GetValueAt
                : "[  ][  ][  ][  ]";
        }
    }
    /// <summary>
    /// Tracks whether an update is running and when the last one finished, to limit how often
    /// updates happen.
    /// </summary>
    public class UpdateState {
        DateTime lastUpdateTime = DateTime.MinValue;
        bool updating = false;
        bool lastUpdateSkipped = false;

        public bool Updating { get { return updating; } set { updating = value; } }
        public DateTime LastUpdateTime { get { return lastUpdateTime; } set { lastUpdateTime = value; } }
        public bool LastUpdateSkipped { get { return lastUpdateSkipped; } set { lastUpdateSkipped = value; } }

        public void StartUpdate() {
            Updating = true;
            LastUpdateSkipped = false;
        }
        public void FinishUpdate() {
            Updating = false;
            // The interval counts from the end of the last update, not its start.
            LastUpdateTime = DateTime.Now;
        }

        public bool CanUpdate(int minInterval) {
            // Returns false while an update runs or if fewer than minInterval milliseconds have
            // passed since the last finish.
            return !Updating && (DateTime.Now - LastUpdateTime).TotalMilliseconds >= minInterval;
        }
    }
}
