using ValbeVio.MainGUI;
using SVCell.CyriRex.Recipes;
using SVCell.TelmeRen;

namespace ValbeVio.TelmeRen.Models
{
    /// <summary>
    /// The decision wizard's data (written from DecisionWizard, its caller): the recipe being taught
    /// or updated, its backup, and the wizard mode that follows from it.
    /// </summary>
    public class DecisionModel : WizardModel
    {
        public DecisionRecipe Recipe { get; set; }
        public DecisionRecipe RecipeBackup { get; set; }
        public ObjectManager Manager { get; set; }
        public MainForm Form { get; set; }
        public WizardMode Mode { get; set; }

        /// <summary>
        /// No recipe: a new one is created, named and registered (teaching mode). A recipe: it is
        /// updated, with a snapshot to roll back to and a backup clone (update mode).
        /// </summary>
        public void RecipeInitiation(DecisionRecipe recipe)
        {
            if (recipe == null)
            {
                Recipe = new DecisionRecipe();
                Recipe.Name = WizardBeacon.GetDefaultProcedureName("Decision Procedure", typeof(DecisionRecipe));
                Manager.Import(Recipe);
                RecipeBackup = null;
                Mode = WizardMode.TeachingMode;
            }
            else
            {
                Recipe = recipe;
                Recipe.TakeSnapshot(null);
                RecipeBackup = (DecisionRecipe)recipe.Clone();
                Mode = WizardMode.UpdateMode;
            }
        }
    }
}
