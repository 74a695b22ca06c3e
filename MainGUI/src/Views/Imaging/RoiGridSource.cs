/*
 * Feeds a Syncfusion grid with measurement values of features: one row per feature and one column
 * per measure key taken from the viewer. Grid rows from 2 onward map to Objects[row - 2]. Values
 * are looked up in DataManager by the row's sample ID, measure key, layer and time point, then
 * scaled and formatted by the viewer. The track variant adds relationship columns shown as names
 * and, when the group holds track annotations, an extra annotation column at grid column 2. The
 * contact variant only swaps the column list.
 */
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Imaging.Objects;
using DravoNia.Modeling;
using Syncfusion.Windows.Forms.Grid;

namespace ValbeVio.MainGUI.Views.Imaging
{
    class RoiGridSource : AFeatureGridSource
    {
        public override List<string> ColKeys { get { return Viewer.ObjMeasures; } }

        public RoiGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects)
        {
            Viewer = viewer;
            Name = name;
            Group = group;
            Objects = new Feature[objects.Count];
            int[] rowIds = new int[objects.Count];
            int i = 0;
            foreach (var r in objects)
            {
                // Each row holds the trajectory head of a feature, not the feature itself, and its
                // sample ID comes from that head. The set's enumeration order fixes the row order.
                Objects[i] = r.TrajectoryHead;
                rowIds[i] = DataManager.Instance.GetSampleID(Objects[i]);
                i++;
            }
            Init(rowIds);
        }

        protected override double GetNumeric(int row, string meas)
        {
            var feat = Objects[row - 2];
            // Trajectories are read at layer 0 instead of the viewer's current layer. The lookup
            // suppression is skipped for features tagged tempLabelTemplate~.
            int z = Viewer.z;
            if (feat != null && feat.IsTrajectory)
            {
                if (!((ModelBase) feat).Tags.Contains("tempLabelTemplate~"))
                    DataManager.PreventLookupNextAccess();
                z = 0;
            }
            // Missing values come back as NaN, which FormatVal shows as an empty cell.
            double val = DataManager.Instance.GetValueAt(meas, RowIdMap[row], double.NaN, z, Viewer.t);
            return Viewer.Scale(val, meas);
        }

        public override string FormatVal(double val, GridStyleInfo style)
        {
            if (style != null) style.BaseStyle = "Standard";
            return double.IsNaN(val) ? "" : val.ToString(Viewer.format);
        }
    }

    class TrackGridSource : AFeatureGridSource
    {
        public override List<string> ColKeys { get { return Viewer.TrackMeasures; } }

        public TrackGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects) : base(viewer, name, group, objects) { }

        public override bool IsColNumeric(int col)
        {
            // Grid column 2 holds the first key, so col 2 maps to ColKeys[0]. Columns before it or
            // past the end of the list are not numeric.
            col -= 2;
            if (ColKeys == null || col < 0 || col >= ColKeys.Count) return false;
            string key = ColKeys[col]; // don't provide numeric evaluation for relationship columns
            return !key.StartsWith("Child 1") && !key.StartsWith("Child 2") && !key.StartsWith("Parent") && !key.StartsWith("Annotation");
        }

        public override string GetCellText(int row, int col, GridStyleInfo style)
        {
            var annotator = Group as IObjectAnnotationManager;
            bool review = annotator != null && annotator.HasTrackAnnotations;
            if (review) // at least one feature has been annotated with its track's overall fate classification
            {
                if (col == 2) // show text cells in this column, either column captions or user-defined comments
                {
                    // The row is remapped through Sorter first. Row 1 gives the caption, data rows
                    // give the annotation for that feature's label, and any other row gives an
                    // empty cell.
                    row = Sorter[row];
                    if (row == 1) return "Annotation";
                    if (row > 1 && row < RowIdMap.Length)
                    {
                        var obj = Objects[row - 2];
                        if (obj != null)
                            return annotator.GetTrackAnnotation(obj.Label);
                    }
                    else if (row == -1 && style != null) style.BaseStyle = "Name";
                    return null;
                }
                // For example, grid column 5 shows source column 4, while columns 0 and 1 stay
                // unchanged.
                int srcCol = col >= 2 ? col - 1 : col; // subsequent source columns moved 1 to right
                return base.GetCellText(row, srcCol, style);
            }
            return base.GetCellText(row, col, style);
        }

        protected override string GetNonNumeric(int row, int col, string meas, GridStyleInfo style)
        {
            // Relationship columns are matched by key prefix; any other non-numeric key,
            // Annotation included, gives a null cell.
            if (meas.StartsWith("Child 1"))
            {
                var child = Objects[row - 2].Child1;
                return FormatRel(child, style);
            }
            if (meas.StartsWith("Child 2"))
            {
                var child = Objects[row - 2].Child2;
                return FormatRel(child, style);
            }
            if (meas.StartsWith("Parent"))
            {
                var father = Objects[row - 2].Parent;
                return FormatRel(father, style);
            }
            return null;
        }

        protected string FormatRel(Feature relation, GridStyleInfo style)
        {
            // A missing relation shows n/a in the Special style; otherwise the related feature's
            // name is shown in the Name style.
            if (relation == null)
            {
                if (style != null) style.BaseStyle = "Special";
                return "n/a";
            }
            if (style != null) style.BaseStyle = "Name";
            return relation.Name;
        }
    }
    /// <summary>
    /// Behaves like TrackGridSource, including relationship and annotation handling, but lists the
    /// viewer's contact-track measures as its columns.
    /// </summary>
    class ContactTrackGridSource: TrackGridSource
    {
        public override List<string> ColKeys
        {
            get
            {
                return Viewer.ContactTrackMeasures;
            }
        }
        
        public ContactTrackGridSource(ExpDataViewer viewer, string name, IModel group, ISet<Feature> objects) : base(viewer, name, group, objects) { }
    }
}
