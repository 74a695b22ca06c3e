/*
 * A Windows Forms control for choosing a Z and a time sub-range, each with a step, or for turning
 * on "apply to all" instead. Two MinMaxRangeBars hold the bounds (Minimum/Maximum), the selection
 * (LowerValue/UpperValue) and a step up-down. The apply-all checkbox decides what every range
 * getter returns: while it is checked they give null, and the bars and panels are disabled. Each
 * bound setter clamps the selection first, then recomputes the step limits and tick marks and
 * refreshes which panels are enabled. Value changes on the bars are passed on as ParamsChanged,
 * and the bars' sync events become InSync and OutSync.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Drawing;

using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility;
using static ValbeVio.MainGUI.Settings;

#endregion

namespace ValbeVio.MainGUI.Controls
{
	public class ZTRangeControl : UserControl
	{
		#region Events

		/// <summary>
		/// Raised from the lower and upper value changes of both bars, with this control as sender
		/// and null arguments. The checkbox and the step boxes are not wired to it here.
		/// </summary>
		public event EventHandler ParamsChanged;
		/// <summary>
		/// InSync and OutSync are subscribed to the bars only when the control is built with
		/// syncVisible true.
		/// </summary>
		public event EventHandler InSync;
		public event EventHandler OutSync;

		#endregion Events

		#region UI Components

		/// <summary>
		/// Hiding the option unchecks apply-all first, so a hidden checkbox cannot leave the
		/// control in apply-all.
		/// </summary>
		public bool ShowApplyAllOption
		{
			get { return applyAllCheckBox.Visible; }
			set
			{
				if (value == applyAllCheckBox.Visible) return;
				if (!value)
				{
					applyAllCheckBox.Checked = false;
					// Called by hand because the checkbox may already be unchecked, in which case
					// CheckedChanged would not fire and the bars and panels would keep their
					// state.
					HandleApplyAllChanged(null, null);
				}
				applyAllCheckBox.Visible = value;
			}
		}

		/// <summary>
		/// Goes through the checkbox, so its CheckedChanged handlers enable or disable the bars and
		/// panels.
		/// </summary>
		public bool ApplyAll
		{
			get { return applyAllCheckBox.Checked; }
			set { applyAllCheckBox.Checked = value; }
		}

		#endregion UI Components

		#region Private Members

		private CheckBox applyAllCheckBox;
		private Panel panelEx1;
		private TableLayoutPanel tableLayoutPanel1;
		public MinMaxRangeBar tRangeBar;
		public MinMaxRangeBar zRangeBar;
		private GroupBox zPanel;
		private GroupBox tPanel;

		#endregion

		#region Range

		/// <summary>
		/// Negative values become 0, e.g. -3 gives a minimum of 0.
		/// </summary>
		public int ZMin
		{
			get
			{
				return (int)zRangeBar.Minimum;
			}
			set
			{
				int newMin = Math.Max(value, 0);
				// The lower value is clamped into the new bounds before Minimum moves, so the bar
				// never holds a value below its minimum.
				zRangeBar.LowerValue = MathUtil.Clamp(zRangeBar.LowerValue, newMin, zRangeBar.Maximum);
				zRangeBar.Minimum = newMin;
				updateStepRange();
				UpdateTickMarks();
				updatePanels();
			}
		}

		/// <summary>
		/// For example, setting 9 while the upper value is 255 first pulls the upper value down to
		/// 9, then lowers Maximum.
		/// </summary>
		public int ZMax
		{
			get
			{
				return (int)zRangeBar.Maximum;
			}
			set
			{
				// A negative maximum means unknown size; 65535 is used as an open upper bound,
				// e.g. the Field constructor passes -1 when bounds is null.
				int newMax = value >= 0 ? value : 65535;
				zRangeBar.UpperValue = MathUtil.Clamp(zRangeBar.UpperValue, zRangeBar.Minimum, newMax);
				zRangeBar.Maximum = newMax;
				updateStepRange();
				UpdateTickMarks();
				updatePanels();
			}
		}

		/// <summary>
		/// The interval comes from the bar's step box. The last constructor argument is true here
		/// and false in TRange.
		/// </summary>
		public Range ZRange
		{
			get
			{
				// Null stands for "apply to all"; callers must handle null rather than read a full
				// range.
				return applyAllCheckBox.Checked
					? null
					: new Range((int)zRangeBar.LowerValue, (int)zRangeBar.UpperValue, (int)zRangeBar.stepUpDown.Value, true);
			}
			set
			{
				if (value != null)
				{
					applyAllCheckBox.Checked = false;
					SetZ(value);
				}
				// Passing null leaves the checkbox untouched, so it cannot switch apply-all on;
				// only Ranges = null does that.
				updatePanels();
			}
		}

		/// <summary>
		/// Mirrors ZMin for the time bar.
		/// </summary>
		public int TMin
		{
			get
			{
				return (int)tRangeBar.Minimum;
			}
			set
			{
				int newMin = Math.Max(value, 0);
				tRangeBar.LowerValue = MathUtil.Clamp(tRangeBar.LowerValue, newMin, tRangeBar.Maximum);
				tRangeBar.Minimum = newMin;
				updateStepRange();
				UpdateTickMarks();
				updatePanels();
			}
		}

		/// <summary>
		/// Mirrors ZMax, including 65535 for negative input.
		/// </summary>
		public int TMax
		{
			get
			{
				return (int)tRangeBar.Maximum;
			}
			set
			{
				int newMax = value >= 0 ? value : 65535;
				tRangeBar.UpperValue = MathUtil.Clamp(tRangeBar.UpperValue, tRangeBar.Minimum, newMax);
				tRangeBar.Maximum = newMax;
				updateStepRange();
				UpdateTickMarks();
				updatePanels();
			}
		}

		public Range TRange
		{
			get
			{
				return applyAllCheckBox.Checked
					? null
					: new Range((int)tRangeBar.LowerValue, (int)tRangeBar.UpperValue, (int)tRangeBar.stepUpDown.Value, false);
			}
			set
			{
				if (value != null)
				{
					applyAllCheckBox.Checked = false;
					SetT(value);
				}
				updatePanels();
			}
		}

		/// <summary>
		/// When apply-all is off, ZRange and TRange are both non-null, so the result holds both
		/// dimensions.
		/// </summary>
		public ZTRange Ranges
		{
			get
			{
				return applyAllCheckBox.Checked
					? null
					: new ZTRange(ZRange, TRange);
			}
			set
			{
				// A null value switches to apply-all, the reverse of the ZRange and TRange
				// getters.
				if (value == null)
				{
					applyAllCheckBox.Checked = true;
				}
				else
				{
					applyAllCheckBox.Checked = false;
					SetZ(value.Z);
					SetT(value.T);
				}
				updatePanels();
			}
		}

		public ZTRange Limits
		{
			get
			{
				// Reports the bar bounds, not the selection, and ignores the apply-all state.
				Range zRange = new Range(ZMin, ZMax);
				Range tRange = new Range(TMin, TMax);
				return new ZTRange(zRange, tRange);
			}
			set
			{
				// A null dimension inside the value leaves that bar's bounds as they are.
				// SuspendLayout and ResumeLayout wrap all of the updates.
				if (value == null) return;
				SuspendLayout();

				if (value.Z != null)
				{
					// Min is set before Max, so ZMax clamps the upper value against the new
					// minimum.
					ZMin = (int)value.Z.Min;
					ZMax = (int)value.Z.Max;
				}

				if (value.T != null)
				{
					TMin = (int)value.T.Min;
					TMax = (int)value.T.Max;
				}

				updatePanels();

				ResumeLayout();
			}
		}

		/// <summary>
		/// The ZTRange arguments follow the order of the call below: Z min, T min, Z max, T max, Z
		/// step, T step.
		/// </summary>
		public ZTRange GetZTRange()
		{
			// With apply-all, returns the full extent from 0 with step 1 instead of null, e.g.
			// ZMax 9 and TMax 4 give Z 0..9, T 0..4.
			if (applyAllCheckBox.Checked) return new ZTRange(0, 0, ZMax, TMax, 1, 1);
			// Apply-all is off here, so ZRange and TRange are not null and their selections and
			// steps are read directly.
			return new ZTRange(ZRange.Min, TRange.Min, ZRange.Max, TRange.Max, ZRange.Interval, TRange.Interval);
		}

		/// <summary>
		/// Sets Enabled on the group boxes only. Enabling the bars themselves is done in
		/// HandleApplyAllChanged.
		/// </summary>
		protected void updatePanels()
		{
			if (Ranges == null)
			{
				zPanel.Enabled = false;
				tPanel.Enabled = false;
				return;
			}

			// A dimension with a single plane, e.g. ZMin 0 and ZMax 0, has nothing to choose, so
			// its panel is disabled.
			if (Ranges.Z == null || ZMax - ZMin <= 0)
			{
				zPanel.Enabled = false;
			}
			else
			{
				zPanel.Enabled = true;
			}

			if (Ranges.T == null || TMax - TMin <= 0)
			{
				tPanel.Enabled = false;
			}
			else
			{
				tPanel.Enabled = true;
			}
		}

		#endregion

		#region Construction

		public ZTRangeControl()
		{
			Init(false);
		}

		public ZTRangeControl(bool syncVisible)
		{
			Init(syncVisible);
		}

		/// <summary>
		/// InitializeComponent must run first, because it creates the bars and the checkbox that
		/// the following lines subscribe to.
		/// </summary>
		protected void Init(bool syncVisible)
		{
			InitializeComponent();

			zRangeBar.LowerValueChanged += HandleRangeChanged;
			zRangeBar.UpperValueChanged += HandleRangeChanged;
			tRangeBar.LowerValueChanged += HandleRangeChanged;
			tRangeBar.UpperValueChanged += HandleRangeChanged;

			// Set before the CheckedChanged handler is attached here, so the designer-attached
			// handler alone reacts to this first change.
			Ranges = null; // default to apply all
			applyAllCheckBox.CheckedChanged += HandleApplyAllChanged;

            // Only the Z panel is hidden. Its bar is still read by ZRange, Ranges and GetZTRange.
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                // Cquant does not have Z
                zPanel.Visible = false;
            }

			// With sync on, both bars' sync events are relayed. Otherwise the sync controls of
			// both bars are hidden.
			if (syncVisible)
			{

				zRangeBar.InputSync += HandleInSync;
				zRangeBar.OutputSync += HandleOutSync;

				tRangeBar.InputSync += HandleInSync;
				tRangeBar.OutputSync += HandleOutSync;
			}
			else
			{
				tRangeBar.SetSyncVisibility(false);
				zRangeBar.SetSyncVisibility(false);
			}
		}

		/// <summary>
		/// Bounds are applied after the default setup, so a negative count passes through ZMax and
		/// TMax and becomes 65535.
		/// </summary>
		public ZTRangeControl(int zmax, int tmax) : this()
		{
			ZMax = zmax;
			TMax = tmax;
		}

		/// <summary>
		/// BaseDepth and BaseSpan are counts while the bars use zero-based indices, hence the minus
		/// one; a count of 10 gives a maximum of 9.
		/// </summary>
		public ZTRangeControl(Field bounds) : this(bounds != null ? bounds.BaseDepth - 1 : -1, bounds != null ? bounds.BaseSpan - 1 : -1) { }

		#endregion Construction

		#region Public Methods

		public void ResetBackgroundColor()
		{

		}

		/// <summary>
		/// Moves only the bar. It leaves the checkbox and panels to the caller, as the ZRange
		/// setter and the Ranges setter do.
		/// </summary>
		protected void SetZ(Range range)
		{
			setRange(zRangeBar, range);
		}

		protected void SetT(Range range)
		{
			setRange(tRangeBar, range);
		}

		/// <summary>
		/// An infinite range selects the whole bar. Otherwise each end is clamped into the bounds,
		/// e.g. Min -2 and Max 300 on a 0..9 bar give 0..9.
		/// </summary>
		private void setRange(MinMaxRangeBar rangeBar, Range range)
		{
			if (range.IsInfinite)
			{
				rangeBar.LowerValue = rangeBar.Minimum;
				rangeBar.UpperValue = rangeBar.Maximum;
			}
			else
			{
				rangeBar.LowerValue = MathUtil.Clamp(range.Min, rangeBar.Minimum, rangeBar.Maximum); ;
				rangeBar.UpperValue = MathUtil.Clamp(range.Max, rangeBar.Minimum, rangeBar.Maximum); ;
			}
			// The step is clamped into the up-down limits, which updateStepRange keeps at 1 up to
			// the bar span.
			rangeBar.stepUpDown.Value = MathUtil.Clamp((decimal)range.Interval, rangeBar.stepUpDown.Minimum, rangeBar.stepUpDown.Maximum);
		}

		/// <summary>
		/// A bar spanning 0..9 allows steps of 1 through 9, and a 0..0 bar allows only 1.
		/// </summary>
		protected void updateStepRange()
		{
			zRangeBar.stepUpDown.Minimum = 1;
			// The span can be zero, so the maximum step is kept at 1 or more to keep Minimum no
			// larger than Maximum.
			zRangeBar.stepUpDown.Maximum = (decimal)Math.Max(1, zRangeBar.Maximum - zRangeBar.Minimum);

			tRangeBar.stepUpDown.Minimum = 1;
			tRangeBar.stepUpDown.Maximum = (decimal)Math.Max(1, tRangeBar.Maximum - tRangeBar.Minimum);
		}

		/// <summary>
		/// Runs after each bound change, so the tick count follows the current selection while
		/// apply-all is off.
		/// </summary>
		protected void UpdateTickMarks()
		{
			// Tick intervals are capped at 25, and are skipped under apply-all because ZRange and
			// TRange are then null.
			if (ZRange != null) zRangeBar.TickMarkIntervals = Math.Min(ZRange.Count, 25);
			if (TRange != null) tRangeBar.TickMarkIntervals = Math.Min(TRange.Count, 25);
		}

		#endregion Public Methods

		#region EventHandling

		/// <summary>
		/// The bars are enabled exactly when apply-all is unchecked, and the panels are then
		/// refreshed to match.
		/// </summary>
		private void HandleApplyAllChanged(object sender, EventArgs e)
		{
			bool enabled = !applyAllCheckBox.Checked;
			zRangeBar.Enabled = enabled;
			tRangeBar.Enabled = enabled;
			updatePanels();
		}

		/// <summary>
		/// Raised again with this control as sender, so subscribers cannot tell which bar started
		/// it.
		/// </summary>
		private void HandleInSync(object sender, EventArgs e)
		{
			if (InSync != null) InSync(this, null);
		}

		private void HandleOutSync(object sender, EventArgs e)
		{
			if (OutSync != null) OutSync(this, null);
		}

		/// <summary>
		/// Any of the four bar value events ends here, so subscribers need to read the ranges again
		/// to find out what changed.
		/// </summary>
		private void HandleRangeChanged(object sender, EventArgs e)
		{
			if (ParamsChanged != null) ParamsChanged(this, null);
		}

		#endregion EventHandling

		#region Windows Forms Designer generated code

		/// <summary>
		/// Designer container; Dispose releases it only on an explicit dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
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
            this.applyAllCheckBox = new System.Windows.Forms.CheckBox();
            this.panelEx1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.zPanel = new System.Windows.Forms.GroupBox();
            this.zRangeBar = new ValbeVio.MainGUI.Utility.MinMaxRangeBar();
            this.tPanel = new System.Windows.Forms.GroupBox();
            this.tRangeBar = new ValbeVio.MainGUI.Utility.MinMaxRangeBar();
            this.panelEx1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.zPanel.SuspendLayout();
            this.tPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // applyAllCheckBox
            // 
            this.applyAllCheckBox.AutoSize = true;
            this.applyAllCheckBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.applyAllCheckBox.Location = new System.Drawing.Point(0, 0);
            this.applyAllCheckBox.Name = "applyAllCheckBox";
            this.applyAllCheckBox.Padding = new System.Windows.Forms.Padding(8, 0, 0, 2);
            this.applyAllCheckBox.Size = new System.Drawing.Size(331, 19);
            this.applyAllCheckBox.TabIndex = 5;
            this.applyAllCheckBox.Text = "Apply to all";
            this.applyAllCheckBox.UseVisualStyleBackColor = true;
            this.applyAllCheckBox.CheckedChanged += new System.EventHandler(this.HandleApplyAllChanged);
            // 
            // panelEx1
            // 
            this.panelEx1.AutoSize = true;
            this.panelEx1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelEx1.Controls.Add(this.tableLayoutPanel1);
            this.panelEx1.Controls.Add(this.applyAllCheckBox);
            this.panelEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelEx1.Location = new System.Drawing.Point(0, 0);
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Size = new System.Drawing.Size(331, 254);
            this.panelEx1.TabIndex = 7;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.zPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tPanel, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 19);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 118F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 117F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(331, 235);
            this.tableLayoutPanel1.TabIndex = 15;
            // 
            // zPanel
            // 
            this.zPanel.AutoSize = true;
            this.zPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.zPanel.Controls.Add(this.zRangeBar);
            this.zPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zPanel.Location = new System.Drawing.Point(0, 118);
            this.zPanel.Margin = new System.Windows.Forms.Padding(0);
            this.zPanel.Name = "zPanel";
            this.zPanel.Size = new System.Drawing.Size(331, 117);
            this.zPanel.TabIndex = 15;
            this.zPanel.TabStop = false;
            this.zPanel.Text = "Z series dimension";
            // 
            // zRangeBar
            // 
            this.zRangeBar.AutoSize = true;
            this.zRangeBar.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.zRangeBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zRangeBar.EnforceLimits = false;
            this.zRangeBar.Location = new System.Drawing.Point(3, 16);
            this.zRangeBar.LowerValue = 0;
            this.zRangeBar.Margin = new System.Windows.Forms.Padding(5);
            this.zRangeBar.Maximum = 255D;
            this.zRangeBar.Minimum = 0;
            this.zRangeBar.Name = "zRangeBar";
            this.zRangeBar.RangeColor = System.Drawing.Color.Black;
            this.zRangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.zRangeBar.Size = new System.Drawing.Size(325, 98);
            this.zRangeBar.TabIndex = 13;
            this.zRangeBar.TickMarkIntervals = 5;
            this.zRangeBar.UpperValue = 255D;
            // 
            // tPanel
            // 
            this.tPanel.AutoSize = true;
            this.tPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tPanel.Controls.Add(this.tRangeBar);
            this.tPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tPanel.Location = new System.Drawing.Point(0, 0);
            this.tPanel.Margin = new System.Windows.Forms.Padding(0);
            this.tPanel.Name = "tPanel";
            this.tPanel.Size = new System.Drawing.Size(331, 118);
            this.tPanel.TabIndex = 16;
            this.tPanel.TabStop = false;
            this.tPanel.Text = "Time dimension";
            // 
            // tRangeBar
            // 
            this.tRangeBar.AutoSize = true;
            this.tRangeBar.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tRangeBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tRangeBar.EnforceLimits = false;
            this.tRangeBar.Location = new System.Drawing.Point(3, 16);
            this.tRangeBar.LowerValue = 0;
            this.tRangeBar.Margin = new System.Windows.Forms.Padding(5);
            this.tRangeBar.Maximum = 255D;
            this.tRangeBar.Minimum = 0;
            this.tRangeBar.Name = "tRangeBar";
            this.tRangeBar.RangeColor = System.Drawing.Color.Black;
            this.tRangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.tRangeBar.Size = new System.Drawing.Size(325, 99);
            this.tRangeBar.TabIndex = 9;
            this.tRangeBar.TickMarkIntervals = 5;
            this.tRangeBar.UpperValue = 255D;
            // 
            // ZTRangeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panelEx1);
            this.Name = "ZTRangeControl";
            this.Size = new System.Drawing.Size(331, 254);
            this.panelEx1.ResumeLayout(false);
            this.panelEx1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.zPanel.ResumeLayout(false);
            this.zPanel.PerformLayout();
            this.tPanel.ResumeLayout(false);
            this.tPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
		#endregion
	}
}
