namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    partial class ContactRenderingSettingsPanel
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
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.applyToAllTRadio = new System.Windows.Forms.RadioButton();
            this.contactDataGrid = new System.Windows.Forms.DataGridView();
            this.transSlider = new System.Windows.Forms.HScrollBar();
            this.label1 = new System.Windows.Forms.Label();
            this.applyToSelectedRadio = new System.Windows.Forms.RadioButton();
            this.showButton = new System.Windows.Forms.Button();
            this.hideButton = new System.Windows.Forms.Button();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.groupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.contactDataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.tableLayoutPanel1);
            this.groupBox.Location = new System.Drawing.Point(3, 4);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(254, 463);
            this.groupBox.TabIndex = 1;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Mask Rendering Settings";
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.applyToAllTRadio, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.contactDataGrid, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.transSlider, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.applyToSelectedRadio, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.showButton, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.hideButton, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(235, 441);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // applyToAllTRadio
            //
            this.applyToAllTRadio.AutoSize = true;
            this.applyToAllTRadio.Location = new System.Drawing.Point(121, 361);
            this.applyToAllTRadio.Name = "applyToAllTRadio";
            this.applyToAllTRadio.Size = new System.Drawing.Size(91, 17);
            this.applyToAllTRadio.TabIndex = 6;
            this.applyToAllTRadio.Text = "Apply To All T";
            this.applyToAllTRadio.UseVisualStyleBackColor = true;
            // 
            // contactDataGrid
            // 
            this.contactDataGrid.AllowUserToAddRows = false;
            this.contactDataGrid.AllowUserToDeleteRows = false;
            this.contactDataGrid.AllowUserToResizeColumns = false;
            this.contactDataGrid.AllowUserToResizeRows = false;
            this.contactDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel1.SetColumnSpan(this.contactDataGrid, 3);
            this.contactDataGrid.Location = new System.Drawing.Point(3, 3);
            this.contactDataGrid.Name = "contactDataGrid";
            this.contactDataGrid.RowHeadersVisible = false;
            this.contactDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.contactDataGrid.Size = new System.Drawing.Size(227, 352);
            this.contactDataGrid.TabIndex = 0;
            this.contactDataGrid.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.contactDataGrid_RowsAdded);
            this.contactDataGrid.SelectionChanged += new System.EventHandler(contactDataGrid_SelectionChanged);
            //
            // transSlider
            //
            this.tableLayoutPanel1.SetColumnSpan(this.transSlider, 2);
            this.transSlider.Location = new System.Drawing.Point(49, 412);
            this.transSlider.Maximum = 109;
            this.transSlider.Name = "transSlider";
            this.transSlider.Size = new System.Drawing.Size(163, 17);
            this.transSlider.TabIndex = 2;
            this.transSlider.Value = 65;
            this.transSlider.Scroll += new System.Windows.Forms.ScrollEventHandler(this.transSlider_Scroll_1);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 412);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Opacity";
            //
            // applyToSelectedRadio
            //
            this.applyToSelectedRadio.AutoSize = true;
            this.applyToSelectedRadio.Checked = true;
            this.tableLayoutPanel1.SetColumnSpan(this.applyToSelectedRadio, 2);
            this.applyToSelectedRadio.Location = new System.Drawing.Point(3, 361);
            this.applyToSelectedRadio.Name = "applyToSelectedRadio";
            this.applyToSelectedRadio.Size = new System.Drawing.Size(112, 17);
            this.applyToSelectedRadio.TabIndex = 5;
            this.applyToSelectedRadio.TabStop = true;
            this.applyToSelectedRadio.Text = "Apply To Selected";
            this.applyToSelectedRadio.UseVisualStyleBackColor = true;
            //
            // showButton
            //
            this.showButton.Location = new System.Drawing.Point(3, 384);
            this.showButton.Name = "showButton";
            this.showButton.Size = new System.Drawing.Size(43, 25);
            this.showButton.TabIndex = 8;
            this.showButton.Text = "Show";
            this.showButton.UseVisualStyleBackColor = true;
            this.showButton.Click += new System.EventHandler(this.showButton_Click);
            //
            // hideButton
            //
            this.hideButton.Location = new System.Drawing.Point(52, 384);
            this.hideButton.Name = "hideButton";
            this.hideButton.Size = new System.Drawing.Size(43, 25);
            this.hideButton.TabIndex = 9;
            this.hideButton.Text = "Hide";
            this.hideButton.UseVisualStyleBackColor = true;
            this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
            //
            // ContactRenderingSettingsPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Name = "ContactRenderingSettingsPanel";
            this.Size = new System.Drawing.Size(260, 470);
            this.groupBox.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.contactDataGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.RadioButton applyToAllTRadio;
        private System.Windows.Forms.RadioButton applyToSelectedRadio;
        private System.Windows.Forms.DataGridView contactDataGrid;
        private System.Windows.Forms.HScrollBar transSlider;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button showButton;
        private System.Windows.Forms.Button hideButton;
        private System.Windows.Forms.ColorDialog colorDialog1;

    }
}
