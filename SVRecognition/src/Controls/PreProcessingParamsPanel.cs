/*
 * Shows the operations of a pre-processing recipe as rows in the embedded operations list view.
 * Assigning Recipe rebuilds the list: it is cleared, then each non-null operation is appended.
 * Each row gets a running number, the operation text, the filter size and an icon looked up by key
 * in the list's image list.
 */
#region using directives

using System.Drawing;
using System.Windows.Forms;
using ValbeVio.SVRecognition.ImageConditioning;
using ValbeVio.SVRecognition.PatternEnhancement;
using ValbeVio.SVRecognition.PreProcessing;

#endregion

namespace ValbeVio.SVRecognition.Controls
{
    public partial class PreProcessingParamsPanel : UserControl
    {
        #region Properties

        public NewPreProcessingRecipe Recipe
        {
            get { return recipe; }
            set
            {
                recipe = value;
                updateOpsList();
            }
        }

        #endregion
        #region Constructors

        public PreProcessingParamsPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Numbers each row from the current item count, so after a clear the rows run 1, 2, 3.
        /// Null operations are skipped without taking a number, so the ops [A, null, B] show as 1
        /// and 2.
        /// </summary>
        protected void addOpRecipeToList(IPreProcessingOpRecipe recipe)
        {
            ListView opsListView = mcOpsListView1.opsList;

            int opNum = opsListView.Items.Count + 1;

            var s = recipe.OpString;
            if (recipe is PatternEnhancementRecipe) s += " Pattern Enhancement";

            ListViewItem item = new ListViewItem(new[]{"", opNum.ToString(), s, recipe.FilterSize.ToString()}, -1, SystemColors.ControlText, SystemColors.Control, new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))));

            if (recipe is PatternEnhancementRecipe)
            {
                var imageKey = "PatternEnhancement";
                // IndexOfKey returns -1 for an unknown key, which leaves the row without an icon.
                item.ImageIndex = opsListView.SmallImageList.Images.IndexOfKey(imageKey);
            }
            else if(recipe is ImageConditioningRecipe)
            {
                var key = ((ImageConditioningRecipe) recipe).OpString;
                item.ImageIndex = opsListView.SmallImageList.Images.IndexOfKey(key);
            }

            opsListView.Items.Add(item);

            // Column 1 holds the row number; resizing it and scrolling to the new last row keep
            // the latest addition in view.
            opsListView.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
            opsListView.EnsureVisible(opsListView.Items.Count - 1);
        }

        protected void updateOpsList()
        {
            ListView opsListView = mcOpsListView1.opsList;
            if (opsListView == null)
                return;

            opsListView.Items.Clear();

            // A null or inactive recipe leaves the list empty instead of showing the old rows.
            if (recipe == null || !recipe.IsActive)
                return;
            IPreProcessingOpRecipe opRecipe;
            for (int n = 0; n < recipe.OpsList.Count; n++)
            {
                opRecipe = recipe.OpsList[n];
                if (opRecipe == null) continue;
                addOpRecipeToList(opRecipe);
            }
        }

        #endregion
        #region Protected Members

        protected NewPreProcessingRecipe recipe;

        #endregion
    }
}
