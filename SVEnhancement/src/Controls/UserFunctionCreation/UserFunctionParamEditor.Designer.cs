namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    partial class UserFunctionParamEditor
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGrid_EnumInput = new System.Windows.Forms.DataGridView();
            this.EnumField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comboBox_ParamType = new System.Windows.Forms.ComboBox();
            this.button_acceptParameter = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.lbl_Type = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rangeMinTextbox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rangeMaxTextbox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_EnumInput)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGrid_EnumInput
            // 
            this.dataGrid_EnumInput.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.dataGrid_EnumInput.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllHeaders;
            this.dataGrid_EnumInput.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid_EnumInput.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.EnumField});
            this.dataGrid_EnumInput.Location = new System.Drawing.Point(12, 12);
            this.dataGrid_EnumInput.Name = "dataGrid_EnumInput";
            this.dataGrid_EnumInput.Size = new System.Drawing.Size(239, 144);
            this.dataGrid_EnumInput.TabIndex = 0;
            // 
            // EnumField
            // 
            this.EnumField.HeaderText = "Enum Name";
            this.EnumField.Name = "EnumField";
            this.EnumField.ToolTipText = "Single parameter name for the enum.";
            this.EnumField.Width = 90;
            // 
            // comboBox_ParamType
            // 
            this.comboBox_ParamType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_ParamType.FormattingEnabled = true;
            this.comboBox_ParamType.Location = new System.Drawing.Point(312, 47);
            this.comboBox_ParamType.Name = "comboBox_ParamType";
            this.comboBox_ParamType.Size = new System.Drawing.Size(144, 21);
            this.comboBox_ParamType.TabIndex = 2;
            this.comboBox_ParamType.SelectedIndexChanged += new System.EventHandler(this.comboBox_ParamType_SelectedIndexChanged);
            // 
            // button_acceptParameter
            // 
            this.button_acceptParameter.Location = new System.Drawing.Point(261, 133);
            this.button_acceptParameter.Name = "button_acceptParameter";
            this.button_acceptParameter.Size = new System.Drawing.Size(80, 23);
            this.button_acceptParameter.TabIndex = 5;
            this.button_acceptParameter.Text = "Save";
            this.button_acceptParameter.UseVisualStyleBackColor = true;
            this.button_acceptParameter.Click += new System.EventHandler(this.button_acceptParameter_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(376, 133);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(80, 23);
            this.button_cancel.TabIndex = 6;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // lbl_Type
            // 
            this.lbl_Type.AutoSize = true;
            this.lbl_Type.Location = new System.Drawing.Point(258, 50);
            this.lbl_Type.Name = "lbl_Type";
            this.lbl_Type.Size = new System.Drawing.Size(31, 13);
            this.lbl_Type.TabIndex = 0;
            this.lbl_Type.Text = "Type";
            // 
            // textBox_Name
            // 
            this.textBox_Name.Location = new System.Drawing.Point(312, 21);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(144, 20);
            this.textBox_Name.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(258, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name";
            // 
            // rangeMinTextbox
            // 
            this.rangeMinTextbox.Location = new System.Drawing.Point(312, 74);
            this.rangeMinTextbox.Name = "rangeMinTextbox";
            this.rangeMinTextbox.Size = new System.Drawing.Size(72, 20);
            this.rangeMinTextbox.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(258, 77);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Minimum";
            // 
            // rangeMaxTextbox
            // 
            this.rangeMaxTextbox.Location = new System.Drawing.Point(312, 100);
            this.rangeMaxTextbox.Name = "rangeMaxTextbox";
            this.rangeMaxTextbox.Size = new System.Drawing.Size(72, 20);
            this.rangeMaxTextbox.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(258, 103);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Maximum";
            // 
            // UserFunctionParamEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(468, 168);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rangeMaxTextbox);
            this.Controls.Add(this.rangeMinTextbox);
            this.Controls.Add(this.textBox_Name);
            this.Controls.Add(this.lbl_Type);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_acceptParameter);
            this.Controls.Add(this.comboBox_ParamType);
            this.Controls.Add(this.dataGrid_EnumInput);
            this.Name = "UserFunctionParamEditor";
            this.ShowIcon = false;
            this.Text = "Create a new parameter...";
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_EnumInput)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGrid_EnumInput;
        private System.Windows.Forms.DataGridViewTextBoxColumn EnumField;
        private System.Windows.Forms.ComboBox comboBox_ParamType;
        private System.Windows.Forms.Button button_acceptParameter;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label lbl_Type;
        private System.Windows.Forms.TextBox textBox_Name;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox rangeMinTextbox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox rangeMaxTextbox;
        private System.Windows.Forms.Label label3;
    }
}
