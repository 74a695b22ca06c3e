/*
 * Presents a fuzzy-logic recipe in two grids: one row per feature showing up to three memberships
 * with their flags and limits, and a fixed set of rule rows with one membership choice per feature
 * plus a category and a priority. The two initialize methods fill both grids from the recipe. They
 * run at construction, on Revert, and after an image-type switch resets the recipe to its
 * defaults. Edits stay in the grids until Save. saveRecipe then writes memberships back into the
 * feature objects held in each row's Tag and rebuilds the recipe's rule list from the rule grid.
 * Both grids are built in AvailableFeatures order, and saving relies on that shared index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Recipe;
using SVCell.CyriRex.Recipes;
using DravoNia.Utility;

namespace ValbeVio.CyriRex.Controls
{
   public partial class FuzzyLogicPanel : UserControl
   {
      #region Constants

      /// <summary>
      /// Offsets inside one seven-column membership block of the membership grid. Membership k
      /// starts at column 1 + 7·k, so for k = 1 the LOW_LIMIT cell is column 8 + 3 = 11.
      /// </summary>
      private const int MEMBERSHIP = 0;
      private const int LOW_ENABLED = 1;
      private const int LOW_EXTEND = 2;
      private const int LOW_LIMIT = 3;
      private const int UP_ENABLED = 4;
      private const int UP_LIMIT = 5;
      private const int UP_EXTEND = 6;

      #endregion

      #region Variables

      /// <summary>
      /// Recipe shown by the grids. Save writes into this object and its features in place, and
      /// Revert reloads the grids from it.
      /// </summary>
      private FuzzyLogicRecipe recipe;
      private System.Windows.Forms.DataGridView fuzzyMembershipDataGridView;
      private System.Windows.Forms.DataGridView fuzzyRuleDataGridView;
      /// <summary>
      /// Number of rule rows the rule grid always holds. Only this many rules are loaded, and a
      /// save rebuilds Rules from these rows alone.
      /// </summary>
      private const int MAX_NUM_RULES = 20;
      /// <summary>
      /// Limit value captured when a limit cell starts editing. It is put back if the edited text
      /// cannot be turned into a double.
      /// </summary>
      private double oldValue;

      internal static LogMessenger Msg = new LogMessenger("FuzzyLogicPanel");

      #endregion

      #region Accessor Methods

      /// <summary>
      /// Setting this does not refresh the grids. The new recipe appears only once Revert calls the
      /// initialize methods.
      /// </summary>
      public FuzzyLogicRecipe Recipe
      {
         get { return this.recipe; }
         set { this.recipe = value; }
      }

      #endregion

      #region Constructors

      /// <summary>
      /// Starts from a new recipe set to the color-image defaults.
      /// </summary>
      public FuzzyLogicPanel()
         : base()
      {
         InitializeComponent();
         this.recipe = new FuzzyLogicRecipe();
         this.recipe.InitializeAsColorImage();
         Initialize();
      }

      public FuzzyLogicPanel(FuzzyLogicRecipe inputRecipe)
         : base()
      {
         InitializeComponent();

         // A recipe with at least one feature is used as given. A null recipe is replaced, and a
         // featureless one is reset, to the color-image defaults.
         if (inputRecipe != null && inputRecipe.AvailableFeatures.Count > 0)
         {
            this.recipe = inputRecipe;
         }
         else
         {
            if (inputRecipe == null)
               inputRecipe = new FuzzyLogicRecipe();
            inputRecipe.InitializeAsColorImage();
            this.recipe = inputRecipe;
            this.colorImageRadioButton.Checked = true;
         }

         Initialize();
      }

      #endregion

      #region Methods

      /// <summary>
      /// Fills both grids from the current recipe and always returns true. The results of the two
      /// initializers are ignored.
      /// </summary>
      protected bool Initialize()
      {
         this.initializeFuzzyMembershipDataGrid();
         this.initializeFuzzyRuleDataGrid();
         // Color is already checked by InitializeComponent, so this assignment changes nothing and
         // raises no CheckedChanged prompt.
         this.colorImageRadioButton.Checked = true;
         return true;
      }

      /// <summary>
      /// The result of saveRecipe is discarded, so a failed validation is reported only through the
      /// log message.
      /// </summary>
      private void saveButton_Click(object sender, EventArgs e)
      {
         if (this.recipe == null)
            return;

         saveRecipe();
      }

      private bool saveRecipe()
      {
         // Commits any cell still being edited, so that its CellEndEdit conversion runs before
         // values are read.
         this.fuzzyMembershipDataGridView.EndEdit();
         this.fuzzyRuleDataGridView.EndEdit();

         #region Save Fuzzy Memberships

         int j = 0;
         for(int i=0;i<this.fuzzyMembershipDataGridView.Rows.Count;i++)
         {
            // Each row's Tag holds the feature object it was loaded from, so memberships are
            // written back into the objects taken from AvailableFeatures.
            FuzzyLogicFeature feature = (FuzzyLogicFeature)this.fuzzyMembershipDataGridView.Rows[i].Tag;

            j = 1;

            // Only memberships the feature actually has are read, up to three. Placeholder blocks
            // holding "-" and "0.0" text are never reached by the double casts below.
            for (int k = 0; k < 3 && k < feature.Memberships.Count; k++)
            {
               feature.Memberships[k].MembershipName = (string)fuzzyMembershipDataGridView[j, i].Value;
               feature.Memberships[k].LowerLimitEnabled = (bool)this.fuzzyMembershipDataGridView[j + LOW_ENABLED, i].Value;
               feature.Memberships[k].LowerLimitExtend = (double)this.fuzzyMembershipDataGridView[j + LOW_EXTEND, i].Value;
               feature.Memberships[k].LowerLimit = (double)this.fuzzyMembershipDataGridView[j + LOW_LIMIT, i].Value;
               feature.Memberships[k].UpperLimitEnabled = (bool)this.fuzzyMembershipDataGridView[j + UP_ENABLED, i].Value;
               feature.Memberships[k].UpperLimit = (double)this.fuzzyMembershipDataGridView[j + UP_LIMIT, i].Value;
               feature.Memberships[k].UpperLimitExtend = (double)this.fuzzyMembershipDataGridView[j + UP_EXTEND, i].Value;

               // Stops at the first invalid membership. Memberships already written, in this and
               // earlier rows, keep their new values, and the rule list is left unchanged.
               if (!feature.Memberships[k].AreLimitsValid())
               {
                  Msg.Error("Invalid settings for fuzzy logic membership \"{0}\" of feature \"{1}\".", feature.Memberships[k].MembershipName, feature.FeatureName);
                  return false;
               }

               j += 7;
            }
         }

         #endregion

         #region Save Fuzzy Rules

         this.recipe.Rules.Clear();

         for (int i = 0; i < this.fuzzyRuleDataGridView.Rows.Count; i++)
         {
            FuzzyLogicRule rule = new FuzzyLogicRule();
            // Rule column j2 and membership row j2 refer to the same feature, because both grids
            // are built in AvailableFeatures order.
            for (int j2 = 0; j2 < this.fuzzyMembershipDataGridView.Rows.Count; j2++)
            {
               if (!"-".Equals(this.fuzzyRuleDataGridView[j2, i].Value.ToString()))
               {
                  // Each rule gets its own clone of the feature, so SelectedMembershipName can
                  // differ between rules without changing the recipe's feature.
                  FuzzyLogicFeature featureClone = (FuzzyLogicFeature)((FuzzyLogicFeature)this.fuzzyMembershipDataGridView.Rows[j2].Tag).Clone();
                  featureClone.SelectedMembershipName = this.fuzzyRuleDataGridView[j2, i].Value.ToString();
                  rule.AddFeature(featureClone);
               }
            }

			// A row left at "-" in every feature column produces no rule.
			if (rule.Features.Count > 0)
			{
				// Category and Priority are the last two columns. With two features the columns
				// are 0 and 1, then Category at 2 and Priority at 3.
				int categoryIndex = this.fuzzyRuleDataGridView.Columns.Count - 2;
				
				rule.Category = this.fuzzyRuleDataGridView[categoryIndex,i].IsInEditMode ? (string) this.fuzzyRuleDataGridView[categoryIndex ,i].EditedFormattedValue : (string)this.fuzzyRuleDataGridView[categoryIndex ,i].Value;
				// Priority cells of rows not loaded from a rule are never filled. A new rule with
				// no priority picked therefore converts null to 0.
				rule.Priority = Convert.ToInt32(this.fuzzyRuleDataGridView[categoryIndex + 1,i].Value);
				this.recipe.AddRule(rule);
			}
         }

         #endregion

         this.recipe.UpdateLabelTemplate();

         return true;
      }

      /// <summary>
      /// Discards unsaved grid edits by refilling both grids from the recipe. Memberships already
      /// written by a failed save are not undone.
      /// </summary>
      private void cancelButton_Click(object sender, EventArgs e)
      {
         this.initializeFuzzyMembershipDataGrid();
         this.initializeFuzzyRuleDataGrid();
      }

      protected bool initializeFuzzyMembershipDataGrid()
      {
         int j;
         if (this.recipe == null)
            return false;
         // Rows are cleared first so a reload never duplicates them. An empty feature list leaves
         // the grid empty and still returns true.
         this.fuzzyMembershipDataGridView.Rows.Clear();
         List<FuzzyLogicFeature> features = this.recipe.AvailableFeatures;

         if (features.Count == 0)
            return true;

         this.fuzzyMembershipDataGridView.Rows.Add(features.Count);

         j = 1;

         for (int i = 0; i < features.Count; i++)
         {
            this.fuzzyMembershipDataGridView[0, i].Value = features[i].FeatureName;
            this.fuzzyMembershipDataGridView.Rows[i].Tag = features[i];

            j = 1;

            // All three blocks always get values: real memberships first, then placeholders for
            // missing ones. For example, a two-membership feature fills columns 1–14 from data and
            // 15–21 with "-", unchecked flags and "0.0" text. Memberships past the third are not
            // shown.
            for (int k = 0; k < 3; k++)
            {
               if (k < features[i].Memberships.Count)
               {
                  this.fuzzyMembershipDataGridView[j, i].Value = features[i].Memberships[k].MembershipName;
                  this.fuzzyMembershipDataGridView[j + LOW_ENABLED, i].Value = features[i].Memberships[k].LowerLimitEnabled;
                  this.fuzzyMembershipDataGridView[j + LOW_EXTEND, i].Value = features[i].Memberships[k].LowerLimitExtend;
                  this.fuzzyMembershipDataGridView[j + LOW_LIMIT, i].Value = features[i].Memberships[k].LowerLimit;
                  this.fuzzyMembershipDataGridView[j + UP_ENABLED, i].Value = features[i].Memberships[k].UpperLimitEnabled;
                  this.fuzzyMembershipDataGridView[j + UP_LIMIT, i].Value = features[i].Memberships[k].UpperLimit;
                  this.fuzzyMembershipDataGridView[j + UP_EXTEND, i].Value = features[i].Memberships[k].UpperLimitExtend;
                  j += 7;
               }
               else
               {
                  this.fuzzyMembershipDataGridView[j, i].Value = "-";
                  this.fuzzyMembershipDataGridView[j + LOW_ENABLED, i].Value = false;
                  this.fuzzyMembershipDataGridView[j + LOW_EXTEND, i].Value = "0.0";
                  this.fuzzyMembershipDataGridView[j + LOW_LIMIT, i].Value = "0.0";
                  this.fuzzyMembershipDataGridView[j + UP_ENABLED, i].Value = false;
                  this.fuzzyMembershipDataGridView[j + UP_LIMIT, i].Value = "0.0";
                  this.fuzzyMembershipDataGridView[j + UP_EXTEND, i].Value = "0.0";
                  j += 7;
               }
            }
         }

         return true;
      }

      protected bool initializeFuzzyRuleDataGrid()
      {
         DataGridViewComboBoxColumn column;
         DataGridViewTextBoxColumn categoryColumn;

         if (this.recipe == null)
            return false;

         // Columns are rebuilt on every call because they depend on the recipe's current features
         // and memberships.
         this.fuzzyRuleDataGridView.Rows.Clear();
         this.fuzzyRuleDataGridView.Columns.Clear();
         
         if (this.recipe.AvailableFeatures.Count == 0)
            return true;

         for (int i = 0; i < this.recipe.AvailableFeatures.Count; i++)
         {
            column = new DataGridViewComboBoxColumn();
            column.HeaderText = this.recipe.AvailableFeatures[i].FeatureName;
            // The column name is the feature name, which is how stored rules are matched back to
            // columns below.
            column.Name = column.HeaderText;
            // "-" is the first choice in each feature column and means the feature takes no part
            // in the rule.
            column.Items.Add("-");

            for (int j = 0; j < this.recipe.AvailableFeatures[i].Memberships.Count && j < 3; j++)
               column.Items.Add(this.recipe.AvailableFeatures[i].Memberships[j].MembershipName);

            this.fuzzyRuleDataGridView.Columns.Add(column);
         }

         //adding category column
		 categoryColumn = new DataGridViewTextBoxColumn();
         categoryColumn.HeaderText = "Category";
         // The category column is located by position, Columns.Count − 2, not by this name.
         categoryColumn.Name = "Cagegory";
         this.fuzzyRuleDataGridView.Columns.Add(categoryColumn);
         
         //adding priority column
         DataGridViewComboBoxColumn priorityColumn = new DataGridViewComboBoxColumn();
         priorityColumn.HeaderText = "Priority";
         priorityColumn.Name = "Priority";
         this.fuzzyRuleDataGridView.Columns.Add(priorityColumn);
         // Priorities are offered as the strings "0" to "10". Loaded rule priorities are written
         // as strings to match these items.
         for (int k = 0; k <= 10; k++)
         {
            priorityColumn.Items.Add(k.ToString());
         }
         #region Loading up values
         this.fuzzyRuleDataGridView.Rows.Add(MAX_NUM_RULES);

         for (int i = 0; i < MAX_NUM_RULES; i++)
         {
            // Every cell except the last (Priority) column starts as "-", so saveRecipe's ToString
            // on feature cells never meets null.
            for (int j = 0; j < this.fuzzyRuleDataGridView.Columns.Count - 1; j++)
            {
               this.fuzzyRuleDataGridView[j, i].Value = "-";
            }
         }

         for (int i = 0; i < this.recipe.Rules.Count && i < MAX_NUM_RULES; i++)
         {
            FuzzyLogicRule rule = this.recipe.Rules[i];
            // For each feature in the rule, the first combo column with the same name receives the
            // selected membership. It gets "-" when that membership is not among the column's
            // choices.
            foreach (FuzzyLogicFeature feature in rule.Features)
               foreach (DataGridViewColumn column2 in this.fuzzyRuleDataGridView.Columns)
                  if (column2 is DataGridViewComboBoxColumn && column2.Name.Equals(feature.FeatureName))
                  {
                     if((column2 as DataGridViewComboBoxColumn).Items.Contains(feature.SelectedMembershipName))
                        this.fuzzyRuleDataGridView[column2.Index, i].Value = feature.SelectedMembershipName;
                     else
                        this.fuzzyRuleDataGridView[column2.Index, i].Value = "-";
                     break;
                  }

            int categoryIndex = this.fuzzyRuleDataGridView.Columns.Count - 2;
			this.fuzzyRuleDataGridView[categoryIndex,i].Value = rule.Category;
            this.fuzzyRuleDataGridView[categoryIndex + 1,i].Value = rule.Priority.ToString();
         }
         #endregion

         return true;
      }

      private void fuzzyMembershipDataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
      {
         //checking if currently selected cell is a limit field, if so, store old value;
         int columnIndex = (e.ColumnIndex - 1) % 7;
         // Offsets 2, 3, 5 and 6 are the extend and limit columns. Column 18 gives (18 − 1) % 7 =
         // 3, the third block's lower limit, while column 0 gives −1 and is skipped.
         if (columnIndex == 2 || columnIndex == 3 || columnIndex == 6 || columnIndex == 5)
         {
            oldValue = Convert.ToDouble(this.fuzzyMembershipDataGridView[e.ColumnIndex, e.RowIndex].Value);
         }
      }

      private void fuzzyMembershipDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
         //checking if currently selected cell is a limit field, if so, check if valid;
         int columnIndex = (e.ColumnIndex - 1) % 7;
         if (columnIndex == 2 || columnIndex == 3 || columnIndex == 6 || columnIndex == 5)
         {
            double currentValue = 0.0;
            try
            {
               // Any failure here, in the string cast or in the parse, is caught and the cell
               // reverts to oldValue. After an edit a limit cell therefore always holds a double,
               // which saveRecipe's casts depend on.
               currentValue = Convert.ToDouble((string)this.fuzzyMembershipDataGridView[e.ColumnIndex, e.RowIndex].Value);
               this.fuzzyMembershipDataGridView[e.ColumnIndex, e.RowIndex].Value = currentValue;
            }
            catch
            {
               this.fuzzyMembershipDataGridView[e.ColumnIndex, e.RowIndex].Value = oldValue;
            }
         }
      }

      private void fuzzyRuleDataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
      {
      }

      private void fuzzyRuleDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
      }

      private void colorImageRadioButton_CheckedChanged(object sender, EventArgs e)
      {
         // CheckedChanged also fires on the button being unchecked, so the handler acts only when
         // this button became checked.
         if ((sender as RadioButton).Checked)
         {
            string message;
            string caption;
            MessageBoxButtons buttons;
            DialogResult result;

            // Display a message box asking the user to continue or not.
            message = "Existing fuzzy logic settings will be lost.\nWould you like to continue?";
            caption = "Warning: Revert to default settings for color image";
            buttons = MessageBoxButtons.YesNo;
            result = MessageBox.Show(message, caption, buttons);

            // If no was chosen, keep the existing settings
            if (result == DialogResult.No)
               return;

            // Update Recipe, Reset Memberships Tab and Rules Tab.
            this.recipe.InitializeAsColorImage();
            // The grids are refilled after the reset, so they show the new default memberships and
            // rules. Any unsaved grid edits are lost.
            initializeFuzzyMembershipDataGrid();
            initializeFuzzyRuleDataGrid();
         }
      }
      
      private void grayscaleRadioButton_CheckedChanged(object sender, EventArgs e)
      {
          // Same flow as the color handler, but it resets the recipe to the grayscale defaults.
          if ((sender as RadioButton).Checked)
          {
              string message;
              string caption;
              MessageBoxButtons buttons;
              DialogResult result;

              // Display a message box asking the user to continue or not.
              message = "Existing fuzzy logic settings will be lost.\nWould you like to continue?";
              caption = "Warning: Revert to default settings for grayscale image";
              buttons = MessageBoxButtons.YesNo;
              result = MessageBox.Show(message, caption, buttons);

              // If no was chosen, keep the existing settings
              if (result == DialogResult.No)
                  return;

              // Update Recipe, Reset Memberships Tab and Rules Tab.
              this.recipe.InitializeAsGrayscaleImage();
              initializeFuzzyMembershipDataGrid();
              initializeFuzzyRuleDataGrid();

          }

      }
      #endregion
   }
}
