/*
 * Keeps a slider and a numeric box in step so that both edit one float between Minimum and Maximum
 * in steps of Increment. Slider positions are whole step indices, and TrackBarValue converts
 * between an index and a value. An edit in either control copies the value into the other and
 * raises ValueChanged. The shared updating flag stops that copy from echoing back. The range and
 * step setters recompute the slider's step count and put the current value back on the new scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    public class FloatComboTrackBar : UserControl
    {
        /// <summary>
        /// Backing delegate for the public ValueChanged event. Only OnValueChanged invokes it.
        /// </summary>
        EventHandler valueUpdating;
        System.ComponentModel.Container components;
        TrackBarEx trackBar;
        NumericUpDownEx valueUpDown;
        float minimum;
        /// <summary>
        /// True while one control is pushing its value into the other. Handlers that see it return
        /// early, so neither the sync nor the notification repeats.
        /// </summary>
        bool updating;
        public event EventHandler ValueChanged
        {
            add { valueUpdating += value; }
            remove { valueUpdating -= value; }
        }
        /// <summary>
        /// When this is not None, OnMouseWheel passes wheel input through only while this key is
        /// held.
        /// </summary>
        public Keys MouseWheelModifierKey = Keys.None;
        public float Minimum
        {
            get { return minimum; }
            set
            {
                // Keeps the current value so it can be mapped onto the new slider scale after the
                // range changes.
                decimal val = TrackBarValue;

                // Slider positions are whole steps from the minimum plus one. A range of 0..2 with
                // Increment 0.5 gives 4 + 1 = 5.
                trackBar.Maximum = (int)Math.Truncate((maximum - value) / Increment) + 1;
                valueUpDown.Minimum = (decimal)value;
                minimum = value;
                TrackBarValue = val;
            }
        }
        float maximum = 1;
        public float Maximum
        {
            get { return maximum; }
            set
            {
                // Same remapping as Minimum, computed against the current minimum: min 0, max 10,
                // Increment 2 gives 5 + 1 = 6 positions.
                decimal val = TrackBarValue;
                trackBar.Maximum = (int)Math.Truncate((value - minimum) / Increment) + 1;
                valueUpDown.Maximum = (decimal)value;
                maximum = value;
                TrackBarValue = val;
            }
        }

        public double Exponent
        {
            get { return trackBar.Exponent; }
            set { trackBar.Exponent = value; }
        }

        /// <summary>
        /// Reads from the box. Setting it fires the box's ValueChanged, and
        /// valueUpDown_ValueChanged then moves the slider and raises this control's ValueChanged.
        /// </summary>
        public float Value
        {
            get { return (float)valueUpDown.Value; }
            set { valueUpDown.Value = (decimal)value; }
        }

        float increment = 1;
        public float Increment
        {
            get { return increment; }
            set
            {
                // Non-positive steps are ignored, because the step count divides by this value.
                if (value <= 0)
                    return;
                // Keeps the value, rebuilds the step count for the new step, then restores the
                // value. Range 0..1 with step 0.25 gives 4 + 1 = 5 positions. The box's arrow step
                // follows the same increment.
                decimal val = TrackBarValue;
                increment = value;
                trackBar.Maximum = (int)Math.Truncate((maximum - minimum) / value) + 1;
                TrackBarValue = val;
                ValueUpDownBoxIncrement = value;
            }
        }

        public float ValueUpDownBoxIncrement
        {
            get { return decimal.ToSingle(valueUpDown.Increment); }
            set
            {
                if (value <= 0)
                    return;
                valueUpDown.Increment = (decimal)value;
                // Shows at least two decimals, more for finer steps: 0.001 gives log10 = -3, so 3
                // places; 0.5 gives about -0.3, which rounds to 0, so 2.
                valueUpDown.DecimalPlaces = Math.Max(2, (int)Math.Round(Math.Abs(Math.Log10((double)value))));
            }
        }

        /// <summary>
        /// Exposes the inner slider so callers can reach settings this control does not wrap.
        /// </summary>
        public TrackBar TrackBar
        {
            get { return trackBar.TrackBar; }
        }

        public TrackBarEx TrackBarEx
        {
            get { return trackBar; }
        }

        public NumericUpDown ValueUpDownBox
        {
            get { return valueUpDown; }
        }

        public Color BackgroundColor
        {
            set
            {
                this.BackColor = value;
            }
        }

        public Color SilderBackgroundColor
        {
            set
            {
                // Transparent is ignored, so the slider keeps its colour.
                if (value != Color.Transparent)
                    trackBar.BackColor = value;
            }
        }

        decimal TrackBarValue
        {
            get
            {
                // Position times step plus minimum: min 1, Increment 0.5, position 4 gives 3.
                return (decimal)(double)(minimum + trackBar.Value * Increment);
            }
            // The cast truncates toward zero, so a value between steps snaps down: min 0,
            // Increment 0.5, value 1.3 gives 2.6, then position 2, which reads back as 1.0 while
            // the box keeps 1.3.
            set
            {
                // Turns a value into a step index and clamps it to the slider's range. Values
                // below the minimum go to the first position.
                int val = (int)((decimal.ToDouble(value) - minimum) / Increment);
                val = Math.Min(trackBar.Maximum, Math.Max(trackBar.Minimum, val));
                trackBar.Value = val;
                // When a handler has already set updating, only the slider moves. That handler
                // raises ValueChanged itself, so listeners hear it once.
                if (!updating)
                {
                    try
                    {
                        updating = true;
                        valueUpDown.Value = value;
                        OnValueChanged();
                    }
                    finally
                    {
                        updating = false;
                    }
                }
            }
        }

        /// <summary>
        /// Minimum is set first and still works from the default maximum of 1; Maximum then
        /// recomputes the step count. Value comes last, so it is checked against the box's final
        /// range.
        /// </summary>
        public FloatComboTrackBar(float min, float max, float increment, float value)
            :this()
        {
            Minimum = min;
            Maximum = max;
            Increment = increment;
            Value = value;
        }

        /// <summary>
        /// Builds the child controls, then wires up the slider's value change, focus, mouse-release
        /// and key-release events.
        /// </summary>
        public FloatComboTrackBar()
        {
            InitializeComponent();
            trackBar.ValueChanged += HandleTrackBarValueChanged;
            trackBar.TrackBar.GotFocus += HandleTrackBarGotFocus;
            trackBar.TrackBar.MouseUp += HandleTrackBarMouseUp;
            trackBar.TrackBar.KeyUp += HandleKeyUp;
        }

        /// <summary>
        /// Only the components container is disposed here; the base class disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The slider stretches left to right with the window, and the box stays pinned at the
        /// right edge. SmallChange and LargeChange of 1 make each arrow or page key move exactly
        /// one increment.
        /// </summary>
        void InitializeComponent()
        {
            this.trackBar = new ValbeVio.MainGUI.Utility.TrackBarEx();
            this.valueUpDown = new ValbeVio.MainGUI.Utility.NumericUpDownEx();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar.TrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            this.trackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar.Location = new System.Drawing.Point(0, 0);
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(257, 45);
            this.trackBar.TabIndex = 0;
            this.trackBar.TrackBar.SmallChange = 1;
            this.trackBar.TrackBar.LargeChange = 1;
            this.trackBar.Minimum = 0;
            this.trackBar.Exponent = 1.0;
            // 
            // valueUpDown
            // 
            this.valueUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.valueUpDown.Location = new System.Drawing.Point(264, 2);
            this.valueUpDown.Name = "valueUpDown";
            this.valueUpDown.Size = new System.Drawing.Size(56, 20);
            this.valueUpDown.TabIndex = 1;
            this.valueUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.valueUpDown.LostFocus += new EventHandler(this.valueUpDown_Leave);
            this.valueUpDown.ValueChanged += new System.EventHandler(this.valueUpDown_ValueChanged);
            this.Controls.Add(this.valueUpDown);
            this.Controls.Add(this.trackBar);
            this.Name = "FloatComboTrackBar";
            this.Size = new System.Drawing.Size(320, 35);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar.TrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        void HandleTrackBarValueChanged(object sender, EventArgs e)
        {
            // Setting the box below fires its ValueChanged, which sees updating and returns, so
            // the two controls don't loop.
            if (updating)
                return;
            updating = true;
            // Position times step plus minimum: position 3, step 0.5, min 1 gives 2.5.
            valueUpDown.Value = (decimal)(double)(trackBar.Value * increment + minimum);
            updating = false;
            OnValueChanged();
        }

        void HandleTrackBarGotFocus(object sender, EventArgs e)
        {
            // The slider hands focus to the box, so keyboard input goes to the number field.
            valueUpDown.Focus();
        }

        void HandleTrackBarMouseUp(object sender, MouseEventArgs e)
        {
            // Passes the release X coordinate to TrackBarEx.
            trackBar.ValueControlLocation = e.X;
        }

        private void valueUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (updating)
                return;
            // Setting updating before TrackBarValue makes the setter only move the slider, and the
            // slider's handler then returns at once. This method raises the single ValueChanged
            // and clears the flag in its finally block.
            updating = true;
            TrackBarValue = valueUpDown.Value;
            try
            {
                OnValueChanged();
            }
            finally
            {
                updating = false;
            }
        }

        void HandleKeyUp(object sender, KeyEventArgs e)
        {
            // Slider key releases are re-raised as this control's own KeyUp.
            OnKeyUp(e);
        }
        /// <summary>
        /// Runs on LostFocus. TrackBarValue is the snapped slider value, so a box value between
        /// steps, such as 1.3 with step 0.5, still counts as different and raises ValueChanged
        /// again.
        /// </summary>
        void valueUpDown_Leave(object sender, EventArgs e)
        {
            if (updating)
                return;
            // Resyncs and notifies only if the box value differs from the slider's value, so
            // leaving the box unchanged raises nothing.
            if (TrackBarValue != valueUpDown.Value)
            {
                updating = true;
                TrackBarValue = valueUpDown.Value;
                try
                {
                    OnValueChanged();
                }
                finally
                {
                    updating = false;
                }
            }
        }

        void OnValueChanged()
        {
            // With no subscribers the delegate is null, and nothing is raised.
            if (null != valueUpdating)
                valueUpdating(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // With a modifier set, wheel input is dropped unless that key is held. Keys.None
            // always scrolls.
            if (Keys.None != MouseWheelModifierKey && (Keys.None == (ModifierKeys & MouseWheelModifierKey)))
                return;
            base.OnMouseWheel(e);
        }
    }
}
