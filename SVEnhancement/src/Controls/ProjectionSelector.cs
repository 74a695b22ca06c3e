/*
 * Lets the user choose a 3D projection function (Min, Max, Mean, Median or HSEdf) and a projection
 * plane (XY, XZ or YZ) with two groups of radio buttons. The two public properties store the value
 * and check the matching button. The CheckedChanged handlers go the other way, reading whichever
 * button is checked back into the private fields, so code and user edits meet in the same fields.
 * The designer hides the plane group, so the plane normally changes only through ProjectionPlane
 * or a constructor.
 */
using System;
using System.Windows.Forms;
using static FENDEVO.SV3DProjection;

namespace ValbeVio.SVEnhancement.Controls
{
    /// <summary>
    /// A user control to select a projection type and plane
    /// </summary>
    public partial class ProjectionSelector : UserControl
    {
        public enum Plane
        {
            XY,
            XZ,
            YZ
        }
        private SV3DProjectionFunction projectionType;
        /// <summary>
        /// Starts as XY (value 0), which matches the designer's initially checked XY button.
        /// </summary>
        private ProjectionSelector.Plane projectionPlane;
        /// <summary>
        /// A control to select a 3D projection type and plane
        /// </summary>
        public ProjectionSelector()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A control to select a 3D projection type and plane
        /// </summary>
        /// <param name="projectionType"></param>
        /// <param name="projectionPlane"></param>
        public ProjectionSelector(SV3DProjectionFunction projectionType, ProjectionSelector.Plane projectionPlane)
        {
            InitializeComponent();
            // Going through the properties checks the matching radio buttons, not only the fields.
            this.ProjectionType = projectionType;
            this.ProjectionPlane = projectionPlane;
        }
        /// <summary>
        /// A control to select a 3D projection type and plane
        /// </summary>
        /// <param name="copy"></param>
        public ProjectionSelector(ProjectionSelector copy)
            : this(copy.projectionType, copy.projectionPlane)
        {
        }
        /// <summary>
        /// The 3D projection type selected
        /// </summary>
        public SV3DProjectionFunction ProjectionType
        {
            get
            {
                return this.projectionType;
            }
            set
            {
                this.projectionType = value;
                // A value outside the listed cases is stored but checks no button, so the radios
                // keep showing the previous choice.
                switch (this.projectionType)
                {
                    case SV3DProjectionFunction.Max:
                        // Checking a button unchecks its group siblings and raises CheckedChanged.
                        // The handler then rewrites the field with the same value.
                        this.rdbMaxType.Checked = true;
                        break;
                    case SV3DProjectionFunction.Mean:
                        this.rdbMeanType.Checked = true;
                        break;
                    case SV3DProjectionFunction.Median:
                        this.rdbMedianType.Checked = true;
                        break;
                    case SV3DProjectionFunction.Min:
                        this.rdbMinType.Checked = true;
                        break;
                    case SV3DProjectionFunction.HSEdf:
                        this.rdbHSedf.Checked = true;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The 3D projection plane selected
        /// </summary>
        public ProjectionSelector.Plane ProjectionPlane
        {
            get
            {
                return this.projectionPlane;
            }
            set
            {
                this.projectionPlane = value;
                switch (this.projectionPlane)
                {
                    case ProjectionSelector.Plane.XY:
                        this.xyDimensionRdb.Checked = true;
                        break;
                    case ProjectionSelector.Plane.XZ:
                        this.xzDimensionRdb.Checked = true;
                        break;
                    case ProjectionSelector.Plane.YZ:
                        this.yzDimensionRdb.Checked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Ignores sender and rescans the buttons. The event fires for both the newly checked and
        /// the unchecked button, and whichever run comes last leaves the field matching the checked
        /// button.
        /// </summary>
        private void projectionPlaneRadioButton_CheckChanged(object sender, EventArgs e)
        {
            if (this.xyDimensionRdb.Checked)
            {
                this.projectionPlane = ProjectionSelector.Plane.XY;
            }
            else if (this.xzDimensionRdb.Checked)
            {
                this.projectionPlane = ProjectionSelector.Plane.XZ;
            }
            else if (this.yzDimensionRdb.Checked)
            {
                this.projectionPlane = ProjectionSelector.Plane.YZ;
            }
        }

        /// <summary>
        /// Uses the same rescan as the plane handler. If no button is checked, the field keeps its
        /// old value.
        /// </summary>
        private void projectionTypeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rdbMinType.Checked)
            {
                this.projectionType = SV3DProjectionFunction.Min;
            }
            else if (this.rdbMaxType.Checked)
            {
                this.projectionType = SV3DProjectionFunction.Max;
            }
            else if (this.rdbMeanType.Checked)
            {
                this.projectionType = SV3DProjectionFunction.Mean;
            }
            else if (this.rdbMedianType.Checked)
            {
                this.projectionType = SV3DProjectionFunction.Median;
            }
            else if (this.rdbHSedf.Checked)
            {
                this.projectionType = SV3DProjectionFunction.HSEdf;
            }
        }

        private void ProjectionSelector_Load(object sender, EventArgs e)
        {

        }
    }
}
