using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.RalnoTec.Controls {
	partial class ROIProperties {
		
		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.Button btn_Apply;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lbl_Width;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lbl_TopLeftX;
		private System.Windows.Forms.NumericUpDown numeric_Y;
		private System.Windows.Forms.NumericUpDown numeric_Height;
		private System.Windows.Forms.NumericUpDown numeric_Width;
		private System.Windows.Forms.NumericUpDown numeric_X;
		
		public OnROIModified ROIModified;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.btn_Apply = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.lbl_Width = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lbl_TopLeftX = new System.Windows.Forms.Label();
			this.numeric_Y = new System.Windows.Forms.NumericUpDown();
			this.numeric_Height = new System.Windows.Forms.NumericUpDown();
			this.numeric_Width = new System.Windows.Forms.NumericUpDown();
			this.numeric_X = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numeric_Y)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_Height)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_Width)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_X)).BeginInit();
			this.SuspendLayout();
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Location = new System.Drawing.Point(240, 79);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 29;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// btn_Apply
			// 
			this.btn_Apply.Location = new System.Drawing.Point(152, 79);
			this.btn_Apply.Name = "btn_Apply";
			this.btn_Apply.Size = new System.Drawing.Size(75, 23);
			this.btn_Apply.TabIndex = 28;
			this.btn_Apply.Text = "Apply";
			this.btn_Apply.UseVisualStyleBackColor = true;
			this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(176, 55);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(41, 13);
			this.label4.TabIndex = 27;
			this.label4.Text = "Height:";
			// 
			// lbl_Width
			// 
			this.lbl_Width.AutoSize = true;
			this.lbl_Width.Location = new System.Drawing.Point(17, 55);
			this.lbl_Width.Name = "lbl_Width";
			this.lbl_Width.Size = new System.Drawing.Size(38, 13);
			this.lbl_Width.TabIndex = 26;
			this.lbl_Width.Text = "Width:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(176, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 13);
			this.label2.TabIndex = 25;
			this.label2.Text = "Center Y:";
			// 
			// lbl_TopLeftX
			// 
			this.lbl_TopLeftX.AutoSize = true;
			this.lbl_TopLeftX.Location = new System.Drawing.Point(17, 18);
			this.lbl_TopLeftX.Name = "lbl_TopLeftX";
			this.lbl_TopLeftX.Size = new System.Drawing.Size(51, 13);
			this.lbl_TopLeftX.TabIndex = 24;
			this.lbl_TopLeftX.Text = "Center X:";
			// 
			// numeric_Y
			// 
			this.numeric_Y.Location = new System.Drawing.Point(242, 16);
			this.numeric_Y.Name = "numeric_Y";
			this.numeric_Y.Size = new System.Drawing.Size(73, 20);
			this.numeric_Y.TabIndex = 23;
			this.numeric_Y.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// numeric_Height
			// 
			this.numeric_Height.Location = new System.Drawing.Point(242, 53);
			this.numeric_Height.Name = "numeric_Height";
			this.numeric_Height.Size = new System.Drawing.Size(73, 20);
			this.numeric_Height.TabIndex = 22;
			this.numeric_Height.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// numeric_Width
			// 
			this.numeric_Width.Location = new System.Drawing.Point(83, 53);
			this.numeric_Width.Name = "numeric_Width";
			this.numeric_Width.Size = new System.Drawing.Size(73, 20);
			this.numeric_Width.TabIndex = 21;
			this.numeric_Width.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// numeric_X
			// 
			this.numeric_X.Location = new System.Drawing.Point(83, 16);
			this.numeric_X.Name = "numeric_X";
			this.numeric_X.Size = new System.Drawing.Size(73, 20);
			this.numeric_X.TabIndex = 20;
			this.numeric_X.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// ROIProperties
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(329, 114);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Apply);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lbl_Width);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lbl_TopLeftX);
			this.Controls.Add(this.numeric_Y);
			this.Controls.Add(this.numeric_Height);
			this.Controls.Add(this.numeric_Width);
			this.Controls.Add(this.numeric_X);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ROIProperties";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ROI Properties";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ROIProperties_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.numeric_Y)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_Height)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_Width)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numeric_X)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
