/*
 * Gives callers the designer-built depth track bar and two checkboxes, plus bool properties that
 * read and write the checkboxes' Checked state directly, so no separate copy of the settings is
 * kept. The constructor must run InitializeComponent first, because the control fields stay null
 * until then.
 */
using System;
using System.Windows.Forms;

namespace SVCell.CyriRex.Views
{
    public partial class RTreeParameterControl : UserControl
    {
        #region Properties

        /// <summary>
        /// The designer limits this track bar to 2 through 20 and starts it at 2.
        /// </summary>
        public ValbeVio.MainGUI.Utility.SingleComboTrackBar MaxTreeDepthTrackBar
        {
            get { return maxTreeDepthTrackBar; }
        }

        public CheckBox AllowMeasurementSelectionCheckbox
        {
            get { return allowMeasSelectionCheckbox; }
        }

        public bool AllowMeasurementSelection
        {
            get { return allowMeasSelectionCheckbox.Checked; }
            // Setting a different value raises the checkbox's CheckedChanged event.
            set { allowMeasSelectionCheckbox.Checked = value; }
        }

        public CheckBox AllowOneSamplePerNodeCheckBox
        {
            get { return allowOneSamplePerNodeCheckBox; }
        }

        public bool AllowOneSamplePerNode
        {
            get { return allowOneSamplePerNodeCheckBox.Checked; }
            set { allowOneSamplePerNodeCheckBox.Checked = value; }
        }

        #endregion

        #region Constructors

        public RTreeParameterControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void allowMeasSelectionCheckbox_CheckedChanged(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
