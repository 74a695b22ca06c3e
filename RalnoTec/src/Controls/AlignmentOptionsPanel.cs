/*
 * Combines a step-size slider and an optional max-shift slider into one control whose StepSize and
 * MaxShiftAmount properties read and write those sliders directly. A change to either slider or to
 * the checkbox raises the single ValueChanged event, so a host listens in one place and then
 * rereads both properties.
 */
using System;
using System.Windows.Forms;

namespace ValbeVio.RalnoTec.Controls
{
    public partial class AlignmentOptionsPanel : UserControl
    {
        public event EventHandler ValueChanged;

        public int StepSize
        {
            get { return this.stepSizeSingleComboTrackBar.Value; }
            set
            {
                this.stepSizeSingleComboTrackBar.Value = value;
            }
        }

        public int MaxShiftAmount
        {
            // An unchecked box yields -1 whatever the slider holds, so -1 stands for the option
            // being off.
            get { return this.maxShiftCheckBox.Checked ? this.maxShiftSingleComboTrackBar.Value : -1; }
            set
            {
                // Zero and negatives both clear the option: setting 0 unchecks the box, disables
                // the slider and parks it at 1, and the getter then returns -1; setting 25 checks
                // the box and the getter returns 25.
                if (value > 0)
                {
                    this.maxShiftCheckBox.Checked = true;
                    this.maxShiftSingleComboTrackBar.Enabled = true;
                    this.maxShiftSingleComboTrackBar.Value = value;
                }
                else
                {
                    this.maxShiftCheckBox.Checked = false;
                    this.maxShiftSingleComboTrackBar.Enabled = false;
                    this.maxShiftSingleComboTrackBar.Value = 1;
                }
            }
        }

        public AlignmentOptionsPanel()
        {
            InitializeComponent();
            // Subscribing after InitializeComponent keeps the designer's initial values from
            // raising ValueChanged.
            this.stepSizeSingleComboTrackBar.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.maxShiftSingleComboTrackBar.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.maxShiftCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChanged);
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, EventArgs.Empty);
            }
        }

        private void maxShiftCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.maxShiftSingleComboTrackBar.Enabled = this.maxShiftCheckBox.Checked;
        }
    }
}
