using System.Windows.Forms;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Utility.Subitems;

namespace ValbeVio.MainGUI.Examination.Magnifier
{
	partial class MagnifierControlPanel
	{
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmbZooms = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbSizes = new System.Windows.Forms.ComboBox();
			this.cmbMagCursorTypes = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmbZooms
			// 
			this.cmbZooms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbZooms.FormattingEnabled = true;
			this.cmbZooms.Location = new System.Drawing.Point(57, 30);
			this.cmbZooms.Name = "cmbZooms";
			this.cmbZooms.Size = new System.Drawing.Size(121, 21);
			this.cmbZooms.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 34);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(37, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Zoom:";
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(30, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Size:";
			// 
			// cmbSizes
			// 
			this.cmbSizes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSizes.FormattingEnabled = true;
			this.cmbSizes.Location = new System.Drawing.Point(57, 3);
			this.cmbSizes.Name = "cmbSizes";
			this.cmbSizes.Size = new System.Drawing.Size(121, 21);
			this.cmbSizes.TabIndex = 2;
			// 
			// cmbMagCursorTypes
			// 
			this.cmbMagCursorTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMagCursorTypes.FormattingEnabled = true;
			this.cmbMagCursorTypes.Location = new System.Drawing.Point(57, 57);
			this.cmbMagCursorTypes.Name = "cmbMagCursorTypes";
			this.cmbMagCursorTypes.Size = new System.Drawing.Size(121, 21);
			this.cmbMagCursorTypes.TabIndex = 0;
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 61);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(41, 13);
			this.label3.TabIndex = 1;
			this.label3.Text = "Shape:";
			// 
			// comboBox4
			// 
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.FormattingEnabled = true;
			this.comboBox4.Items.AddRange(new object[] {
            "None",
            "Solid",
            "Dashed"});
			this.comboBox4.Location = new System.Drawing.Point(57, 84);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(121, 21);
			this.comboBox4.TabIndex = 0;
			this.comboBox4.Visible = false;
			// 
			// label4
			// 
			this.label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(41, 13);
			this.label4.TabIndex = 1;
			this.label4.Text = "Border:";
			this.label4.Visible = false;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 72F));
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.comboBox4, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.cmbSizes, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.cmbMagCursorTypes, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.cmbZooms, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.label4, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(195, 109);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// MagnifierControlPanel
			// 
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "MagnifierControlPanel";
			this.Size = new System.Drawing.Size(195, 111);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}


		#endregion


		private ComboBox cmbZooms;
		private Label label1;
		private Label label2;
		private ComboBox cmbSizes;
		private ComboBox cmbMagCursorTypes;
		private Label label3;
		private ComboBox comboBox4;
		private Label label4;
		private TableLayoutPanel tableLayoutPanel1;

	}



}
