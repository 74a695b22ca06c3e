namespace SVCell.CyriRex.Views
{
    partial class FeatureSelectionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureSelectionForm));
            this.measSelectionListView = new System.Windows.Forms.ListView();
            this.Measurements = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.selectAllButton = new System.Windows.Forms.Button();
            this.deselectAllButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // measSelectionListView
            // 
            this.measSelectionListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.measSelectionListView.CheckBoxes = true;
            this.measSelectionListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Measurements});
            this.measSelectionListView.FullRowSelect = true;
            this.measSelectionListView.GridLines = true;
            this.measSelectionListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.measSelectionListView.HideSelection = false;
            this.measSelectionListView.Location = new System.Drawing.Point(0, 1);
            this.measSelectionListView.Name = "measSelectionListView";
            this.measSelectionListView.Size = new System.Drawing.Size(304, 386);
            this.measSelectionListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.measSelectionListView.TabIndex = 0;
            this.measSelectionListView.UseCompatibleStateImageBehavior = false;
            this.measSelectionListView.View = System.Windows.Forms.View.Details;
            this.measSelectionListView.SizeChanged += new System.EventHandler(this.measSelectionListView_SizeChanged);
            // 
            // Measurements
            // 
            this.Measurements.Width = 300;
            // 
            // selectAllButton
            // 
            this.selectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selectAllButton.Location = new System.Drawing.Point(12, 393);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(75, 23);
            this.selectAllButton.TabIndex = 1;
            this.selectAllButton.Text = "Select All";
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // deselectAllButton
            // 
            this.deselectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.deselectAllButton.Location = new System.Drawing.Point(93, 393);
            this.deselectAllButton.Name = "deselectAllButton";
            this.deselectAllButton.Size = new System.Drawing.Size(63, 23);
            this.deselectAllButton.TabIndex = 2;
            this.deselectAllButton.Text = "Clear All";
            this.deselectAllButton.UseVisualStyleBackColor = true;
            this.deselectAllButton.Click += new System.EventHandler(this.deselectAllButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(218, 393);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // FeatureSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(305, 421);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.deselectAllButton);
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.measSelectionListView);
            this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
            this.Name = "FeatureSelectionForm";
            this.Text = "Measurement Selection";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FeatureSelectionForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.ListView measSelectionListView;
        private System.Windows.Forms.ColumnHeader Measurements;
        private System.Windows.Forms.Button selectAllButton;
        private System.Windows.Forms.Button deselectAllButton;
        private System.Windows.Forms.Button okButton;
    }
}
