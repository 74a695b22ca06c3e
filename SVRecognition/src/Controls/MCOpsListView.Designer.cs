#region

namespace ValbeVio.SVRecognition.Controls
{
	partial class MCOpsListView
	{
		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.opsList = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.opColumn = new System.Windows.Forms.ColumnHeader();
			this.filterSizeColumn = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// opsList
			// 
			this.opsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.opColumn,
            this.filterSizeColumn});
			this.opsList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.opsList.FullRowSelect = true;
			this.opsList.GridLines = true;
			this.opsList.Location = new System.Drawing.Point(0, 0);
			this.opsList.Name = "opsList";
			this.opsList.Size = new System.Drawing.Size(579, 183);
			this.opsList.TabIndex = 2;
			this.opsList.UseCompatibleStateImageBehavior = false;
			this.opsList.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "";
			this.columnHeader2.Width = 20;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "";
			this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader3.Width = 30;
			// 
			// opColumn
			// 
			this.opColumn.Text = "Operation";
			this.opColumn.Width = 150;
			// 
			// filterSizeColumn
			// 
			this.filterSizeColumn.Text = "Size";
			// 
			// MCOpsListView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.opsList);
			this.Name = "MCOpsListView";
			this.Size = new System.Drawing.Size(579, 183);
			this.ResumeLayout(false);
		}

		#endregion
		public System.Windows.Forms.ListView opsList;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader opColumn;
		private System.Windows.Forms.ColumnHeader filterSizeColumn;
	}
}
#endregion
