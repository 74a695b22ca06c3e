namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    partial class MaskEditPanel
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
            System.Windows.Forms.DataGridViewCellStyle columnHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle rowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rb_FreeFormLine = new System.Windows.Forms.RadioButton();
            this.btn_copyAllToNextT = new System.Windows.Forms.Button();
            this.btnCopySelectedToNextT = new System.Windows.Forms.Button();
            this.rb_Line = new System.Windows.Forms.RadioButton();
            this.rb_Polygon = new System.Windows.Forms.RadioButton();
            this.rb_FreeForm = new System.Windows.Forms.RadioButton();
            this.splitContainer_Outer = new System.Windows.Forms.SplitContainer();
            this.splitContainer_bottom = new System.Windows.Forms.SplitContainer();
            this.dataGrid_actionList = new System.Windows.Forms.DataGridView();
            this.ActionCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DetailCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btn_RemoveRegion = new System.Windows.Forms.Button();
            this.btn_AddRegion = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.gb_CopyShapes = new System.Windows.Forms.GroupBox();
            this.rb_NextTimeframe = new System.Windows.Forms.RadioButton();
            this.rb_AllTimeframes = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Outer)).BeginInit();
            this.splitContainer_Outer.Panel1.SuspendLayout();
            this.splitContainer_Outer.Panel2.SuspendLayout();
            this.splitContainer_Outer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_bottom)).BeginInit();
            this.splitContainer_bottom.Panel1.SuspendLayout();
            this.splitContainer_bottom.Panel2.SuspendLayout();
            this.splitContainer_bottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_actionList)).BeginInit();
            this.gb_CopyShapes.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.gb_CopyShapes);
            this.groupBox1.Controls.Add(this.rb_FreeFormLine);
            this.groupBox1.Controls.Add(this.rb_Line);
            this.groupBox1.Controls.Add(this.rb_Polygon);
            this.groupBox1.Controls.Add(this.rb_FreeForm);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 20, 3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(309, 145);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Drawing Mode";
            // 
            // rb_FreeFormLine
            // 
            this.rb_FreeFormLine.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_FreeFormLine.BackgroundImage = global::ValbeVio.RalnoTec.Properties.Resources.freeform_line;
            this.rb_FreeFormLine.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rb_FreeFormLine.Location = new System.Drawing.Point(123, 16);
            this.rb_FreeFormLine.Name = "rb_FreeFormLine";
            this.rb_FreeFormLine.Size = new System.Drawing.Size(54, 33);
            this.rb_FreeFormLine.TabIndex = 6;
            this.rb_FreeFormLine.UseVisualStyleBackColor = true;
            this.rb_FreeFormLine.CheckedChanged += new System.EventHandler(this.rb_FreeFormLine_CheckedChanged);
            // 
            // btn_copyAllToNextT
            // 
            this.btn_copyAllToNextT.Location = new System.Drawing.Point(123, 19);
            this.btn_copyAllToNextT.Name = "btn_copyAllToNextT";
            this.btn_copyAllToNextT.Size = new System.Drawing.Size(88, 25);
            this.btn_copyAllToNextT.TabIndex = 4;
            this.btn_copyAllToNextT.Text = "Copy All";
            this.btn_copyAllToNextT.UseVisualStyleBackColor = true;
            this.btn_copyAllToNextT.Click += new System.EventHandler(this.btn_copyAllToNextT_Click);
            // 
            // btnCopySelectedToNextT
            // 
            this.btnCopySelectedToNextT.Location = new System.Drawing.Point(6, 19);
            this.btnCopySelectedToNextT.Name = "btnCopySelectedToNextT";
            this.btnCopySelectedToNextT.Size = new System.Drawing.Size(88, 25);
            this.btnCopySelectedToNextT.TabIndex = 3;
            this.btnCopySelectedToNextT.Text = "Copy Selected";
            this.btnCopySelectedToNextT.UseVisualStyleBackColor = true;
            this.btnCopySelectedToNextT.Click += new System.EventHandler(this.btnCopySelectedToNextT_Click);
            // 
            // rb_Line
            // 
            this.rb_Line.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_Line.BackgroundImage = global::ValbeVio.RalnoTec.Properties.Resources.line;
            this.rb_Line.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rb_Line.Location = new System.Drawing.Point(183, 16);
            this.rb_Line.Name = "rb_Line";
            this.rb_Line.Size = new System.Drawing.Size(54, 33);
            this.rb_Line.TabIndex = 2;
            this.rb_Line.UseVisualStyleBackColor = true;
            this.rb_Line.CheckedChanged += new System.EventHandler(this.rb_Line_CheckedChanged);
            // 
            // rb_Polygon
            // 
            this.rb_Polygon.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_Polygon.BackgroundImage = global::ValbeVio.RalnoTec.Properties.Resources.polygon;
            this.rb_Polygon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rb_Polygon.Location = new System.Drawing.Point(63, 16);
            this.rb_Polygon.Name = "rb_Polygon";
            this.rb_Polygon.Size = new System.Drawing.Size(54, 33);
            this.rb_Polygon.TabIndex = 1;
            this.rb_Polygon.UseVisualStyleBackColor = true;
            this.rb_Polygon.CheckedChanged += new System.EventHandler(this.rb_Polygon_CheckedChanged);
            // 
            // rb_FreeForm
            // 
            this.rb_FreeForm.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_FreeForm.BackgroundImage = global::ValbeVio.RalnoTec.Properties.Resources.freeform;
            this.rb_FreeForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rb_FreeForm.Checked = true;
            this.rb_FreeForm.Location = new System.Drawing.Point(6, 16);
            this.rb_FreeForm.Margin = new System.Windows.Forms.Padding(0);
            this.rb_FreeForm.Name = "rb_FreeForm";
            this.rb_FreeForm.Size = new System.Drawing.Size(54, 33);
            this.rb_FreeForm.TabIndex = 0;
            this.rb_FreeForm.TabStop = true;
            this.rb_FreeForm.UseVisualStyleBackColor = true;
            this.rb_FreeForm.CheckedChanged += new System.EventHandler(this.rb_FreeForm_CheckedChanged);
            // 
            // splitContainer_Outer
            // 
            this.splitContainer_Outer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer_Outer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer_Outer.IsSplitterFixed = true;
            this.splitContainer_Outer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer_Outer.Name = "splitContainer_Outer";
            this.splitContainer_Outer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer_Outer.Panel1
            // 
            this.splitContainer_Outer.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer_Outer.Panel1MinSize = 145;
            // 
            // splitContainer_Outer.Panel2
            // 
            this.splitContainer_Outer.Panel2.Controls.Add(this.splitContainer_bottom);
            this.splitContainer_Outer.Size = new System.Drawing.Size(309, 377);
            this.splitContainer_Outer.SplitterDistance = 145;
            this.splitContainer_Outer.TabIndex = 3;
            // 
            // splitContainer_bottom
            // 
            this.splitContainer_bottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer_bottom.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer_bottom.IsSplitterFixed = true;
            this.splitContainer_bottom.Location = new System.Drawing.Point(0, 0);
            this.splitContainer_bottom.Name = "splitContainer_bottom";
            this.splitContainer_bottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer_bottom.Panel1
            // 
            this.splitContainer_bottom.Panel1.Controls.Add(this.dataGrid_actionList);
            // 
            // splitContainer_bottom.Panel2
            // 
            this.splitContainer_bottom.Panel2.Controls.Add(this.btn_RemoveRegion);
            this.splitContainer_bottom.Panel2.Controls.Add(this.btn_AddRegion);
            this.splitContainer_bottom.Panel2MinSize = 20;
            this.splitContainer_bottom.Size = new System.Drawing.Size(309, 228);
            this.splitContainer_bottom.SplitterDistance = 180;
            this.splitContainer_bottom.TabIndex = 1;
            // 
            // dataGrid_actionList
            // 
            this.dataGrid_actionList.AllowUserToAddRows = false;
            this.dataGrid_actionList.AllowUserToDeleteRows = false;
            columnHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            columnHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
            columnHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            columnHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            columnHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            columnHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            columnHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGrid_actionList.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
            this.dataGrid_actionList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid_actionList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ActionCol,
            this.DetailCol});
            defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGrid_actionList.DefaultCellStyle = defaultCellStyle;
            this.dataGrid_actionList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid_actionList.Location = new System.Drawing.Point(0, 0);
            this.dataGrid_actionList.Name = "dataGrid_actionList";
            this.dataGrid_actionList.ReadOnly = true;
            rowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
            rowHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGrid_actionList.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.dataGrid_actionList.RowHeadersVisible = false;
            this.dataGrid_actionList.Size = new System.Drawing.Size(309, 180);
            this.dataGrid_actionList.TabIndex = 1;
            this.dataGrid_actionList.SelectionChanged += new System.EventHandler(this.dataGrid_actionList_SelectionChanged);
            // 
            // ActionCol
            // 
            this.ActionCol.HeaderText = "Action";
            this.ActionCol.Name = "ActionCol";
            this.ActionCol.ReadOnly = true;
            // 
            // DetailCol
            // 
            this.DetailCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.DetailCol.HeaderText = "Detail";
            this.DetailCol.Name = "DetailCol";
            this.DetailCol.ReadOnly = true;
            // 
            // btn_RemoveRegion
            // 
            this.btn_RemoveRegion.Location = new System.Drawing.Point(123, 3);
            this.btn_RemoveRegion.Name = "btn_RemoveRegion";
            this.btn_RemoveRegion.Size = new System.Drawing.Size(125, 25);
            this.btn_RemoveRegion.TabIndex = 5;
            this.btn_RemoveRegion.Text = "Remove from Mask";
            this.btn_RemoveRegion.UseVisualStyleBackColor = true;
            this.btn_RemoveRegion.Click += new System.EventHandler(this.btn_RemoveRegion_Click);
            this.btn_RemoveRegion.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btn_RemoveRegion_KeyDown);
            // 
            // btn_AddRegion
            // 
            this.btn_AddRegion.Location = new System.Drawing.Point(6, 3);
            this.btn_AddRegion.Name = "btn_AddRegion";
            this.btn_AddRegion.Size = new System.Drawing.Size(111, 25);
            this.btn_AddRegion.TabIndex = 4;
            this.btn_AddRegion.Text = "Add to Mask";
            this.btn_AddRegion.UseVisualStyleBackColor = true;
            this.btn_AddRegion.Click += new System.EventHandler(this.btn_AddRegion_Click);
            // 
            // gb_CopyShapes
            // 
            this.gb_CopyShapes.AutoSize = true;
            this.gb_CopyShapes.Controls.Add(this.rb_AllTimeframes);
            this.gb_CopyShapes.Controls.Add(this.rb_NextTimeframe);
            this.gb_CopyShapes.Controls.Add(this.btn_copyAllToNextT);
            this.gb_CopyShapes.Controls.Add(this.btnCopySelectedToNextT);
            this.gb_CopyShapes.Location = new System.Drawing.Point(0, 61);
            this.gb_CopyShapes.Name = "gb_CopyShapes";
            this.gb_CopyShapes.Size = new System.Drawing.Size(309, 86);
            this.gb_CopyShapes.TabIndex = 7;
            this.gb_CopyShapes.TabStop = false;
            this.gb_CopyShapes.Text = "Copy Drawn Shapes";
            // 
            // rb_NextTimeframe
            // 
            this.rb_NextTimeframe.AutoSize = true;
            this.rb_NextTimeframe.Location = new System.Drawing.Point(6, 50);
            this.rb_NextTimeframe.Name = "rb_NextTimeframe";
            this.rb_NextTimeframe.Size = new System.Drawing.Size(99, 17);
            this.rb_NextTimeframe.TabIndex = 5;
            this.rb_NextTimeframe.TabStop = true;
            this.rb_NextTimeframe.Text = "Next Timeframe";
            this.rb_NextTimeframe.UseVisualStyleBackColor = true;
            // 
            // rb_AllTimeframes
            // 
            this.rb_AllTimeframes.AutoSize = true;
            this.rb_AllTimeframes.Location = new System.Drawing.Point(123, 50);
            this.rb_AllTimeframes.Name = "rb_AllTimeframes";
            this.rb_AllTimeframes.Size = new System.Drawing.Size(93, 17);
            this.rb_AllTimeframes.TabIndex = 6;
            this.rb_AllTimeframes.TabStop = true;
            this.rb_AllTimeframes.Text = "All Timeframes";
            this.rb_AllTimeframes.UseVisualStyleBackColor = true;
            // 
            // MaskEditPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer_Outer);
            this.Name = "MaskEditPanel";
            this.Size = new System.Drawing.Size(309, 377);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.splitContainer_Outer.Panel1.ResumeLayout(false);
            this.splitContainer_Outer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Outer)).EndInit();
            this.splitContainer_Outer.ResumeLayout(false);
            this.splitContainer_bottom.Panel1.ResumeLayout(false);
            this.splitContainer_bottom.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_bottom)).EndInit();
            this.splitContainer_bottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid_actionList)).EndInit();
            this.gb_CopyShapes.ResumeLayout(false);
            this.gb_CopyShapes.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rb_Line;
        private System.Windows.Forms.RadioButton rb_Polygon;
        private System.Windows.Forms.RadioButton rb_FreeForm;
        private System.Windows.Forms.SplitContainer splitContainer_Outer;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Button btn_copyAllToNextT;
        private System.Windows.Forms.Button btnCopySelectedToNextT;
        private System.Windows.Forms.RadioButton rb_FreeFormLine;
        private System.Windows.Forms.SplitContainer splitContainer_bottom;
        private System.Windows.Forms.DataGridView dataGrid_actionList;
        private System.Windows.Forms.DataGridViewTextBoxColumn ActionCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn DetailCol;
        private System.Windows.Forms.Button btn_RemoveRegion;
        private System.Windows.Forms.Button btn_AddRegion;
        private System.Windows.Forms.GroupBox gb_CopyShapes;
        private System.Windows.Forms.RadioButton rb_AllTimeframes;
        private System.Windows.Forms.RadioButton rb_NextTimeframe;
    }
}
