/*
 * Exposes two flags of an updatable recipe model for binding. Each property reads and writes the
 * model directly and raises a property change only when a set actually alters the stored value.
 */
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.RecipeProperties
{
    public class UpdateableRecipePropertiesViewModel: ViewModelBase
    {
        public const string IsUpdateableKey = "IsUpdateable";
        public const string IsUpdatedFromScratchKey = "IsUpdatedFromScratch";

        DravoNia.Recipe.IUpdatableRecipe model;

        public bool IsUpdateable
        {  
            get { return model.IsUpdateable; }
            set
            {
                if (model.IsUpdateable != value)
                {
                    model.IsUpdateable = value;
                    this.OnPropertyChanged(IsUpdateableKey);
                }
            }
        }
        public bool IsUpdatedFromScratch
        {
            get { return model.UpdateFromScratch; }
            set
            {
                if (model.UpdateFromScratch != value)
                {
                    model.UpdateFromScratch = value;
                    this.OnPropertyChanged(IsUpdatedFromScratchKey);
                }
            }
        }

        /// <summary>
        /// No null check is made, so a null recipe fails on the first property read or write.
        /// </summary>
        public UpdateableRecipePropertiesViewModel(DravoNia.Recipe.IUpdatableRecipe recipe) {model = recipe;  }
    
    }


}
