namespace SVCell.CyriRex.Views
{
    partial class ContingencyTablePanel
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
            this.ctTableDataGridView = new System.Windows.Forms.DataGridView();
            this.category1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.category2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.ctTableDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // ctTableDataGridView
            // 
            this.ctTableDataGridView.AllowUserToAddRows = false;
            this.ctTableDataGridView.AllowUserToDeleteRows = false;
            this.ctTableDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.ctTableDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ctTableDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.category1,
            this.category2});
            this.ctTableDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctTableDataGridView.Location = new System.Drawing.Point(0, 0);
            this.ctTableDataGridView.MultiSelect = false;
            this.ctTableDataGridView.Name = "ctTableDataGridView";
            this.ctTableDataGridView.ReadOnly = true;
            this.ctTableDataGridView.RowHeadersVisible = false;
            this.ctTableDataGridView.Size = new System.Drawing.Size(283, 259);
            this.ctTableDataGridView.TabIndex = 0;
            // 
            // category1
            // 
            this.category1.HeaderText = "Category 1";
            this.category1.Name = "category1";
            this.category1.ReadOnly = true;
            // 
            // category2
            // 
            this.category2.HeaderText = "Category 2";
            this.category2.Name = "category2";
            this.category2.ReadOnly = true;
            // 
            // ContingencyTablePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ctTableDataGridView);
            this.Name = "ContingencyTablePanel";
            this.Size = new System.Drawing.Size(283, 259);
            ((System.ComponentModel.ISupportInitialize)(this.ctTableDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView ctTableDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn category1;
        private System.Windows.Forms.DataGridViewTextBoxColumn category2;
    }
}
