namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    partial class UserFunctionCreator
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbxMatchDimensions = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_category = new System.Windows.Forms.TextBox();
            this.button_AddOutput = new System.Windows.Forms.Button();
            this.comboBox_functionType = new System.Windows.Forms.ComboBox();
            this.lbl_FunctionType = new System.Windows.Forms.Label();
            this.lbl_Name = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_EditParam = new System.Windows.Forms.Button();
            this.btn_RemoveParam = new System.Windows.Forms.Button();
            this.btn_AddParamInput = new System.Windows.Forms.Button();
            this.btn_SaveFunction = new System.Windows.Forms.Button();
            this.dataGrid_params = new System.Windows.Forms.DataGridView();
            this.ParameterName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ParamType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ParamDirection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ParamMisc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comboBox1_unitType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_params)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.comboBox1_unitType);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.cbxMatchDimensions);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.textBox_category);
            this.panel1.Controls.Add(this.button_AddOutput);
            this.panel1.Controls.Add(this.comboBox_functionType);
            this.panel1.Controls.Add(this.lbl_FunctionType);
            this.panel1.Controls.Add(this.lbl_Name);
            this.panel1.Controls.Add(this.textBox_Name);
            this.panel1.Controls.Add(this.btn_cancel);
            this.panel1.Controls.Add(this.btn_EditParam);
            this.panel1.Controls.Add(this.btn_RemoveParam);
            this.panel1.Controls.Add(this.btn_AddParamInput);
            this.panel1.Controls.Add(this.btn_SaveFunction);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(830, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(248, 313);
            this.panel1.TabIndex = 8;
            // 
            // cbxMatchDimensions
            // 
            this.cbxMatchDimensions.AutoSize = true;
            this.cbxMatchDimensions.Checked = true;
            this.cbxMatchDimensions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxMatchDimensions.Location = new System.Drawing.Point(16, 124);
            this.cbxMatchDimensions.Name = "cbxMatchDimensions";
            this.cbxMatchDimensions.Size = new System.Drawing.Size(182, 17);
            this.cbxMatchDimensions.TabIndex = 27;
            this.cbxMatchDimensions.Text = "Match output to input dimensions";
            this.cbxMatchDimensions.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 26;
            this.label1.Text = "Category";
            // 
            // textBox_category
            // 
            this.textBox_category.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_category.Location = new System.Drawing.Point(66, 35);
            this.textBox_category.Name = "textBox_category";
            this.textBox_category.Size = new System.Drawing.Size(170, 20);
            this.textBox_category.TabIndex = 25;
            this.textBox_category.Text = "UserFunction";
            // 
            // button_AddOutput
            // 
            this.button_AddOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_AddOutput.Location = new System.Drawing.Point(103, 177);
            this.button_AddOutput.Name = "button_AddOutput";
            this.button_AddOutput.Size = new System.Drawing.Size(133, 23);
            this.button_AddOutput.TabIndex = 24;
            this.button_AddOutput.Text = "Add Output";
            this.button_AddOutput.UseVisualStyleBackColor = true;
            this.button_AddOutput.Click += new System.EventHandler(this.button_AddOutput_Click);
            // 
            // comboBox_functionType
            // 
            this.comboBox_functionType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_functionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_functionType.FormattingEnabled = true;
            this.comboBox_functionType.Location = new System.Drawing.Point(66, 61);
            this.comboBox_functionType.Name = "comboBox_functionType";
            this.comboBox_functionType.Size = new System.Drawing.Size(170, 21);
            this.comboBox_functionType.TabIndex = 23;
            this.comboBox_functionType.SelectedIndexChanged += new System.EventHandler(this.comboBox_functionType_SelectedIndexChanged);
            // 
            // lbl_FunctionType
            // 
            this.lbl_FunctionType.AutoSize = true;
            this.lbl_FunctionType.Location = new System.Drawing.Point(12, 64);
            this.lbl_FunctionType.Name = "lbl_FunctionType";
            this.lbl_FunctionType.Size = new System.Drawing.Size(48, 13);
            this.lbl_FunctionType.TabIndex = 22;
            this.lbl_FunctionType.Text = "Function";
            // 
            // lbl_Name
            // 
            this.lbl_Name.AutoSize = true;
            this.lbl_Name.Location = new System.Drawing.Point(12, 13);
            this.lbl_Name.Name = "lbl_Name";
            this.lbl_Name.Size = new System.Drawing.Size(35, 13);
            this.lbl_Name.TabIndex = 18;
            this.lbl_Name.Text = "Name";
            // 
            // textBox_Name
            // 
            this.textBox_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Name.Location = new System.Drawing.Point(66, 10);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(170, 20);
            this.textBox_Name.TabIndex = 17;
            this.textBox_Name.Text = "MyNewFunction";
            // 
            // btn_cancel
            // 
            this.btn_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_cancel.Location = new System.Drawing.Point(177, 278);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(59, 23);
            this.btn_cancel.TabIndex = 16;
            this.btn_cancel.Text = "Close";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_EditParam
            // 
            this.btn_EditParam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_EditParam.Location = new System.Drawing.Point(103, 235);
            this.btn_EditParam.Name = "btn_EditParam";
            this.btn_EditParam.Size = new System.Drawing.Size(133, 23);
            this.btn_EditParam.TabIndex = 15;
            this.btn_EditParam.Text = "Edit";
            this.btn_EditParam.UseVisualStyleBackColor = true;
            this.btn_EditParam.Click += new System.EventHandler(this.btn_EditParam_Click);
            // 
            // btn_RemoveParam
            // 
            this.btn_RemoveParam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_RemoveParam.Location = new System.Drawing.Point(103, 206);
            this.btn_RemoveParam.Name = "btn_RemoveParam";
            this.btn_RemoveParam.Size = new System.Drawing.Size(133, 23);
            this.btn_RemoveParam.TabIndex = 14;
            this.btn_RemoveParam.Text = "Remove";
            this.btn_RemoveParam.UseVisualStyleBackColor = true;
            this.btn_RemoveParam.Click += new System.EventHandler(this.btn_RemoveParam_Click);
            // 
            // btn_AddParamInput
            // 
            this.btn_AddParamInput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_AddParamInput.Location = new System.Drawing.Point(103, 148);
            this.btn_AddParamInput.Name = "btn_AddParamInput";
            this.btn_AddParamInput.Size = new System.Drawing.Size(133, 23);
            this.btn_AddParamInput.TabIndex = 13;
            this.btn_AddParamInput.Text = "Add Input";
            this.btn_AddParamInput.UseVisualStyleBackColor = true;
            this.btn_AddParamInput.Click += new System.EventHandler(this.btn_AddParam_Click);
            // 
            // btn_SaveFunction
            // 
            this.btn_SaveFunction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_SaveFunction.Location = new System.Drawing.Point(103, 278);
            this.btn_SaveFunction.Name = "btn_SaveFunction";
            this.btn_SaveFunction.Size = new System.Drawing.Size(56, 23);
            this.btn_SaveFunction.TabIndex = 12;
            this.btn_SaveFunction.Text = "Create";
            this.btn_SaveFunction.UseVisualStyleBackColor = true;
            this.btn_SaveFunction.Click += new System.EventHandler(this.btn_SaveFunction_Click);
            // 
            // dataGrid_params
            // 
            this.dataGrid_params.AllowUserToAddRows = false;
            this.dataGrid_params.AllowUserToDeleteRows = false;
            this.dataGrid_params.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGrid_params.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid_params.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ParameterName,
            this.ParamType,
            this.ParamDirection,
            this.ParamMisc});
            this.dataGrid_params.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid_params.Location = new System.Drawing.Point(0, 0);
            this.dataGrid_params.Name = "dataGrid_params";
            this.dataGrid_params.Size = new System.Drawing.Size(830, 313);
            this.dataGrid_params.TabIndex = 2;
            // 
            // ParameterName
            // 
            this.ParameterName.HeaderText = "Parameter Name";
            this.ParameterName.Name = "ParameterName";
            this.ParameterName.ReadOnly = true;
            // 
            // ParamType
            // 
            this.ParamType.HeaderText = "Type";
            this.ParamType.Name = "ParamType";
            this.ParamType.ReadOnly = true;
            // 
            // ParamDirection
            // 
            this.ParamDirection.HeaderText = "Direction";
            this.ParamDirection.Name = "ParamDirection";
            this.ParamDirection.ReadOnly = true;
            // 
            // ParamMisc
            // 
            this.ParamMisc.HeaderText = "Misc";
            this.ParamMisc.Name = "ParamMisc";
            this.ParamMisc.ReadOnly = true;
            // 
            // comboBox1_unitType
            // 
            this.comboBox1_unitType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox1_unitType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1_unitType.FormattingEnabled = true;
            this.comboBox1_unitType.Location = new System.Drawing.Point(66, 88);
            this.comboBox1_unitType.Name = "comboBox1_unitType";
            this.comboBox1_unitType.Size = new System.Drawing.Size(170, 21);
            this.comboBox1_unitType.TabIndex = 29;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 28;
            this.label2.Text = "Unit";
            // 
            // UserFunctionCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1078, 313);
            this.Controls.Add(this.dataGrid_params);
            this.Controls.Add(this.panel1);
            this.Name = "UserFunctionCreator";
            this.ShowIcon = false;
            this.Text = "Create a Plugin definition...";
            this.Load += new System.EventHandler(this.UserFunctionCreator_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_params)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cbxMatchDimensions;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_category;
        private System.Windows.Forms.Button button_AddOutput;
        private System.Windows.Forms.ComboBox comboBox_functionType;
        private System.Windows.Forms.Label lbl_FunctionType;
        private System.Windows.Forms.Label lbl_Name;
        private System.Windows.Forms.TextBox textBox_Name;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_EditParam;
        private System.Windows.Forms.Button btn_RemoveParam;
        private System.Windows.Forms.Button btn_AddParamInput;
        private System.Windows.Forms.Button btn_SaveFunction;
        private System.Windows.Forms.DataGridView dataGrid_params;
        private System.Windows.Forms.DataGridViewTextBoxColumn ParameterName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ParamType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ParamDirection;
        private System.Windows.Forms.DataGridViewTextBoxColumn ParamMisc;
        private System.Windows.Forms.ComboBox comboBox1_unitType;
        private System.Windows.Forms.Label label2;
    }
}
