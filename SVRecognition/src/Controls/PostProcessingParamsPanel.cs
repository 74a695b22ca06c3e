/*
 * A user control that edits the post-processing settings of a PostProcessingRecipe. Assigning
 * Recipe copies the recipe's values into the check boxes, text box and combo box and rebuilds the
 * guided-partition reference menu. SaveParamsToRecipe copies the control values back, so edits
 * stay in the controls until it is called. The menu on buttonX1 has one item per channel of the
 * recognizer two parent levels above the recipe's parent channel sub-recipe, with one child per
 * sub-recipe, and it is rebuilt each time the popup opens. Clicking an unchecked child writes its
 * channel and index pair into the recipe at once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.SVRecognition.PostProcessing;
using DevComponents.DotNetBar;
using ValbeVio.SVRecognition.Recipes;
using DravoNia.Modeling;

namespace ValbeVio.SVRecognition.Controls
{
    /// <summary>
    /// PostProcessingParamsPanel
    /// </summary>
    public class PostProcessingParamsPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PostProcessingParamsPanel()
        {
            this.InitializeComponent();

            // Each GroupBox placed directly on this control keeps an ArrayList of its child
            // controls in its Tag.
            foreach (Control c in this.Controls)
            {
                if (c is GroupBox)
                    c.Tag = new ArrayList(c.Controls);
            }

            // A single delegate instance, created once, is attached to every reference menu entry
            // built in updateGuidedPartitionReferenceList.
            refMenuItemClickHandler = new EventHandler(this.refMenuItemClick);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region ---------- Controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// panel4 holds boundaryRefineCheckBox but is hidden and not added to tableLayoutPanel1, so
        /// DoBoundaryRefine only carries a value between the recipe and SaveParamsToRecipe.
        /// </summary>
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckBox boundaryRefineCheckBox;
        private System.Windows.Forms.Panel panel5;
        /// <summary>
        /// The sub-items of this drop-down button form the channel menu. buttonItem1 sits at index
        /// 0 and is reused as the first channel entry or as the "None" placeholder.
        /// </summary>
        private DevComponents.DotNetBar.ButtonX buttonX1;
        private DevComponents.DotNetBar.ButtonItem buttonItem1;
        private DevComponents.DotNetBar.ButtonItem buttonItem2;
        private System.Windows.Forms.CheckBox guidedPartitionCheckBox;
        private System.Windows.Forms.Panel panel3;
        /// <summary>
        /// Item indexes 0, 1 and 2 map to Small, Medium and Large and are what
        /// OverlapSeparationType reads and writes.
        /// </summary>
        private System.Windows.Forms.ComboBox ovlSepTypeComboBox;
        private System.Windows.Forms.CheckBox ovlSepCheckBox;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox softRefineSizeTextBox;
        private System.Windows.Forms.CheckBox softRefineCheckBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox fourConnectedCheckBox;
        #endregion

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel4 = new System.Windows.Forms.Panel();
            this.boundaryRefineCheckBox = new System.Windows.Forms.CheckBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.buttonX1 = new DevComponents.DotNetBar.ButtonX();
            this.buttonItem1 = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem2 = new DevComponents.DotNetBar.ButtonItem();
            this.guidedPartitionCheckBox = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.ovlSepTypeComboBox = new System.Windows.Forms.ComboBox();
            this.ovlSepCheckBox = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.softRefineSizeTextBox = new System.Windows.Forms.TextBox();
            this.softRefineCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.fourConnectedCheckBox = new System.Windows.Forms.CheckBox();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            #region Control Layout

            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.boundaryRefineCheckBox);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(3, 53);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(245, 19);
            this.panel4.TabIndex = 4;
            this.panel4.Visible = false;

            // 
            // boundaryRefineCheckBox
            // 
            this.boundaryRefineCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.boundaryRefineCheckBox.Location = new System.Drawing.Point(0, 0);
            this.boundaryRefineCheckBox.Name = "boundaryRefineCheckBox";
            this.boundaryRefineCheckBox.Size = new System.Drawing.Size(120, 20);
            this.boundaryRefineCheckBox.TabIndex = 2;
            this.boundaryRefineCheckBox.Text = "Boundary Refine";
            this.boundaryRefineCheckBox.UseVisualStyleBackColor = true;

            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.fourConnectedCheckBox);
            this.panel5.Controls.Add(this.buttonX1);
            this.panel5.Controls.Add(this.guidedPartitionCheckBox);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(3, 63);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(425, 24);
            this.panel5.TabIndex = 5;

            // 
            // buttonX1
            // 
            this.buttonX1.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.buttonX1.Location = new System.Drawing.Point(120, 0);
            this.buttonX1.Name = "buttonX1";
            this.buttonX1.Size = new System.Drawing.Size(88, 23);
            this.buttonX1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.buttonItem1});
            this.buttonX1.TabIndex = 4;
            this.buttonX1.PopupShowing += new System.EventHandler(this.buttonX1_PopupShowing);
            // 
            // buttonItem1
            // 
            this.buttonItem1.Name = "buttonItem1";
            this.buttonItem1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.buttonItem2});
            this.buttonItem1.Text = "New Item";
            // 
            // buttonItem2
            // 
            this.buttonItem2.Name = "buttonItem2";
            this.buttonItem2.Text = "New Item";

            // 
            // guidedPartitionCheckBox
            // 
            this.guidedPartitionCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.guidedPartitionCheckBox.Location = new System.Drawing.Point(0, 0);
            this.guidedPartitionCheckBox.Name = "guidedPartitionCheckBox";
            this.guidedPartitionCheckBox.Size = new System.Drawing.Size(120, 20);
            this.guidedPartitionCheckBox.TabIndex = 3;
            this.guidedPartitionCheckBox.Text = "Guided Partition";
            this.guidedPartitionCheckBox.UseVisualStyleBackColor = true;

            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.ovlSepTypeComboBox);
            this.panel3.Controls.Add(this.ovlSepCheckBox);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(3, 33);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(425, 24);
            this.panel3.TabIndex = 3;

            // 
            // ovlSepTypeComboBox
            // 
            this.ovlSepTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ovlSepTypeComboBox.FormattingEnabled = true;
            this.ovlSepTypeComboBox.Items.AddRange(new object[] {
            "Small",
            "Medium",
            "Large"});
            this.ovlSepTypeComboBox.Location = new System.Drawing.Point(120, 0);
            this.ovlSepTypeComboBox.Name = "ovlSepTypeComboBox";
            this.ovlSepTypeComboBox.Size = new System.Drawing.Size(88, 21);
            this.ovlSepTypeComboBox.TabIndex = 2;
            // 
            // ovlSepCheckBox
            // 
            this.ovlSepCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.ovlSepCheckBox.Location = new System.Drawing.Point(0, 0);
            this.ovlSepCheckBox.Name = "ovlSepCheckBox";
            this.ovlSepCheckBox.Size = new System.Drawing.Size(120, 20);
            this.ovlSepCheckBox.TabIndex = 1;
            this.ovlSepCheckBox.Text = "Overlap Separation";
            this.ovlSepCheckBox.UseVisualStyleBackColor = true;

            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.softRefineSizeTextBox);
            this.panel2.Controls.Add(this.softRefineCheckBox);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(425, 24);
            this.panel2.TabIndex = 2;

            // 
            // softRefineSizeTextBox
            // 
            this.softRefineSizeTextBox.Location = new System.Drawing.Point(120, 0);
            this.softRefineSizeTextBox.Name = "softRefineSizeTextBox";
            this.softRefineSizeTextBox.Size = new System.Drawing.Size(30, 20);
            this.softRefineSizeTextBox.TabIndex = 1;
            this.softRefineSizeTextBox.Text = "500";
            this.softRefineSizeTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // softRefineCheckBox
            // 
            this.softRefineCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.softRefineCheckBox.Location = new System.Drawing.Point(0, 0);
            this.softRefineCheckBox.Name = "softRefineCheckBox";
            this.softRefineCheckBox.Size = new System.Drawing.Size(120, 20);
            this.softRefineCheckBox.TabIndex = 0;
            this.softRefineCheckBox.Text = "Fill and Remove";
            this.softRefineCheckBox.UseVisualStyleBackColor = true;

            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(150, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "pixels";

            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel5, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(431, 277);
            this.tableLayoutPanel1.TabIndex = 0;

            // 
            // fourConnectedCheckBox
            // 
            this.fourConnectedCheckBox.AutoSize = true;
            this.fourConnectedCheckBox.Location = new System.Drawing.Point(242, 4);
            this.fourConnectedCheckBox.Name = "fourConnectedCheckBox";
            this.fourConnectedCheckBox.Size = new System.Drawing.Size(87, 17);
            this.fourConnectedCheckBox.TabIndex = 5;
            this.fourConnectedCheckBox.Text = "4-Connected";
            this.fourConnectedCheckBox.UseVisualStyleBackColor = true;

            #endregion

            // 
            // PostProcessingParamsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PostProcessingParamsPanel";
            this.Size = new System.Drawing.Size(431, 277);
            this.panel4.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region ---------- Data Members
        /// <summary>
        /// Reference menu item click event handler
        /// </summary>
        protected EventHandler refMenuItemClickHandler;

        /// <summary>
        /// Component recipe
        /// </summary>
        protected PostProcessingRecipe recipe;
        #endregion

        #region ---------- Properties
        /// <summary>
        /// Recipe
        /// </summary>
        public PostProcessingRecipe Recipe
        {
            get
            {
                return recipe;
            }
            set
            {
                // The field is assigned before the null check, so a null recipe clears the
                // reference but leaves the controls showing their last values.
                recipe = value;
                if (recipe == null)
                    return;

                DoSoftRefine = recipe.DoSoftRefinement;
                SoftRefineSizeThreshold = recipe.SoftRefinementSizeThreshold;
                DoBoundaryRefine = recipe.DoBoundsRefinement;
                DoOverlapSeparation = recipe.DoOverlapSep;
                // ComboBox rejects any index below -1 or at or above the item count, so a recipe
                // value outside -1..2 throws here.
                OverlapSeparationType = recipe.OverlapSepType;
                DoGuidedPartition = recipe.DoGuidedPartition;
                FourConnectedGuidedPartition = recipe.FourConnectedGuidedPartition;
                // This runs last because it reads the recipe field that was just set.
                updateGuidedPartitionReferenceList();
            }
        }

        /// <summary>
        /// Do soft refinement
        /// Flag indicates if the software should remove the small particles and fill up the holes.
        /// </summary>
        public bool DoSoftRefine
        {
            get { return softRefineCheckBox.Checked; }
            set { softRefineCheckBox.Checked = value; }
        }

        /// <summary>
        /// Fill and remove pixel threshold
        /// </summary>
        public int SoftRefineSizeThreshold
        {
            // Empty, non-numeric or out-of-range text keeps the size stored in the recipe. The cast
            // to int truncates, so "12.7" gives 12.
            get
            {
                decimal size;
                if (!decimal.TryParse(softRefineSizeTextBox.Text, out size) || size < int.MinValue || size > int.MaxValue)
                    return recipe.SoftRefinementSizeThreshold;
                return (int)size;
            }
            // The value goes through decimal, so 500 gives the text "500".
            set { softRefineSizeTextBox.Text = new decimal(value).ToString(); }
        }

        /// <summary>
        /// Do overlap separation
        /// </summary>
        public bool DoOverlapSeparation
        {
            get { return ovlSepCheckBox.Checked; }
            set { ovlSepCheckBox.Checked = value; }
        }

        /// <summary>
        /// Overlap separation type
        /// -1: separation size undefined
        /// 0: small
        /// 1: medium
        /// 2: large
        /// </summary>
        public int OverlapSeparationType
        {
            // When nothing is selected this is -1.
            get { return ovlSepTypeComboBox.SelectedIndex; }
            set { ovlSepTypeComboBox.SelectedIndex = value; }
        }

        /// <summary>
        /// Do boundary refinement
        /// </summary>
        public bool DoBoundaryRefine
        {
            get { return boundaryRefineCheckBox.Checked; }
            set { boundaryRefineCheckBox.Checked = value; }
        }

        /// <summary>
        /// Do Guided Partition
        /// </summary>
        public bool DoGuidedPartition
        {
            get { return guidedPartitionCheckBox.Checked; }
            set { guidedPartitionCheckBox.Checked = value; }
        }

        /// <summary>
        /// Four connected
        /// </summary>
        public bool FourConnectedGuidedPartition
        {
            get { return fourConnectedCheckBox.Checked; }
            set { fourConnectedCheckBox.Checked = value; }
        }

        /// <summary>
        /// Update guided partition reference list
        /// </summary>
        protected void updateGuidedPartitionReferenceList()
        {
            if (recipe == null)
                return;

            // The recognizer is found by walking up the parents: this recipe, then its channel
            // sub-recipe, then that item's parent, then the RecognitionRecipe above it. A break
            // anywhere in the chain leaves the menu unchanged.
            RecognitionChannelSubRecipe channel = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            if (channel == null ||
                 channel.ParentRecipe == null ||
                 channel.ParentRecipe.ParentRecipe == null)
                return;

            RecognitionRecipe recognizer = channel.ParentRecipe.ParentRecipe;
            // With no channels, the first item is turned into a disabled "None" entry with no
            // children, and all later items are removed.
            if (recognizer.ChannelRecipes.Length <= 0)
            {
                // Remove reference menu items

                this.buttonX1.SubItems[0].SubItems.Clear();

                this.buttonX1.SubItems[0].Text = "None";
                this.buttonX1.SubItems[0].Enabled = false;

                while (this.buttonX1.SubItems.Count > 1)
                    this.buttonX1.SubItems.RemoveAt(1);

                return;
            }

            int refChannelID = -1;
            int refRecipeInChannelID = -1;

            // The reference is expected to be a pair of channel ID and sub-recipe index. If it is
            // null, both values stay -1 and no entry gets checked.
            int[] guidedPartitionReference = (int[])recipe.GuidedPartitionReferenceID;
            if (guidedPartitionReference != null)
            {
                refChannelID = guidedPartitionReference[0];
                refRecipeInChannelID = guidedPartitionReference[1];
            }

            // The caption is cleared and is set again only when an entry matches the stored
            // reference.
            this.buttonX1.Text = "";

            int chCnt = 0;
            foreach (RecognitionChannelRecipe chRecipe in recognizer.ChannelRecipes)
            {
                ButtonItem chEntry = null;

                string name = chRecipe.Name;
                string text = chRecipe.Name;

                // Existing items are reused by position and new ones are appended. The trim after
                // the loop keeps the count equal to the channel count. For example, three old
                // items and two channels leave the third item to be removed.
                if (chCnt < this.buttonX1.SubItems.Count)
                {
                    chEntry = this.buttonX1.SubItems[chCnt] as ButtonItem;
                }
                else
                {
                    chEntry = new ButtonItem();
                    this.buttonX1.SubItems.Add(chEntry);
                }
                chEntry.Name = name;
                chEntry.Text = text;
                chEntry.Enabled = true;

                int chId = chRecipe.ChannelID;

                int recipeCnt = 0;
                for (recipeCnt = 0; recipeCnt < chRecipe.SubRecipes.Length; recipeCnt++)
                {
                    RecognitionChannelSubRecipe rRecipe = chRecipe.SubRecipes[recipeCnt];

                    // Channel ID 7 and sub-recipe position 2 give "ReferenceMask-7-2#Toggle". The
                    // Tag holds the same pair, where the second value is the position in
                    // SubRecipes and not an ID.
                    name = "ReferenceMask-" + chId + "-" + recipeCnt + "#Toggle";
                    text = rRecipe.Name;

                    ButtonItem entry = null;

                    if (recipeCnt < chEntry.SubItems.Count)
                    {
                        entry = chEntry.SubItems[recipeCnt] as ButtonItem;
                    }
                    else
                    {
                        entry = new ButtonItem();
                        chEntry.SubItems.Add(entry);
                    }
                    // Every entry is unchecked first, so only the one matching the stored
                    // reference ends up checked.
                    entry.Checked = false;
                    entry.Name = name;
                    entry.Text = text;
                    entry.Tag = new int[] { chId, recipeCnt };
                    entry.Click += this.refMenuItemClickHandler;

                    if (chId == refChannelID && recipeCnt == refRecipeInChannelID)
                    {
                        entry.Checked = true;
                        this.buttonX1.Text = text;
                    }
                }

                // This removes the sub-recipe entries left over from a channel that earlier had
                // more sub-recipes.
                while (chEntry.SubItems.Count > recipeCnt)
                    chEntry.SubItems.RemoveAt(recipeCnt);

                chCnt++;
            }

            // This removes the channel items past the current channel count.
            while (this.buttonX1.SubItems.Count > chCnt)
                this.buttonX1.SubItems.RemoveAt(chCnt);
        }

        /// <summary>
        /// GuidedPartitionReference
        /// </summary>
        public object GuidedPartitionReference
        {
            get
            {
                // This returns the value stored in the recipe, not anything read from the menu,
                // because refMenuItemClick has already written the choice there.
                return recipe.GuidedPartitionReferenceID;
            }
        }
        #endregion

        #region ---------- Events
        private void buttonX1_PopupShowing(object sender, EventArgs e)
        {
            // The menu is rebuilt on every popup, so channels or sub-recipes added or renamed
            // elsewhere appear before the user picks one.
            updateGuidedPartitionReferenceList();
        }

        private void refMenuItemClick(object sender, EventArgs e)
        {
            ButtonItem menuItem = sender as ButtonItem;
            if (menuItem == null)
                return;

            // Clicking the entry that is already checked changes nothing. The check mark itself is
            // only updated when the menu is rebuilt on the next popup.
            if (menuItem.Checked)
                return;

            buttonX1.Text = menuItem.Text;

            if (recipe != null)
                recipe.GuidedPartitionReferenceID = menuItem.Tag;
        }
        #endregion

        #region ---------- Public Members
        /// <summary>
        /// Save params to recipe
        /// </summary>
        public void SaveParamsToRecipe()
        {
            // Without a recipe there is nothing to write to, so the control values are discarded.
            if (recipe == null)
                return;

            recipe.DoSoftRefinement = DoSoftRefine;
            // Text that does not parse falls back to the recipe's current threshold, so in that
            // case the stored value stays the same.
            recipe.SoftRefinementSizeThreshold = SoftRefineSizeThreshold;
            recipe.DoBoundsRefinement = DoBoundaryRefine;
            recipe.DoOverlapSep = DoOverlapSeparation;
            recipe.OverlapSepType = OverlapSeparationType;
            recipe.DoGuidedPartition = DoGuidedPartition;
            recipe.FourConnectedGuidedPartition = FourConnectedGuidedPartition;
            // The reference is read back from the recipe itself, so this line writes the same
            // value it already holds.
            recipe.GuidedPartitionReferenceID = GuidedPartitionReference;
        }
        #endregion
    }
}
