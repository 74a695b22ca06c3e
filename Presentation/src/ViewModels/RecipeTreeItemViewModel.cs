/*
 * Builds a view-model tree that mirrors a recipe and its nested sub-recipes. When the wrapped
 * IRecipe is an IRecipeCollection, the constructor recursively creates one child item per
 * sub-recipe and sets each child's parent. Children are exposed read-only, so structural edits go
 * through AddChild and RemoveChild, which update both the item list and the collection model. On
 * an item that is not a collection, those methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels
{
    /// <summary>
    /// ViewModel for an item of a recipe tree.
    /// </summary>
    public class RecipeTreeItemViewModel : ViewModelBase
    {
        #region Fields
        public const string IsRootKey = "IsRoot";
        public const string IsLeafKey = "IsLeaf";
        public const string RecipeNameKey = "RecipeName";

        private IRecipe model;
        private IRecipeCollection collectionModel;
        private ObservableCollection<RecipeTreeItemViewModel> children;
        private ReadOnlyObservableCollection<RecipeTreeItemViewModel> readonlyChildren;
        #endregion Fields
        #region Properties
        public IRecipe Model { get { return model; } }

        public RecipeTreeItemViewModel Parent { get; private set; }
        public ReadOnlyObservableCollection<RecipeTreeItemViewModel> Children { get { return readonlyChildren; } }

        public RecipeTreeItemViewModel Root { get { return IsRoot ? this : Parent.Root; } }
        public bool IsRoot { get { return Parent == null; } }
        /// <summary>
        /// True both for recipes that are not collections and for collections with no sub-recipes.
        /// </summary>
        public bool IsLeaf { get { return children.Count <= 0; } }
        public bool IsCollection { get { return collectionModel != null; } }

        /// <summary>
        /// Raises a notification only when the name actually changes; assigning the same name does
        /// nothing.
        /// </summary>
        public string RecipeName { get { return model.Name; } set { if (model.Name != value) { model.Name = value; OnPropertyChanged(RecipeNameKey); } } }

        #endregion Properties
        #region Constructors
        public RecipeTreeItemViewModel(IRecipe model)
        {
            this.model = model;
            children = new ObservableCollection<RecipeTreeItemViewModel>();
            readonlyChildren = new ReadOnlyObservableCollection<RecipeTreeItemViewModel>(children);

            // The assignment caches the collection cast, which IsCollection and the child methods
            // rely on.
            if ((collectionModel = model as IRecipeCollection) != null)
                foreach (var subModel in collectionModel.SubRecipes)
                    children.Add(new RecipeTreeItemViewModel(subModel, this));
        }

        private RecipeTreeItemViewModel(IRecipe model, RecipeTreeItemViewModel parent)
            : this(model)
        {
            Parent = parent;
        }
        #endregion Constructors
        #region Methods
        public void AddChild(RecipeTreeItemViewModel add)
        {
            // Only an item with no parent is accepted, so an item must be removed from its old
            // parent before it can be added here.
            if (IsCollection && add.IsRoot)
            {
                children.Add(add);
                add.Parent = this;
                collectionModel.Add(add.model);
            }
        }

        public void AddChild(RecipeTreeItemViewModel add, int index)
        {
            if (IsCollection)
            {
                // Unlike the overload above, this one does not check IsRoot; an index greater than
                // the current count makes Insert throw.
                children.Insert(index, add);
                add.Parent = this;
                collectionModel.Add(add.model);
            }
        }


        public void RemoveChild(RecipeTreeItemViewModel remove)
        {
            if (IsCollection)
            {
                children.Remove(remove);
                // Clearing Parent makes the removed item a root again, so it can then be passed to
                // AddChild(add).
                remove.Parent = null;
                collectionModel.Remove(remove.model);
            }
        }
        #endregion Methods

    }
}
