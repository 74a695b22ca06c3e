using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.RalnoTec.Controls
{
    partial class CropOptionForm : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.OriginalFOVRdBtn = new System.Windows.Forms.RadioButton();
            this.CroppedFOVRdBtn = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.CroppedFOVRdBtn);
            this.groupBox1.Controls.Add(this.OriginalFOVRdBtn);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(212, 49);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Focused FOV";
            //
            // OriginalFOVRdBtn
            //
            this.OriginalFOVRdBtn.AutoSize = true;
            this.OriginalFOVRdBtn.Checked = true;
            this.OriginalFOVRdBtn.Location = new System.Drawing.Point(102, 19);
            this.OriginalFOVRdBtn.Name = "OriginalFOVRdBtn";
            this.OriginalFOVRdBtn.Size = new System.Drawing.Size(84, 17);
            this.OriginalFOVRdBtn.TabIndex = 1;
            this.OriginalFOVRdBtn.TabStop = true;
            this.OriginalFOVRdBtn.Text = "Original FOV";
            this.OriginalFOVRdBtn.UseVisualStyleBackColor = true;
            //
            // CroppedFOVRdBtn
            //
            this.CroppedFOVRdBtn.AutoSize = true;
            this.CroppedFOVRdBtn.Location = new System.Drawing.Point(7, 20);
            this.CroppedFOVRdBtn.Name = "CroppedFOVRdBtn";
            this.CroppedFOVRdBtn.Size = new System.Drawing.Size(89, 17);
            this.CroppedFOVRdBtn.TabIndex = 0;
            this.CroppedFOVRdBtn.Text = "Cropped FOV";
            this.CroppedFOVRdBtn.UseVisualStyleBackColor = true;
            //
            // CropOptionForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "CropOptionForm";
            this.Size = new System.Drawing.Size(222, 58);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Private Variables

        private GroupBox groupBox1;
        internal RadioButton CroppedFOVRdBtn;
        internal RadioButton OriginalFOVRdBtn;

        #endregion
    }
}
