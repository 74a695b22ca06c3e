/*
 * Lets the user pick lower and upper frame bounds plus a step for the time, depth and series axes,
 * each on a range bar inside a group box, or tick a box that stands for every frame. Values come
 * in through the Limits and Ranges setters, which pass each axis through SetZ, SetT or SetM into
 * UpdateBarForRange and then call updatePanels once to decide which axis panels are enabled. The
 * protected updating flag is the shared state that holds back updatePanels and most of the
 * checkbox handler while several values change together. Bar movements raise ParamsChanged, and a
 * bar's sync request moves one of its thumbs to the frame shown in the main form before InSync or
 * OutSync is raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Utility;
using MathUtil = DravoNia.Utility.MathUtil;

namespace ValbeVio.MainGUI.Controls {
    /// <summary>
    /// Lets the user choose depth (Z), time (T) and series (M) frame ranges, or tick apply-to-all;
    /// with apply-to-all checked the range getters report Infinite and Ranges reports null.
    /// </summary>
    public class ZTMRangeControl :UserControl {
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Each change of its tick is copied into ApplicationStateModel.ApplyRecipeToAll by
        /// HandleApplyAllChanged.
        /// </summary>
        private CheckBox applyAllCheckBox;
        /// <summary>
        /// One column whose rows hold time (0), depth (1, added only by PrepareZ) and series (2);
        /// the fourth row takes the leftover height.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Each range bar is built with the FrameDims it covers, and HandleInSync and HandleOutSync
        /// read that back through Dimension to pick which bar's thumb to move.
        /// </summary>
        public MinMaxRangeBar tRangeBar;
        public MinMaxRangeBar zRangeBar;
        /// <summary>
        /// Placed in the layout only by PrepareZ; under CellQuant it exists but is never added to
        /// the form.
        /// </summary>
        public GroupBox zPanel;
        public GroupBox tPanel;
        public GroupBox mPanel;
        public MinMaxRangeBar mRangeBar;
        /// <summary>
        /// Top strip docked above the ranges, holding the apply-to-all box on the left and the
        /// apply button anchored right.
        /// </summary>
        private Panel panel1;
        private Button applyButton;
        /// <summary>
        /// Scrolling area around the table, with a minimum of 250 by 200 before scroll bars appear.
        /// </summary>
        private Panel panel2;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates all child controls first, so the depth panel and bar exist before PrepareZ
        /// decides whether to place them. Every bar starts at 0..255 with both thumbs at the ends,
        /// and layout stays suspended until the end so the many property sets cause a single layout
        /// pass.
        /// </summary>
        private void InitializeComponent() {
            this.applyAllCheckBox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.mPanel = new System.Windows.Forms.GroupBox();
            this.zPanel = new System.Windows.Forms.GroupBox();
            this.tPanel = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.applyButton = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.mRangeBar = new ValbeVio.MainGUI.Utility.MinMaxRangeBar(new System.Nullable<DravoNia.Imaging.FrameDims>(DravoNia.Imaging.FrameDims.Series));
            this.zRangeBar = new ValbeVio.MainGUI.Utility.MinMaxRangeBar(new System.Nullable<DravoNia.Imaging.FrameDims>(DravoNia.Imaging.FrameDims.Depth));
            this.tRangeBar = new ValbeVio.MainGUI.Utility.MinMaxRangeBar(new System.Nullable<DravoNia.Imaging.FrameDims>(DravoNia.Imaging.FrameDims.Span));
            this.tableLayoutPanel1.SuspendLayout();
            this.mPanel.SuspendLayout();
            this.zPanel.SuspendLayout();
            this.tPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // applyAllCheckBox
            // 
            this.applyAllCheckBox.AutoSize = true;
            this.applyAllCheckBox.Location = new System.Drawing.Point(3, 6);
            this.applyAllCheckBox.Name = "applyAllCheckBox";
            this.applyAllCheckBox.Size = new System.Drawing.Size(77, 17);
            this.applyAllCheckBox.TabIndex = 5;
            this.applyAllCheckBox.Text = "Apply to all";
            this.applyAllCheckBox.UseVisualStyleBackColor = true;
            this.applyAllCheckBox.CheckedChanged += new System.EventHandler(this.HandleApplyAllChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.mPanel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tPanel, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(200, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(252, 315);
            this.tableLayoutPanel1.TabIndex = 15;
            // 
            // mPanel
            // 
            this.mPanel.Controls.Add(this.mRangeBar);
            this.mPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mPanel.Location = new System.Drawing.Point(3, 213);
            this.mPanel.Name = "mPanel";
            this.mPanel.Size = new System.Drawing.Size(246, 104);
            this.mPanel.TabIndex = 17;
            this.mPanel.TabStop = false;
            this.mPanel.Text = "M series dimension";
            // 
            // tPanel
            // 
            this.tPanel.Controls.Add(this.tRangeBar);
            this.tPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tPanel.Location = new System.Drawing.Point(3, 3);
            this.tPanel.Name = "tPanel";
            this.tPanel.Size = new System.Drawing.Size(246, 104);
            this.tPanel.TabIndex = 16;
            this.tPanel.TabStop = false;
            this.tPanel.Text = "Time dimension";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.applyAllCheckBox);
            this.panel1.Controls.Add(this.applyButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(254, 29);
            this.panel1.TabIndex = 8;
            // 
            // button1
            // 
            this.applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.applyButton.Location = new System.Drawing.Point(177, 2);
            this.applyButton.Name = "button1";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 6;
            this.applyButton.Text = "Apply";
            this.applyButton.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.AutoScrollMinSize = new System.Drawing.Size(250, 200);
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 32);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(254, 331);
            this.panel2.TabIndex = 16;
            // 
            // mRangeBar
            // 
            this.mRangeBar.AutoSize = true;
            this.mRangeBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRangeBar.EnforceLimits = false;
            this.mRangeBar.Location = new System.Drawing.Point(3, 16);
            this.mRangeBar.LowerValue = 0;
            this.mRangeBar.Margin = new System.Windows.Forms.Padding(5);
            this.mRangeBar.Maximum = 255;
            this.mRangeBar.Minimum = 0;
            this.mRangeBar.Name = "mRangeBar";
            this.mRangeBar.RangeColor = System.Drawing.Color.Black;
            this.mRangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.mRangeBar.Size = new System.Drawing.Size(240, 80);
            this.mRangeBar.TabIndex = 13;
            this.mRangeBar.TickMarkIntervals = 5;
            this.mRangeBar.UpperValue = 255;
            PrepareZ(GlobalInfo.ProductConfiguration, ref this.zPanel, ref this.zRangeBar, ref this.tableLayoutPanel1);
            // 
            // tRangeBar
            // 
            this.tRangeBar.AutoSize = true;
            this.tRangeBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tRangeBar.EnforceLimits = false;
            this.tRangeBar.Location = new System.Drawing.Point(3, 16);
            this.tRangeBar.LowerValue = 0;
            this.tRangeBar.Margin = new System.Windows.Forms.Padding(5);
            this.tRangeBar.Maximum = 255;
            this.tRangeBar.Minimum = 0;
            this.tRangeBar.Name = "tRangeBar";
            this.tRangeBar.RangeColor = System.Drawing.Color.Black;
            this.tRangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.tRangeBar.Size = new System.Drawing.Size(240, 80);
            this.tRangeBar.TabIndex = 9;
            this.tRangeBar.TickMarkIntervals = 5;
            this.tRangeBar.UpperValue = 255;
            // 
            // ZTMRangeControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "ZTMRangeControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(260, 366);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.mPanel.ResumeLayout(false);
            this.mPanel.PerformLayout();
            this.zPanel.ResumeLayout(false);
            this.zPanel.PerformLayout();
            this.tPanel.ResumeLayout(false);
            this.tPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Raised with null event args after HandleInSync has moved a lower thumb.
        /// </summary>
        public event EventHandler InSync;

        /// <summary>
        /// Raised with null event args after HandleOutSync has moved an upper thumb.
        /// </summary>
        public event EventHandler OutSync;

        /// <summary>
        /// Raised when a depth or time thumb moves while apply-to-all is clear, and after each
        /// apply-to-all change made outside an update.
        /// </summary>
        public event EventHandler ParamsChanged;     

        /// <summary>
        /// Raised only from the apply button's MouseClick handler, which the constructor wires.
        /// </summary>
        public event EventHandler ApplyButtonClicked;

        /// <summary>
        /// This setter and the ones below return early when the value is unchanged.
        /// </summary>
        public bool ApplyButtonVisible {
            get { return applyButton.Visible; }
            set {
                if (value == applyButton.Visible) return;

                applyButton.Visible = value;
            }
        }

        /// <summary>
        /// Disabling only stops the user; ApplyAll and Ranges can still change the tick from code.
        /// </summary>
        public bool ApplyCheckboxEnabled {
            get { return applyAllCheckBox.Enabled; }
            set {
                if (applyAllCheckBox.Enabled == value) return;

                applyAllCheckBox.Enabled = value;
            }
        }

        public bool ApplyButtonEnabled
        {
            get { return applyButton.Enabled; }
            set
            {
                if (value == applyButton.Enabled) return;
                applyButton.Enabled = value;
            }
        }

        /// <summary>
        /// Hiding the box first unticks it, so the range getters go back to reporting bar values
        /// instead of Infinite or null.
        /// </summary>
        public bool ShowApplyAllOption {
            get { return applyAllCheckBox.Visible; }
            set {
                if (value == applyAllCheckBox.Visible) return;

                if (!value) {
                    applyAllCheckBox.Checked = false;
                    // Unticking by code alone would be skipped as unchanged, so the handler is run
                    // directly to reset panels and the shared apply-to-all state before the box is
                    // hidden.
                    HandleApplyAllChanged(null, null);
                }

                applyAllCheckBox.Visible = value;
            }
        }

        /// <summary>
        ///   Indicates whether to apply scan parameters to all recipe segments
        /// </summary>
        public bool ApplyAll {
            // Setting it raises CheckedChanged only when the value changes, which runs
            // HandleApplyAllChanged.
            get { return applyAllCheckBox.Checked; }
            set { applyAllCheckBox.Checked = value; }
        }

        /// <summary>
        /// Example: with the bar at 0..255 and the lower thumb at 3, setting 5 moves the thumb to
        /// 5, then the minimum to 5; setting -2 gives 0.
        /// </summary>
        public int ZMin {
            get { return (int)zRangeBar.Minimum; }
            set {
                // Negative minimums are raised to 0.
                var minimum = Math.Max(value, 0);

                // The lower thumb is clamped into the new extent before Minimum moves, so the bar
                // never holds a value outside its limits.
                zRangeBar.LowerValue = MathUtil.Clamp(zRangeBar.LowerValue, minimum, zRangeBar.Maximum);
                zRangeBar.Minimum = minimum;

                // Resets the tick interval of the depth and time bars to 1 after each extent
                // change.
                UpdateTickMarks();

                updatePanels();
            }
        }

        /// <summary>
        /// Example: setting 9 on a bar whose upper thumb is at 255 pulls the thumb to 9, clamped
        /// between the bar's current Minimum and 9, before Maximum drops.
        /// </summary>
        public int ZMax
        {
            get { return (int)zRangeBar.Maximum; }
            set {
                // A negative maximum means unknown size and falls back to UInt16.MaxValue, so the
                // Field constructor passing -1 gives an open extent.
                var maximum = value >= 0 ? value : UInt16.MaxValue;

                zRangeBar.UpperValue = MathUtil.Clamp(zRangeBar.UpperValue, zRangeBar.Minimum, maximum);
                zRangeBar.Maximum = maximum;

                UpdateTickMarks();

                updatePanels();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Range ZRange {
            get {
                // Infinite here means every frame, so callers must check it before reading Min or
                // Max.
                if (applyAllCheckBox.Checked) return Range.Infinite;

                // The step comes from the bar's spinner; the final false argument is passed
                // through as given.
                return new Range((int)zRangeBar.LowerValue, (int)zRangeBar.UpperValue, (int)zRangeBar.stepUpDown.Value, false);
            }
            // A null value leaves the bar alone but still refreshes the panels.
            set {
                if (value != null) {
                    // Setting the bar fires change events; updating suppresses updatePanels until
                    // the whole range is set, then it runs once.
                    updating = true;
                    SetZ(value);
                    updating = false;
                }

                updatePanels();
            }
        }

        /// <summary>
        /// Same clamping and refresh as ZMin, applied to the time bar.
        /// </summary>
        public int TMin {
            get { return (int)tRangeBar.Minimum; }
            set {
                var minimum = Math.Max(value, 0);

                tRangeBar.LowerValue = MathUtil.Clamp(tRangeBar.LowerValue, minimum, tRangeBar.Maximum);
                tRangeBar.Minimum = minimum;

                UpdateTickMarks();

                updatePanels();
            }
        }

        /// <summary>
        /// Same rules as ZMax: a negative value such as -1 becomes UInt16.MaxValue, which is 65535.
        /// </summary>
        public int TMax {
            get { return (int)tRangeBar.Maximum; }
            set {
                var maximum = value >= 0 ? value : UInt16.MaxValue;

                tRangeBar.UpperValue = MathUtil.Clamp(tRangeBar.UpperValue, tRangeBar.Minimum, maximum);
                tRangeBar.Maximum = maximum;

                UpdateTickMarks();

                updatePanels();
            }
        }

        /// <summary>
        /// Same rules as ZRange, applied to the time bar.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Range TRange {
            get {
                if (applyAllCheckBox.Checked) return Range.Infinite;

                return new Range((int)tRangeBar.LowerValue, (int)tRangeBar.UpperValue, (int)tRangeBar.stepUpDown.Value, false);
            }
            set {
                if (value != null) {
                    updating = true;
                    SetT(value);
                    updating = false;
                }

                updatePanels();
            }
        }

        /// <summary>
        /// Same clamping and refresh as ZMin, applied to the series bar.
        /// </summary>
        public int MMin
        {
            get { return (int)mRangeBar.Minimum; }
            set
            {
                var minimum = Math.Max(value, 0);

                mRangeBar.LowerValue = MathUtil.Clamp(mRangeBar.LowerValue, minimum, mRangeBar.Maximum);
                mRangeBar.Minimum = minimum;

                UpdateTickMarks();

                updatePanels();
            }
        }

        public int MMax
        {
            get { return (int)mRangeBar.Maximum; }
            set
            {
                var maximum = value >= 0 ? value : UInt16.MaxValue;

                mRangeBar.UpperValue = MathUtil.Clamp(mRangeBar.UpperValue, mRangeBar.Minimum, maximum);
                mRangeBar.Maximum = maximum;

                UpdateTickMarks();

                updatePanels();
            }
        }

        /// <summary>
        /// Same rules as ZRange, applied to the series bar.
        /// </summary>
        public Range MRange
        {
            get
            {
                if (applyAllCheckBox.Checked) return Range.Infinite;

                return new Range((int)mRangeBar.LowerValue, (int)mRangeBar.UpperValue, (int)mRangeBar.stepUpDown.Value, false);
            }
            set
            {
                if (value != null)
                {
                    updating = true;
                    SetM(value);
                    updating = false;
                }

                updatePanels();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ZTMRange Ranges {
            get {
                // Null rather than Infinite signals apply-to-all; the setter treats null and
                // Infinite alike.
                if (applyAllCheckBox.Checked) return null;

                // Each call builds a new ZTMRange from the three axis getters, so no instance is
                // shared between calls.
                return new ZTMRange(ZRange, TRange, MRange);
            }
            set {
                // Null is turned into the shared Infinite instance so the reference check below
                // ticks apply-to-all.
                if (value == null) value = ZTMRange.Infinite;

                updating = true;
                // Compared by reference, so only the shared Infinite instance checks apply-to-all;
                // an equal but separate range goes to the per-axis setters.
                if (value == ZTMRange.Infinite) {
                    // With updating set, the handler still writes the shared state but returns
                    // before touching panels or raising ParamsChanged; updatePanels below then
                    // sets the panels.
                    applyAllCheckBox.Checked = true;
                }
                else {
                    // Unticking first makes the per-axis getters read the bars again before they
                    // are set.
                    applyAllCheckBox.Checked = false;
                    SetZ(value.Z);
                    SetT(value.T);
                    SetM(value.M);
                }
                updating = false;

                updatePanels();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ZTMRange Limits {
            get {
                // Reports each bar's extent, not its thumb positions, as a two-argument Range.
                var zLimits = new Range(ZMin, ZMax);
                var tLimits = new Range(TMin, TMax);
                var mLimits = new Range(MMin, MMax);

                return new ZTMRange(zLimits, tLimits, mLimits);
            }
            set {
                // A null value returns at once, without refreshing the panels.
                if (value == null) return;

                // Each Min and Max setter calls updatePanels; the flag makes those calls return so
                // the panels are refreshed once at the end.
                updating = true;

                // An empty Z range is skipped so the product edition without a depth section keeps
                // its bar limits.
                if (value.Z != null && !value.Z.IsEmpty) {
                    // Min is set before Max, so the Max setter clamps the upper thumb against the
                    // new minimum; e.g. limits 0..9 on a 0..255 bar pull the upper thumb down to
                    // 9.
                    ZMin = value.Z.Min;
                    ZMax = value.Z.Max;
                }

                // Time and series apply any non-null range, empty included.
                if (value.T != null) {
                    TMin = value.T.Min;
                    TMax = value.T.Max;
                }

                if (value.M != null) {
                    MMin = value.M.Min;
                    MMax = value.M.Max;
                }

                updating = false;

                updatePanels();
            }
        }

        /// <summary>
        /// Set around grouped changes; while true, updatePanels returns at once and
        /// HandleApplyAllChanged stops after writing the shared state.
        /// </summary>
        protected bool updating;

        /// <summary>
        /// Turns off any axis with zero extent (max minus min at most 0), and turns on axes only
        /// while apply-to-all is clear; when every range is infinite it checks apply-to-all and
        /// turns all three off.
        /// </summary>
        protected void updatePanels(){
            if (updating) return;
            // Ranges is null whenever apply-to-all is checked, so this branch also covers that
            // case.
            if (Ranges == null || Ranges.IsAllInfinite)
            {
                zPanel.Enabled = false;
                tPanel.Enabled = false;
                mPanel.Enabled = false;
                // Ticking here runs HandleApplyAllChanged, which calls updatePanels again; that
                // pass takes this branch with the box already ticked, so it ends without another
                // change event.
                applyAllCheckBox.Checked = true;
                return;
            }
            // Example: ZMin 0 and ZMax 0 is zero extent, so depth stays off; ZMax 9 turns it on.
            if (Ranges.Z == null || ZMax - ZMin <= 0)
                zPanel.Enabled = false;
            else if (!applyAllCheckBox.Checked) 
                zPanel.Enabled = true;
                
            if (Ranges.T == null || TMax - TMin <= 0)
                tPanel.Enabled = false;
            else if (!applyAllCheckBox.Checked)
                 tPanel.Enabled = true;
            if (Ranges.M == null || MMax - MMin <= 0)
            {
                mPanel.Enabled = false;
                // Nothing follows this check, so the early return only skips enabling the M panel.
                return;
            }
            if (!applyAllCheckBox.Checked)
                mPanel.Enabled = true;            
        }

        #region Constructor and Destructor


        /// <summary>
        /// Bar events are wired after InitializeComponent, so the designer's value settings raise
        /// no ParamsChanged; only the depth and time bars are subscribed here.
        /// </summary>
        public ZTMRangeControl()
            : base() {
            InitializeComponent();

            // The designer code already wires this handler, so it runs twice per change; it must
            // stay repeatable.
            applyAllCheckBox.CheckedChanged += HandleApplyAllChanged;

            zRangeBar.LowerValueChanged += HandleRangeChanged;
            zRangeBar.UpperValueChanged += HandleRangeChanged;

            tRangeBar.LowerValueChanged += HandleRangeChanged;
            tRangeBar.UpperValueChanged += HandleRangeChanged;

            tRangeBar.InputSync += HandleInSync;
            tRangeBar.OutputSync += HandleOutSync;
            zRangeBar.InputSync += HandleInSync;
            zRangeBar.OutputSync += HandleOutSync;
            // Empty ranges become point ranges at 0 through SetZ, SetT and SetM.
            Ranges = ZTMRange.Empty;
            // The series section is built but hidden here; callers may show it.
            mPanel.Visible = false;
            // The button's MouseClick event, not Click, leads to ApplyButtonClicked.
            applyButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.applyButton_Click);
        }

        /// <summary>
        /// The arguments are last frame indexes, and they are applied after the parameterless
        /// constructor has set point ranges at 0, so both thumbs stay at 0 within the new extent.
        /// </summary>
        public ZTMRangeControl(int zmax, int tmax)
            : this() {
            ZMax = zmax;
            TMax = tmax;
        }

        /// <summary>
        /// Example: a BaseDepth of 10 frames gives ZMax 9, the last depth index.
        /// </summary>
        public ZTMRangeControl(Field bounds)
            : this(bounds != null ? bounds.BaseDepth - 1 : -1, bounds != null ? bounds.BaseSpan - 1 : -1) { }

        #endregion

        /// <summary>
        /// The range is clamped into the bar's current extent, so limits should be set before
        /// ranges.
        /// </summary>
        protected void SetZ(Range range) {
            // An empty range is treated as the single frame 0.
            if (range.IsEmpty) range = Range.GetPointRange(0);
            UpdateBarForRange(range, zRangeBar, ZMin, ZMax);
        }

        protected void SetT(Range range) {
            if (range.IsEmpty) range = Range.GetPointRange(0);
            UpdateBarForRange(range, tRangeBar, TMin, TMax);
        }

        protected void SetM(Range range)
        {
            if (range.IsEmpty) range = Range.GetPointRange(0);
            UpdateBarForRange(range, mRangeBar, MMin, MMax);
        }

        /// <summary>
        /// Example: range 2..20 with step 3 on a bar whose extent is 0..9 sets thumbs 2 and 9, step
        /// bounds 1..21 and step 3.
        /// </summary>
        private static void UpdateBarForRange(Range range, MinMaxRangeBar barToUpdate, int minExtent, int maxExtent) {
            // The step is at least 1; for a finite range it may reach Max + 1, e.g. 0..9 allows
            // steps 1 to 10.
            barToUpdate.stepUpDown.Minimum = 1;
            // An infinite range spreads the thumbs across the full extent and leaves the step
            // unbounded.
            if (range.IsInfinite) {
                barToUpdate.LowerValue = minExtent;
                barToUpdate.UpperValue = maxExtent;
                barToUpdate.stepUpDown.Maximum = int.MaxValue;
            }
            else {
                barToUpdate.LowerValue = MathUtil.Clamp(range.Min, minExtent, maxExtent);
                barToUpdate.UpperValue = MathUtil.Clamp(range.Max, minExtent, maxExtent);
                barToUpdate.stepUpDown.Maximum = range.Max + 1;
            }
            // The step is clamped into the bounds just set, so an interval of 0 becomes 1.
            barToUpdate.stepUpDown.Value = MathUtil.Clamp(range.Interval, (int)barToUpdate.stepUpDown.Minimum, (int)barToUpdate.stepUpDown.Maximum);
        }

        /// <summary>
        /// The series bar is not touched here and keeps the tick interval set in the designer.
        /// </summary>
        protected void UpdateTickMarks() {
            if (ZRange != null)
                zRangeBar.TickMarkIntervals = 1;

            if (TRange != null)
                tRangeBar.TickMarkIntervals = 1;
        }

        /// <summary>
        /// Passes null event args; being public, other code can raise ApplyButtonClicked through
        /// it.
        /// </summary>
        public void applyButton_Click(object sender, EventArgs e){
            if(ApplyButtonClicked!=null)
                ApplyButtonClicked(this, null);
        }

        /// <summary>
        /// Sender and arguments are ignored, which lets ShowApplyAllOption call it with nulls.
        /// </summary>
        private void HandleApplyAllChanged(object sender, EventArgs e) {
            // The shared state is written even during programmatic updates so it always matches
            // the checkbox.
            ApplicationStateModel.ApplyRecipeToAll = ApplyAll;
            if (updating) return;

            var enabled = !applyAllCheckBox.Checked;

            // Depth stays off when its upper value is 0, which is a one-frame stack.
            zPanel.Enabled = (enabled && !(zRangeBar.UpperValue == 0));
            tPanel.Enabled = enabled;
            mPanel.Enabled = enabled;
            // updatePanels can re-tick the box when every range is infinite, overriding the
            // enabled flags just set.
            updatePanels();

            var h = ParamsChanged;
            if (h != null) h(this, null);
        }

        /// <summary>
        /// updating is not consulted here, so any bar value change that raises these events while
        /// apply-to-all is clear reaches ParamsChanged.
        /// </summary>
        private void HandleRangeChanged(object sender, EventArgs e) {
            if(!applyAllCheckBox.Checked){
                var h = ParamsChanged;
                if (h != null) h(this, null);
            }
        }

        /// <summary>
        /// Moves the upper thumb of the sending axis to the frame now viewed, never below the lower
        /// thumb.
        /// </summary>
        private void HandleOutSync(object sender, EventArgs e) {
            // A sender that is not a MinMaxRangeBar throws on the next line.
            var senderBar = sender as MinMaxRangeBar;

            // A bar without a dimension skips the thumb move but still raises OutSync.
            var dims = senderBar.Dimension;
            if (dims.HasValue) {
                int updateTo = getFramePosition(dims.Value);
                // Only Span and Depth move a thumb; any other dimension just raises the event.
                switch (dims.Value) {
                case FrameDims.Span:
                    // Clamped only from below, e.g. lower thumb 4 and viewed frame 2 give an upper
                    // thumb of 4.
                    tRangeBar.UpperValue = MathUtil.Clamp(updateTo, tRangeBar.LowerValue, int.MaxValue);
                    break;
                case FrameDims.Depth:
                    zRangeBar.UpperValue = MathUtil.Clamp(updateTo, zRangeBar.LowerValue, int.MaxValue);
                    break;
                }
            }

            var h = OutSync;
            if (h != null) h(this, null);
        }

        /// <summary>
        /// Moves the lower thumb of the sending axis to the frame now viewed, kept between 0 and
        /// the upper thumb.
        /// </summary>
        private void HandleInSync(object sender, EventArgs e) {
            var senderBar = sender as MinMaxRangeBar;

            var dims = senderBar.Dimension;
            if (dims.HasValue) {
                int updateTo = getFramePosition(dims.Value);
                switch (dims.Value) {
                case FrameDims.Span:
                    // Example: upper thumb 7 and viewed frame 9 give a lower thumb of 7.
                    tRangeBar.LowerValue = MathUtil.Clamp(updateTo, 0, tRangeBar.UpperValue);
                    break;
                case FrameDims.Depth:
                    zRangeBar.LowerValue = MathUtil.Clamp(updateTo, 0, zRangeBar.UpperValue);
                    break;
                }
            }

            var h = InSync;
            if (h != null) h(this, null);
        }

        /// <summary>
        /// Returns 0 when no frame is active or for series, so syncing then snaps to the first
        /// frame.
        /// </summary>
        private int getFramePosition(FrameDims dims) {
            // frame.Z and frame.T give the depth and time positions of the frame the main form
            // shows.
            var frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame != null) {
                switch (dims) {
                case FrameDims.Depth:
                    return frame.Z;
                case FrameDims.Span:
                    return frame.T;
                }
            }
            return 0;
        }


        #region Prepare Z series

        /// <summary>
        /// For the CellQuant edition the depth panel and bar are left unattached and unsized, so
        /// the Z section never shows; they still exist, so the Z members stay usable.
        /// </summary>
        public static void PrepareZ(ProductConfig config, ref GroupBox panel, ref MinMaxRangeBar bar, ref TableLayoutPanel layoutPanel)
        {
            // Returning here leaves the depth bar with its constructor defaults and no parent.
            if (config == ProductConfig.CellQuant)
                return;
            // Row 1 sits between time (row 0) and series (row 2).
            layoutPanel.Controls.Add(panel, 0, 1);
            panel.Controls.Add(bar);
            // The helpers give the depth panel and bar the same settings the designer gives the
            // time and series ones, with the panel at y 108 between them.
            prepareZPanel(ref panel);
            prepareZRangeBar(ref bar);
        }

        /// <summary>
        /// Only the GroupBox settings; the bar is already added by PrepareZ.
        /// </summary>
        private static void prepareZPanel(ref GroupBox panel)
        {
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.Location = new System.Drawing.Point(3, 108);
            panel.Name = "zPanel";
            panel.Size = new System.Drawing.Size(246, 104);
            panel.TabIndex = 15;
            panel.TabStop = false;
            panel.Text = "Z series dimension";
        }

        /// <summary>
        /// Sets a 0..255 extent with both thumbs at the ends, matching the other bars.
        /// </summary>
        private static void prepareZRangeBar(ref MinMaxRangeBar bar)
        {
            bar.AutoSize = true;
            bar.Dock = System.Windows.Forms.DockStyle.Fill;
            bar.EnforceLimits = false;
            bar.Location = new System.Drawing.Point(3, 16);
            bar.LowerValue = 0;
            bar.Margin = new System.Windows.Forms.Padding(5);
            bar.Maximum = 255;
            bar.Minimum = 0;
            bar.Name = "zRangeBar";
            bar.RangeColor = System.Drawing.Color.Black;
            bar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            bar.Size = new System.Drawing.Size(240, 80);
            bar.TabIndex = 13;
            bar.TickMarkIntervals = 5;
            bar.UpperValue = 255;
        }

        #endregion
    }
}
