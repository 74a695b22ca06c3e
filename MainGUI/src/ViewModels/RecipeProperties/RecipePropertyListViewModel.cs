/*
 * Builds the list of property panels shown for a recipe. A basic panel is always added, plus a
 * collection panel or an update panel when the recipe implements IRecipeCollection or
 * IUpdatableRecipe. The list is exposed read-only. Annotation reads and writes the recipe's
 * CustomAnnotation directly and raises a notification only when the value differs.
 */
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.ViewModels.RecipeProperties;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.RecipeProperties
{
    public class RecipePropertyListViewModel : ViewModelBase
    {
        #region fields

        public const string AnnotationKey = "Annotation";
        public const string IsHaxPanelVisibleKey = "IsHaxPanelVisible";

        private IRecipe recipe;

        /// <summary>
        /// Backing list, filled only by the constructor.
        /// </summary>
        ObservableCollection<ViewModelBase> propertyModels;
        ReadOnlyObservableCollection<ViewModelBase> readonlyPropertyModels;

        private bool isHaxPanelVisible;

        #endregion

        #region properties

        public ReadOnlyObservableCollection<ViewModelBase> Properties
        {
            get
            {
                return readonlyPropertyModels;
            }
        }

        public IRecipe RecipeModel
        {
            get
            {
                return this.recipe;
            }
        }

        public string Annotation
        {
            get
            {
                return this.recipe.CustomAnnotation;
            }
            set
            {
                // There is no separate field; the recipe stores the annotation. Edits made
                // elsewhere show on the next read but raise no notification here.
                if (this.recipe.CustomAnnotation != value)
                {
                    this.recipe.CustomAnnotation = value;
                    this.OnPropertyChanged(AnnotationKey);
                }
            }
        }

        public bool IsHaxPanelVisible
        {
            get
            {
                return this.isHaxPanelVisible;
            }
            // Private setter, called only from the constructor.
            private set
            {
                if (this.isHaxPanelVisible != value)
                {
                    this.isHaxPanelVisible = value;
                    this.OnPropertyChanged(IsHaxPanelVisibleKey);
                }
            }
        }

        #endregion

        #region constructors

        public RecipePropertyListViewModel(IRecipe model)
        {
            this.recipe = model;

            this.propertyModels = new ObservableCollection<ViewModelBase>();
            this.readonlyPropertyModels = new ReadOnlyObservableCollection<ViewModelBase>(this.propertyModels);

            // Basic properties
            this.propertyModels.Add(new BasicRecipePropertiesViewModel(model));

            // A recipe implementing both interfaces gets both panels, in this order, after the
            // basic panel.
            if (model is IRecipeCollection)
            {
                this.propertyModels.Add(new RecipeCollectionPropertiesViewModel(model as IRecipeCollection));
            }

            if (model is IUpdatableRecipe)
            {
                this.propertyModels.Add(new UpdateableRecipePropertiesViewModel(model as IUpdatableRecipe));
            }

            // Read once; a later change to the setting does not reach this view model.
            this.IsHaxPanelVisible = Settings.AreSecretOptionsEnabled;
        }

        #endregion
    }
}
