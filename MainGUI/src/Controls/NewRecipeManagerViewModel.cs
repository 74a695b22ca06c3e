using System;
using System.Collections.ObjectModel;
using System.Linq;
using ValbeVio.MainGUI.Controls.RecipeManager;
using ValbeVio.Presentation.Interfaces;
using SVCell.ReagentManager;
using DravoNia.Recipe;
using DravoNia.Utility;
using System.IO;
using System.Windows;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A NewRecipeManagerViewModel takes the place of an DravoNiaRecipeTreeAttachment and a CellRecipeTreeAttachment containing all
    /// the RecipeTreeViewItems of their classes in one place. Methods allow a user to access these RecipeTreeViewItems by treating
    /// it as a single collection containing all the RecipeTreeViewItems rather than two collections, one for each class.
    /// </summary>
    public class NewRecipeManagerViewModel : ViewModelBase
    {
        private ObservableCollection<RecipeTreeViewItem> recipesViewModel;

        public NewRecipeManagerViewModel(ObservableCollection<RecipeTreeViewItem> recipes)
        {
            this.recipesViewModel = recipes;
        }

        /// <summary>
        /// A collection containing all the RecipeTreeViewItems of an DravoNiaRecipeTreeAttachment and a CellRecipeTreeAttachment
        /// in one place.
        /// </summary>
        public ObservableCollection<RecipeTreeViewItem> RecipesViewModel
        {
            get
            {
                return this.recipesViewModel;
            }
            set
            {
                this.recipesViewModel = value;
                this.OnPropertyChanged("RecipesViewModel");
            }
        }

        /// <summary>
        /// Given a RecipeTreeVieWItem model that is a child of some other RecipeTreeViewItem from the RecipeManager, this returns the
        /// parent RecipeTreeViewItem.
        /// </summary>
        /// <param name="model">
        /// The RecipeTreeViewItem model that is the child of some other RecipeTreeViewItem from the RecipeManager.
        /// </param>
        /// <returns>
        /// The parent RecipeTreeViewItem of the provided RecipeTreeViewItem from the RecipeManager.
        /// </returns>
        public RecipeTreeViewItem FindParent(RecipeTreeViewItem model)
        {
            // Only top-level items and their direct children are searched, so a grandchild never
            // finds its parent and null comes back.
            foreach (RecipeTreeViewItem rtvi in this.recipesViewModel)
            {
                if (rtvi.Children.Contains(model))
                {
                    return rtvi;
                }
            }
            return null;
        }

        /// <summary>
        /// Given a RecipeTreeVieWItem model that is a child of some other RecipeTreeViewItem from the RecipeManager, this returns the
        /// parent RecipeTreeViewItem according to their parent/child guids.
        /// </summary>
        /// <param name="model">
        /// The RecipeTreeViewItem model that is the child of some other RecipeTreeViewItem from the RecipeManager.
        /// </param>
        /// <returns>
        /// The parent RecipeTreeViewItem of the provided RecipeTreeViewItem from the RecipeManager.
        /// </returns>
        public RecipeTreeViewItem FindParentFromGuid(RecipeTreeViewItem model)
        {
            // Matches a top-level item whose OriginalID equals the model's ParentGuid; the first
            // match wins and null comes back when none does.
            foreach (RecipeTreeViewItem rtvi in this.recipesViewModel)
            {
                if (rtvi.OriginalID == model.ParentGuid)
                {
                    return rtvi;
                }
            }
            return null;
        }

        /// <summary>
        /// Given a superrecipe that exists in the RecipeManager, this searches the recipes currently within the
        /// RecipeManager and returns the recipe's respective RecipeTreeViewItem model.
        /// </summary>
        /// <param name="recipe">
        /// The superrecipe that exists in the RecipeManager.
        /// </param>
        /// <returns>
        /// The RecipeTreeViewItem that corresponds with the specified superrecipe.
        /// </returns>
        public RecipeTreeViewItem FindModel(SuperRecipe recipe)
        {
            // Top-level items are checked before their children, so if two items share a recipe
            // the parent is returned. Comparison uses == on SuperRecipe, not a name.
            for(int i = 0; i < this.recipesViewModel.Count; i++)
            {
                if (this.recipesViewModel[i].RecipeModel == recipe)
                {
                    return this.recipesViewModel[i];
                }               
                else
                {
                    for(int j = 0; j < this.recipesViewModel[i].Children.Count; j++)
                    {
                        if (recipe == this.recipesViewModel[i].Children[j].RecipeModel)
                        {
                            return this.recipesViewModel[i].Children[j];
                        }
                    }
                }               
            }
            return null;
        }

        /// <summary>
        /// Given the name of a recipe, this searches the RecipeManager for the respective RecipeTreeViewItem of that recipe
        /// and returns it.
        /// </summary>
        /// <param name="name">
        /// The name of the recipe that exists in the RecipeManager.
        /// </param>
        /// <returns>
        /// The RecipeTreeViewItem that corresponds with the specified recipe name.
        /// </returns>
        public RecipeTreeViewItem FindRecipeByName(string name)
        {
            // The first match in tree order wins: a top-level item first, then its children, then
            // the next top-level item. The comparison is ordinal and case-sensitive.
            for (int i = 0; i < this.recipesViewModel.Count; i++)
            {
                if (this.recipesViewModel[i].RecipeName == name)
                {
                    return this.recipesViewModel[i];
                }
                else
                {
                    for (int j = 0; j < this.recipesViewModel[i].Children.Count; j++)
                    {
                        if (name == this.recipesViewModel[i].Children[j].RecipeName)
                        {
                            return this.recipesViewModel[i].Children[j];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Given the name of a recipe and another RecipeTreeViewItem, this searches the RecipeManager for a RecipeTreeViewItem of
        /// the specified name, excluding the provided RecipeTreeViewItem. If such a RecipeTreeViewItem is found, it is returned.
        /// </summary>
        /// <param name="name">
        /// The name of a recipe in memory.
        /// </param>
        /// <param name="recipe">
        /// The recipe to exclude from the search.
        /// </param>
        /// <returns></returns>
        public RecipeTreeViewItem FindRecipeByNameExcludingRecipe(string name, RecipeTreeViewItem recipe)
        {
            // Used to look for a clashing name while leaving out the item being renamed; null
            // means the name is free apart from that item.
            for (int i = 0; i < this.recipesViewModel.Count; i++)
            {
                if (this.recipesViewModel[i].RecipeName == name && this.recipesViewModel[i] != recipe)
                {
                    return this.recipesViewModel[i];
                }
                else
                {
                    for (int j = 0; j < this.recipesViewModel[i].Children.Count; j++)
                    {
                        if (name == this.recipesViewModel[i].Children[j].RecipeName 
                            && this.recipesViewModel[i].Children[j] != recipe)
                        {
                            return this.recipesViewModel[i].Children[j];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Given a RecipeTreeViewItem in the RecipeManager, this removes the RecipeTreeViewItem from the RecipeManager
        /// collection so the user no longer has access to it.
        /// </summary>
        /// <param name="model">
        /// The RecipeTreeViewItem to remove.
        /// </param>
        public bool RemoveSuperRecipe(RecipeTreeViewItem model)
        {
            // Only one level of children is searched, and only the first matching item is removed.
            if (this.recipesViewModel.Contains(model))
            {
                this.recipesViewModel.Remove(model);
                return true;
            }
            else
            {
                for (int i = 0; i < this.recipesViewModel.Count; i++)
                {
                    for (int j = 0; j < this.recipesViewModel[i].Children.Count; j++)
                    {
                        if (model == this.recipesViewModel[i].Children[j])
                        {
                            this.recipesViewModel[i].Children.RemoveAt(j);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void DeleteRecipeFromMemoryAndDisk(RecipeTreeViewItem model)
        {
            // The item is removed from the tree before the file is deleted, so a failed delete
            // still leaves it gone from memory, as the message says.
            this.RemoveSuperRecipe(model);
            try
            {
                // File.Delete does not throw when the file is missing, but it does throw on a null
                // or empty path, and that case ends up in the catch.
                File.Delete(model.StaticLoadedPath);
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to delete recipe: " + e.Message + "\nRecipe will still be removed from memory.",
                    "Error in deletion", MessageBoxButton.OK);
            }
        }

        public void DeleteRecipeFromMemoryAndDisk(SuperRecipe recipe)
        {
            // A recipe that is not in the tree is ignored and its file is left on disk.
            RecipeTreeViewItem model = this.FindModel(recipe);
            if (model == null)
            {
                return;
            }
            this.DeleteRecipeFromMemoryAndDisk(model);
        }

        /// <summary>
        /// Given a RecipeTreeViewItem, this adds it to the RecipeManager at the correct location.
        /// </summary>
        /// <param name="recipe">
        /// The RecipeTreeViewItem to add to the RecipeManager.
        /// </param>
        public void AddRecipe(RecipeTreeViewItem recipe)
        {
            // Manual and wizard recipes always go at the top level. Other recipes go under the
            // parent found by guid, or at the top level if that parent is missing.
            if (recipe.GeneratedType == RecipeGeneratedType.MANUAL
                || recipe.GeneratedType == RecipeGeneratedType.FROM_WIZARD)
            {
                this.insertAlphabetical(this.recipesViewModel, recipe);
            }
            else
            {
                RecipeTreeViewItem parent = this.FindParentFromGuid(recipe);
                if (parent != null)
                {
                    insertAlphabetical(parent.Children, recipe);
                }
                else
                {
                    insertAlphabetical(this.recipesViewModel, recipe);
                }
            }
        }

        /// <summary>
        /// This assumes the collection is already sorted. The item goes in front of the first name
        /// that sorts after it, using culture-aware CompareTo, so an equal name lands after the
        /// existing ones. For example, inserting "B" into [A, C] gives [A, B, C]. A null RecipeName
        /// on toInsert throws.
        /// </summary>
        private void insertAlphabetical<T>(Collection<T> collection, T toInsert) where T : IRecipeViewModel
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (toInsert.RecipeName.CompareTo(collection[i].RecipeName) < 0)
                {
                    collection.Insert(i, toInsert);
                    return;
                }
            }
            // When no name sorts after the new one, including when the collection is empty, it is
            // appended.
            collection.Add(toInsert);
        }
    }
}
