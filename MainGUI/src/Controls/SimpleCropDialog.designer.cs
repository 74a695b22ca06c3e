using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Controls
{
	partial class SimpleCropDialog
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSampleRange = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpZRange = new System.Windows.Forms.GroupBox();
            this.zBar = new SingleComboTrackBar();
            this.pnlTopLevelControls = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tBar = new SingleComboTrackBar();
            this.panel1.SuspendLayout();
            this.grpZRange.SuspendLayout();
            this.pnlTopLevelControls.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.btnSampleRange);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Location = new System.Drawing.Point(3, 123);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(159, 29);
            this.panel1.TabIndex = 2;
            // 
            // btnSampleRange
            // 
            this.btnSampleRange.Location = new System.Drawing.Point(0, 3);
            this.btnSampleRange.Name = "btnSampleRange";
            this.btnSampleRange.Size = new System.Drawing.Size(75, 23);
            this.btnSampleRange.TabIndex = 0;
            this.btnSampleRange.Text = "Sample";
            this.btnSampleRange.UseVisualStyleBackColor = true;
            this.btnSampleRange.Click += new System.EventHandler(this.btnSampleRange_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(81, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grpZRange
            // 
            this.grpZRange.Controls.Add(this.zBar);
            this.grpZRange.Location = new System.Drawing.Point(3, 65);
            this.grpZRange.Name = "grpZRange";
            this.grpZRange.Size = new System.Drawing.Size(241, 52);
            this.grpZRange.TabIndex = 1;
            this.grpZRange.TabStop = false;
            this.grpZRange.Text = "Z Series Dimension";
            // 
            // zBar
            // 
            this.zBar.AutoSize = true;
            this.zBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zBar.Exponent = 1D;
            this.zBar.Location = new System.Drawing.Point(3, 16);
            this.zBar.Maximum = 100;
            this.zBar.Minimum = 0;
            this.zBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.zBar.Name = "zBar";
            this.zBar.Size = new System.Drawing.Size(235, 33);
            this.zBar.TabIndex = 0;
            this.zBar.TickFrequency = 0;
            this.zBar.Value = 0;
            // 
            // pnlTopLevelControls
            // 
            this.pnlTopLevelControls.AutoSize = true;
            this.pnlTopLevelControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTopLevelControls.ColumnCount = 1;
            this.pnlTopLevelControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlTopLevelControls.Controls.Add(this.groupBox1, 0, 0);
            this.pnlTopLevelControls.Controls.Add(this.grpZRange, 0, 1);
            this.pnlTopLevelControls.Controls.Add(this.panel1, 0, 2);
            this.pnlTopLevelControls.Location = new System.Drawing.Point(0, 0);
            this.pnlTopLevelControls.Name = "pnlTopLevelControls";
            this.pnlTopLevelControls.RowCount = 3;
            this.pnlTopLevelControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTopLevelControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTopLevelControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlTopLevelControls.Size = new System.Drawing.Size(247, 155);
            this.pnlTopLevelControls.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tBar);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(241, 56);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Time Dimension";
            // 
            // tBar
            // 
            this.tBar.AutoSize = true;
            this.tBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBar.Exponent = 1D;
            this.tBar.Location = new System.Drawing.Point(3, 16);
            this.tBar.Maximum = 100;
            this.tBar.Minimum = 0;
            this.tBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.tBar.Name = "tBar";
            this.tBar.Size = new System.Drawing.Size(235, 37);
            this.tBar.TabIndex = 0;
            this.tBar.TickFrequency = 0;
            this.tBar.Value = 0;
            // 
            // SimpleCropDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(247, 155);
            this.Controls.Add(this.pnlTopLevelControls);
            this.Name = "SimpleCropDialog";
            this.ShowIcon = false;
            this.Text = "Image Crop";
            this.panel1.ResumeLayout(false);
            this.grpZRange.ResumeLayout(false);
            this.grpZRange.PerformLayout();
            this.pnlTopLevelControls.ResumeLayout(false);
            this.pnlTopLevelControls.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnSampleRange;
        private System.Windows.Forms.Button btnCancel;
        private SingleComboTrackBar zBar;
        private System.Windows.Forms.GroupBox grpZRange;
        private System.Windows.Forms.TableLayoutPanel pnlTopLevelControls;
        private System.Windows.Forms.GroupBox groupBox1;
        private SingleComboTrackBar tBar;
	}


    /// <summary>
    /// A SimpleCropDailog is used to set the time and Z positions that
    /// a FOV is cropped to.
    /// </summary>
    public partial class SimpleCropDialog : Form
    {
        public int MaxT
        {
            get { return tBar.Value; }
            set 
            { 
                tBar.Maximum = value;
                groupBox1.Visible = tBar.Maximum - tBar.Minimum > 0;
            }
        }
        public int MaxZ
        {
            get { return zBar.Value; }
            set 
            { 
                zBar.Maximum = value;
                grpZRange.Visible = zBar.Maximum - zBar.Minimum > 0;
            }
        }

        public DravoNia.Imaging.ZTRange SelectedRange
        {
            get { return new DravoNia.Imaging.ZTRange(0, 0, zBar.Value, tBar.Value, 1, 1); }
        }


        /// <summary>
        /// Creates a new SimpleCropDialog with the specified T and Z max
        /// </summary>
        /// <param name="tMax">The max amount of T images available for cropping</param>
        /// <param name="zMax">The max amount of Z images available for cropping</param>
        public SimpleCropDialog(int tMax, int zMax)
        {
            InitializeComponent();

            MaxT = tMax;
            MaxZ = zMax;
        }

        private void btnSampleRange_Click(object sender, System.EventArgs e)
        {
            
            DialogResult = DialogResult.OK;
            Close();
        }
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }



        
    }
}
