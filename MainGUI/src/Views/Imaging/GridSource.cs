/*
 * Drives virtual-mode grids that show one row per sample id: each source answers the grid's row,
 * column and cell queries from its id list and keeps its own sort order. Init copies the look and
 * selection mode of the viewer's summary grid. It sorts with the order the viewer stores under the
 * source's Name, then hooks the query events. A display row goes through Sorter to a slot in
 * RowIdMap, where slots 0 and 1 stand for header rows and later slots hold ids. The feature
 * subclasses read names and measure values for those ids from the data manager.
 */
using System;
using System.Collections.Generic;
using DravoNia.Modeling;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility;
using System.Drawing;
using DravoNia.Utility.Job;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Subclasses supply the counts and cell content, while this base owns the id map, the sort
    /// order, the selection and the grid wiring.
    /// </summary>
    internal abstract class AGridSource
    {
        protected ExpDataViewer Viewer;

        public GridControl Grid;
        public string Name;
        public IModel Group;
        
        /// <summary>
        /// Ids holds the distinct ids shown. Sel holds the ids that DataLinker reported as selected
        /// when Init ran, limited to Ids, and SendSelectedToTop moves them up.
        /// </summary>
        public HashSet<int> Ids;
        public HashSet<int> Sel;

        /// <summary>
        /// Maps a display row to a RowIdMap slot; it starts empty, which maps every row to itself.
        /// </summary>
        protected Indexer Sorter = new Indexer();
        /// <summary>
        /// Slots 0 and 1 stand for the header and title rows; the ids follow from slot 2 in the
        /// order passed to Init.
        /// </summary>
        protected int[] RowIdMap;
        protected Dictionary<int, int> IdRowMap;

        protected AGridSource() { }
        #region Abstract API
        public abstract int RowCount { get; }
        public abstract int ColCount { get; }

        public abstract IModel GetModel(int row);

        public abstract bool IsColNumeric(int col);
        public abstract double GetCellValue(int row, int col);
        public abstract string GetCellText(int row, int col, GridStyleInfo style);
        #endregion

        /// <summary>
        /// Viewer and Name must be set first, since the sort lookup and the grid setup both read
        /// them; the feature constructor calls this last.
        /// </summary>
        protected virtual void Init(int[] ids)
        {
            Ids = new HashSet<int>(ids);
            Sel = new HashSet<int>(DataLinker.Instance.GetSelectedSamples());
            Sel.IntersectWith(Ids);
            // add space for titles
            RowIdMap = new int[ids.Length + 2];
            // With ids {7, 9} this gives RowIdMap [0, 0, 7, 9].
            ids.CopyTo(RowIdMap, 2);

            // determine sort order
            SortColumns cols;
            // Sources with the same Name share one order through Viewer.sorting; when none is
            // stored, column 1 ascending is stored and used.
            if (!Viewer.sorting.TryGetValue(Name, out cols))
            {
                cols = new SortColumns(1, ListSortDirection.Ascending);
                Viewer.sorting[Name] = cols;
            }
            Sort(cols);

            // create grid
            Grid = new GridControl();
            // Grid lines, selection colour, base styles, hidden header row or column and selection
            // mode are copied from the viewer's summary grid so the tables look alike.
            GridControl gRef = Viewer.summarySrc.Grid;
            using (new GridUpdateScope(Grid, false))
            {
                Grid.ThemesEnabled = false;
                Grid.Properties.GridLineColor = gRef.Properties.GridLineColor;
                Grid.AlphaBlendSelectionColor = gRef.AlphaBlendSelectionColor;
                Grid.VerticalThumbTrack = true;
                Grid.HorizontalThumbTrack = true;
                Grid.Model.Options.DisplayEmptyColumns = true;
                Grid.Model.Options.DisplayEmptyRows = true;
                Grid.Model.Options.ExcelLikeCurrentCell = true;
                Grid.Model.Options.SelectCellsMouseButtonsMask = MouseButtons.Left;
                Grid.Model.Options.ListBoxSelectionMode = SelectionMode.MultiExtended;
                Grid.Model.Options.MulitExtendedArrowKeySelect = false;
                Grid.Dock = DockStyle.Fill;

                // copy styles
                Grid.BaseStylesMap = (GridBaseStylesMap)gRef.BaseStylesMap.Clone();
                Grid.BaseStylesMap["Standard"].StyleInfo.Format = Viewer.format;

                // header row
                Grid.RowHiddenEntries.Clear();
                Grid.ColHiddenEntries.Clear();
                if (gRef.HideRows[0])
                {
                    Grid.HideRows[0] = true;
                }
                if (gRef.HideCols[0])
                {
                    Grid.HideCols[0] = true;
                }

                // frozen cols/rows
                Grid.Cols.FrozenCount = 1;
                Grid.Rows.FrozenCount = 1;

                Grid.ResizeColsBehavior |= GridResizeCellsBehavior.OutlineHeaders;
                Grid.ResizeRowsBehavior = GridResizeCellsBehavior.None;
                Grid.RowHeights[0] = Grid.RowHeights[1];    // match header and filename height
                Grid.RowHeights[1] += 3;                    // add some padding
                Grid.Model.Options.WrapCell = false;
                Grid.BaseStylesMap["Standard"].StyleInfo.Trimming = StringTrimming.EllipsisCharacter;
                // With a base height of 20, the title row becomes 23, goes back to 20 and then
                // becomes 100 when the header is not single-line.
                if (!Viewer.IsSingleLineHeader)
                {
                    Grid.RowHeights[1] -= 3;                // remove padding
                    Grid.RowHeights[1] *= 5;                // the header allows 5 lines out of the box
                }
                // Columns 2 through ColCount hold measures and take the viewer's width; column 1
                // is then set wider for names.
                for (int i = 0; i < ColCount - 1; i++)
                {
                    Grid.ColWidths[i + 2] = Viewer.colWidth;
                }
                Grid.ColWidths[1] = 180;    // name/time column

                // selections
                Grid.AllowSelection = gRef.AllowSelection;
                // Selected ids are turned into display rows through the lookup, so the highlight
                // follows the sorted order; this runs only when whole-row selection is allowed.
                if (Sel.Count > 0 && (Grid.AllowSelection & GridSelectionFlags.Row) != 0)
                {
                    Dictionary<int, int> rowLookup = GetRowLookup();
                    foreach (int id in Sel)
                    {
                        Grid.Selections.Add(GridRangeInfo.Row(rowLookup[id]));
                    }
                }
            }

            Grid.ReadOnly = Viewer.ReadOnly;
            Grid.BackColor = Viewer.suspendZT ? System.Drawing.Color.LightGray : System.Drawing.Color.White;

            // Viewer wiring happens after the update scope has closed, and the virtual-mode query
            // handlers are attached last.
            Viewer.HookupGrid(Grid, false);
            Hookup();
        }

        /// <summary>
        /// Removing each handler before adding it keeps it attached once, so Hookup can run again
        /// without doubling the events.
        /// </summary>
        protected void Hookup()
        {
            if (Grid == null)
            {
                return;
            }

            Grid.QueryRowCount -= HandleQueryRowCount;
            Grid.QueryColCount -= HandleQueryColCount;
            Grid.QueryCellInfo -= HandleQueryCellInfo;

            Grid.QueryRowCount += HandleQueryRowCount;
            Grid.QueryColCount += HandleQueryColCount;
            Grid.QueryCellInfo += HandleQueryCellInfo;
        }

        public virtual void UnhookGrid()
        {
            Viewer.UnhookGrid(Grid);
        }
        #region Manage Grid
        private void HandleQueryRowCount(object sender, GridRowColCountEventArgs e)
        {
            e.Count = RowCount;
            e.Handled = true;
        }

        private void HandleQueryColCount(object sender, GridRowColCountEventArgs e)
        {
            e.Count = ColCount;
            e.Handled = true;
        }


        private void HandleQueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
        {
            // An index of -1 marks a row-wide or column-wide style query, which goes to
            // FormatRange; other cells inside the counts get their text from GetCellText, and null
            // shows as empty.
            if (e.RowIndex == -1 || e.ColIndex == -1)
            {
                e.Handled = FormatRange(e.RowIndex, e.ColIndex, e.Style);
            }
            else if (MathUtil.Between(e.RowIndex, 1, RowCount) && MathUtil.Between(e.ColIndex, 1, ColCount))
            {
                e.Style.Text = GetCellText(e.RowIndex, e.ColIndex, e.Style) ?? "";
                e.Handled = true;
            }
        }

        public virtual int GetId(int row)
        {
            // The display row is mapped through Sorter; slots on the header rows or past the map
            // give -1.
            row = Sorter[row];
            if (row <= 1 || row >= RowIdMap.Length)
            {
                return -1;
            }
            return RowIdMap[row];
        }

        public string GetCellText(int row, int col)
        {
            return GetCellText(row, col, null);
        }

        public virtual string FormatVal(double val, GridStyleInfo style)
        {
            // NaN shows as an empty cell in the Special base style, and other values use Standard
            // and the viewer's format. A null style, as the sort comparers pass, skips the
            // styling.
            if (double.IsNaN(val))
            {
                if (style != null)
                {
                    style.BaseStyle = "Special";
                }
                return "";
            }
            else
            {
                if (style != null)
                {
                    style.BaseStyle = "Standard";
                }
                return val.ToString(Viewer.format);
            }
        }

        public virtual bool FormatRange(int row, int col, GridStyleInfo style)
        {
            // The base adds no row or column styles, so the grid keeps its defaults.
            return false;
        }
        #endregion
        #region Manage Actions
        public virtual SVAction GetActionDeleteColumn(int col) { return null; }
        #endregion
        #region Sort Order
        /// <summary>
        /// Built lazily as id to display row, and cached until the next Sort or SendSelectedToTop
        /// clears it. Duplicate ids keep the last row found.
        /// </summary>
        public Dictionary<int, int> GetRowLookup()
        {
            // With ids {7, 9} sorted descending, Sorter is [0, 1, 3, 2], so the lookup maps 9 to
            // row 2 and 7 to row 3.
            if (IdRowMap == null)
            {
                IdRowMap = new Dictionary<int, int>(RowIdMap.Length - 2);
                for (int i = 2; i < RowIdMap.Length; i++)
                {
                    IdRowMap[RowIdMap[Sorter[i]]] = i;
                }
            }
            return IdRowMap;
        }

        /// <summary>
        /// List of RowIdMap slots in display order.
        /// </summary>
        protected class Indexer : List<int>
        {
            public Indexer() { }
            public Indexer(int rows)
            {
                int[] temp = new int[rows];
                for (int i = 0; i < temp.Length; i++) { temp[i] = i; }
                AddRange(temp);
            }

            public new int this[int i]
            {
                // Out-of-range positions map to themselves, so an empty Indexer is the identity
                // and rows past the list pass through unchanged.
                get { return (i < 0 || i >= Count) ? i : base[i]; }
                set { base[i] = value; }
            }
        }

        public virtual void Sort(SortColumns sc)
        {
            // A primary column below 1 leaves the current order and the cached lookup untouched.
            if (sc.Col < 1)
            {
                return;
            }

            RowIndexComparer secondCmp = null;
            // The secondary comparer only breaks ties of the primary one and applies its own
            // direction.
            if (sc.Col2 > 0)
            {
                secondCmp = (IsColNumeric(sc.Col2)) ?
                    new DataColComparer(this, sc.Col2, sc.Dir2, null) as RowIndexComparer :
                    new NameColComparer(this, sc.Col2, sc.Dir2, null);
            }

            RowIndexComparer cmp = null;
            // Numeric columns compare by GetCellValue, and the others by GetCellText in natural
            // string order.
            if (IsColNumeric(sc.Col))
            {
                cmp = new DataColComparer(this, sc.Col, sc.Dir, secondCmp);
            }
            else
            {
                cmp = new NameColComparer(this, sc.Col, sc.Dir, secondCmp);
            }

            // Sorter is reset to the identity because the comparers read cells through GetCellText
            // and GetCellValue, which map rows through Sorter; this way they see raw RowIdMap
            // slots.
            Sorter = new Indexer();
            Indexer indexer = new Indexer(RowIdMap.Length);
            indexer.Sort(2, indexer.Count - 2, cmp);    // leave headers
            Sorter = indexer;
            // The cached id-to-row lookup no longer fits the new order, so it is dropped and
            // rebuilt on next use.
            IdRowMap = null;
        }

        protected abstract class RowIndexComparer : IComparer<int>
        {
            protected AGridSource info;
            protected int col;
            protected ListSortDirection dir;
            protected RowIndexComparer alt;

            public RowIndexComparer(AGridSource info, int col, ListSortDirection dir, RowIndexComparer alt)
            {
                this.info = info;
                this.col = col;
                this.dir = dir;
                this.alt = alt;
            }

            public int Compare(int x, int y)
            {
                // A tie falls through to the secondary comparer, and Descending negates only this
                // comparer's nonzero result.
                int c = InnerCompare(x, y);
                if (c == 0)
                {
                    return alt == null ? 0 : alt.Compare(x, y);
                }
                else
                {
                    return dir == ListSortDirection.Descending ? -c : c;
                }
            }

            public abstract int InnerCompare(int x, int y);
        }

        protected class NameColComparer : RowIndexComparer
        {
            private IComparer<string> stringCmp = new NaturalStringComparer(true);

            public NameColComparer(AGridSource info, int col, ListSortDirection dir, RowIndexComparer alt) : base(info, col, dir, alt) { }

            public override int InnerCompare(int x, int y)
            {
                // x and y are RowIdMap slots, and the null style keeps grid styles untouched.
                string sx = info.GetCellText(x, col, null), sy = info.GetCellText(y, col, null);
                return stringCmp.Compare(sx, sy);
            }
        }

        protected class DataColComparer : RowIndexComparer
        {
            public DataColComparer(AGridSource info, int col, ListSortDirection dir, RowIndexComparer alt) : base(info, col, dir, alt) { }

            public override int InnerCompare(int x, int y)
            {
                // Double.CompareTo orders NaN below every number, so missing values come first
                // when ascending.
                return info.GetCellValue(x, col).CompareTo(info.GetCellValue(y, col));
            }
        }

        public void SendSelectedToTop()
        {
            // This is a stable split of the current order: selected rows move up, and each group
            // keeps its sorted order. Nothing changes when no row or every row is selected.
            if (Sel.Count == 0 || Sel.Count == Ids.Count)
            {
                return;
            }

            Indexer reorder = new Indexer(Sorter.Count);
            // With Sorter [0, 1, 2, 3, 4] and only the id at slot 3 selected, low starts at 2 and
            // high at 3, giving [0, 1, 3, 2, 4].
            int low = 2, high = 2 + Sel.Count;  // leave headers
            for (int i = 2; i < Sorter.Count; i++)  // leave headers
            {
                int index = Sorter[i];
                reorder[Sel.Contains(RowIdMap[index]) ? low++ : high++] = index;
            }

            Sorter = reorder;
            IdRowMap = null;
        }
        #endregion
    }

    /// <summary>
    /// Column 1 names each Feature and columns 2 through ColCount show the measures in ColKeys,
    /// with row 1 holding the titles.
    /// </summary>
    internal abstract class AFeatureGridSource : AGridSource
    {
        public Feature[] Objects;

        public abstract List<String> ColKeys { get; }

        /// <summary>
        /// One title row plus one row per distinct id.
        /// </summary>
        public override int RowCount { get { return Ids.Count + 1; } }
        public override int ColCount { get { return ColKeys.Count + 1; } }

        public AFeatureGridSource() { }
        public AFeatureGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects)
        {
            Viewer = viewer;
            Name = name;
            Group = group;
            // Objects[k] and ids[k] come from the same feature, so Objects[k] pairs with
            // RowIdMap[k + 2]. Init runs only after both arrays are filled.
            Objects = new Feature[objects.Count];
            int[] ids = new int[objects.Count];
            int t = 0;
            foreach (Feature o in objects)
            {
                Objects[t] = o;
                ids[t] = DataManager.Instance.GetSampleID(Objects[t]);
                t++;
            }

            Init(ids);
        }

        public override IModel GetModel(int row)
        {
            // The offset of 2 skips the header slots in RowIdMap.
            return Objects[Sorter[row] - 2];
        }

        public override bool IsColNumeric(int col)
        {
            // Only measure columns are numeric, so sorting on column 1 compares name text.
            return MathUtil.Between(col, 2, ColCount);
        }
        public override double GetCellValue(int row, int col)
        {
            if (IsColNumeric(col))
            {
                row = Sorter[row];
                return GetNumeric(row, ColKeys[col - 2]);
            }
            return double.NaN;
        }

        public override string GetCellText(int row, int col, GridStyleInfo style)
        {
            // The row is mapped to a RowIdMap slot first, so values belong to the id shown at that
            // display row. Row 1 gives the Name heading and the measure titles; other rows give
            // the feature name or a formatted measure.
            row = Sorter[row];
            if (col == 1)
            {
                if (row == 1)
                {
                    return "Name";
                }
                Feature obj = Objects[row - 2];
                return obj == null ? null : obj.Name;
            }
            else if (row == 1)
            {
                return GetTitle(col - 2);
            }
            else
            {
                String meas = ColKeys[col - 2];
                if (IsColNumeric(col))
                {
                    double val = GetNumeric(row, meas);
                    return FormatVal(val, style);
                }
                else
                {
                    return GetNonNumeric(row, col, meas, style);
                }
            }
        }

        protected virtual string GetTitle(int index)
        {
            return Viewer.FormatMeasureName(ColKeys[index]);
        }

        protected virtual double GetNumeric(int row, string meas)
        {
            // This takes a RowIdMap slot, not a display row; a missing value reads as NaN before
            // the viewer scales it.
            double val = DataManager.Instance.GetValue(meas, RowIdMap[row], double.NaN);
            return Viewer.Scale(val, meas);
        }

        protected virtual string GetNonNumeric(int row, int col, string meas, GridStyleInfo style)
        {
            return null;
        }

        public override bool FormatRange(int row, int col, GridStyleInfo style)
        {
            // Row 1 takes the Title base style and column 1 the Name base style; row 1 wins where
            // they meet.
            if (row == 1)
            {
                style.BaseStyle = "Title";
                return true;
            }
            else if (col == 1)
            {
                style.BaseStyle = "Name";
                return true;
            }
            return false;
        }
    }

    internal class ContactPointGridSource : AFeatureGridSource
    {
        public override List<string> ColKeys { get { return Viewer.ContactObjMeasures; } }

        public ContactPointGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects)
            : base(viewer, name, group, objects)
        {
        }

        protected override double GetNumeric(int row, string meas)
        {
            // row is a RowIdMap slot, so Objects[row - 2] is the feature whose id is read below.
            Feature f = Objects[row - 2];
            // For trajectory features without the tempLabelTemplate~ tag,
            // DataManager.PreventLookupNextAccess is called just before the value is read.
            if(f!=null && f.IsTrajectory && !f.Tags.Contains("tempLabelTemplate~"))
            {
                DataManager.PreventLookupNextAccess();
            }
            // Values are read at the viewer's current t, unlike the plain lookup in the base
            // class.
            double val = DataManager.Instance.GetValueAt(meas, RowIdMap[row], double.NaN, 0, Viewer.t);
            return Viewer.Scale(val, meas);
        }
    }

    internal class ConfocalGridSource : AFeatureGridSource
    {
        /// <summary>
        /// This source differs from the base only in taking its column keys from the viewer's
        /// confocal measure list.
        /// </summary>
        public override List<string> ColKeys { get { return Viewer.ConfocalObjMeasures; } }

        public ConfocalGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects)
            : base(viewer, name, group, objects)
        {
        }
    }
}
