namespace SVCell.SytaLor.Controls
{
    public partial class STDParamsPanel
    {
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.temporalParamComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.spatialParamComboBox = new System.Windows.Forms.ComboBox();
            this.filteredOnlyCheckbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Motion Speed";
            // 
            // temporalParamComboBox
            // 
            this.temporalParamComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.temporalParamComboBox.FormattingEnabled = true;
            this.temporalParamComboBox.Items.AddRange(new object[] {
            "All Motion",
            "Medium & Fast",
            "Fast"});
            this.temporalParamComboBox.Location = new System.Drawing.Point(6, 64);
            this.temporalParamComboBox.Name = "temporalParamComboBox";
            this.temporalParamComboBox.Size = new System.Drawing.Size(162, 21);
            this.temporalParamComboBox.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Structure Size";
            // 
            // spatialParamComboBox
            // 
            this.spatialParamComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.spatialParamComboBox.FormattingEnabled = true;
            this.spatialParamComboBox.Items.AddRange(new object[] {
            "Fine",
            "Medium",
            "Coarse",
            "Extra coarse"});
            this.spatialParamComboBox.Location = new System.Drawing.Point(6, 23);
            this.spatialParamComboBox.Name = "spatialParamComboBox";
            this.spatialParamComboBox.Size = new System.Drawing.Size(162, 21);
            this.spatialParamComboBox.TabIndex = 4;
            // 
            // filteredOnlyCheckbox
            // 
            this.filteredOnlyCheckbox.AutoSize = true;
            this.filteredOnlyCheckbox.Location = new System.Drawing.Point(6, 95);
            this.filteredOnlyCheckbox.Name = "filteredOnlyCheckbox";
            this.filteredOnlyCheckbox.Size = new System.Drawing.Size(113, 17);
            this.filteredOnlyCheckbox.TabIndex = 8;
            this.filteredOnlyCheckbox.Text = "Filtered image only";
            this.filteredOnlyCheckbox.UseVisualStyleBackColor = true;
            // 
            // STDParamsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.filteredOnlyCheckbox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.temporalParamComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.spatialParamComboBox);
            this.Name = "STDParamsPanel";
            this.Size = new System.Drawing.Size(175, 121);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.ComboBox temporalParamComboBox;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ComboBox spatialParamComboBox;
        private System.Windows.Forms.CheckBox filteredOnlyCheckbox;
    }
}
