/*
 * Pairs a Syncfusion TrackBarEx slider with a numeric box so both show one integer within a shared
 * range. The Minimum, Maximum and Value setters clamp their input and push it to both controls. A
 * change from the slider, a user edit in the box, or the box losing focus is copied to the other
 * control and then reported through OnValueChanged. The shared updating flag is set while one
 * control is written from the other, so the echoed change event returns early and each change is
 * reported once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using TrackBarEx = Syncfusion.Windows.Forms.Tools.TrackBarEx;

namespace ValbeVio.MainGUI.Utility
{
    public class SingleComboTrackBarForMerge : UserControl
    {
        /// <summary>
        /// With the default Keys.None, trackBar_MouseWheel needs no modifier key to be held.
        /// </summary>
        protected Keys mouseWheelModifierKey = System.Windows.Forms.Keys.None;

        public System.Windows.Forms.Keys MouseWheelModifierKey
        {
            get { return mouseWheelModifierKey; }
            set { mouseWheelModifierKey = value; }
        }

        /// <summary>
        /// Starts at 1, matching the 1..1 range set in InitializeComponent, so the clamps in the
        /// setters start from a consistent pair.
        /// </summary>
        private int minimum = 1;
        public int Minimum
        {
            get { return minimum; }
            set
            {
                try
                {
                    // Clamped so the range never inverts. A failing assignment is swallowed and
                    // leaves the stored minimum unchanged.
                    value = Math.Min(value, maximum);
                    trackBarEx1.Minimum = value;
                    valueUpDown.Minimum = (decimal)value;
                    minimum = value;
                }
                catch { }
            }
        }

        private int maximum = 1;
        public int Maximum
        {
            get { return maximum; }
            set
            {
                try
                {
                    // Clamped against minimum for the same reason; a failure leaves maximum
                    // unchanged.
                    value = Math.Max(value, minimum);
                    trackBarEx1.Maximum = value;
                    valueUpDown.Maximum = (decimal)value;
                    maximum = value;
                }
                catch { }
            }
        }

        public int Value
        {
            // The number box holds the value reported to callers.
            get { return (int)valueUpDown.Value; }
            set
            {
                try
                {
                    // Clamped into [minimum, maximum]; with range 1..10, 15 becomes 10. When the
                    // slider reports a change, trackBar_Scroll also updates the box and raises
                    // ValueChanged.
                    value = Math.Min(Math.Max(value, minimum), maximum);
                    trackBarEx1.Value = value;
                    valueUpDown.Value = (decimal)value;
                }
                catch { }
            }
        }

        /// <summary>
        /// These step sizes apply only to the slider; the box keeps its own increment.
        /// </summary>
        public int SmallChange
        {
            get { return trackBarEx1.SmallChange; }
            set { trackBarEx1.SmallChange = value; }
        }

        public int LargeChange
        {
            get { return trackBarEx1.LargeChange; }
            set { trackBarEx1.LargeChange = value; }
        }

        /// <summary>
        /// Writing the range or value through these controls directly skips the clamping and leaves
        /// the minimum and maximum fields out of step.
        /// </summary>
        public Syncfusion.Windows.Forms.Tools.TrackBarEx TrackBar
        {
            get { return trackBarEx1; }
        }

        public NumericUpDown ValueUpDownBox
        {
            get { return valueUpDown; }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Write-only; it only sets the control's own BackColor.
        /// </summary>
        public Color BackgroundColor
        {
            set { this.BackColor = value; }
        }

        private System.ComponentModel.Container components = null;

        NumericUpDownEx valueUpDown;

        /// <summary>
        /// True while a handler is writing one control from the other; every sync handler returns
        /// early while it is set.
        /// </summary>
        bool updating;
        private Syncfusion.Windows.Forms.Tools.TrackBarEx trackBarEx1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        public SingleComboTrackBarForMerge()
        {
            InitializeComponent();
            // InitializeComponent gives the slider 5 and the box 0, so both are reset to minimum
            // here to make them agree before any handler runs.
            trackBarEx1.Value = minimum;
            valueUpDown.Value = minimum;

            trackBarEx1.ShowButtons = false;
            trackBarEx1.ShowFocusRect = false;
            trackBarEx1.Transparent = true;

            trackBarEx1.SliderSize = new System.Drawing.Size(11, 20);
            trackBarEx1.ButtonColor = System.Drawing.SystemColors.ButtonFace;
            trackBarEx1.HighlightedButtonColor = System.Drawing.SystemColors.ButtonHighlight;
            trackBarEx1.PushedButtonEndColor = System.Drawing.SystemColors.ButtonHighlight;

            // Subscribed after the setup above, so those initial assignments do not raise
            // ValueChanged.
            trackBarEx1.ValueChanged += new System.EventHandler(trackBar_Scroll);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public int TickLocation
        {
            get
            {
                // Returns the thumb's X pixel in the parent's coordinates. Example: Left 3, no
                // buttons, width 254, range 1..11 gives dist 25.4, and value 6 gives 3 + round(5 ×
                // 25.4) = 130. When Maximum equals Minimum, diff is 0 and dist is infinite.
                int diff = trackBarEx1.Maximum - trackBarEx1.Minimum;
                // Only the track area between the end buttons counts toward the thumb's travel.
                int width = trackBarEx1.Width - trackBarEx1.DecreaseButtonSize.Width - trackBarEx1.IncreaseButtonSize.Width;

                float dist = (float)width / (float)diff;

                return trackBarEx1.Left + trackBarEx1.DecreaseButtonSize.Width + (int)Math.Round((trackBarEx1.Value - trackBarEx1.Minimum) * dist);
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.valueUpDown = new ValbeVio.MainGUI.Utility.NumericUpDownEx();
            this.trackBarEx1 = new Syncfusion.Windows.Forms.Tools.TrackBarEx();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // valueUpDown
            // 
            this.valueUpDown.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.valueUpDown.Location = new System.Drawing.Point(263, 3);
            this.valueUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.valueUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.valueUpDown.Name = "valueUpDown";
            this.valueUpDown.Size = new System.Drawing.Size(54, 20);
            this.valueUpDown.TabIndex = 1;
            this.valueUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.valueUpDown.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.valueUpDown.ValueChanged += new System.EventHandler(this.valueUpDown_ValueChanged);
            this.valueUpDown.LostFocus += new System.EventHandler(this.valueUpDown_Leave);
            // 
            // trackBarEx1
            // 
            this.trackBarEx1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.trackBarEx1.Location = new System.Drawing.Point(3, 3);
            this.trackBarEx1.Maximum = 1;
            this.trackBarEx1.Minimum = 1;
            this.trackBarEx1.Name = "trackBarEx1";
            this.trackBarEx1.ShowButtons = false;
            this.trackBarEx1.Size = new System.Drawing.Size(254, 20);
            this.trackBarEx1.TabIndex = 2;
            this.trackBarEx1.Text = "trackBarEx1";
            this.trackBarEx1.TimerInterval = 100;
            this.trackBarEx1.Transparent = true;
            this.trackBarEx1.Value = 5;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.Controls.Add(this.trackBarEx1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.valueUpDown, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(320, 26);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // SingleComboTrackBarForMerge
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "SingleComboTrackBarForMerge";
            this.Size = new System.Drawing.Size(320, 26);
            ((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void valueUpDown_Leave(object sender, EventArgs e)
        {
            if (updating) return;
            // Catches a box value the ValueChanged handler skipped, such as one committed after
            // focus left, and only acts if box and slider disagree.
            if ((decimal)trackBarEx1.Value != valueUpDown.Value)
            {
                updating = true;
                // decimal.ToInt32 drops any fractional part of the box value before it is given to
                // the slider.
                trackBarEx1.Value = decimal.ToInt32(valueUpDown.Value);
                updating = false;
                // Raised after updating is cleared; the slider's own ValueChanged fires during the
                // write above but returns early.
                OnValueChanged();
            }
        }

        private void valueUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (updating)
                return;

            // Only user edits in the box reach the slider here; changes made from code while the
            // box is unfocused are ignored.
            if (!valueUpDown.Focused)
                return;

            // Guarding the write keeps trackBar_Scroll from writing the same value back into the
            // box and raising ValueChanged a second time.
            updating = true;
            trackBarEx1.Value = decimal.ToInt32(valueUpDown.Value);
            updating = false;
            OnValueChanged();
        }

        private void trackBar_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With a modifier key set, the wheel counts only while that key is held; Keys.None
            // accepts every wheel event.
            if (MouseWheelModifierKey != 0 && (Control.ModifierKeys & MouseWheelModifierKey) == 0)
            {
                return;
            }
            // The null EventArgs is never read. The box is re-synced from the slider's current
            // value and ValueChanged is raised for every wheel event that passes the modifier
            // check.
            trackBar_Scroll(sender, null);
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // Skipped while the box handlers move the slider, so one change raises ValueChanged
            // once.
            if (updating)
                return;

            updating = true;
            // The box limits follow the same Minimum and Maximum setters as the slider, so the
            // slider value fits the box.
            valueUpDown.Value = trackBarEx1.Value;
            updating = false;

            OnValueChanged();
        }

        private void OnValueChanged()
        {
            // With no subscribers the event field is null and nothing is raised; otherwise the
            // sender is this control and the args are EventArgs.Empty.
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }
    }
}
