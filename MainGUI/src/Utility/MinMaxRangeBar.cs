/*
 * A user control that edits a numeric range with a RangeBar plus lower, upper and step
 * NumericUpDowns, keeping all of them in step both ways. Dragging the bar raises RangeChanging,
 * which copies the bar's ends into the up-downs. Editing an up-down moves the bar end and raises
 * LowerValueChanged/UpperValueChanged and RangeChanged. The Minimum and Maximum setters raise the
 * `updating` flag so that value clamps they cause reach the bar without raising outward events.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary/>
	/// <seealso cref="System.Windows.Forms.UserControl" />
	public partial class MinMaxRangeBar: UserControl
	{
		/// <summary>
		/// Set only by the constructor. The control itself never reads it.
		/// </summary>
		private Nullable<FrameDims> dims = null;
		public Nullable<FrameDims> Dimension
		{ get { return dims; } }

		[Category("Behavior")]
		public double LowerValue
		{
			get { return (double)lowerUpDown.Value; }
			set
			{
				// NumericUpDown throws if the value lies outside Minimum..Maximum. A change runs
				// lowerUpDown_ValueChanged.
				lowerUpDown.Value = (decimal)value;
			}
		}

		[Category("Behavior")]
		public double UpperValue
		{
			get { return (double)upperUpDown.Value; }
			set
			{
				upperUpDown.Value = (decimal)value;
			}
		}

        private double minimum = 1;

		[Category("Behavior")]
		public double Minimum
		{
			get { return minimum; }
			set
			{
				// Changing an up-down's Minimum can clamp its Value and fire ValueChanged. The
				// flag lets the handlers still move the bar while they skip the public events.
				updating = true;
				minimum = value;
				rangeBar.TotalMinimum = value;
				lowerUpDown.Minimum = (decimal)value;
				upperUpDown.Minimum = (decimal)value;
				updating = false;
			}
		}

        private double maximum = 1;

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

        private bool enforceLimits = false;

		[Category("Behavior")]
		public bool EnforceLimits
		{
			get { return enforceLimits; }
			set
			{
				enforceLimits = value;
			}
		}

		[Category("Appearance")]
		public TopBottomOrientation ScaleOrientation
		{
			get { return rangeBar.ScaleOrientation; }
			set { rangeBar.ScaleOrientation = value; }
		}

		[Category("Appearance")]
		public int TickMarkIntervals
		{
			get { return rangeBar.TickMarkIntervals; }
			set { rangeBar.TickMarkIntervals = value; }
		}

		[Category("Appearance")]
		public Color RangeColor
		{
			get { return rangeBar.InnerColor; }
			set { rangeBar.InnerColor = value; }
		}

		protected bool updating = false;

		/// <summary>
		/// When not Keys.None, wheel scrolling only works while this modifier is held.
		/// </summary>
		public Keys MouseWheelModifierKey = Keys.None;

		[Category("Action")]
		public event EventHandler LowerValueChanged;

        [Category("Action")]
        public event EventHandler UpperValueChanged;

		[Category("Action")]
		public event EventHandler RangeChanged;

		[Category("Action")]
		public event EventHandler InputSync;

		[Category("Action")]
		public event EventHandler OutputSync;

		public MinMaxRangeBar( Nullable<FrameDims> dimension ) : this( 0, 255, dimension )
		{
		}

		public MinMaxRangeBar() : this( 0, 255, null)
		{
		}

        public void SetSyncVisibility(bool show)
        {
            btnSyncIn.Visible = show;
            btnSyncOut.Visible = show;
        }

		/// <summary>
		/// Limits are set before the values, so that LowerValue and UpperValue fall inside them. No
		/// handlers are attached yet, so the events those sets raise reach no one.
		/// </summary>
		public MinMaxRangeBar(double minimum, double maximum, Nullable<FrameDims> dimension )
		{
			InitializeComponent();

			Minimum = minimum;
			Maximum = maximum;
			dims = dimension;

            LowerValue = minimum;
            UpperValue = maximum;

            btnSyncIn.Visible = false;
            btnSyncOut.Visible = false;
		}

		private void rangeBar_RangeChanging( object sender, EventArgs e )
		{
            double upperRangeValue = (double)upperUpDown.Value;
            double lowerRangeValue = (double)lowerUpDown.Value;

            // With EnforceLimits, dragging the bar's lower end past the current upper value
            // collapses the range onto that value. The next block does the mirror case.
            if (this.enforceLimits && this.rangeBar.RangeMinimum > upperRangeValue)
            {
                this.rangeBar.RangeMinimum = upperRangeValue;
                this.rangeBar.RangeMaximum = upperRangeValue;
            }

			if (this.enforceLimits && this.rangeBar.RangeMaximum < lowerRangeValue)
			{
                this.rangeBar.RangeMaximum = lowerRangeValue;
				this.rangeBar.RangeMinimum = lowerRangeValue;
			}

            // Keeps the step maximum equal to the range width counted inclusively, e.g. range 3..7
            // gives 5.
            if (this.enforceLimits && rangeBar.RangeMaximum - rangeBar.RangeMinimum + 1 != (int)stepUpDown.Maximum)
            {
                stepUpDown.Maximum = (int)(rangeBar.RangeMaximum - rangeBar.RangeMinimum + 1);
            }

            double newRangeMinimum = rangeBar.RangeMinimum;
            double newRangeMaximum = rangeBar.RangeMaximum;

            // Writing only changed values avoids extra ValueChanged runs. Each write re-enters the
            // up-down handlers, which set the bar end again.
            if (lowerRangeValue != newRangeMinimum)
            {
                lowerUpDown.Value = (decimal)newRangeMinimum;
            }

            if (upperRangeValue != newRangeMaximum)
            {
                upperUpDown.Value = (decimal)newRangeMaximum;
            }
        }

		private void lowerUpDown_ValueChanged(object sender, EventArgs e)
		{
			// A lower value above the upper one is either snapped back (EnforceLimits) or pushes
			// the upper value up. Either write re-fires a handler. In the enforced case the nested
			// call does the bar update and events, so this call returns.
			if (lowerUpDown.Value > upperUpDown.Value)
			{
				if (this.enforceLimits) 
				{ 
					lowerUpDown.Value = upperUpDown.Value; 
					return;
				}
				else
				{ 
					upperUpDown.Value = lowerUpDown.Value; 
				}
			}

			// The bar is updated even while `updating` is set, so the bar tracks limit clamps.
			rangeBar.RangeMinimum = (double)lowerUpDown.Value;
			if (updating) return;
			if(this.LowerValueChanged != null) 
			{ this.LowerValueChanged( this, e ); }
            if(this.RangeChanged != null) 
			{ this.RangeChanged( this, e ); }
		}

		private void upperUpDown_ValueChanged(object sender, EventArgs e)
		{
			if(upperUpDown.Value < lowerUpDown.Value)
			{
				if (this.enforceLimits) 
				{ 
					upperUpDown.Value = lowerUpDown.Value; 
					return;
				}
				else
				{ 
					lowerUpDown.Value = upperUpDown.Value; 
				}
			}

			rangeBar.RangeMaximum = (double)upperUpDown.Value;
			if (updating) return;
			if(this.UpperValueChanged != null) 
			{ this.UpperValueChanged( this, e ); }
            if(this.RangeChanged != null) 
			{ this.RangeChanged( this, e ); }
		}

		protected override void OnMouseWheel( MouseEventArgs e )
		{
			// ModifierKeys is the current state of the keyboard modifiers. If none of the
			// configured ones are down, the wheel event is swallowed.
			if ((MouseWheelModifierKey != Keys.None) && 
				((ModifierKeys & MouseWheelModifierKey) == 0)) { return; }
			base.OnMouseWheel( e );
		}

		private void upDown_Enter(object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				((NumericUpDown)sender).Select(0, upperUpDown.ToString().Length);
			}
		}

		/// <summary>
		/// A step change is reported through LowerValueChanged and RangeChanged, with no check of
		/// `updating`.
		/// </summary>
		private void stepUpDown_ValueChanged(object sender, EventArgs e)
		{
            if (this.enforceLimits && rangeBar.RangeMaximum - rangeBar.RangeMinimum + 1 != (int)stepUpDown.Maximum)
            {
                stepUpDown.Maximum = (int)(rangeBar.RangeMaximum - rangeBar.RangeMinimum + 1);
            }

            if (this.LowerValueChanged != null)
            { this.LowerValueChanged(this, e); }
            if (this.RangeChanged != null)
            { this.RangeChanged(this, e); }
		}

		/// <summary>
		/// The sync buttons start hidden and only appear after SetSyncVisibility(true).
		/// </summary>
		private void btnSyncIn_Click(object sender, EventArgs e)
		{
			if (this.InputSync != null) { this.InputSync(this, e); }
		}

		private void btnSyncOut_Click(object sender, EventArgs e)
		{
			if (this.OutputSync != null) { this.OutputSync(this, e); }
		}
	}
}
