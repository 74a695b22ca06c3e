namespace ValbeVio.MainGUI.Utility
{
    /// <summary/>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    /// <seealso cref="global::System.IDisposable" />
    partial class MinMaxRangeBar
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.upperUpDown = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.fromLabel = new System.Windows.Forms.Label();
            this.rangeBar = new RangeBar() ;
            this.toLabel = new System.Windows.Forms.Label();
            this.lowerUpDown = new System.Windows.Forms.NumericUpDown();
            this.stepLabel = new System.Windows.Forms.Label();
            this.stepUpDown = new System.Windows.Forms.NumericUpDown();
            this.btnSyncOut = new System.Windows.Forms.Button();
            this.btnSyncIn = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.rangeBar1 = new RangeBar();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.upperUpDown)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lowerUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stepUpDown)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // upperUpDown
            // 
            this.upperUpDown.Location = new System.Drawing.Point(180, 34);
            this.upperUpDown.Margin = new System.Windows.Forms.Padding(0);
            this.upperUpDown.Name = "upperUpDown";
            this.upperUpDown.Size = new System.Drawing.Size(50, 20);
            this.upperUpDown.TabIndex = 10;
            this.upperUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.upperUpDown.ValueChanged += new System.EventHandler(this.upperUpDown_ValueChanged);
            this.upperUpDown.Enter += new System.EventHandler(this.upDown_Enter);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.fromLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.rangeBar, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.toLabel, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.lowerUpDown, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.upperUpDown, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.stepLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.stepUpDown, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnSyncOut, 4, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnSyncIn, 3, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(230, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(247, 85);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // fromLabel
            // 
            this.fromLabel.AutoSize = true;
            this.fromLabel.Location = new System.Drawing.Point(3, 37);
            this.fromLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.fromLabel.Name = "fromLabel";
            this.fromLabel.Size = new System.Drawing.Size(62, 13);
            this.fromLabel.TabIndex = 6;
            this.fromLabel.Text = "From frame:";
            // 
            // rangeBar
            // 
            this.rangeBar.AutoSize = true;
            this.rangeBar.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.rangeBar, 6);
            this.rangeBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.rangeBar.HeightOfBar = 6;
            this.rangeBar.HeightOfMark = 20;
            this.rangeBar.HeightOfTick = 2;
            this.rangeBar.InnerColor = System.Drawing.Color.Black;
            this.rangeBar.Location = new System.Drawing.Point(7, 7);
            this.rangeBar.LowerColor = System.Drawing.Color.Empty;
            this.rangeBar.Margin = new System.Windows.Forms.Padding(7);
            this.rangeBar.MinimumSize = new System.Drawing.Size(0, 20);
            this.rangeBar.Name = "rangeBar";
            this.rangeBar.Orientation = RangeBarOrientation.Horizontal;
            this.rangeBar.RangeMaximum = 10D;
            this.rangeBar.RangeMinimum = 0D;
            this.rangeBar.ScaleOrientation = TopBottomOrientation.Bottom;
            this.rangeBar.ShowValue = false;
            this.rangeBar.Size = new System.Drawing.Size(233, 20);
            this.rangeBar.StepSize = 1D;
            this.rangeBar.TabIndex = 3;
            this.rangeBar.TickMarkIntervals = 5;
            this.rangeBar.TickOffset = 2;
            this.rangeBar.TotalMaximum = 10D;
            this.rangeBar.TotalMinimum = 0D;
            this.rangeBar.UpperColor = System.Drawing.Color.Empty;
            this.rangeBar.RangeChanging += new System.EventHandler(this.rangeBar_RangeChanging);
            // 
            // toLabel
            // 
            this.toLabel.AutoSize = true;
            this.toLabel.Location = new System.Drawing.Point(128, 37);
            this.toLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.toLabel.Name = "toLabel";
            this.toLabel.Size = new System.Drawing.Size(52, 13);
            this.toLabel.TabIndex = 8;
            this.toLabel.Text = "To frame:";
            // 
            // lowerUpDown
            // 
            this.lowerUpDown.Location = new System.Drawing.Point(65, 34);
            this.lowerUpDown.Margin = new System.Windows.Forms.Padding(0);
            this.lowerUpDown.Name = "lowerUpDown";
            this.lowerUpDown.Size = new System.Drawing.Size(50, 20);
            this.lowerUpDown.TabIndex = 9;
            this.lowerUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.lowerUpDown.ValueChanged += new System.EventHandler(this.lowerUpDown_ValueChanged);
            this.lowerUpDown.Enter += new System.EventHandler(this.upDown_Enter);
            // 
            // stepLabel
            // 
            this.stepLabel.AutoSize = true;
            this.stepLabel.Location = new System.Drawing.Point(3, 62);
            this.stepLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.stepLabel.Name = "stepLabel";
            this.stepLabel.Size = new System.Drawing.Size(32, 13);
            this.stepLabel.TabIndex = 6;
            this.stepLabel.Text = "Step:";
            // 
            // stepUpDown
            // 
            this.stepUpDown.Location = new System.Drawing.Point(65, 59);
            this.stepUpDown.Margin = new System.Windows.Forms.Padding(0);
            this.stepUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.stepUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.stepUpDown.Name = "stepUpDown";
            this.stepUpDown.Size = new System.Drawing.Size(50, 20);
            this.stepUpDown.TabIndex = 9;
            this.stepUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.stepUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.stepUpDown.ValueChanged += new System.EventHandler(this.stepUpDown_ValueChanged);
            this.stepUpDown.Enter += new System.EventHandler(this.upDown_Enter);
            // 
            // btnSyncOut
            // 
            this.btnSyncOut.Location = new System.Drawing.Point(181, 59);
            this.btnSyncOut.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.btnSyncOut.Name = "btnSyncOut";
            this.btnSyncOut.Size = new System.Drawing.Size(22, 20);
            this.btnSyncOut.TabIndex = 11;
            this.btnSyncOut.Text = "►|";
            this.btnSyncOut.UseVisualStyleBackColor = true;
            this.btnSyncOut.Click += new System.EventHandler(this.btnSyncOut_Click);
            // 
            // btnSyncIn
            // 
            this.btnSyncIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSyncIn.Location = new System.Drawing.Point(157, 59);
            this.btnSyncIn.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.btnSyncIn.Name = "btnSyncIn";
            this.btnSyncIn.Size = new System.Drawing.Size(22, 20);
            this.btnSyncIn.TabIndex = 12;
            this.btnSyncIn.Text = "|◄";
            this.btnSyncIn.UseVisualStyleBackColor = true;
            this.btnSyncIn.Click += new System.EventHandler(this.btnSyncIn_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 6;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.rangeBar1, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(200, 100);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 23);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "From frame:";
            // 
            // rangeBar1
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.rangeBar1, 5);
            this.rangeBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rangeBar1.HeightOfBar = 6;
            this.rangeBar1.HeightOfMark = 20;
            this.rangeBar1.HeightOfTick = 2;
            this.rangeBar1.InnerColor = System.Drawing.Color.Black;
            this.rangeBar1.Location = new System.Drawing.Point(7, 7);
            this.rangeBar1.LowerColor = System.Drawing.Color.Empty;
            this.rangeBar1.Margin = new System.Windows.Forms.Padding(7);
            this.rangeBar1.Name = "rangeBar1";
            this.rangeBar1.Orientation = RangeBarOrientation.Horizontal;
            this.rangeBar1.RangeMaximum = 10D;
            this.rangeBar1.RangeMinimum = 0D;
            this.rangeBar1.ScaleOrientation = TopBottomOrientation.Bottom;
            this.rangeBar1.ShowValue = false;
            this.rangeBar1.Size = new System.Drawing.Size(216, 6);
            this.rangeBar1.StepSize = 1D;
            this.rangeBar1.TabIndex = 3;
            this.rangeBar1.TickMarkIntervals = 5;
            this.rangeBar1.TickOffset = 2;
            this.rangeBar1.TotalMaximum = 10D;
            this.rangeBar1.TotalMinimum = 0D;
            this.rangeBar1.UpperColor = System.Drawing.Color.Empty;
            this.rangeBar1.RangeChanging += new System.EventHandler(this.rangeBar_RangeChanging);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(128, 37);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "To frame:";
            // 
            // MinMaxRangeBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "MinMaxRangeBar";
            this.Size = new System.Drawing.Size(250, 88);
            ((System.ComponentModel.ISupportInitialize)(this.upperUpDown)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lowerUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stepUpDown)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		public System.Windows.Forms.NumericUpDown upperUpDown;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        public System.Windows.Forms.NumericUpDown lowerUpDown;
        public System.Windows.Forms.Label fromLabel;
        public RangeBar rangeBar;
        public System.Windows.Forms.Label toLabel;
        public System.Windows.Forms.Label stepLabel;
        public System.Windows.Forms.NumericUpDown stepUpDown;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        public System.Windows.Forms.Label label1;
        public RangeBar rangeBar1;
        public System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnSyncOut;
        private System.Windows.Forms.Button btnSyncIn;
    }
}
