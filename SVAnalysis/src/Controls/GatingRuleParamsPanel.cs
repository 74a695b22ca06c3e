/*
 * Edits one gating rule through a WinForms control: a measurement, a filter criterion with a lower
 * and an optional upper bound, an And/Or operator, an optional time frame, and a pair of X/Y axis
 * checkboxes. User edits reach the held GatingRule through UpdateRule, which checks the input,
 * writes it into the rule and raises RuleChanged. The Rule getter instead copies every control's
 * state into the rule on each read. The Rule setter pushes a rule into the controls with
 * SuspendRuleUpdate raised, so the change handlers stay quiet. The measurement list given at
 * construction is kept in savedMeasBoxValues and put back when the time-frame checkbox is cleared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Data;
using System.Windows.Forms;
using ValbeVio.SVAnalysis.Recipes;
using ValbeVio.SVAnalysis.Controls;

using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;

namespace ValbeVio.SVAnalysis.Controls
{
    public partial class GatingRuleParamsPanel : UserControl
    {
        #region Events

        #region Developmental and Gate Rule Change Event Triggers
        public event GateRuleChangedEventHandler RuleChanged;

        #endregion Developmental and Gate Rule Change Event Triggers

        #region Event  Triggers
        public event XAxisCheckedChangedEventHandler XAxisCheckChanged;
        public event YAxisCheckedChangedEventHandler YAxisCheckChanged;

        #endregion Event  Triggers

        #endregion Events

        #region Fields
        /// <summary>
        /// Created in Initialize and replaced only by a non-null value in the Rule setter, so
        /// LowerLimit and UpperLimit can use it without a null check.
        /// </summary>
        protected GatingRule rule;
        protected bool selected;
        protected bool isCompound;
        /// <summary>
        /// While true, the measurement and criteria handlers and both axis handlers return at once;
        /// the Rule setter raises it around its control updates.
        /// </summary>
        protected bool SuspendRuleUpdate = false;
        /// <summary>
        /// Snapshot of the measurement items taken by the two-argument constructor, used to rebuild
        /// the list when the time-frame checkbox is unchecked.
        /// </summary>
        private List<String> savedMeasBoxValues;
        #endregion Fields

        #region One-time interface elements activators

        /// <summary>
        /// default constructor
        /// </summary>
        public GatingRuleParamsPanel()
        {
            InitializeComponent();
            Initialize();
        }

        protected void Initialize()
        {
            this.rule = new GatingRule();
            // Items are added in the enum's declaration order, and later code treats an item's
            // position as the enum's integer value, as in the casts at 414 and 472.
            Array choices = Enum.GetValues(typeof(GatingFilterCriteria));
            Object[] choiceArray = new Object[choices.Length];
            choices.CopyTo(choiceArray, 0);
            criteriaOpComboBox.Items.AddRange(choiceArray);
            // A second handler alongside the designer's; this one only enables or disables the
            // upper-bound input.
            criteriaOpComboBox.SelectedIndexChanged += new EventHandler(criteriaOpComboBox_SelectedIndexChanged);
            // Both criteria handlers fire here, and UpdateRule runs before the textboxes are
            // filled, so parsing the empty lower text fails and it returns without changing the
            // rule.
            this.criteriaOpComboBox.SelectedIndex = 0;
            this.lowerValueTextbox.Text = rule.LowerValue.ToString("0.00");
            this.upperValueTextbox.Text = rule.UpperValue.ToString("0.00");

            // A click or mouse-down on any child raises GotFocus for the whole control, so a click
            // anywhere on it reports focus for the panel.
            this.tableLayoutPanel1.MouseClick += new MouseEventHandler(control_GotMouseFocus);
            foreach (Control c in this.tableLayoutPanel1.Controls)
            {
                c.MouseDown += new MouseEventHandler(control_MouseDown);
            }
            andButton.MouseClick += new MouseEventHandler(control_GotMouseFocus);
            orButton.MouseClick += new MouseEventHandler(control_GotMouseFocus);
        }

        /// <summary>
        /// With an empty array no measurement is selected and the snapshot is an empty list.
        /// </summary>
        public GatingRuleParamsPanel(string[] measurements, bool isCompound)
            : this()
        {
            this.SuspendLayout();

            if (measurements.Length > 0)
            {
                this.measComboBox.Items.AddRange(measurements);
                // Selecting index 0 already fires measComboBox_SelectedIndexChanged, so UpdateRule
                // runs and may raise RuleChanged before any caller could subscribe.
                this.measComboBox.SelectedIndex = 0;
            }

            if (savedMeasBoxValues == null)
            {
                savedMeasBoxValues = new List<string>();
                for (int i = 0; i < measComboBox.Items.Count; i++)
                {
                    savedMeasBoxValues.Add((String)measComboBox.Items[i]);
                }
            }
            
            // isCompound starts false and the designer hides the operator panel, so passing false
            // changes nothing; the setter's early return skips the relayout.
            this.IsCompound = isCompound;

            this.ResumeLayout();
        }
        #region Properties

        public CheckBox XAxisCheckBox
        {
            get { return this.xAxisCheckBox; }
        }

        public CheckBox YAxisCheckBox
        {
            get { return this.yAxisCheckBox; }
        }

        /// <summary>
        /// animates panel as selected or not selected
        /// </summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                this.selected = value;
                if (this.selected)
                {
                    this.BorderStyle = BorderStyle.FixedSingle;
                }
                else
                {
                    this.BorderStyle = BorderStyle.None;
                }
            } // End set Selected
        }

        public bool IsCompound
        {
            get
            {
                return this.isCompound;
            }
            set
            {
                if (this.isCompound == value)
                {
                    return;
                }
                this.isCompound = value;

                this.SuspendLayout();
                compoundOpPanel.Visible = this.isCompound;
                this.ResumeLayout();
            }
        }

        private void criteriaOpComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the two between criteria use the upper bound, so the "and" label and the upper
            // textbox are enabled just for them.
            if ((this.criteriaOpComboBox.SelectedIndex == (int)GatingFilterCriteria.IsBetween) ||
                (this.criteriaOpComboBox.SelectedIndex == (int)GatingFilterCriteria.IsNotBetween))
            {
                this.andLabel.Enabled = true;
                this.upperValueTextbox.Enabled = true;
            }
            else
            {
                this.andLabel.Enabled = false;
                this.upperValueTextbox.Enabled = false;
            }
        }

        public GatingRule Rule
        {
            get
            {
                if (this.rule == null)
                {
                    this.rule = new GatingRule();
                }
                
                // The operator is always And or Or here, never None, even when the operator panel
                // is hidden.
                this.rule.CompoundOp = this.andButton.Checked ? 
                    GatingCompoundOp.And : GatingCompoundOp.Or;
                // With no measurement selected, which happens when the panel was built with an
                // empty measurement list, the rule keeps its current measurement name.
                if (this.measComboBox.SelectedItem != null) this.rule.MeasureName = this.measComboBox.SelectedItem.ToString();
                this.rule.Criteria = (GatingFilterCriteria)this.criteriaOpComboBox.SelectedItem;
                // On a failed parse TryParse writes 0, so text that is not a number yields a bound
                // of 0, whereas UpdateRule would leave the rule unchanged.
                double.TryParse(lowerValueTextbox.Text, out this.rule.LowerValue);
                double.TryParse(upperValueTextbox.Text, out this.rule.UpperValue);

                if (usingTimeFrameCheckBox.Checked)
                {
                    // The up-down value is truncated to an int.
                    this.rule.timeFrame = (int)specificTimeFrameUpDown.Value;
                }
                else
                {
                    this.rule.timeFrame = -1; //defaults to whole track.
                }


                return this.rule;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                this.rule = value;
                // Blocks UpdateRule and the axis events while the controls below are set from the
                // rule.
                this.SuspendRuleUpdate = true;

                this.SuspendLayout();

                // The time-frame handler does not check SuspendRuleUpdate, so this can rebuild the
                // measurement list; the rule's measurement is added after it, at 470, so it
                // survives the rebuild.
                usingTimeFrameCheckBox.Checked = (this.rule.timeFrame != -1);
                // NumericUpDown throws when the assigned value falls outside its Minimum to
                // Maximum range, so timeFrame must fit the control's range.
                specificTimeFrameUpDown.Value = (usingTimeFrameCheckBox.Checked ? this.rule.timeFrame : 0);
                if (!this.measComboBox.Items.Contains(this.rule.MeasureName)) this.measComboBox.Items.Add(this.rule.MeasureName);
                this.measComboBox.SelectedItem = this.rule.MeasureName;
                this.criteriaOpComboBox.SelectedIndex = (int)this.rule.Criteria;
                // Written without the "0.00" format used in Initialize, so 1.5 shows as "1.5".
                this.lowerValueTextbox.Text = this.rule.LowerValue.ToString();
                this.upperValueTextbox.Text = this.rule.UpperValue.ToString();


                // Sets the panel's visibility directly; the isCompound field is left as it was.
                if (this.rule.CompoundOp == GatingCompoundOp.None)
                {
                    this.compoundOpPanel.Visible = false;
                }
                else
                {
                    this.compoundOpPanel.Visible = true;
                    this.andButton.Checked = (rule.CompoundOp == GatingCompoundOp.And);
                    this.orButton.Checked = (rule.CompoundOp == GatingCompoundOp.Or);
                }
                // Red marks Or and black marks And or None, the same colors the two button
                // handlers apply.
                if (this.rule.CompoundOp == GatingCompoundOp.Or)
                {
                    this.orButton.ForeColor = System.Drawing.Color.Red;
                    this.andButton.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    this.orButton.ForeColor = System.Drawing.Color.Black;
                    this.andButton.ForeColor = System.Drawing.Color.Black;
                }
                this.ResumeLayout();

                this.SuspendRuleUpdate = false;
            }
        }
        #endregion Properties

        #endregion One-time stuff

        #region Event processing
        private void control_GotMouseFocus(object sender, MouseEventArgs e)
        {
            this.OnGotFocus(new EventArgs());
        }

        private void control_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnGotFocus(new EventArgs());
        }

        /// <summary>
        /// Handled on Click, so only a user click recolors; a programmatic check of orButton does
        /// not, which is why the Rule setter sets the colors itself.
        /// </summary>
        private void orButton_Click(object sender, EventArgs e)
        {
            if (orButton.Checked)
            {
                this.orButton.ForeColor = System.Drawing.Color.Red;
                this.andButton.ForeColor = System.Drawing.Color.Red;
            }
        }

        private void andButton_CheckedChanged(object sender, EventArgs e)
        {
            if (andButton.Checked)
            {
                this.orButton.ForeColor = System.Drawing.Color.Black;
                this.andButton.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Example: IsBetween with lower "5" and upper "2" gives l = 5 &gt; u = 2, so it returns
        /// and RuleChanged is not raised. The criteria is still written into the rule before that
        /// check, so rejected input keeps the new criteria.
        /// </summary>
        protected void UpdateRule()
        {
            if (this.rule == null || this.SuspendRuleUpdate)
            {
                return;
            }

            int choices = 1;
            this.rule.Criteria = (GatingFilterCriteria)this.criteriaOpComboBox.SelectedItem;
            switch (this.rule.Criteria)
            {
                case GatingFilterCriteria.IsBetween:
                case GatingFilterCriteria.IsNotBetween:
                    choices = 2;
                    break;
                default:
                    choices = 1;
                    break;
            }


            double l = 0;
            try
            {
                if (!double.TryParse(lowerValueTextbox.Text, out l))
                {
                    return;
                }
            }
            catch { return; }

            // For single-bound criteria u stays 0, so the rule's UpperValue is overwritten with 0.
            double u = 0;
            if (choices == 2)
            {
                try
                {
                    bool tp = double.TryParse(upperValueTextbox.Text, out u);
                    if (!tp)
                    {
                        return;
                    }
                }
                catch { return; }
                if (l > u)
                {
                    return;
                }
            }

            this.rule.LowerValue = l;
            this.rule.UpperValue = u;

            this.rule.CompoundOp = andButton.Checked ? GatingCompoundOp.And : GatingCompoundOp.Or;
            // By this point the bounds and operator are already stored; with no measurement
            // selected the rule changes but no RuleChanged is raised.
            if (this.measComboBox.SelectedItem == null)
            {
                return;
            }
            this.rule.MeasureName = this.measComboBox.SelectedItem.ToString();

            if (RuleChanged != null)
            {
                RuleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Typing alone never commits a bound; only Return calls UpdateRule.
        /// </summary>
        private void lowerValueTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Return))
            {
                UpdateRule();
            }
        }

        private void upperValueTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Return))
            {
                UpdateRule();
            }
        }


        #region Event Listeners
        /// <summary>
        /// The axis choices are exclusive. Checking X raises XAxisCheckChanged first, then unchecks
        /// Y, whose handler raises YAxisCheckChanged too.
        /// </summary>
        private void xAxisCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SuspendRuleUpdate)
            {
                return;
            }
            if (XAxisCheckChanged != null)
            {
                this.XAxisCheckChanged(this, EventArgs.Empty);
            }
            if (xAxisCheckBox.Checked)
            {
                yAxisCheckBox.Checked = false;
            }
        }

        private void yAxisCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SuspendRuleUpdate)
            {
                return;
            }
            if (YAxisCheckChanged != null)
            {
                this.YAxisCheckChanged(this, EventArgs.Empty);
            }
            if (yAxisCheckBox.Checked)
            {
                xAxisCheckBox.Checked = false;
            }
        }

        #endregion Event listeners

        #region Value Ranges Panel

        /// <summary>
        /// Sets the rule and the textbox without raising RuleChanged; changing the text does not
        /// call UpdateRule, since only KeyDown does.
        /// </summary>
        public double LowerLimit
        {
            get
            {
                return this.rule.LowerValue;
            }
            set
            {
                if (value != this.rule.LowerValue)
                {
                    this.rule.LowerValue = value;
                    this.lowerValueTextbox.Text = value.ToString();
                }
            }
        }

        public double UpperLimit
        {
            get
            {
                return this.rule.UpperValue;
            }
            set
            {
                if (value != this.rule.UpperValue)
                {
                    this.rule.UpperValue = value;
                    this.upperValueTextbox.Text = value.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// The handler wired by the designer; it commits the new criteria through UpdateRule.
        /// </summary>
        private void criteriaOpComboBox_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            if (SuspendRuleUpdate)
            {
                return;
            }
            UpdateRule();
        }

        #endregion Event processing

        private void measComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SuspendRuleUpdate)
            {
                return;
            }
            UpdateRule();
        }

        /// <summary>
        /// Changes visibility only; the Rule getter still reads the checkbox's Checked state for
        /// the time frame.
        /// </summary>
        public void HideShowSpecificTimeFrameOption(bool show)
        {
            specificTimeFrameUpDown.Visible = show;
            usingTimeFrameCheckBox.Visible = show;
        }

        /// <summary>
        /// With no active recognition frame only the up-down's enabled state changes. Checking adds
        /// every measure found for the active frame's primary objects, skipping ones already
        /// listed.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            specificTimeFrameUpDown.Enabled = usingTimeFrameCheckBox.Checked;
            RecognitionFrame frame = MainGUI.MainForm.Instance.ActiveRecognitionFrame;
            if (frame != null)
            {
                String[] measurements = DataManager.Instance.GetAllMeasures(DataManager.Instance.GetSampleIDs(frame.ActiveFov.GetPrimaryObjects()), false);
                if (usingTimeFrameCheckBox.Checked)
                {
                    foreach (String s in measurements)
                    {
                        if (!measComboBox.Items.Contains(s))
                        {
                            measComboBox.Items.Add(s);
                        }
                    }
                }
                else
                {
                    // Puts back the constructor's list and selects the first item, which runs
                    // UpdateRule through the measurement handler unless SuspendRuleUpdate is set.
                    measComboBox.Items.Clear();
                    measComboBox.Items.AddRange(savedMeasBoxValues.ToArray());
                    if (measComboBox.Items.Count > 0)
                    {
                        measComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

    }


}
