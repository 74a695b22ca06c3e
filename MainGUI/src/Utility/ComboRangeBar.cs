/*
 * Keeps two NumericUpDown boxes and a RangeBar showing the same lower and upper range in step.
 * Editing a box runs its ValueChanged handler, which keeps lower at or below upper and copies the
 * value to the bar. Unless the updating flag is set, the handler then raises LowerValueChanged or
 * UpperValueChanged, followed by RangeChanged. Dragging the bar raises RangeChanging, whose
 * handler writes the bar's range back into the boxes, so bar changes pass through the same box
 * handlers. Minimum, Maximum and SetRange set updating to hold those events back while they push
 * values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Consists of a RangeBar and two NumericUpDown controls.
    /// </summary>
    public class ComboRangeBar : UserControl
    {
        private System.ComponentModel.Container components = null;
        public NumericUpDown upperUpDown;
        public NumericUpDown lowerUpDown;
        public RangeBar rangeBar;
        /// <summary>
        /// When true, a box edited past the other box is pulled back to it instead of pushing the
        /// other box along, and the bar is stopped at the boxes' values while dragging.
        /// </summary>
        private bool enforceLimits = false;
        /// <summary>
        /// While true, the box handlers still move the bar but raise none of the public events.
        /// </summary>
        protected bool updating = false;
        /// <summary>
        /// Keys.None lets every wheel turn through. Any other value makes OnMouseWheel drop wheel
        /// turns unless at least one of those modifier keys is held.
        /// </summary>
        public Keys MouseWheelModifierKey;

        /// <summary>
        /// Gets or sets the lower value of the combo bound.
        /// </summary>
        [Category("Behavior")]
        public double LowerValue
        {
            get { return (double)lowerUpDown.Value; }
            // The value passes through MathUtil.Clamp with the box's own limits before reaching
            // the box. Assigning Value triggers lowerUpDown_ValueChanged, which may move the upper
            // box too. A NaN or infinite double fails the decimal cast with an OverflowException.
            set { lowerUpDown.Value = MathUtil.Clamp<decimal>((decimal)value, lowerUpDown.Minimum, lowerUpDown.Maximum); }
        }

        /// <summary>
        /// Gets or sets the upper value of the combo bound.
        /// </summary>
        [Category("Behavior")]
        public double UpperValue
        {
            get { return (double)upperUpDown.Value; }
            set { upperUpDown.Value = MathUtil.Clamp<decimal>((decimal)value, upperUpDown.Minimum, upperUpDown.Maximum); }
        }

        /// <summary>
        /// Gets or sets the allowed minimum value of the combo bound.
        /// </summary>
        [Category("Behavior")]
        public double Minimum
        {
            get { return minimum; }
            set
            {
                // A NumericUpDown moves its Value up when Minimum rises above it, which fires
                // ValueChanged; the flag keeps that from reaching subscribers.
                updating = true;
                minimum = value;
                rangeBar.TotalMinimum = value;
                lowerUpDown.Minimum = (decimal)value;
                upperUpDown.Minimum = (decimal)value;
                updating = false;
            }
        }

        /// <summary>
        /// Gets or sets the allowed maximum value of the combo bound.
        /// </summary>
        [Category("Behavior")]
        public double Maximum
        {
            get { return maximum; }
            set
            {
                updating = true;
                maximum = value;
                rangeBar.TotalMaximum = value;
                lowerUpDown.Maximum = (decimal)value;
                upperUpDown.Maximum = (decimal)value;
                updating = false;
            }
        }

        /// <summary>
        /// Gets or sets the step size by which the combo bound can increment and decrement.
        /// </summary>
        [Category("Behavior")]
        public double StepSize
        {
            get { return rangeBar.StepSize; }
            set
            {
                rangeBar.StepSize = value;
                // A fractional step such as 0.25 switches both boxes to two decimal places, while
                // a whole step such as 5 shows none.
                if ((value % 1) > 0)
                {
                    upperUpDown.DecimalPlaces = 2;
                    lowerUpDown.DecimalPlaces = 2;
                }
                else
                {
                    upperUpDown.DecimalPlaces = 0;
                    lowerUpDown.DecimalPlaces = 0;
                }
                upperUpDown.Increment = (decimal)value;
                lowerUpDown.Increment = (decimal)value;
            }
        }

        /// <summary>
        /// (Request) Limits the range of which this combo can be set.
        /// </summary>
        [Category("Behavior")]
        public bool EnforceLimits
        {
            get { return enforceLimits; }
            set { enforceLimits = value; }
        }

        /// <summary>
        /// Gets or sets the orientation of the ruler and scale values of the range bar
        /// </summary>
        [Category("Appearance")]
        public TopBottomOrientation ScaleOrientation
        {
            get { return rangeBar.ScaleOrientation; }
            set { rangeBar.ScaleOrientation = value; }
        }

        /// <summary>
        /// Gets or sets the number of major tick intervals.
        /// </summary>
        [Category("Appearance")]
        public int TickMarkIntervals
        {
            get { return rangeBar.TickMarkIntervals; }
            set { rangeBar.TickMarkIntervals = value; }
        }

        /// <summary>
        /// Gets or sets the color used to fill the range that's bounded.
        /// </summary>
        [Category("Appearance")]
        public Color RangeColor
        {
            get { return rangeBar.InnerColor; }
            set { rangeBar.InnerColor = value; }
        }

        /// <summary>
        /// Fires when LowerValue is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler LowerValueChanged;

        /// <summary>
        /// Fires when UpperValue is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler UpperValueChanged;

        /// <summary>
        /// Fires when either LowerValue or UpperValue is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler RangeChanged;

        /// <summary>
        /// Defaults to limits 0 to 255 with the whole span selected.
        /// </summary>
        public ComboRangeBar()
            : this(0, 255)
        {
        }

        /// <summary>
        /// Both fields are replaced through the Minimum and Maximum setters during construction.
        /// </summary>
        double minimum = 1, maximum = 1;
        public ComboRangeBar(double minimum, double maximum)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The limits are set before the values, so each value is clamped to the final limits
            // rather than to the boxes' initial ones.
            Minimum = minimum;
            Maximum = maximum;
            LowerValue = minimum;
            UpperValue = maximum;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.upperUpDown = new NumericUpDown();
            this.lowerUpDown = new NumericUpDown();
            this.rangeBar = new RangeBar();
            ((System.ComponentModel.ISupportInitialize)(this.upperUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowerUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // upperUpDown
            // 
            this.upperUpDown.Location = new System.Drawing.Point(58, 3);
            this.upperUpDown.Name = "upperUpDown";
            this.upperUpDown.Size = new System.Drawing.Size(50, 20);
            this.upperUpDown.TabIndex = 1;
            this.upperUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.upperUpDown.ValueChanged += new System.EventHandler(this.upperUpDown_ValueChanged);
            this.upperUpDown.Enter += new System.EventHandler(this.upDown_Enter);
            // 
            // lowerUpDown
            // 
            this.lowerUpDown.Location = new System.Drawing.Point(3, 3);
            this.lowerUpDown.Name = "lowerUpDown";
            this.lowerUpDown.Size = new System.Drawing.Size(50, 20);
            this.lowerUpDown.TabIndex = 0;
            this.lowerUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.lowerUpDown.ValueChanged += new System.EventHandler(this.lowerUpDown_ValueChanged);
            this.lowerUpDown.Enter += new System.EventHandler(this.upDown_Enter);
            // 
            // rangeBar
            // 
            this.rangeBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rangeBar.HeightOfBar = 6;
            this.rangeBar.HeightOfMark = 20;
            this.rangeBar.HeightOfTick = 2;
            this.rangeBar.InnerColor = System.Drawing.Color.Black;
            this.rangeBar.Location = new System.Drawing.Point(114, -8);
            this.rangeBar.LowerColor = System.Drawing.Color.Empty;
            this.rangeBar.Name = "rangeBar";
            this.rangeBar.Orientation = ValbeVio.MainGUI.Utility.RangeBarOrientation.Horizontal;
            this.rangeBar.RangeMaximum = 10;
            this.rangeBar.RangeMinimum = 0;
            this.rangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.rangeBar.ShowValue = false;
            this.rangeBar.Size = new System.Drawing.Size(225, 45);
            this.rangeBar.TabIndex = 2;
            this.rangeBar.TickMarkIntervals = 5;
            this.rangeBar.TickOffset = 2;
            this.rangeBar.TotalMaximum = 10;
            this.rangeBar.TotalMinimum = 0;
            this.rangeBar.UpperColor = System.Drawing.Color.Empty;
            this.rangeBar.RangeChanging += new System.EventHandler(this.rangeBar_RangeChanging);
            // 
            // ComboRangeBar
            // 
            this.Controls.Add(this.upperUpDown);
            this.Controls.Add(this.lowerUpDown);
            this.Controls.Add(this.rangeBar);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ComboRangeBar";
            this.Size = new System.Drawing.Size(343, 30);
            ((System.ComponentModel.ISupportInitialize)(this.upperUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowerUpDown)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void rangeBar_RangeChanging(object sender, EventArgs e)
        {
            // The box values are read before any adjustment, so they can be compared with the
            // dragged range below.
            double up = (double)upperUpDown.Value;
            double down = (double)lowerUpDown.Value;
            // With EnforceLimits, a lower thumb dragged past the upper box collapses both bar ends
            // onto the upper value. For example, boxes at 10..20 and a drag to 25 leave the bar at
            // 20..20. The next check does the same for the upper thumb.
            if (enforceLimits && rangeBar.RangeMinimum > up)
            {
                rangeBar.RangeMinimum = up;
                rangeBar.RangeMaximum = up;
            }
            if (enforceLimits && rangeBar.RangeMaximum < down)
            {
                rangeBar.RangeMaximum = down;
                rangeBar.RangeMinimum = down;
            }
            // Writes only changed values, so an unchanged box does not raise ValueChanged a second
            // time. The dragged range is read first, because the lower box's handler can move the
            // bar's maximum.
            double min = rangeBar.RangeMinimum, max = rangeBar.RangeMaximum;
            if (down != min)
                lowerUpDown.Value = (decimal)min;
            if (up != max)
                upperUpDown.Value = (decimal)max;
        }

        private void lowerUpDown_ValueChanged(object sender, EventArgs e)
        {
            // With EnforceLimits, the box is reset to the upper value and the method returns, and
            // the ValueChanged that reset raises finishes the work. Otherwise the upper box is
            // pushed up, and its own handler moves the bar's maximum. For example, with upper at
            // 20 and 25 typed into lower, the enforced result is 20..20 and the free result is
            // 25..25.
            if (lowerUpDown.Value > upperUpDown.Value)
            {
                if (enforceLimits)
                {
                    lowerUpDown.Value = upperUpDown.Value;
                    return;
                }
                upperUpDown.Value = lowerUpDown.Value;
            }
            rangeBar.RangeMinimum = (double)lowerUpDown.Value;
            // The bar was already synced above, so only the public events are suppressed here.
            if (updating) return;
            if (LowerValueChanged != null) LowerValueChanged(this, e);
            if (RangeChanged != null) RangeChanged(this, e);
        }

        private void upperUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Mirrors the lower handler with the roles swapped: the lower box is pulled down, or
            // the upper box is held at it.
            if (upperUpDown.Value < lowerUpDown.Value)
            {
                if (enforceLimits)
                {
                    upperUpDown.Value = lowerUpDown.Value;
                    return;
                }
                lowerUpDown.Value = upperUpDown.Value;
            }
            rangeBar.RangeMaximum = (double)upperUpDown.Value;
            if (updating) return;
            if (UpperValueChanged != null) UpperValueChanged(this, e);
            if (RangeChanged != null) RangeChanged(this, e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MouseWheelModifierKey != Keys.None && (ModifierKeys & MouseWheelModifierKey) == Keys.None) return;
            base.OnMouseWheel(e);
        }

        void upDown_Enter(object sender, EventArgs e)
        {
            // Selects the focused box's text so that typing replaces the old value; the selection
            // length is clamped to the text.
            if (sender is NumericUpDown)
                ((NumericUpDown)sender).Select(0, upperUpDown.ToString().Length);
        }

        public void SetRange(double lowerValue, double upperValue)
        {
            // The change flags are taken before any writes, so each event fires at most once,
            // after all values are set, and only for a value that actually differs.
            bool lc = !(LowerValue == lowerValue), uc = !(UpperValue == upperValue);
            EventArgs e = new EventArgs();
            bool updState = updating;
            updating = true;
            // Raises upper first when the new lower exceeds the current upper. Otherwise the lower
            // handler would act on the old upper. For example, with 10..20 and EnforceLimits,
            // SetRange(30, 40) would hold lower at 20.
            if (lowerValue > this.UpperValue) this.UpperValue = upperValue;
            this.LowerValue = lowerValue;
            this.UpperValue = upperValue;
            rangeBar.SelectRange((int)lowerValue, (int)upperValue);
            // Restores the earlier flag instead of clearing it, so a SetRange called while
            // updating is already set does not turn events back on early.
            updating = updState;
            if (lc)
                if (LowerValueChanged != null) LowerValueChanged(this, e);
            if (uc)
                if (UpperValueChanged != null) UpperValueChanged(this, e);
            if (lc || uc)
                if (RangeChanged != null) RangeChanged(this, e);
        }

        public override string ToString()
        {
            return string.Format("{0}, Values = {1}:{2} Limits = {3}:{4}",
                base.ToString(), LowerValue, UpperValue, Minimum, Maximum);
        }
    }
}
