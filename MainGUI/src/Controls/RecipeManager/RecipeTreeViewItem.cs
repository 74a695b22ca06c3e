/*
 * A tree node for recipes that wraps a recipe through its view-model base and holds an observable
 * list of child nodes, so a tree view can nest recipes under one another.
 */
using System.Collections.ObjectModel;

using DravoNia.Recipe;

using ValbeVio.Presentation.Support;
using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Controls.RecipeManager
{
    public class RecipeTreeViewItem : SuperRecipeViewModel
    {
        private ObservableCollection<RecipeTreeViewItem> userUpdatepdModels;

        public RecipeTreeViewItem(SuperRecipe recipe, string path)
            : base(recipe, path)
        {
            userUpdatepdModels = new ObservableCollection<RecipeTreeViewItem>();
        }

        public ObservableCollection<RecipeTreeViewItem> Children
        {
            get
            {
                return userUpdatepdModels;
            }
            set
            {
                // Replacing the whole collection needs this notification; adds and removes on the
                // existing collection notify through ObservableCollection itself.
                userUpdatepdModels = value;
                this.OnPropertyChanged("Children");
            }
        }

    }

}
