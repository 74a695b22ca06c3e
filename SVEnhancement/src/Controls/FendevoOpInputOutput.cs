/*
 * Defines the base WinForms row control for one operator pin shown in a FendevoOpParamsPanel. It
 * holds the parent panel, the OperatorPin being edited and the name of the variable bound to that
 * pin, where NO_ENTRY means no variable is bound. Its virtual members are hooks whose base
 * versions do nothing or return null, and FloatInputControl overrides them. Visibility follows the
 * view mode: setting ViewMode reruns UpdateVisibleControls. A subclass that assigns
 * parameterizeCheckBox must assign parentPanel first, because UpdateVisibleControls then reads the
 * panel's view mode.
 */
using DravoNia.Modeling;
using System.Windows.Forms;

namespace ValbeVio.SVEnhancement.Controls
{
    /// <summary>
    /// An IO control panel for specifing FENDEVO operator mappings to 
    /// the Modeling API representation
    /// </summary>
    public class FendevoOpInputOutput : UserControl
    {
        /// <summary>
        /// A visibility settings struct to interface with the parent control panel
        /// </summary>
        public struct VisibilitySettings
        {
            /// <summary>
            /// The view mode the parent panel uses when it asks for a new row control.
            /// </summary>
            public FendevoOpParamsPanel.OpViewMode viewMode;
        }

        private const int PARAMETER_TRACKBAR_HEIGHT = 24;
        private static readonly int VARAIBLE_NAME_BOX_WIDTH = 45;
        private const int MAX_VARIABLE_NAME_LENGTH = 20;
        private static readonly string NO_ENTRY = @"n\a";
        protected const int DefaultMaxInteger = 65535;
        protected const int TRACK_BAR_EXPONENT_MAX = 270;

        /// <summary>
        /// Rows start in Execute mode until a caller sets ViewMode.
        /// </summary>
        private FendevoOpParamsPanel.OpViewMode viewMode = FendevoOpParamsPanel.OpViewMode.Execute;
        protected virtual FendevoOpParamsPanel.OpViewMode ViewMode
        {
            get { return this.viewMode; }
            // Every assignment, including one that repeats the current mode, reruns
            // UpdateVisibleControls so the shown controls match the new mode.
            set
            {
                this.viewMode = value;
                UpdateVisibleControls();
            }
        }
        protected FendevoOpParamsPanel parentPanel;
        protected OperatorPin ioSpecifier;
        /// <summary>
        /// NO_ENTRY is the sentinel for "no variable bound". Subclasses compare against it to
        /// decide whether the pin holds a literal value or a variable name.
        /// </summary>
        protected string variableName = FendevoOpInputOutput.NO_ENTRY;
        protected bool isParameterized;
        protected bool isParameterizedControlShowing;
        protected System.Windows.Forms.CheckBox parameterizeCheckBox;
        /// <summary>
        /// Reads false until a subclass assigns parameterizeCheckBox, so a row without a check box
        /// never counts as parameterized.
        /// </summary>
        private bool IsParameterized
        {
            get
            {
                if (this.parameterizeCheckBox == null)
                {
                    return false;
                }
                return this.parameterizeCheckBox.Checked;
            }
        }

        /// <summary>
        /// An IO control panel for specifing FENDEVO operator mappings to 
        /// the Modeling API representation
        /// </summary>
        public FendevoOpInputOutput()
            : base()
        {
            return;
        }

        private void BuildValueSpecifier(bool getFromRFrame)
        {
            return;
        }

        /// <summary>
        /// Acts as a factory on an existing instance. The base returns null, and subclasses return
        /// a configured row for the given panel and pin.
        /// </summary>
        public virtual FendevoOpInputOutput SpawnNewControl(FendevoOpParamsPanel parentPanel,
            FendevoOpInputOutput.VisibilitySettings showingParameters, OperatorPin parameter)
        {
            return null;
        }

        protected virtual void UpdateVisibleControls()
        {
            // The null check covers rows that never assign a check box. Otherwise the box is shown
            // only while the parent panel is in Parameterize mode.
            if (this.parameterizeCheckBox != null)
            {
                this.parameterizeCheckBox.Visible =
                    (this.parentPanel.ViewMode == FendevoOpParamsPanel.OpViewMode.Parameterize);
            }
        }
        public virtual void CaptureValue()
        {
            return;
        }
        public virtual void HandleVariableRename(string oldVariableName, string newVariableName)
        {
            return;
        }
        public virtual void HandleVariableDeleted(string deletedName)
        {
            return;
        }
        public static FendevoOpInputOutput GetInputOutputControl(OperatorPin operatorType, FendevoOpParamsPanel parentPanel,
            FendevoOpInputOutput.VisibilitySettings showingParameters)
        {
            return null;
        }
        public virtual void ResolveOperand()
        {
            return;
        }
    }
}
