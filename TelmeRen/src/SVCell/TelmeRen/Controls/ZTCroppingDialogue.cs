/*
 * A Windows Forms dialog for choosing which Z (depth) and T (time) frames of a field to take,
 * either as a range in a ZTRangeControl or as one frame picked with two track bars. The field
 * constructor sets each editor's upper limits from the field's BaseDepth and BaseSpan. SingleFrame
 * then chooses which editor is shown. FieldRange and CropRange convert between ZTRange values and
 * control state, and their getters read whichever editor the current mode uses. The Sample
 * button's click is passed on to listeners through SampleButtonClick.
 */
using System;
using System.Windows;
using DravoNia.Imaging;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Controls;
using WinFormsKeys = System.Windows.Forms.Keys;

namespace SVCell.TelmeRen.Controls
{
    public class ZTCroppingDialogue : Form
    {
        /// <summary>
        /// Raised from button1_Click; the dialog itself does nothing else when Sample is pressed.
        /// </summary>
        public event EventHandler SampleButtonClick;

        private System.ComponentModel.IContainer components = null;
        private Button button1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel ztFrameSelectionTable;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private SingleComboTrackBar tBar;
        private SingleComboTrackBar zBar;
        private ZTRangeControl ztRangeControl1;

        private bool singleFrame;

        public bool SingleFrame
        {
            // Single-frame mode is kept in its own flag, since Visible reads false while the
            // dialog is hidden; the range control is shown only in the other mode.
            get { return singleFrame; }
            // Both visibilities are set from the same value, so exactly one of the two editors is
            // shown after any assignment.
            set 
            {
                this.singleFrame = value;
                this.ztFrameSelectionTable.Visible = value;
                this.ztRangeControl1.Visible = !value;
            }
        }

        public ZTRange FieldRange
        {
            get 
            {
                // In single-frame mode the full extent runs from zero to each bar's maximum with
                // step 1, e.g. a 5-slice, 3-timepoint field gives Z 0..4 and T 0..2.
                if (this.singleFrame)
                    return new ZTRange(0, 0, this.zBar.Maximum, this.tBar.Maximum, 1, 1);
                return new ZTRange(this.ztRangeControl1.ZMin, this.ztRangeControl1.TMin, this.ztRangeControl1.ZMax, this.ztRangeControl1.TMax, this.ztRangeControl1.ZRange.Interval, this.ztRangeControl1.TRange.Interval);
            }
            set
            {
                // A null value is ignored, and the limits already set stay in place; the interval
                // values are not taken from the assigned range.
                if (value != null)
                {
                    this.ztRangeControl1.ZMin = value.Z.Min;
                    this.ztRangeControl1.ZMax = value.Z.Max;
                    this.ztRangeControl1.TMin = value.T.Min;
                    this.ztRangeControl1.TMax = value.T.Max;
                    // Minimum is assigned before Maximum, so the Enabled checks below compare the
                    // new bounds; e.g. Z 2..2 disables zBar.
                    this.zBar.Minimum = value.Z.Min;
                    this.zBar.Maximum = value.Z.Max;
                    // A bar is disabled when its dimension holds a single frame, since min equals
                    // max.
                    this.zBar.Enabled = (zBar.Minimum != zBar.Maximum);
                    this.tBar.Minimum = value.T.Min;
                    this.tBar.Maximum = value.T.Max;
                    this.tBar.Enabled = (tBar.Minimum != tBar.Maximum);
                }
            }
        }
        public ZTRange CropRange
        {
            // In single-frame mode the crop is one frame, with min equal to max; e.g. zBar at 3
            // and tBar at 1 gives Z 3..3 and T 1..1 with step 1.
            get 
            {
                if (this.singleFrame)
                    return new ZTRange(this.zBar.Value, this.tBar.Value, this.zBar.Value, this.tBar.Value, 1, 1);
                return this.ztRangeControl1.Ranges;
            }
            set
            {
                // A null value is ignored, leaving both editors as they were.
                if (value != null)
                {
                    this.ztRangeControl1.Ranges = value;
                    // The bars take the upper end of the crop range as their single-frame
                    // position.
                    this.zBar.Value = value.Z.Max;
                    this.tBar.Value = value.T.Max;
                }
            }
        }

        public ZTCroppingDialogue()
        {
            InitializeComponent();
            // The Measurement configuration hides the Z selector, so only time can be chosen
            // there.
            if (ValbeVio.MainGUI.GlobalInfo.ProductConfiguration == ValbeVio.MainGUI.ProductConfig.Measurement)
            {
                groupBox2.Visible = false;
            }
        }

        public ZTCroppingDialogue(Field field)
            : this()
        {
            // Indices are zero-based, so the last frame is depth minus one; with no field the
            // maximum becomes -1.
            this.ztRangeControl1.ZMax = field != null ? field.BaseDepth - 1 : -1;
            this.ztRangeControl1.TMax = field != null ? field.BaseSpan - 1 : -1;
            this.zBar.Minimum = 0;
            this.zBar.Maximum  = field != null ? field.BaseDepth - 1 : -1;
            this.tBar.Minimum = 0;
            this.tBar.Maximum  = field != null ? field.BaseSpan - 1 : -1;
            this.ztRangeControl1.Ranges = new ZTRange(0, 0);
        }

        /// <summary>
        /// The constructors chain: this() builds the controls, this(field) sets the limits, and the
        /// mode is applied last, once the controls exist.
        /// </summary>
        public ZTCroppingDialogue(Field field, bool singleFrame)
            : this(field)
        {
            this.SingleFrame = singleFrame;
        }

        protected void button1_Click(object sender, EventArgs e)
        {
            // Listeners receive the original sender and null event arguments.
            if (SampleButtonClick != null)
                SampleButtonClick(sender, null);
        }

        /// <summary>
        /// Disposes the designer container when it is present, then lets the base form release the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The range control sits in row 0, the bar table in row 1 and the button in row 2. The
        /// 0..100 bar limits and 0..255 range limits set here are replaced by the field
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.ztFrameSelectionTable = new TableLayoutPanel();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.tBar = new SingleComboTrackBar();
            this.zBar = new SingleComboTrackBar();
            this.ztRangeControl1 = new ZTRangeControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.ztFrameSelectionTable.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.Location = new System.Drawing.Point(172, 384);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Sample";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.button1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.ztFrameSelectionTable, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ztRangeControl1, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(250, 410);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // ztFrameSelectionTable
            // 
            this.ztFrameSelectionTable.ColumnCount = 1;
            this.ztFrameSelectionTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.ztFrameSelectionTable.Controls.Add(this.groupBox1, 0, 0);
            this.ztFrameSelectionTable.Controls.Add(this.groupBox2, 0, 1);
            this.ztFrameSelectionTable.Dock = DockStyle.Fill;
            this.ztFrameSelectionTable.Location = new System.Drawing.Point(3, 244);
            this.ztFrameSelectionTable.Name = "ztFrameSelectionTable";
            this.ztFrameSelectionTable.RowCount = 2;
            this.ztFrameSelectionTable.RowStyles.Add(new RowStyle());
            this.ztFrameSelectionTable.RowStyles.Add(new RowStyle());
            this.ztFrameSelectionTable.Size = new System.Drawing.Size(244, 134);
            this.ztFrameSelectionTable.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.tBar);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(238, 63);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Time dimension";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupBox2.Controls.Add(this.zBar);
            this.groupBox2.Location = new System.Drawing.Point(3, 72);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(238, 59);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Z series dimension";
            // 
            // tBar
            // 
            this.tBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tBar.Exponent = 1D;
            this.tBar.Location = new System.Drawing.Point(6, 19);
            this.tBar.Maximum = 100;
            this.tBar.Minimum = 0;
            this.tBar.MouseWheelModifierKey = WinFormsKeys.None;
            this.tBar.Name = "tBar";
            this.tBar.Size = new System.Drawing.Size(226, 35);
            this.tBar.TabIndex = 0;
            this.tBar.TickFrequency = 0;
            this.tBar.Value = 0;
            // 
            // zBar
            // 
            this.zBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.zBar.Exponent = 1D;
            this.zBar.Location = new System.Drawing.Point(6, 22);
            this.zBar.Maximum = 100;
            this.zBar.Minimum = 0;
            this.zBar.MouseWheelModifierKey = WinFormsKeys.None;
            this.zBar.Name = "zBar";
            this.zBar.Size = new System.Drawing.Size(226, 35);
            this.zBar.TabIndex = 1;
            this.zBar.TickFrequency = 0;
            this.zBar.Value = 0;
            // 
            // ztRangeControl1
            // 
            this.ztRangeControl1.ApplyAll = false;
            this.ztRangeControl1.AutoScroll = true;
            this.ztRangeControl1.Location = new System.Drawing.Point(3, 3);
            this.ztRangeControl1.Name = "ztRangeControl1";
            this.ztRangeControl1.ShowApplyAllOption = false;
            this.ztRangeControl1.Size = new System.Drawing.Size(244, 235);
            this.ztRangeControl1.TabIndex = 3;
            this.ztRangeControl1.TMax = 255;
            this.ztRangeControl1.TMin = 0;
            this.ztRangeControl1.ZMax = 255;
            this.ztRangeControl1.ZMin = 0;
            // 
            // ZTCroppingDialogue
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(251, 411);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ZTCroppingDialogue";
            this.ShowIcon = false;
            this.Text = "Image Sample Range";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ztFrameSelectionTable.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
