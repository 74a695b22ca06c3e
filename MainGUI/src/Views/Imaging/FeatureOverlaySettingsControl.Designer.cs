namespace ValbeVio.MainGUI.Views.Imaging
{
    partial class FeatureOverlaySettingsControl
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.roiSetupDataGridView = new System.Windows.Forms.DataGridView();
            this.maskNameCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colorCol = new System.Windows.Forms.DataGridViewImageColumn();
            this.thicknessCol = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dummyCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.roiSetupDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // roiSetupDataGridView
            // 
            this.roiSetupDataGridView.AllowUserToAddRows = false;
            this.roiSetupDataGridView.AllowUserToDeleteRows = false;
            this.roiSetupDataGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.roiSetupDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.roiSetupDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.roiSetupDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.maskNameCol,
            this.colorCol,
            this.thicknessCol,
            this.dummyCol});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.roiSetupDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.roiSetupDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roiSetupDataGridView.Location = new System.Drawing.Point(0, 0);
            this.roiSetupDataGridView.MultiSelect = false;
            this.roiSetupDataGridView.Name = "roiSetupDataGridView";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.roiSetupDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.roiSetupDataGridView.RowHeadersWidth = 25;
            this.roiSetupDataGridView.Size = new System.Drawing.Size(280, 241);
            this.roiSetupDataGridView.TabIndex = 1;
            this.roiSetupDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.roiSetupDataGridView_CurrentCellDirtyStateChanged);
            this.roiSetupDataGridView.DoubleClick += new System.EventHandler(this.roiSetupDataGridView_DoubleClick);
            // 
            // maskNameCol
            // 
            this.maskNameCol.HeaderText = "Primary Mask";
            this.maskNameCol.Name = "maskNameCol";
            this.maskNameCol.ReadOnly = true;
            this.maskNameCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.maskNameCol.Width = 90;
            // 
            // colorCol
            // 
            this.colorCol.HeaderText = "Color";
            this.colorCol.Name = "colorCol";
            this.colorCol.Width = 40;
            // 
            // thicknessCol
            // 
            this.thicknessCol.HeaderText = "Thickness";
            this.thicknessCol.Name = "thicknessCol";
            this.thicknessCol.Width = 70;
            // 
            // dummyCol
            // 
            this.dummyCol.HeaderText = "  ";
            this.dummyCol.Name = "dummyCol";
            this.dummyCol.ReadOnly = true;
            this.dummyCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dummyCol.Width = 200;
            // 
            // FeatureOverlaySettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.roiSetupDataGridView);
            this.Name = "FeatureOverlaySettingsControl";
            this.Size = new System.Drawing.Size(280, 241);
            ((System.ComponentModel.ISupportInitialize)(this.roiSetupDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView roiSetupDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn maskNameCol;
        private System.Windows.Forms.DataGridViewImageColumn colorCol;
        private System.Windows.Forms.DataGridViewComboBoxColumn thicknessCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn dummyCol;
    }
}
