namespace ValbeVio.SVEnhancement.Controls
{
    partial class ProjectionSelector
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
            this.dimensionPnl = new System.Windows.Forms.GroupBox();
            this.yzDimensionRdb = new System.Windows.Forms.RadioButton();
            this.xzDimensionRdb = new System.Windows.Forms.RadioButton();
            this.xyDimensionRdb = new System.Windows.Forms.RadioButton();
            this.projectionTypePanel = new System.Windows.Forms.GroupBox();
            this.rdbMedianType = new System.Windows.Forms.RadioButton();
            this.rdbMeanType = new System.Windows.Forms.RadioButton();
            this.rdbMaxType = new System.Windows.Forms.RadioButton();
            this.rdbMinType = new System.Windows.Forms.RadioButton();
            this.rdbHSedf = new System.Windows.Forms.RadioButton();
            this.dimensionPnl.SuspendLayout();
            this.projectionTypePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dimensionPnl
            // 
            this.dimensionPnl.Controls.Add(this.yzDimensionRdb);
            this.dimensionPnl.Controls.Add(this.xzDimensionRdb);
            this.dimensionPnl.Controls.Add(this.xyDimensionRdb);
            this.dimensionPnl.Location = new System.Drawing.Point(109, 8);
            this.dimensionPnl.Name = "dimensionPnl";
            this.dimensionPnl.Size = new System.Drawing.Size(100, 100);
            this.dimensionPnl.TabIndex = 0;
            this.dimensionPnl.TabStop = false;
            this.dimensionPnl.Text = "Dimension";
            this.dimensionPnl.Visible = false;
            // 
            // yzDimensionRdb
            // 
            this.yzDimensionRdb.AutoSize = true;
            this.yzDimensionRdb.Location = new System.Drawing.Point(6, 65);
            this.yzDimensionRdb.Name = "yzDimensionRdb";
            this.yzDimensionRdb.Size = new System.Drawing.Size(39, 17);
            this.yzDimensionRdb.TabIndex = 2;
            this.yzDimensionRdb.TabStop = true;
            this.yzDimensionRdb.Text = "YZ";
            this.yzDimensionRdb.UseVisualStyleBackColor = true;
            this.yzDimensionRdb.CheckedChanged += new System.EventHandler(this.projectionPlaneRadioButton_CheckChanged);
            // 
            // xzDimensionRdb
            // 
            this.xzDimensionRdb.AutoSize = true;
            this.xzDimensionRdb.Location = new System.Drawing.Point(6, 42);
            this.xzDimensionRdb.Name = "xzDimensionRdb";
            this.xzDimensionRdb.Size = new System.Drawing.Size(39, 17);
            this.xzDimensionRdb.TabIndex = 1;
            this.xzDimensionRdb.TabStop = true;
            this.xzDimensionRdb.Text = "XZ";
            this.xzDimensionRdb.UseVisualStyleBackColor = true;
            this.xzDimensionRdb.CheckedChanged += new System.EventHandler(this.projectionPlaneRadioButton_CheckChanged);
            // 
            // xyDimensionRdb
            // 
            this.xyDimensionRdb.AutoSize = true;
            this.xyDimensionRdb.Checked = true;
            this.xyDimensionRdb.Location = new System.Drawing.Point(6, 19);
            this.xyDimensionRdb.Name = "xyDimensionRdb";
            this.xyDimensionRdb.Size = new System.Drawing.Size(39, 17);
            this.xyDimensionRdb.TabIndex = 0;
            this.xyDimensionRdb.TabStop = true;
            this.xyDimensionRdb.Text = "XY";
            this.xyDimensionRdb.UseVisualStyleBackColor = true;
            this.xyDimensionRdb.CheckedChanged += new System.EventHandler(this.projectionPlaneRadioButton_CheckChanged);
            // 
            // projectionTypePanel
            // 
            this.projectionTypePanel.AutoSize = true;
            this.projectionTypePanel.Controls.Add(this.rdbHSedf);
            this.projectionTypePanel.Controls.Add(this.rdbMedianType);
            this.projectionTypePanel.Controls.Add(this.rdbMeanType);
            this.projectionTypePanel.Controls.Add(this.rdbMaxType);
            this.projectionTypePanel.Controls.Add(this.rdbMinType);
            this.projectionTypePanel.Location = new System.Drawing.Point(3, 8);
            this.projectionTypePanel.Name = "projectionTypePanel";
            this.projectionTypePanel.Size = new System.Drawing.Size(103, 147);
            this.projectionTypePanel.TabIndex = 1;
            this.projectionTypePanel.TabStop = false;
            this.projectionTypePanel.Text = "Projection Type";
            // 
            // rdbMedianType
            // 
            this.rdbMedianType.AutoSize = true;
            this.rdbMedianType.Location = new System.Drawing.Point(6, 88);
            this.rdbMedianType.Name = "rdbMedianType";
            this.rdbMedianType.Size = new System.Drawing.Size(60, 17);
            this.rdbMedianType.TabIndex = 6;
            this.rdbMedianType.TabStop = true;
            this.rdbMedianType.Text = "Median";
            this.rdbMedianType.UseVisualStyleBackColor = true;
            this.rdbMedianType.CheckedChanged += new System.EventHandler(this.projectionTypeRadioButton_CheckedChanged);
            // 
            // rdbMeanType
            // 
            this.rdbMeanType.AutoSize = true;
            this.rdbMeanType.Checked = true;
            this.rdbMeanType.Location = new System.Drawing.Point(6, 65);
            this.rdbMeanType.Name = "rdbMeanType";
            this.rdbMeanType.Size = new System.Drawing.Size(52, 17);
            this.rdbMeanType.TabIndex = 5;
            this.rdbMeanType.TabStop = true;
            this.rdbMeanType.Text = "Mean";
            this.rdbMeanType.UseVisualStyleBackColor = true;
            this.rdbMeanType.CheckedChanged += new System.EventHandler(this.projectionTypeRadioButton_CheckedChanged);
            // 
            // rdbMaxType
            // 
            this.rdbMaxType.AutoSize = true;
            this.rdbMaxType.Location = new System.Drawing.Point(6, 42);
            this.rdbMaxType.Name = "rdbMaxType";
            this.rdbMaxType.Size = new System.Drawing.Size(45, 17);
            this.rdbMaxType.TabIndex = 4;
            this.rdbMaxType.TabStop = true;
            this.rdbMaxType.Text = "Max";
            this.rdbMaxType.UseVisualStyleBackColor = true;
            this.rdbMaxType.CheckedChanged += new System.EventHandler(this.projectionTypeRadioButton_CheckedChanged);
            // 
            // rdbMinType
            // 
            this.rdbMinType.AutoSize = true;
            this.rdbMinType.Location = new System.Drawing.Point(6, 19);
            this.rdbMinType.Name = "rdbMinType";
            this.rdbMinType.Size = new System.Drawing.Size(42, 17);
            this.rdbMinType.TabIndex = 3;
            this.rdbMinType.TabStop = true;
            this.rdbMinType.Text = "Min";
            this.rdbMinType.UseVisualStyleBackColor = true;
            this.rdbMinType.CheckedChanged += new System.EventHandler(this.projectionTypeRadioButton_CheckedChanged);
            // 
            // rdbHSedf
            // 
            this.rdbHSedf.AutoSize = true;
            this.rdbHSedf.Location = new System.Drawing.Point(6, 111);
            this.rdbHSedf.Name = "rdbHSedf";
            this.rdbHSedf.Size = new System.Drawing.Size(56, 17);
            this.rdbHSedf.TabIndex = 7;
            this.rdbHSedf.TabStop = true;
            this.rdbHSedf.Text = "HSEdf";
            this.rdbHSedf.UseVisualStyleBackColor = true;
            this.rdbHSedf.CheckedChanged += new System.EventHandler(this.projectionTypeRadioButton_CheckedChanged);
            // 
            // ProjectionSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.projectionTypePanel);
            this.Controls.Add(this.dimensionPnl);
            this.Name = "ProjectionSelector";
            this.Size = new System.Drawing.Size(212, 158);
            this.Load += new System.EventHandler(this.ProjectionSelector_Load);
            this.dimensionPnl.ResumeLayout(false);
            this.dimensionPnl.PerformLayout();
            this.projectionTypePanel.ResumeLayout(false);
            this.projectionTypePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox dimensionPnl;
        private System.Windows.Forms.RadioButton yzDimensionRdb;
        private System.Windows.Forms.RadioButton xzDimensionRdb;
        private System.Windows.Forms.RadioButton xyDimensionRdb;
        private System.Windows.Forms.GroupBox projectionTypePanel;
        private System.Windows.Forms.RadioButton rdbMedianType;
        private System.Windows.Forms.RadioButton rdbMeanType;
        private System.Windows.Forms.RadioButton rdbMaxType;
        private System.Windows.Forms.RadioButton rdbMinType;
        private System.Windows.Forms.RadioButton rdbHSedf;

    }
}
