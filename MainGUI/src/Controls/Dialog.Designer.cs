namespace ValbeVio.MainGUI.Controls
{
    partial class Dialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.dialogControlPnl = new System.Windows.Forms.Panel();
            this.dialogOptionsPnl = new System.Windows.Forms.Panel();
            this.seperator = new System.Windows.Forms.Panel();
            this.viewControlPnl = new System.Windows.Forms.Panel();
            this.dialogControlPnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.AutoSize = true;
            this.okBtn.Location = new System.Drawing.Point(357, 44);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 0;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.AutoSize = true;
            this.cancelBtn.Location = new System.Drawing.Point(438, 44);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 1;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // dialogControlPnl
            // 
            this.dialogControlPnl.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.dialogControlPnl.Controls.Add(this.dialogOptionsPnl);
            this.dialogControlPnl.Controls.Add(this.seperator);
            this.dialogControlPnl.Controls.Add(this.okBtn);
            this.dialogControlPnl.Controls.Add(this.cancelBtn);
            this.dialogControlPnl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dialogControlPnl.Location = new System.Drawing.Point(0, 358);
            this.dialogControlPnl.Name = "dialogControlPnl";
            this.dialogControlPnl.Size = new System.Drawing.Size(516, 70);
            this.dialogControlPnl.TabIndex = 2;
            // 
            // dialogOptionsPnl
            // 
            this.dialogOptionsPnl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.dialogOptionsPnl.AutoSize = true;
            this.dialogOptionsPnl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dialogOptionsPnl.Location = new System.Drawing.Point(351, 70);
            this.dialogOptionsPnl.Name = "dialogOptionsPnl";
            this.dialogOptionsPnl.Size = new System.Drawing.Size(0, 0);
            this.dialogOptionsPnl.TabIndex = 3;
            // 
            // seperator
            // 
            this.seperator.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.seperator.Dock = System.Windows.Forms.DockStyle.Top;
            this.seperator.Location = new System.Drawing.Point(0, 0);
            this.seperator.MaximumSize = new System.Drawing.Size(0, 3);
            this.seperator.Name = "seperator";
            this.seperator.Size = new System.Drawing.Size(516, 3);
            this.seperator.TabIndex = 2;
            // 
            // viewControlPnl
            // 
            this.viewControlPnl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.viewControlPnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewControlPnl.Location = new System.Drawing.Point(0, 0);
            this.viewControlPnl.Name = "viewControlPnl";
            this.viewControlPnl.Size = new System.Drawing.Size(516, 358);
            this.viewControlPnl.TabIndex = 3;
            // 
            // Dialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(516, 428);
            this.Controls.Add(this.viewControlPnl);
            this.Controls.Add(this.dialogControlPnl);
            this.Name = "Dialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dialog";
            this.dialogControlPnl.ResumeLayout(false);
            this.dialogControlPnl.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Panel dialogControlPnl;
        private System.Windows.Forms.Panel viewControlPnl;
        private System.Windows.Forms.Panel seperator;
        private System.Windows.Forms.Panel dialogOptionsPnl;
    }
}
