namespace ValbeVio.SVRecognition.Controls
{
    partial class PreProcessingParamsPanel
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
            this.mcOpsListView1 = new ValbeVio.SVRecognition.Controls.MCOpsListView();
            this.SuspendLayout();
            // 
            // mcOpsListView1
            // 
            this.mcOpsListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mcOpsListView1.Location = new System.Drawing.Point(0, 0);
            this.mcOpsListView1.Name = "mcOpsListView1";
            this.mcOpsListView1.Size = new System.Drawing.Size(561, 234);
            this.mcOpsListView1.TabIndex = 0;
            // 
            // UserControl1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mcOpsListView1);
            this.Name = "UserControl1";
            this.Size = new System.Drawing.Size(561, 234);
            this.ResumeLayout(false);
        }

        #endregion

        private MCOpsListView mcOpsListView1;
    }
}
