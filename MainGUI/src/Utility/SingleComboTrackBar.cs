/*
 * Keeps a TrackBarEx and a NumericUpDownEx showing one integer value, with the up-down box holding
 * the value, minimum and maximum that the properties read. The private updating flag blocks
 * re-entry: each path that writes one control sets it, so the other control's change handler
 * ignores the echo, then raises this control's ValueChanged itself. The mouse wheel steps the
 * value, clicking the track bar hands focus to the box, and key-ups from both parts are forwarded
 * as this control's own. SetRange sets range and exponent together and raises no event.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Utility;

#endregion

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A track bar and numeric box combined into one
    /// </summary>
    public class SingleComboTrackBar : UserControl
    {
        #region Events

        /// <summary>
        /// Raised after the value changes through either control or through the Value, Minimum and
        /// Maximum setters; SetRange does not raise it.
        /// </summary>
        public event EventHandler ValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Key to hold while wheeling the mouse to change the slider value; Set to Keys.None to wheel without a key
        /// </summary>
        public Keys MouseWheelModifierKey
        {
            [DebuggerStepThrough]
            get { return mouseWheelModifierKey; }
            [DebuggerStepThrough]
            set { mouseWheelModifierKey = value; }
        }

        /// <summary>
        /// The slider minimum
        /// </summary>
        public int Minimum
        {
            [DebuggerStepThrough]
            get
            {
                return (int)valueUpDown.Minimum;
            }
            set
            {
                // Value is read first because narrowing the range makes the box clamp its value,
                // and this comparison is what reports that. Example: Value 10 and Minimum set to
                // 20 gives Value 20 and one ValueChanged.
                int originalValue = Value;
                // Minimum never exceeds Maximum: with Maximum 50, setting 80 stores 50.
                value = Math.Min(value, Maximum);

                // Suppresses the child handlers while both controls take the new bound.
                updating = true;
                valueUpDown.Minimum = value;
                valueUpDown.Increment = 1;
                trackBar.Minimum = value;
                updating = false;

                if (Value != originalValue) OnValueChanged();
            }
        }

        /// <summary>
        /// The slider maximum
        /// </summary>
        public int Maximum
        {
            [DebuggerStepThrough]
            get
            {
                return (int)valueUpDown.Maximum;
            }
            set
            {
                int originalValue = Value;
                // Mirrors Minimum: Maximum never drops below Minimum, and a clamped value is
                // reported afterwards.
                value = Math.Max(value, Minimum);

                updating = true;
                valueUpDown.Maximum = value;
                valueUpDown.Increment = 1;
                trackBar.Maximum = value;
                updating = false;

                if (Value != originalValue) OnValueChanged();
            }
        }

        /// <summary>
        /// The current slider value
        /// </summary>
        public int Value
        {
            [DebuggerStepThrough]
            get
            {
                return (int)valueUpDown.Value;
            }
            set
            {
                int originalValue = Value;
                // Clamps into range, e.g. 150 with range 0–100 becomes 100. Nothing happens and no
                // event fires when the clamped value equals the current one.
                value = MathUtil.Clamp(value, Minimum, Maximum);
                if (value != originalValue)
                {
                    // Both controls are written under the flag so neither handler raises a second
                    // event.
                    updating = true;
                    trackBar.Value = value;
                    valueUpDown.Value = value;
                    updating = false;
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// The mapping exponent (value = min + (max - min) * (pos / range)^exponent)
        /// </summary>
        public double Exponent
        {
            [DebuggerStepThrough]
            get
            {
                return trackBar.Exponent;
            }
            [DebuggerStepThrough]
            set
            {
                trackBar.Exponent = value;
            }
        }

        /// <summary>
        /// The underlying track bar's tick frequency
        /// </summary>
        public int TickFrequency
        {
            [DebuggerStepThrough]
            get
            {
                return trackBar.TrackBar.TickFrequency;
            }
            [DebuggerStepThrough]
            set
            {
                trackBar.TrackBar.TickFrequency = value;
            }
        }

        /// <summary>
        /// The (custom) track bar component
        /// </summary>
        public TrackBarEx TrackBarEx
        {
            [DebuggerStepThrough]
            get
            {
                return trackBar;
            }
        }

        /// <summary>
        /// The track bar component
        /// </summary>
        public TrackBar TrackBar
        {
            [DebuggerStepThrough]
            get
            {
                return trackBar.TrackBar;
            }
        }

        /// <summary>
        /// The up-down box component
        /// </summary>
        public NumericUpDown ValueUpDownBox
        {
            [DebuggerStepThrough]
            get
            {
                return valueUpDown;
            }
        }

        #endregion

        #region Construction

        public SingleComboTrackBar()
        {
            InitializeComponent();

            // Box and track bar changes each route through a handler that syncs the other control.
            valueUpDown.ValueChanged += new EventHandler(HandleUpDownValueChanged); ;
            valueUpDown.LostFocus += new EventHandler(HandleUpDownLeave); ;
            valueUpDown.KeyUp += new KeyEventHandler(HandleKeyUp);

            trackBar.ValueChanged += new EventHandler(HandleTrackBarValueChanged); ;
            trackBar.TrackBar.GotFocus += new EventHandler(HandleTrackBarGotFocus);
            trackBar.TrackBar.MouseUp += new MouseEventHandler(HandleTrackBarMouseUp);
            trackBar.TrackBar.KeyUp += new KeyEventHandler(HandleKeyUp);

            MouseWheel += new MouseEventHandler(HandleMouseWheel);
        }

        /// <summary>
        /// SetRange runs first so the initial value is clamped to the new range rather than the
        /// designer defaults.
        /// </summary>
        public SingleComboTrackBar(int min, int max, double exp, int value)
            : this()
        {
            SetRange(min, max, exp);
            Value = value;
        }

        #endregion

        #region Windows Forms Designer generated code

        /// <summary>
        /// Designer container; disposed only when disposing is true.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.trackBar = new ValbeVio.MainGUI.Utility.TrackBarEx();
            this.valueUpDown = new ValbeVio.MainGUI.Utility.NumericUpDownEx();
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
            this.trackBar.Exponent = 1;
            // 
            // valueUpDown
            // 
            this.valueUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.valueUpDown.Location = new System.Drawing.Point(264, 2);
            this.valueUpDown.Name = "valueUpDown";
            this.valueUpDown.Size = new System.Drawing.Size(56, 20);
            this.valueUpDown.TabIndex = 1;
            this.valueUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // SingleComboTrackBar
            // 
            this.Controls.Add(this.valueUpDown);
            this.Controls.Add(this.trackBar);
            this.Name = "SingleComboTrackBar";
            this.Size = new System.Drawing.Size(320, 35);
            ((System.ComponentModel.ISupportInitialize)(this.valueUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
        #endregion
        #endregion

        #region Private Members

        private TrackBarEx trackBar;
        private NumericUpDownEx valueUpDown;
        /// <summary>
        /// True while code is writing a child control, so their change handlers skip syncing.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Keys.None means the wheel always acts; any other key must be held.
        /// </summary>
        protected Keys mouseWheelModifierKey = Keys.None;

        #endregion

        #region Event Handling

        private void HandleTrackBarValueChanged(object sender, EventArgs e)
        {
            // Ignores changes caused by this control's own writes.
            if (updating) return;
            updating = true;
            // The track bar value is rounded to the nearest integer before it goes into the box.
            valueUpDown.Value = (int)Math.Round(trackBar.Value);
            updating = false;
            OnValueChanged();
        }

        private void HandleTrackBarGotFocus(object sender, EventArgs e)
        {
            // if the user clicked on the track bar, immediately pass keyboard focus to the value box (so they can wheel etc.)
            valueUpDown.Focus();
        }

        /// <summary>
        /// Ensures immediate update when user is done sliding
        /// </summary>
        private void HandleTrackBarMouseUp(object sender, MouseEventArgs e)
        {
            trackBar.ValueControlLocation = e.X;
        }

        private void HandleUpDownValueChanged(object sender, EventArgs e)
        {
            // Only edits made while the box has focus are pushed to the track bar here; other
            // writes to the box are reconciled when it loses focus.
            if (updating || !valueUpDown.Focused) return;
            updating = true;
            trackBar.Value = (int)valueUpDown.Value;
            updating = false;
            OnValueChanged();
        }

        private void HandleUpDownLeave(object sender, EventArgs e)
        {
            if (updating) return;
            // Catches a box value that differs from the track bar's truncated value, such as a
            // typed entry, and pushes it across with one event.
            if ((int)trackBar.Value != valueUpDown.Value)
            {
                updating = true;
                trackBar.Value = (int)valueUpDown.Value;
                updating = false;
                OnValueChanged();
            }
        }

        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            // Re-raises the key-up as this control's KeyUp so owners see keys from either part.
            OnKeyUp(e);
        }

        private void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            // With a modifier set, the wheel is ignored unless that key is among the held
            // modifiers.
            if (MouseWheelModifierKey != Keys.None && (ModifierKeys & MouseWheelModifierKey) == 0) return;

            int originalValue = Value;
            // Moves the underlying track one position per wheel event in the direction of Delta,
            // clamped to the track's own limits.
            trackBar.TrackBar.Value = MathUtil.Clamp(trackBar.TrackBar.Value + (e.Delta > 0 ? 1 : -1), trackBar.TrackBar.Minimum, trackBar.TrackBar.Maximum);

            // If that step left Value unchanged, for example at the track's end or where the
            // exponent mapping keeps one value over several positions, the box is stepped by 1
            // directly.
            if (Value == originalValue)
            {
                valueUpDown.Value = MathUtil.Clamp(valueUpDown.Value + (e.Delta > 0 ? 1 : -1), valueUpDown.Minimum, valueUpDown.Maximum);
            }
        }

        #endregion

        #region Public Methods

        public void SetRange(int min, int max, double exp)
        {
            // The whole update runs under the flag, so no child handler fires and no ValueChanged
            // is raised even if the value moves.
            updating = true;

            trackBar.SetRange(min, max, exp);

            // The box copies the bounds the track bar settled on, keeping the two ranges
            // identical.
            valueUpDown.Minimum = (decimal)trackBar.Minimum;
            valueUpDown.Maximum = (decimal)trackBar.Maximum;
            valueUpDown.Value = (int)Math.Round(trackBar.Value);
            valueUpDown.Increment = 1;

            updating = false;
        }

        public override string ToString()
        {
            // Exponent is printed with two decimals, e.g. 1.00.
            return String.Format("{0}, Value = {1} Min = {2} Max = {3} Exp = {4:0.00}", base.ToString(), Value, Minimum, Maximum, Exponent);
        }

        private void OnValueChanged()
        {
            // Skipped when nothing is subscribed.
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}
