/*
 * Provides a WinForms control where the user picks image-loading options and, optionally, a
 * procedure to run after loading. The constructor reads the recipes from the main form's recipe
 * tree and drops import recipes. It then filters out locked contents and passes the result through
 * ActionList, which fills the procedure combo box. The ActionList getter reads back whatever the
 * combo box holds. The 3D-movie controls are shown only when support is licensed. Checking the
 * 3D-movie option enables the ZT order and count controls, and the order choice changes the count
 * label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Modeling;
using DravoNia.Recipe;

namespace SVInterface.Views.SupportControls
{
    /// <summary>
    /// A panel holding the image loading options and the action to run after loading
    /// </summary>
    public  class OptionsPanel : UserControl
    {
        #region controls
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        public CheckBox allChannelsCheckBox;
        public CheckBox useFolderNameCheckBox;
        public RadioButton loadMovieOverZRadioButton;
        public RadioButton loadMovieOverTRadioButton;
        private GroupBox groupBox3;
        private Label label6;
        public ComboBox cbbProcedures;
        private GroupBox groupBox2;
        public CheckBox executeRecipeAfterLoading;
        public RadioButton loadListRadioButton;
        private Panel panel1;
        public GroupBox loadingOptionGroupBox;
        public RadioButton load3DMovieRadioButton;
        public ComboBox ztOrderComboBox;
        public NumericUpDown ztDimUpDown;
        private Label ztDimLabel;
        private TableLayoutPanel pnlLoadRadioBtns;
        #endregion controls

        #region public properties
        /// <summary>
        /// Recipes and non-Recipes Actions available to load
        /// </summary>
        public IRecipe[] ActionList
        {
            // Rebuilt from the combo box items on every read, so it returns what the setter
            // stored.
            get { return AvailableActions(); }
            set
            {
                SuspendLayout();
                cbbProcedures.Items.Clear();
                // A null or empty array leaves the combo box cleared with no selection.
                // ResumeLayout runs before the early return to balance the SuspendLayout above.
                if (value == null || value.Length == 0)
                {
                    ResumeLayout();
                    return;
                }
                foreach (IRecipe item in value)
                {
                    // Import recipes are skipped here even if the caller passes them in.
                    if (item is ValbeVio.SVInterface.Recipes.FovImportRecipe) continue;
                    cbbProcedures.Items.Add(item);
                }
                // Preselects the first remaining item so a procedure is chosen by default.
                cbbProcedures.SelectedIndex = 0;
                ResumeLayout();
            }
        }
        #endregion public properties

        #region constructor(s) / destructor(s)
        /// <summary>
        /// constructor
        /// </summary>
        public OptionsPanel()
        {
            InitializeComponent();
            List<IRecipe> allActions = new List<IRecipe>();
            // A separate list is needed because the filter writes its result into this second list
            // rather than returning one.
            List<IRecipe> availableActions = new List<IRecipe>();
            //original list of available action recipes 
            foreach (IModel model in ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Objects)
            {
                if (model is IRecipe &&
                    (model is ValbeVio.SVInterface.Recipes.FovImportRecipe) == false)
                    allActions.Add(model as IRecipe);
            }
            //get a filtered action list without locked contents
            RecipeList.FilterOutLockedRecipeContents(allActions, availableActions);
            // Assigning through the setter filters the list again and selects the first item.
            ActionList = availableActions.ToArray();
            // These controls are hidden when support is unlicensed. Even when shown, the designer
            // leaves the order, count and label disabled until the 3D-movie option is checked.
            load3DMovieRadioButton.Visible = ValbeVio.MainGUI.Settings.IsSupportLicensed;
            load3DMovieRadioButton.Enabled = ValbeVio.MainGUI.Settings.IsSupportLicensed;
            ztDimLabel.Visible = ValbeVio.MainGUI.Settings.IsSupportLicensed;
            ztOrderComboBox.Visible = ValbeVio.MainGUI.Settings.IsSupportLicensed;
            ztDimUpDown.Visible = ValbeVio.MainGUI.Settings.IsSupportLicensed;
        } // end constructor

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion constructor(s) / destructor(s)

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.allChannelsCheckBox = new CheckBox();
            this.useFolderNameCheckBox = new CheckBox();
            this.loadingOptionGroupBox = new GroupBox();
            this.pnlLoadRadioBtns = new TableLayoutPanel();
            this.ztDimUpDown = new NumericUpDown();
            this.ztOrderComboBox = new ComboBox();
            this.loadListRadioButton = new RadioButton();
            this.load3DMovieRadioButton = new RadioButton();
            this.loadMovieOverZRadioButton = new RadioButton();
            this.loadMovieOverTRadioButton = new RadioButton();
            this.ztDimLabel = new Label();
            this.groupBox3 = new GroupBox();
            this.executeRecipeAfterLoading = new CheckBox();
            this.label6 = new Label();
            this.cbbProcedures = new ComboBox();
            this.groupBox2 = new GroupBox();
            this.panel1 = new Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.loadingOptionGroupBox.SuspendLayout();
            this.pnlLoadRadioBtns.SuspendLayout();
            ((ISupportInitialize)(this.ztDimUpDown)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.allChannelsCheckBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.useFolderNameCheckBox, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.loadingOptionGroupBox, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(310, 189);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // allChannelsCheckBox
            // 
            this.allChannelsCheckBox.AutoSize = true;
            this.allChannelsCheckBox.Checked = true;
            this.allChannelsCheckBox.CheckState = CheckState.Checked;
            this.allChannelsCheckBox.Dock = DockStyle.Fill;
            this.allChannelsCheckBox.Location = new Point(3, 3);
            this.allChannelsCheckBox.Name = "allChannelsCheckBox";
            this.allChannelsCheckBox.Size = new Size(304, 17);
            this.allChannelsCheckBox.TabIndex = 0;
            this.allChannelsCheckBox.Text = "Load all channels of multi-channel images";
            this.allChannelsCheckBox.UseVisualStyleBackColor = true;
            // 
            // useFolderNameCheckBox
            // 
            this.useFolderNameCheckBox.AutoSize = true;
            this.useFolderNameCheckBox.Location = new Point(3, 160);
            this.useFolderNameCheckBox.Name = "useFolderNameCheckBox";
            this.useFolderNameCheckBox.Size = new Size(168, 17);
            this.useFolderNameCheckBox.TabIndex = 2;
            this.useFolderNameCheckBox.Text = "Use folder name as field name";
            this.useFolderNameCheckBox.UseVisualStyleBackColor = true;
            // 
            // loadingOptionGroupBox
            // 
            this.loadingOptionGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.loadingOptionGroupBox.AutoSize = true;
            this.loadingOptionGroupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.loadingOptionGroupBox.Controls.Add(this.pnlLoadRadioBtns);
            this.loadingOptionGroupBox.Location = new Point(3, 26);
            this.loadingOptionGroupBox.Margin = new Padding(3, 3, 3, 0);
            this.loadingOptionGroupBox.Name = "loadingOptionGroupBox";
            this.loadingOptionGroupBox.Size = new Size(304, 131);
            this.loadingOptionGroupBox.TabIndex = 5;
            this.loadingOptionGroupBox.TabStop = false;
            this.loadingOptionGroupBox.Text = "Load Format";
            // 
            // pnlLoadRadioBtns
            // 
            this.pnlLoadRadioBtns.AutoSize = true;
            this.pnlLoadRadioBtns.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlLoadRadioBtns.ColumnCount = 4;
            this.pnlLoadRadioBtns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.pnlLoadRadioBtns.ColumnStyles.Add(new ColumnStyle());
            this.pnlLoadRadioBtns.ColumnStyles.Add(new ColumnStyle());
            this.pnlLoadRadioBtns.ColumnStyles.Add(new ColumnStyle());
            this.pnlLoadRadioBtns.Controls.Add(this.ztDimUpDown, 3, 3);
            this.pnlLoadRadioBtns.Controls.Add(this.ztOrderComboBox, 1, 3);
            this.pnlLoadRadioBtns.Controls.Add(this.loadListRadioButton, 0, 0);
            this.pnlLoadRadioBtns.Controls.Add(this.load3DMovieRadioButton, 0, 3);
            this.pnlLoadRadioBtns.Controls.Add(this.loadMovieOverZRadioButton, 0, 2);
            this.pnlLoadRadioBtns.Controls.Add(this.loadMovieOverTRadioButton, 0, 1);
            this.pnlLoadRadioBtns.Controls.Add(this.ztDimLabel, 2, 3);
            this.pnlLoadRadioBtns.Location = new Point(6, 19);
            this.pnlLoadRadioBtns.Margin = new Padding(0);
            this.pnlLoadRadioBtns.Name = "pnlLoadRadioBtns";
            this.pnlLoadRadioBtns.RowCount = 4;
            this.pnlLoadRadioBtns.RowStyles.Add(new RowStyle());
            this.pnlLoadRadioBtns.RowStyles.Add(new RowStyle());
            this.pnlLoadRadioBtns.RowStyles.Add(new RowStyle());
            this.pnlLoadRadioBtns.RowStyles.Add(new RowStyle());
            this.pnlLoadRadioBtns.Size = new Size(290, 96);
            this.pnlLoadRadioBtns.TabIndex = 17;
            // 
            // ztDimUpDown
            // 
            this.ztDimUpDown.Enabled = false;
            this.ztDimUpDown.Location = new Point(247, 72);
            this.ztDimUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.ztDimUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.ztDimUpDown.Name = "ztDimUpDown";
            this.ztDimUpDown.Size = new Size(40, 20);
            this.ztDimUpDown.TabIndex = 3;
            this.ztDimUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // ztOrderComboBox
            // 
            this.ztOrderComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ztOrderComboBox.Enabled = false;
            this.ztOrderComboBox.FormattingEnabled = true;
            this.ztOrderComboBox.Items.AddRange(new object[] {
            "ZT-order",
            "TZ-order"});
            this.ztOrderComboBox.Location = new Point(121, 72);
            this.ztOrderComboBox.Name = "ztOrderComboBox";
            this.ztOrderComboBox.Size = new Size(64, 21);
            this.ztOrderComboBox.TabIndex = 2;
            this.ztOrderComboBox.SelectedIndexChanged += new EventHandler(this.ztOrderComboBox_SelectedIndexChanged);
            // 
            // loadListRadioButton
            // 
            this.loadListRadioButton.AutoSize = true;
            this.loadListRadioButton.Checked = true;
            this.loadListRadioButton.Location = new Point(3, 3);
            this.loadListRadioButton.Name = "loadListRadioButton";
            this.loadListRadioButton.Size = new Size(92, 17);
            this.loadListRadioButton.TabIndex = 0;
            this.loadListRadioButton.TabStop = true;
            this.loadListRadioButton.Text = "Load as FOVs";
            this.loadListRadioButton.UseVisualStyleBackColor = true;
            // 
            // load3DMovieRadioButton
            // 
            this.load3DMovieRadioButton.AutoSize = true;
            this.load3DMovieRadioButton.Location = new Point(3, 72);
            this.load3DMovieRadioButton.Name = "load3DMovieRadioButton";
            this.load3DMovieRadioButton.Size = new Size(112, 17);
            this.load3DMovieRadioButton.TabIndex = 1;
            this.load3DMovieRadioButton.Text = "Load as 3D Movie";
            this.load3DMovieRadioButton.UseVisualStyleBackColor = true;
            this.load3DMovieRadioButton.CheckedChanged += new EventHandler(this.load3DMovieRadioButton_CheckedChanged);
            // 
            // loadMovieOverZRadioButton
            // 
            this.loadMovieOverZRadioButton.AutoSize = true;
            this.loadMovieOverZRadioButton.Location = new Point(3, 49);
            this.loadMovieOverZRadioButton.Name = "loadMovieOverZRadioButton";
            this.loadMovieOverZRadioButton.Size = new Size(105, 17);
            this.loadMovieOverZRadioButton.TabIndex = 1;
            this.loadMovieOverZRadioButton.Text = "Load as Z Movie";
            this.loadMovieOverZRadioButton.UseVisualStyleBackColor = true;
            // 
            // loadMovieOverTRadioButton
            // 
            this.loadMovieOverTRadioButton.AutoSize = true;
            this.loadMovieOverTRadioButton.Location = new Point(3, 26);
            this.loadMovieOverTRadioButton.Name = "loadMovieOverTRadioButton";
            this.loadMovieOverTRadioButton.Size = new Size(105, 17);
            this.loadMovieOverTRadioButton.TabIndex = 0;
            this.loadMovieOverTRadioButton.Text = "Load as T Movie";
            this.loadMovieOverTRadioButton.UseVisualStyleBackColor = true;
            // 
            // ztDimLabel
            // 
            this.ztDimLabel.AutoSize = true;
            this.ztDimLabel.Enabled = false;
            this.ztDimLabel.Location = new Point(191, 69);
            this.ztDimLabel.Name = "ztDimLabel";
            this.ztDimLabel.Padding = new Padding(0, 5, 0, 0);
            this.ztDimLabel.Size = new Size(50, 18);
            this.ztDimLabel.TabIndex = 16;
            this.ztDimLabel.Text = "Ts per Z:";
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox3.Controls.Add(this.executeRecipeAfterLoading);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.cbbProcedures);
            this.groupBox3.Location = new Point(325, 3);
            this.groupBox3.MinimumSize = new Size(200, 50);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(386, 205);
            this.groupBox3.TabIndex = 18;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Load Action";
            // 
            // executeRecipeAfterLoading
            // 
            this.executeRecipeAfterLoading.AutoSize = true;
            this.executeRecipeAfterLoading.Location = new Point(9, 19);
            this.executeRecipeAfterLoading.Name = "executeRecipeAfterLoading";
            this.executeRecipeAfterLoading.Size = new Size(177, 17);
            this.executeRecipeAfterLoading.TabIndex = 16;
            this.executeRecipeAfterLoading.Text = "Execute procedure after loading";
            this.executeRecipeAfterLoading.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(6, 43);
            this.label6.Name = "label6";
            this.label6.Size = new Size(56, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "Procedure";
            // 
            // cbbProcedures
            // 
            this.cbbProcedures.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbbProcedures.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbbProcedures.Enabled = false;
            this.cbbProcedures.FormattingEnabled = true;
            this.cbbProcedures.Location = new Point(68, 40);
            this.cbbProcedures.MinimumSize = new Size(100, 0);
            this.cbbProcedures.Name = "cbbProcedures";
            this.cbbProcedures.Size = new Size(312, 21);
            this.cbbProcedures.TabIndex = 14;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Location = new Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(316, 208);
            this.groupBox2.TabIndex = 19;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Load Options";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.AutoScrollMinSize = new Size(579, 199);
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(714, 213);
            this.panel1.TabIndex = 20;
            // 
            // OptionsPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new Size(100, 100);
            this.BorderStyle = BorderStyle.Fixed3D;
            this.Controls.Add(this.panel1);
            this.Name = "OptionsPanel";
            this.Size = new Size(714, 213);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.loadingOptionGroupBox.ResumeLayout(false);
            this.loadingOptionGroupBox.PerformLayout();
            this.pnlLoadRadioBtns.ResumeLayout(false);
            this.pnlLoadRadioBtns.PerformLayout();
            ((ISupportInitialize)(this.ztDimUpDown)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Component Designer generated code

        #region Form event handlers
        /// <summary>
        /// OnResize(e), keep it panel1's Size to the size of this system control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Keeps the inner panel the same size as this control, so the inner panel's
            // AutoScrollMinSize decides when scroll bars appear.
            panel1.ClientSize = ClientSize;
        }

        /// <summary>
        /// The label text depends on whether the upper-cased selection contains "ZT". "ZT-order"
        /// gives "Ts per Z:", and "TZ-order" gives "Zs per T:".
        /// </summary>
        private void ztOrderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // flip the text
            ztDimLabel.Text =
                ztOrderComboBox.SelectedItem.ToString().ToUpper().Contains("ZT")
                ? "Ts per Z:" : "Zs per T:";
        } // end ztOrderComboBox_SelectedIndexChanged()
        #endregion Form event handlers

        #region utility methods
        private IRecipe[] AvailableActions()
        {
            ArrayList availableActions = new ArrayList();
            foreach (object obj in cbbProcedures.Items)
            {
                if (obj is IRecipe)
                    availableActions.Add(obj);
            }
            // ToArray with a type returns a typed array, so the cast yields an IRecipe[]. An empty
            // combo box gives an empty array.
            return availableActions.ToArray(typeof(IRecipe)) as IRecipe[];
        } // end AvailableActions()
        #endregion utility methods

        /// <summary>
        /// This runs on both check and uncheck, so moving to another load option disables the ZT
        /// controls again.
        /// </summary>
        private void load3DMovieRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // set the z-order control accordingly
            var b = load3DMovieRadioButton.Checked;
            ztOrderComboBox.Enabled = b;
            ztDimUpDown.Enabled = b;
            ztDimLabel.Enabled = b;
        } // end load3DMovieRadioButton_CheckedChanged()
    }
}
