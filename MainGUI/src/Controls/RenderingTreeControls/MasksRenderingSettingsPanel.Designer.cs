namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    partial class MasksRenderingSettingsPanel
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.generateAllT = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.applyToThisTRadio = new System.Windows.Forms.RadioButton();
            this.opacityScroll = new System.Windows.Forms.HScrollBar();
            this.applyToAllTRadio = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(257, 467);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Masks Rendering Settings";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.generateAllT, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.applyToThisTRadio, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.opacityScroll, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.applyToAllTRadio, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(245, 442);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // generateAllT
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.generateAllT, 3);
            this.generateAllT.Enabled = false;
            this.generateAllT.Location = new System.Drawing.Point(3, 3);
            this.generateAllT.Name = "generateAllT";
            this.generateAllT.Size = new System.Drawing.Size(242, 25);
            this.generateAllT.TabIndex = 0;
            this.generateAllT.Text = "Generate Surfaces for all T Frames";
            this.generateAllT.UseVisualStyleBackColor = true;
            this.generateAllT.Click += new System.EventHandler(this.generateAllT_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 54);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Opacity";
            // 
            // applyToThisTRadio
            // 
            this.applyToThisTRadio.AutoSize = true;
            this.applyToThisTRadio.Checked = true;
            this.tableLayoutPanel1.SetColumnSpan(this.applyToThisTRadio, 2);
            this.applyToThisTRadio.Location = new System.Drawing.Point(3, 34);
            this.applyToThisTRadio.Name = "applyToThisTRadio";
            this.applyToThisTRadio.Size = new System.Drawing.Size(100, 17);
            this.applyToThisTRadio.TabIndex = 3;
            this.applyToThisTRadio.TabStop = true;
            this.applyToThisTRadio.Text = "Apply To This T";
            this.applyToThisTRadio.UseVisualStyleBackColor = true;
            // 
            // opacityScroll
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.opacityScroll, 2);
            this.opacityScroll.Location = new System.Drawing.Point(49, 54);
            this.opacityScroll.Name = "opacityScroll";
            this.opacityScroll.Size = new System.Drawing.Size(181, 17);
            this.opacityScroll.TabIndex = 2;
            this.opacityScroll.Value = 100;
            this.opacityScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.opacityScroll_Scroll);
            // 
            // applyToAllTRadio
            // 
            this.applyToAllTRadio.AutoSize = true;
            this.applyToAllTRadio.Location = new System.Drawing.Point(140, 34);
            this.applyToAllTRadio.Name = "applyToAllTRadio";
            this.applyToAllTRadio.Size = new System.Drawing.Size(87, 17);
            this.applyToAllTRadio.TabIndex = 4;
            this.applyToAllTRadio.Text = "Apply to All T";
            this.applyToAllTRadio.UseVisualStyleBackColor = true;
            // 
            // MasksRenderingSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "MasksRenderingSettingsPanel";
            this.Size = new System.Drawing.Size(260, 470);
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button generateAllT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.HScrollBar opacityScroll;
        private System.Windows.Forms.RadioButton applyToThisTRadio;
        private System.Windows.Forms.RadioButton applyToAllTRadio;
    }
}
