using System.Windows.Forms;

using ValbeVio.MainGUI.Controls;

using DravoNia.Imaging;

namespace ValbeVio.SVRecipeExecutor.Controls
{
    public partial class RecipeApplyPanel
    {
        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.recipesComboBox = new ComboBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.recipeManagerButton = new Button();
            this.ztRangeControl = new ZTMRangeControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // recipesComboBox
            // 
            this.recipesComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.recipesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.recipesComboBox.FormattingEnabled = true;
            this.recipesComboBox.Location = new System.Drawing.Point(1, 31);
            this.recipesComboBox.Name = "recipesComboBox";
            this.recipesComboBox.Size = new System.Drawing.Size(524, 21);
            this.recipesComboBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Recipes";
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Controls.Add(this.recipeManagerButton);
            this.panel1.Controls.Add(this.recipesComboBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(13, 13);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(614, 53);
            this.panel1.TabIndex = 0;
            // 
            // recipeManagerButton
            // 
            this.recipeManagerButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.recipeManagerButton.Location = new System.Drawing.Point(534, 30);
            this.recipeManagerButton.Name = "recipeManagerButton";
            this.recipeManagerButton.Size = new System.Drawing.Size(74, 22);
            this.recipeManagerButton.TabIndex = 5;
            this.recipeManagerButton.Text = "Manage...";
            // 
            // ztRangeControl
            // 
            this.ztRangeControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ztRangeControl.ApplyAll = true;
            this.ztRangeControl.ApplyButtonEnabled = true;
            this.ztRangeControl.ApplyButtonVisible = true;
            this.ztRangeControl.ApplyCheckboxEnabled = true;
            this.ztRangeControl.AutoScroll = true;
            this.ztRangeControl.AutoScrollMinSize = new System.Drawing.Size(270, 0);
            this.ztRangeControl.AutoSize = true;
            this.ztRangeControl.Location = new System.Drawing.Point(13, 78);
            this.ztRangeControl.MMax = 255;
            this.ztRangeControl.MMin = 0;
            this.ztRangeControl.Name = "ztRangeControl";
            this.ztRangeControl.Padding = new Padding(3);
            this.ztRangeControl.Ranges = (ZTMRange)null;
            this.ztRangeControl.ShowApplyAllOption = true;
            this.ztRangeControl.Size = new System.Drawing.Size(614, 374);
            this.ztRangeControl.TabIndex = 2;
            this.ztRangeControl.TMax = 65535;
            this.ztRangeControl.TMin = 0;
            this.ztRangeControl.ZMax = 65535;
            this.ztRangeControl.ZMin = 0;
            // 
            // RecipeApplyPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ztRangeControl);
            this.Name = "RecipeApplyPanel";
            this.Padding = new Padding(10);
            this.Size = new System.Drawing.Size(640, 452);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
