using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// This is an advanced control build around the .NET TrackBar that 
	/// allows setting a minimum and maximum value and even non-linear ranges.
	/// If you need a plain TrackBar, use this class and leave
	/// the range at the default (0..100) scaling.
	/// </summary>
	public class TrackBarEx : UserControl
	{
	
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern System.IntPtr SendMessageRect(System.IntPtr hWnd, int msg, System.IntPtr wp, ref
        RECT lp);


        /// <summary>
        /// Win32 trackbar messages are WM_USER (0x0400) plus an offset; they return pixel
        /// rectangles in trackbar client coordinates.
        /// </summary>
        private const int TBM_GETCHANNELRECT = 0x0400 + 26;
        private const int TBM_GETTHUMBRECT = 0x0400 + 25;

		/// <summary>
		/// The current position
		/// </summary>
		private double val;

		/// <summary>
		/// The lower bound of the track bar position
		/// </summary>
		private int minimum;

		/// <summary>
		/// the embedded TrackBar control
		/// </summary>
		private TrackBar trackBar;

		private EventHandler valueChangedHandler;

		private bool updating;
		private int maximum = 100;
		private double exponent = 1.0;

		/// <summary>
		/// The lower bound of the track bar position
		/// </summary>
		public int Minimum
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return minimum;
			}
			set
			{
                SetRange(value, maximum, exponent); 
			}
		}

        /// <summary>
        /// The upper bound of the track bar position
        /// </summary>
        public int Maximum
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return maximum;
            }
            set
            {
                SetRange(minimum, value, exponent);
            }
        }

		/// <summary>
		/// Power factor of the non-linear scale
		/// </summary>
		/// <remarks>
		/// The power factor is used to squash the non-linear scale. In essence, 
		/// the inner value of the control is calculated as a power function 
		/// described by these parameters:
		/// Value(px) = A * (X^Exponent)
		/// </remarks>
		public double Exponent
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return exponent;
			}
			set
			{
				SetRange(minimum, maximum, value);
			}
		}

		/// <summary>
		/// The track bar position as the scaled value
		/// </summary>
		/// <remarks>
		/// This property has the actual logic to calculate the scaled value 
		/// (which is the index of the track bar) from a real value in the scaled
		/// range. It also raises the ValueChanged event.
		/// </remarks>
		public double Value
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return val;
			}
			set
			{
                // Clamping runs first, so an out-of-range value is stored as the nearest bound and
                // reported as that bound.
                value = MathUtil.Clamp(value, minimum, maximum);

                // The inner trackbar moves only when its position maps to a different value. This
                // stops it snapping back while its own ValueChanged handler is calling this
                // setter.
                if (PositionToValue(trackBar.Value) != value)
                    trackBar.Value = ValueToPosition(value);

                // While a resize is being handled, the slider is moved but no event is raised,
                // since the scaled value has not changed.
                if (updating) return;

				if (value != val)
				{
					val = value;
					OnValueChanged();
				}
			}
		}

        
        /// <summary>
        /// Gets or sets the value location of the channel
        /// </summary>
        public int ValueChannelLocation
        {
            get
            {
                Rectangle gripBounds = GetGripBounds();
                Rectangle channelBounds = GetChannelBounds();
                if (trackBar.Orientation == Orientation.Horizontal)
                    return gripBounds.X - channelBounds.X + gripBounds.Width / 2;

                return gripBounds.Y - channelBounds.Y + gripBounds.Height / 2;
            }

            set
            {
                // Maps a pixel offset along the channel to a position. For example, with 200
                // pixels, a range of 0..100 and an offset of 50, the position is 25.
                trackBar.Value = MathUtil.Clamp
                    ((int)Math.Round((double)(value * (trackBar.Maximum - trackBar.Minimum)) / GetChannelLength()) +
                              trackBar.Minimum, trackBar.Minimum, trackBar.Maximum);
            }
        }


        /// <summary>
        /// Gets or sets the value location of the whole control
        /// </summary>
        public int ValueControlLocation
        {
            get
            {
                Rectangle gripBounds = GetGripBounds();
                if (trackBar.Orientation == Orientation.Horizontal)
                    return trackBar.Left + gripBounds.X + gripBounds.Width / 2;

                return trackBar.Top + gripBounds.Y + gripBounds.Height / 2;
            }

            set
            {
                double relativeX = value;

                Rectangle channelBounds = GetChannelBounds();

                if (trackBar.Orientation == Orientation.Horizontal)
                {
                    // Gives the fraction of the channel length, taken from a control-relative
                    // pixel coordinate; points outside the channel are clamped by the following
                    // step.
                    relativeX = (relativeX - channelBounds.X) / channelBounds.Width;
                }
                else
                {
                    relativeX = (relativeX - channelBounds.Y) / channelBounds.Height;
                }

                trackBar.Value = MathUtil.Clamp((int)Math.Round(relativeX *
                    (trackBar.Maximum - trackBar.Minimum)) +
                              trackBar.Minimum, trackBar.Minimum, trackBar.Maximum);
            }
        }

		/// <summary>
		/// The embedded TrackBar control
		/// </summary>
		public TrackBar TrackBar
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return trackBar;
			}
		}

		/// <summary>
		/// Raised when the position changes
		/// </summary>
		public event EventHandler ValueChanged
		{
			add	
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				// Lock-free add and remove: the combined delegate is retried until no other thread
				// has replaced the handler in between.
				do
				{
					oldHandler = valueChangedHandler;
					newHandler = (EventHandler) System.Delegate.Combine(oldHandler, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref valueChangedHandler, newHandler, oldHandler) != oldHandler);
			}
			remove	
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = valueChangedHandler;
					newHandler = (EventHandler) System.Delegate.Remove(oldHandler, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref valueChangedHandler, newHandler, oldHandler) != oldHandler);
			}
		}

		/// <summary>
		/// Create a new instance of the control with a linear scale
		/// between 0 and 100.
		/// </summary>
		public TrackBarEx()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of the control with a non-linear scale.
		/// </summary>
		/// <param name="min">The lower bound of the control</param>
		/// <param name="max">The upper bound of the control</param>
		/// <param name="exp">The non-linearity factor (1.0 for a linear scale</param>
		/// <param name="value">The initial value in the specified scale</param>
		/// <remarks>
		/// This constructor allows creating controls with a non-linear scale.
		/// Such a scale is used when the range is very wide or when precision
		/// is required at some part of the scale rather than uniformly throughout
		/// the range. 
		/// </remarks>
		public TrackBarEx(int min, int max, double exp, int value)
			: this()
		{
			SetRange(min, max, exp);
			Value = value;
		}

		/// <summary>
		/// Create the user control by laying out the embedded 
		/// TrackBar control and determining the initial styling
		/// </summary>
		private void InitializeComponent()
		{
			this.trackBar = new System.Windows.Forms.TrackBar();
			((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBar
			// 
			this.trackBar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar.LargeChange = 0;
			this.trackBar.Location = new System.Drawing.Point(0, 0);
			this.trackBar.Maximum = 100;
			this.trackBar.Minimum = 0;
			this.trackBar.Name = "trackBar";
			this.trackBar.Size = new System.Drawing.Size(206, 45);
			this.trackBar.SmallChange = 0;
			this.trackBar.TabIndex = 0;
			this.trackBar.TickFrequency = 0;
			this.trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar.Value = 0;
			this.trackBar.ValueChanged += new System.EventHandler(this.HandleSliderValueChanged);
			// 
			// TrackBarEx
			// 
			this.Controls.Add(this.trackBar);
			this.Name = "TrackBarEx";
			this.Size = new System.Drawing.Size(206, 45);
			((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Translates the specified value to a track bar position
		/// </summary>
		/// <param name="value">The real value in the scaled valu range</param>
		protected virtual int ValueToPosition(double value)
		{
			// In linear mode trackbar positions equal values directly, because SetRange then gives
			// the trackbar the same min and max.
			if (exponent == 1.0)
			{
				return (int) value;
			}
			// Position = (value - min)^(1/exp) * trackMax / (max - min)^(1/exp). For example, with
			// min 0, max 100, exp 2 and trackMax 200, a value of 25 maps to 5 * 200 / 10 = 100.
			double pow = Math.Pow(value - minimum, 1.0 / exponent);
			pow *= trackBar.Maximum / Math.Pow(maximum - minimum, 1.0 / exponent);
			return (int) Math.Round(pow);
		}

		/// <summary>
		/// Translates the current track bar position to a scaled value
		/// </summary>
		/// <param name="pos">A track bar position</param>
		protected virtual double PositionToValue(int pos)
		{
			if (exponent == 1.0)
			{
				return pos;
			}
			// Inverse of ValueToPosition: with the same numbers, position 100 gives (100 * 10 /
			// 200)^2 + 0 = 25.
			double pow = pos * Math.Pow(maximum - minimum, 1.0 / exponent) / trackBar.Maximum;
			return Math.Pow(pow, exponent) + minimum;
		}

		/// <summary>
		/// Changes the bounds of the trackbar and its exponent
		/// </summary>
		/// <param name="min">The lower bound of the control</param>
		/// <param name="max">The upper bound of the control</param>
		/// <param name="exp">The non-linearity factor (1.0 for linear)</param>
		public void SetRange(int min, int max, double exp)
		{
			// the max must be higher than min for anything to work
			max = Math.Max(min + 1, max);

			if (double.IsNaN(exp) || exp < 1.0)
				exp = 1.0;
			// The old value is captured before the bounds change and then reapplied, so it is
			// clamped and remapped into the new scale.
			double val = Value;
			minimum = min;
			maximum = max;
			exponent = exp;
			if (exp == 1.0)
			{
                trackBar.SizeChanged -= this.HandleSliderSizeChanged;
				trackBar.SetRange(min, max);
			}
			else
			{
                trackBar.TickStyle = TickStyle.None;
				// In non-linear mode there is one trackbar step per channel pixel, so the range
				// must be rebuilt whenever the trackbar is resized.
				trackBar.SetRange(0, GetChannelLength());
				trackBar.SmallChange = 0;
				trackBar.LargeChange = 0;
				// Removing the handler before adding it keeps it from being attached twice when
				// SetRange is called repeatedly.
				trackBar.SizeChanged -= HandleSliderSizeChanged; 
				trackBar.SizeChanged += HandleSliderSizeChanged; 
			}
			Value = val;
		}

		
		/// <summary>
		/// Raises the ValueChanged event
		/// </summary>
		protected virtual void OnValueChanged()
		{
			// The delegate is copied first so that a concurrent remove cannot null it between the
			// check and the call.
			EventHandler svgEvent = valueChangedHandler;
			if (svgEvent != null)
			{
				svgEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns a string  representation of the control
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, Value = {1} Min = {2} Max = {3} Exp = {4:0.00}", 
				base.ToString(), Value, Minimum, Maximum, Exponent);
		}

		private void HandleSliderSizeChanged(Object sender, EventArgs e)
		{
			if (exponent == 1.0)
				return;

			double val = Value;
			// Calling the setter again moves the thumb to match the new pixel range while keeping
			// the same scaled value.
			trackBar.SetRange(0, GetChannelLength());

			updating = true;
			Value = val;
			updating = false;
		}

		private void HandleSliderValueChanged(object sender, EventArgs e)
		{
			Value = PositionToValue(trackBar.Value);
		}

        /// <summary>
        /// Gets the grip bounds.
        /// </summary>
        /// <returns></returns>
        public Rectangle GetGripBounds()
        {
            
            RECT channelRect = new RECT();
            // Reading Handle creates the native window if it does not exist yet.
            SendMessageRect(trackBar.Handle, TBM_GETTHUMBRECT, IntPtr.Zero, ref channelRect);
            return new Rectangle(channelRect.left, channelRect.top, channelRect.right - channelRect.left, channelRect.bottom - channelRect.top);
        }

        /// <summary>
        /// Rectangular outline of the channel bounds.
        /// </summary>
        /// <returns></returns>
        public Rectangle GetChannelBounds()
        {
            RECT channelRect = new RECT();
            SendMessageRect(trackBar.Handle, TBM_GETCHANNELRECT, IntPtr.Zero, ref channelRect);
            return new Rectangle(channelRect.left, channelRect.top, channelRect.right - channelRect.left, channelRect.bottom - channelRect.top);
        }

        /// <summary>
        /// Gets the channel length between the min and max values
        /// </summary>
        public int GetChannelLength()
        {
            if (trackBar.Orientation == Orientation.Horizontal)
            {
                Rectangle channelBounds = GetChannelBounds();
                return channelBounds.Width;
            }

            Rectangle channelBounds2 = GetChannelBounds();
            return channelBounds2.Height;
        }

	    /// <summary>
	    /// Performs a mouse down operation in a specific position.
	    /// </summary>
	    /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
	    public void DoMouseDown(MouseEventArgs e)
        {
            // simulate mouse down
            this.OnMouseDown(e);
        }
	}
}
