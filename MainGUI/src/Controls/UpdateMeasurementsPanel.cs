/*
 * Lets the user tie a tracking procedure to a RecognitionFrame: a checkbox switches the feature
 * on, a combo box lists the recipes a derived class supplies through Recipes, and the choice is
 * written to the frame's TrackingProcedureGuid. PopulateProcedureSelections must be called after
 * construction to fill the combo box and the parallel validProcedures list, whose positions match
 * one to one. The initializingComboBox flag keeps selections made by code from writing back to the
 * frame, and unchecking the box clears the frame's procedure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// This control allows the use of a procedure in "monitoring" mode, 
    /// where Measurements are refreshed every time a parameter is changed or a refresh is forced.
    /// This control is generic because different procedures may be applicable for
    /// different Views, so the procedures must be selected by the descendant classes.
    /// </summary>
    public class UpdateMeasurementsPanel : UserControl
    {
        protected internal static LogMessenger Msg = new LogMessenger("UpdateMeasurementsPanel");

        protected RecognitionFrame myFrame;
        protected bool initializingComboBox;

        /// <summary>
        /// Both procedureGuid and lastSelectedGuid read and write the same frame property here, so
        /// clearing one clears the other; derived classes may override them separately.
        /// </summary>
        protected virtual Guid procedureGuid
        {
            get { return myFrame.TrackingProcedureGuid; }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        protected virtual Guid lastSelectedGuid
        {
            get { return myFrame.TrackingProcedureGuid; }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        /// <summary>
        /// These virtual texts are read by InitializeComponent during the base constructor, so a
        /// derived override is used there before the derived constructor runs and must not depend
        /// on derived fields.
        /// </summary>
        protected virtual String SelectRecipeLabel
        {
            get { return "Procedure to use:"; }
        }
        protected virtual String UnselectedRecipeString
        {
            get { return "<Select a procedure below>"; }
        }
        protected List<IRecipe> validProcedures = new List<IRecipe>();

        /// <summary>
        /// Must override and return a collection of recipes for selection:
        /// </summary>
        protected virtual List<Tuple<string, IRecipe>> Recipes
        {
            get { return null; }
        }

        // Constructor
        public UpdateMeasurementsPanel(RecognitionFrame rFrame)
        {
            InitializeComponent();
            myFrame = rFrame;

            // Checked starts false, so this raises CheckedChanged only when the frame already has
            // a procedure, which then enables the dependent controls.
            updateMeasCheckBox.Checked = lastSelectedGuid != Guid.Empty;
        }

        /// <summary>
        /// Populates the ComboBox with list of Recipes that are valid for tracking.
        /// </summary>
        public bool PopulateProcedureSelections()
        {
            PopulateRecipes();
            return true;
        }

        private void PopulateRecipes()
        {
            var someRecipes = Recipes;

            // Recipes must not be null. Each entry adds its text to the combo box and its recipe
            // to validProcedures at the same position, so a combo index is also a validProcedures
            // index; calling this again appends the entries a second time.
            if (someRecipes.Count > 0)
            {
                foreach (var val in someRecipes)
                {
                    validProceduresComboBox.Items.Add(val.Item1);
                    validProcedures.Add(val.Item2);
                }
            }

            SetSelectedComboIndex();
            // Re-syncs the checkbox with the frame after the selection is restored.
            updateMeasCheckBox.Checked = lastSelectedGuid != Guid.Empty;
        }

        private void SetSelectedComboIndex()
        {
            // Determine whether to check existing tracking procedure, or null it out:  
            initializingComboBox = true;

            // The selection is restored by recipe ID; if no entry has that ID, SelectedIndex keeps
            // whatever value it had.
            if (myFrame != null && procedureGuid != Guid.Empty)
            {
                int ix;
                for (ix = 0; ix < validProcedures.Count; ix++)
                {
                    if (validProcedures[ix].ID == procedureGuid)
                    {
                        validProceduresComboBox.SelectedIndex = ix;
                        break;
                    }
                }
            }

            initializingComboBox = false;

            // The button, combo box and label are enabled only while the checkbox is checked.
            UpdateControls(updateMeasCheckBox.Checked);
        }

        private void UpdateControls(bool enabled)
        {
            updateNowButton.Enabled = enabled;
            validProceduresComboBox.Enabled = enabled;
            procedureToUseLabel.Enabled = enabled;
        }

        protected virtual void updateNowButton_Click(object sender, EventArgs e)
        {

        }

        private void validTrackingProceduresComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips events raised by SetSelectedComboIndex, so restoring a selection is not
            // treated as a user choice.
            if (initializingComboBox) return;

            if (myFrame != null && updateMeasCheckBox.Checked)
            {
                // Index -1 (nothing selected) and any index beyond validProcedures are ignored,
                // leaving the frame unchanged.
                if (validProceduresComboBox.SelectedIndex >= 0 && validProceduresComboBox.SelectedIndex < validProcedures.Count)
                {
                    procedureGuid = validProcedures[validProceduresComboBox.SelectedIndex].ID;
                }
            }
        }

        private void updateMeasCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls(updateMeasCheckBox.Checked);

            // Unchecking clears the frame's procedure. Checking looks up the current procedureGuid
            // and shows UnselectedRecipeString when no recipe has that ID.
            if (updateMeasCheckBox.Checked == false)
            {
                if (myFrame != null)
                {
                    lastSelectedGuid = Guid.Empty;
                }
            }
            else
            {
                bool foundRecipeInList = false;
                int ix;
                for (ix = 0; ix < validProcedures.Count; ix++)
                {
                    if (validProcedures[ix].ID == procedureGuid)
                    {
                        // Setting SelectedIndex here raises SelectedIndexChanged, which, with the
                        // box now checked, writes the same ID back to the frame.
                        validProceduresComboBox.SelectedIndex = ix;
                        foundRecipeInList = true;
                        lastSelectedGuid = procedureGuid;
                        break;
                    }
                }

                if (foundRecipeInList == false)
                {
                    validProceduresComboBox.Text = UnselectedRecipeString;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated methods and variables
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.procedureToUseLabel = new System.Windows.Forms.Label();
            this.updateMeasCheckBox = new System.Windows.Forms.CheckBox();
            this.validProceduresComboBox = new System.Windows.Forms.ComboBox();
            this.updateNowButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // procedureToUseLabel
            // 
            this.procedureToUseLabel.AutoSize = true;
            this.procedureToUseLabel.Location = new System.Drawing.Point(13, 35);
            this.procedureToUseLabel.Name = "procedureToUseLabel";
            this.procedureToUseLabel.Size = new System.Drawing.Size(135, 13);
            this.procedureToUseLabel.TabIndex = 0;
            this.procedureToUseLabel.Text = SelectRecipeLabel;
            // 
            // updateMeasCheckBox
            // 
            this.updateMeasCheckBox.AutoSize = true;
            this.updateMeasCheckBox.Location = new System.Drawing.Point(7, 5);
            this.updateMeasCheckBox.Name = "updateMeasCheckBox";
            this.updateMeasCheckBox.Size = new System.Drawing.Size(190, 17);
            this.updateMeasCheckBox.TabIndex = 1;
            this.updateMeasCheckBox.Text = "Update measurements after editing";
            this.updateMeasCheckBox.UseVisualStyleBackColor = true;
            this.updateMeasCheckBox.CheckedChanged += new System.EventHandler(this.updateMeasCheckBox_CheckedChanged);
            this.updateMeasCheckBox.Visible = false;
            // 
            // validTrackingProceduresComboBox
            // 
            this.validProceduresComboBox.FormattingEnabled = true;
            this.validProceduresComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.validProceduresComboBox.Location = new System.Drawing.Point(16, 51);
            this.validProceduresComboBox.Name = "validTrackingProceduresComboBox";
            this.validProceduresComboBox.Size = new System.Drawing.Size(231, 21);
            this.validProceduresComboBox.TabIndex = 2;
            this.validProceduresComboBox.Text = UnselectedRecipeString;
            this.validProceduresComboBox.SelectedIndexChanged += new System.EventHandler(this.validTrackingProceduresComboBox_SelectedIndexChanged);
            // 
            // updateNowButton
            // 
            this.updateNowButton.Location = new System.Drawing.Point(172, 83);
            this.updateNowButton.Name = "updateNowButton";
            this.updateNowButton.Size = new System.Drawing.Size(75, 23);
            this.updateNowButton.TabIndex = 3;
            this.updateNowButton.Text = "Update Now";
            this.updateNowButton.UseVisualStyleBackColor = true;
            this.updateNowButton.Click += new System.EventHandler(this.updateNowButton_Click);
            // 
            // UpdateMeasurementsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.updateNowButton);
            this.Controls.Add(this.validProceduresComboBox);
            this.Controls.Add(this.procedureToUseLabel);
            this.Controls.Add(this.updateMeasCheckBox);
            this.Name = "UpdateMeasurementsPanel";
            this.Size = new System.Drawing.Size(259, 109);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected Label procedureToUseLabel;
        protected CheckBox updateMeasCheckBox;
        protected ComboBox validProceduresComboBox;
        protected Button updateNowButton;
        #endregion
        
    }
}
