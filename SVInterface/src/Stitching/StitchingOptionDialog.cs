/*
 * Collects stitching options from the user: a stitch overlap in pixels, a Z/T selection and
 * whether to verify paths. The constructor builds the controls and then passes its arguments to
 * ResetStitchingOptionDialog. That method switches between a single-point mode, with two track
 * bars, and a multi-frame mode, with the range control. The event handlers keep range, t and z
 * current while the user edits. The overlap is copied into its field only when OK or Apply To All
 * calls UpdateValues. Callers read the read-only properties after ShowDialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;

namespace ValbeVio.SVInterface.Stitching
{
	public class StitchingOptionDialog : Form
	{
		private IContainer components;

		private GroupBox zTRangeGroupBox;

		private GroupBox imgOverlapPixelsGroupBox;

		private Button okButton;

		private Label numImgOverlapPixelsLabel;

		private NumericUpDown overlapPixelsNumericUpDown;

		private Label zMaxLabel;

		private Label zMinLabel;

		private Label tMaxLabel;

		private Label tMinLabel;

		private Label zLabel;

		private Label tLabel;

		private SingleComboTrackBar zComboTrackBar;

		private SingleComboTrackBar tComboTrackBar;

		private FlowLayoutPanel flowLayoutPanel1;

		private ZTRangeControl ztRangeControl1;

		private Label modeTextLabel;

		private CheckBox verifyCheckbox;

		private TableLayoutPanel tableLayoutPanel1;

		private TableLayoutPanel tableLayoutPanel2;

		private FlowLayoutPanel flowLayoutPanel2;

		private Button applyToAllBtn;

		/// <summary>
		/// Set only by the Apply To All button and cleared at the start of each ShowDialog call.
		/// </summary>
		private bool isApplyToAll;

		private bool isOK;

		/// <summary>
		/// Replaced by a multi-frame reset, by either track bar or by the range control. A
		/// single-frame reset leaves it as it was. Its Count drives the verify label.
		/// </summary>
		private ZTRange range = ZTRange.FirstIndex;

		private int overlapPixels = 50;

		/// <summary>
		/// Multiplied by range.Count to size the verify label.
		/// </summary>
		private int pathsPerFrame;

		private int t;

		private int z;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Stacks the range control, the track-bar group, the overlap group and the bottom table
		/// vertically, using flow breaks. The decimal bit arrays give the overlap box a maximum of
		/// 500 and a starting value of 50.
		/// </summary>
		private void InitializeComponent()
		{
			this.zTRangeGroupBox = new GroupBox();
			this.zComboTrackBar = new SingleComboTrackBar();
			this.tComboTrackBar = new SingleComboTrackBar();
			this.zLabel = new Label();
			this.tLabel = new Label();
			this.zMaxLabel = new Label();
			this.zMinLabel = new Label();
			this.tMaxLabel = new Label();
			this.tMinLabel = new Label();
			this.imgOverlapPixelsGroupBox = new GroupBox();
			this.numImgOverlapPixelsLabel = new Label();
			this.overlapPixelsNumericUpDown = new NumericUpDown();
			this.okButton = new Button();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.ztRangeControl1 = new ZTRangeControl();
			this.modeTextLabel = new Label();
			this.verifyCheckbox = new CheckBox();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.flowLayoutPanel2 = new FlowLayoutPanel();
			this.applyToAllBtn = new Button();
			this.zTRangeGroupBox.SuspendLayout();
			this.imgOverlapPixelsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.overlapPixelsNumericUpDown).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			base.SuspendLayout();


			this.zTRangeGroupBox.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
			this.zTRangeGroupBox.Controls.Add(this.zComboTrackBar);
			this.zTRangeGroupBox.Controls.Add(this.tComboTrackBar);
			this.zTRangeGroupBox.Controls.Add(this.zLabel);
			this.zTRangeGroupBox.Controls.Add(this.tLabel);
			this.zTRangeGroupBox.Controls.Add(this.zMaxLabel);
			this.zTRangeGroupBox.Controls.Add(this.zMinLabel);
			this.zTRangeGroupBox.Controls.Add(this.tMaxLabel);
			this.zTRangeGroupBox.Controls.Add(this.tMinLabel);
			this.flowLayoutPanel1.SetFlowBreak(this.zTRangeGroupBox, true);
			this.zTRangeGroupBox.Location = new System.Drawing.Point(3, 244);
			this.zTRangeGroupBox.Name = "zTRangeGroupBox";
			this.zTRangeGroupBox.Size = new System.Drawing.Size(290, 133);
			this.zTRangeGroupBox.TabIndex = 1;
			this.zTRangeGroupBox.TabStop = false;
			this.zTRangeGroupBox.Text = " Z/T Selection";


			this.zComboTrackBar.Exponent = 1.0;
			this.zComboTrackBar.Location = new System.Drawing.Point(26, 73);
			this.zComboTrackBar.Maximum = 10;
			this.zComboTrackBar.Minimum = 0;
			this.zComboTrackBar.MouseWheelModifierKey = Keys.None;
			this.zComboTrackBar.Name = "zComboTrackBar";
			this.zComboTrackBar.Size = new System.Drawing.Size(258, 35);
			this.zComboTrackBar.TabIndex = 11;
			this.zComboTrackBar.TickFrequency = 1;
			this.zComboTrackBar.Value = 0;
			this.zComboTrackBar.ValueChanged += new EventHandler(this.zComboTrackBar_ValueChanged);


			this.tComboTrackBar.Exponent = 1.0;
			this.tComboTrackBar.Location = new System.Drawing.Point(26, 19);
			this.tComboTrackBar.Maximum = 10;
			this.tComboTrackBar.Minimum = 0;
			this.tComboTrackBar.MouseWheelModifierKey = Keys.None;
			this.tComboTrackBar.Name = "tComboTrackBar";
			this.tComboTrackBar.Size = new System.Drawing.Size(258, 35);
			this.tComboTrackBar.TabIndex = 10;
			this.tComboTrackBar.TickFrequency = 1;
			this.tComboTrackBar.Value = 0;
			this.tComboTrackBar.ValueChanged += new EventHandler(this.tComboTrackBar_ValueChanged);


			this.zLabel.AutoSize = true;
			this.zLabel.Location = new System.Drawing.Point(8, 84);
			this.zLabel.Name = "zLabel";
			this.zLabel.Size = new System.Drawing.Size(14, 13);
			this.zLabel.TabIndex = 9;
			this.zLabel.Text = "Z";


			this.tLabel.AutoSize = true;
			this.tLabel.Location = new System.Drawing.Point(8, 33);
			this.tLabel.Name = "tLabel";
			this.tLabel.Size = new System.Drawing.Size(14, 13);
			this.tLabel.TabIndex = 8;
			this.tLabel.Text = "T";


			this.zMaxLabel.AutoSize = true;
			this.zMaxLabel.Location = new System.Drawing.Point(189, 111);
			this.zMaxLabel.Name = "zMaxLabel";
			this.zMaxLabel.Size = new System.Drawing.Size(37, 13);
			this.zMaxLabel.TabIndex = 7;
			this.zMaxLabel.Text = "Z Max";
			this.zMaxLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;


			this.zMinLabel.AutoSize = true;
			this.zMinLabel.Location = new System.Drawing.Point(37, 111);
			this.zMinLabel.Name = "zMinLabel";
			this.zMinLabel.Size = new System.Drawing.Size(34, 13);
			this.zMinLabel.TabIndex = 6;
			this.zMinLabel.Text = "Z Min";
			this.zMinLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;


			this.tMaxLabel.AutoSize = true;
			this.tMaxLabel.Location = new System.Drawing.Point(189, 57);
			this.tMaxLabel.Name = "tMaxLabel";
			this.tMaxLabel.Size = new System.Drawing.Size(37, 13);
			this.tMaxLabel.TabIndex = 5;
			this.tMaxLabel.Text = "T Max";
			this.tMaxLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;


			this.tMinLabel.AutoSize = true;
			this.tMinLabel.Location = new System.Drawing.Point(37, 57);
			this.tMinLabel.Name = "tMinLabel";
			this.tMinLabel.Size = new System.Drawing.Size(34, 13);
			this.tMinLabel.TabIndex = 4;
			this.tMinLabel.Text = "T Min";
			this.tMinLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;


			this.imgOverlapPixelsGroupBox.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
			this.imgOverlapPixelsGroupBox.Controls.Add(this.tableLayoutPanel1);
			this.flowLayoutPanel1.SetFlowBreak(this.imgOverlapPixelsGroupBox, true);
			this.imgOverlapPixelsGroupBox.Location = new System.Drawing.Point(3, 383);
			this.imgOverlapPixelsGroupBox.Name = "imgOverlapPixelsGroupBox";
			this.imgOverlapPixelsGroupBox.Size = new System.Drawing.Size(290, 45);
			this.imgOverlapPixelsGroupBox.TabIndex = 2;
			this.imgOverlapPixelsGroupBox.TabStop = false;
			this.imgOverlapPixelsGroupBox.Text = "Stitch Overlap";


			this.numImgOverlapPixelsLabel.Anchor = AnchorStyles.Left;
			this.numImgOverlapPixelsLabel.AutoSize = true;
			this.numImgOverlapPixelsLabel.Location = new System.Drawing.Point(54, 6);
			this.numImgOverlapPixelsLabel.Name = "numImgOverlapPixelsLabel";
			this.numImgOverlapPixelsLabel.Size = new System.Drawing.Size(34, 13);
			this.numImgOverlapPixelsLabel.TabIndex = 1;
			this.numImgOverlapPixelsLabel.Text = "Pixels";


			this.overlapPixelsNumericUpDown.Anchor = AnchorStyles.Left;
			this.overlapPixelsNumericUpDown.Location = new System.Drawing.Point(3, 3);
			NumericUpDown numericUpDown = this.overlapPixelsNumericUpDown;
			int[] bits = new int[]
			{
				500,
				0,
				0,
				0
			};
			numericUpDown.Maximum = new decimal(bits);
			this.overlapPixelsNumericUpDown.Name = "overlapPixelsNumericUpDown";
			this.overlapPixelsNumericUpDown.Size = new System.Drawing.Size(45, 20);
			this.overlapPixelsNumericUpDown.TabIndex = 0;
			this.overlapPixelsNumericUpDown.TextAlign = HorizontalAlignment.Right;
			numericUpDown = this.overlapPixelsNumericUpDown;
			bits = new int[]
			{
				50,
				0,
				0,
				0
			};
			numericUpDown.Value = new decimal(bits);


			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.Location = new System.Drawing.Point(196, 3);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(91, 23);
			this.okButton.TabIndex = 9;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);


			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.ztRangeControl1);
			this.flowLayoutPanel1.Controls.Add(this.zTRangeGroupBox);
			this.flowLayoutPanel1.Controls.Add(this.imgOverlapPixelsGroupBox);
			this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel2);
			this.flowLayoutPanel1.Dock = DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.MaximumSize = new System.Drawing.Size(296, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(296, 494);
			this.flowLayoutPanel1.TabIndex = 11;


			this.ztRangeControl1.ApplyAll = false;
			this.ztRangeControl1.AutoScroll = true;
			this.ztRangeControl1.AutoSize = true;
			this.ztRangeControl1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.SetFlowBreak(this.ztRangeControl1, true);
			this.ztRangeControl1.Location = new System.Drawing.Point(3, 3);
			this.ztRangeControl1.Name = "ztRangeControl1";
			this.ztRangeControl1.ShowApplyAllOption = false;
			this.ztRangeControl1.Size = new System.Drawing.Size(290, 235);
			this.ztRangeControl1.TabIndex = 10;
			this.ztRangeControl1.TMax = 255;
			this.ztRangeControl1.TMin = 0;
			this.ztRangeControl1.ZMax = 255;
			this.ztRangeControl1.ZMin = 0;
			this.ztRangeControl1.ParamsChanged += new EventHandler(this.ztRangeControl1_ParamsChanged);


			this.modeTextLabel.AutoSize = true;
			this.modeTextLabel.Location = new System.Drawing.Point(3, 0);
			this.modeTextLabel.MinimumSize = new System.Drawing.Size(0, 23);
			this.modeTextLabel.Name = "modeTextLabel";
			this.modeTextLabel.Size = new System.Drawing.Size(37, 23);
			this.modeTextLabel.TabIndex = 11;
			this.modeTextLabel.Text = "";
			this.modeTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;


			this.verifyCheckbox.AutoSize = true;
			this.verifyCheckbox.Checked = false;
			this.verifyCheckbox.CheckState = CheckState.Unchecked;
			this.verifyCheckbox.Location = new System.Drawing.Point(148, 3);
			this.verifyCheckbox.Name = "verifyCheckbox";
			this.verifyCheckbox.Size = new System.Drawing.Size(81, 17);
			this.verifyCheckbox.TabIndex = 12;
			this.verifyCheckbox.Text = "Verify paths";
			this.verifyCheckbox.UseVisualStyleBackColor = true;


			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.Controls.Add(this.overlapPixelsNumericUpDown, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.numImgOverlapPixelsLabel, 1, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Left;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(102, 26);
			this.tableLayoutPanel1.TabIndex = 2;


			this.tableLayoutPanel2.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel2.Controls.Add(this.modeTextLabel, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.verifyCheckbox, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel2, 0, 1);
			this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 434);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel2.Size = new System.Drawing.Size(290, 60);
			this.tableLayoutPanel2.TabIndex = 13;


			this.tableLayoutPanel2.SetColumnSpan(this.flowLayoutPanel2, 2);
			this.flowLayoutPanel2.Controls.Add(this.okButton);
			this.flowLayoutPanel2.Controls.Add(this.applyToAllBtn);
			this.flowLayoutPanel2.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 23);
			this.flowLayoutPanel2.Margin = new Padding(0);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(290, 34);
			this.flowLayoutPanel2.TabIndex = 13;


			this.applyToAllBtn.Location = new System.Drawing.Point(99, 3);
			this.applyToAllBtn.Name = "applyToAllBtn";
			this.applyToAllBtn.Size = new System.Drawing.Size(91, 23);
			this.applyToAllBtn.TabIndex = 10;
			this.applyToAllBtn.Text = "Apply To All";
			this.applyToAllBtn.UseVisualStyleBackColor = true;
			this.applyToAllBtn.Click += new EventHandler(this.applyToAllBtn_Click);


			base.AcceptButton = this.okButton;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			base.ClientSize = new System.Drawing.Size(300, 494);
			base.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Name = "StitchingOptionDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Image Stitching Options";
			this.zTRangeGroupBox.ResumeLayout(false);
			this.zTRangeGroupBox.PerformLayout();
			this.imgOverlapPixelsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.overlapPixelsNumericUpDown).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		public bool IsApplyToAll
		{
			get
			{
				return this.isApplyToAll;
			}
		}

		public ZTRange ApplyRange
		{
			get
			{
				return this.range;
			}
		}

		public int T
		{
			get
			{
				return this.t;
			}
		}

		public int Z
		{
			get
			{
				return this.z;
			}
		}

		public int OverlapPixels
		{
			get
			{
				return this.overlapPixels;
			}
		}

		/// <summary>
		/// Reads the checkbox directly rather than a saved copy, so it reports the box's state even
		/// after the dialog was cancelled.
		/// </summary>
		public bool VerifyPaths
		{
			get
			{
				return this.verifyCheckbox.Checked;
			}
		}

		/// <summary>
		/// Lets the caller grey out the checkbox. Its checked state can still be read while it is
		/// disabled.
		/// </summary>
		public bool VerifyPathsEnabled
		{
			get
			{
				return this.verifyCheckbox.Enabled;
			}
			set
			{
				this.verifyCheckbox.Enabled = value;
			}
		}

		/// <summary>
		/// InitializeComponent must run first because the reset writes to the controls it creates.
		/// </summary>
		public StitchingOptionDialog(string modeText, ZTRange theRange, int theOverlapPixels, bool overlapPixelsChangable, bool allowMultiFrame, int pathsPerFrame)
		{
			this.InitializeComponent();
			this.ResetStitchingOptionDialog(modeText, theRange, theOverlapPixels, overlapPixelsChangable, allowMultiFrame, pathsPerFrame);
		}

		public void ResetStitchingOptionDialog(string modeText, ZTRange theRange, int theOverlapPixels, bool overlapPixelsChangable, bool allowMultiFrame, int pathsPerFrame)
		{
			// Single-frame mode shows the two track bars and hides the range control. Multi-frame
			// mode does the reverse and takes the whole range as the starting selection.
			if (!allowMultiFrame)
			{
				this.ztRangeControl1.Enabled = false;
				this.ztRangeControl1.Visible = false;
				// With a null range the track bars keep their designer bounds of 0 to 10 and stay
				// enabled.
				if (theRange != null)
				{
					this.tMinLabel.Text = theRange.T.Min.ToString();
					this.tMaxLabel.Text = theRange.T.Max.ToString();
					this.tComboTrackBar.Minimum = theRange.T.Min;
					this.tComboTrackBar.Maximum = theRange.T.Max;
					// Value is set to 0 even when Min is above 0, so it may fall outside the new
					// bounds.
					this.tComboTrackBar.Value = 0;
					// T is selectable only when Max is above 0; otherwise there is a single time
					// point and its controls are greyed out.
					if (theRange.T.Max > 0)
					{
						this.tLabel.Enabled = true;
						this.tMinLabel.Enabled = true;
						this.tMaxLabel.Enabled = true;
						this.tComboTrackBar.Enabled = true;
					}
					else
					{
						this.tLabel.Enabled = false;
						this.tMinLabel.Enabled = false;
						this.tMaxLabel.Enabled = false;
						this.tComboTrackBar.Enabled = false;
					}
					this.zMinLabel.Text = theRange.Z.Min.ToString();
					this.zMaxLabel.Text = theRange.Z.Max.ToString();
					this.zComboTrackBar.Minimum = theRange.Z.Min;
					this.zComboTrackBar.Maximum = theRange.Z.Max;
					this.zComboTrackBar.Value = 0;
					// Uses the same rule as T: a Max of 0 means there is one slice, so the Z
					// controls are disabled.
					if (theRange.Z.Max > 0)
					{
						this.zLabel.Enabled = true;
						this.zMinLabel.Enabled = true;
						this.zMaxLabel.Enabled = true;
						this.zComboTrackBar.Enabled = true;
					}
					else
					{
						this.zLabel.Enabled = false;
						this.zMinLabel.Enabled = false;
						this.zMaxLabel.Enabled = false;
						this.zComboTrackBar.Enabled = false;
					}
				}
			}
			else
			{
				this.zTRangeGroupBox.Enabled = false;
				this.zTRangeGroupBox.Visible = false;
				this.ztRangeControl1.Limits = theRange;
				this.ztRangeControl1.Ranges = theRange;
				this.range = theRange;
			}
			this.modeTextLabel.Text = modeText;
			// NumericUpDown throws ArgumentOutOfRangeException for values outside its 0 to 500
			// bounds, so theOverlapPixels must lie in that range.
			this.overlapPixelsNumericUpDown.Value = theOverlapPixels;
			this.overlapPixels = theOverlapPixels;
			this.pathsPerFrame = pathsPerFrame;
			// The mode text and the overlap box are shown one at a time, never together.
			this.modeTextLabel.Visible = !overlapPixelsChangable;
			this.imgOverlapPixelsGroupBox.Visible = overlapPixelsChangable;
			// Runs after pathsPerFrame and range are assigned, so the count uses the new values.
			this.UpdateVerifyCheckboxText();
		}

		private void UpdateValues()
		{
			// Copies control values into fields only on OK or Apply To All, so a cancelled dialog
			// keeps the previous OverlapPixels.
			if (this.zTRangeGroupBox.Enabled)
			{
				// The group box is enabled only in single-frame mode. In multi-frame mode, z and t
				// come from the ParamsChanged handler instead.
				this.z = this.zComboTrackBar.Value;
				this.t = this.tComboTrackBar.Value;
			}
			this.overlapPixels = (int)this.overlapPixelsNumericUpDown.Value;
		}

		private void UpdateVerifyCheckboxText()
		{
			// The count is frames in the current range times paths per frame. For example, 12
			// frames at 10 paths gives 120, which shows ">100". A count of zero or less leaves the
			// plain label.
			int pathCount = this.range.Count * this.pathsPerFrame;
			// Exactly 1000 paths falls through to ">100", and exactly 100 falls through to "<100".
			if (pathCount > 1000)
			{
				this.verifyCheckbox.Text = "Verify paths (>1000)";
				return;
			}
			if (pathCount > 100)
			{
				this.verifyCheckbox.Text = "Verify paths (>100)";
				return;
			}
			if (pathCount > 0)
			{
				this.verifyCheckbox.Text = "Verify paths (<100)";
				return;
			}
			this.verifyCheckbox.Text = "Verify paths";
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			this.isOK = true;
			this.UpdateValues();
			// Close ends the modal loop, and the new ShowDialog then turns isOK into the result.
			base.Close();
		}

		private void applyToAllBtn_Click(object sender, EventArgs e)
		{
			// Apply To All also counts as OK; callers should check IsApplyToAll after an OK
			// result.
			this.isApplyToAll = true;
			this.isOK = true;
			this.UpdateValues();
			base.Close();
		}

		private void tComboTrackBar_ValueChanged(object sender, EventArgs e)
		{
			this.t = this.tComboTrackBar.Value;
			// Each track bar narrows its own axis of range to a single point and keeps the other
			// axis. So the verify label and ApplyRange follow single-frame edits.
			this.range = new ZTRange(this.range.Z, DravoNia.Utility.Range.GetPointRange(this.t));
		}

		private void zComboTrackBar_ValueChanged(object sender, EventArgs e)
		{
			this.z = this.zComboTrackBar.Value;
			// The mirror of the T handler: Z becomes a single point and the current T range is
			// kept.
			this.range = new ZTRange(DravoNia.Utility.Range.GetPointRange(this.z), this.range.T);
		}

		private void ztRangeControl1_ParamsChanged(object sender, EventArgs e)
		{
			// Takes the control's whole selection, so ApplyRange can cover many frames in this
			// mode.
			this.range = this.ztRangeControl1.Ranges;
			// In multi-frame mode, T and Z report the lower bound of each selected range.
			this.t = this.range.T.Min;
			this.z = this.range.Z.Min;
			this.UpdateVerifyCheckboxText();
		}

		/// <summary>
		/// Hides Form.ShowDialog so the result comes only from isOK: closing the window any way
		/// other than OK or Apply To All returns Cancel. Both flags are cleared first so a reused
		/// dialog does not report the previous answer.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			this.isOK = false;
			this.isApplyToAll = false;
			// The base result is ignored, because only the button handlers decide the outcome.
			base.ShowDialog();
			if (!this.isOK)
			{
				return DialogResult.Cancel;
			}
			return DialogResult.OK;
		}
	}
}
