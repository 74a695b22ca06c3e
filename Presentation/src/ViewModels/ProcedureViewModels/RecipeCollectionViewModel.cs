namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Linq;
    using ValbeVio.Presentation.Interfaces;
    using ValbeVio.Presentation.Support;
    using DravoNia.Imaging;
    using DravoNia.Recipe;
    using DravoNia.Recipe.Models;

    /// <summary>
    /// Groups sub-recipe view models, passes shared settings down to them and gathers their state
    /// and messages into one place.
    /// </summary>
    public class RecipeCollectionViewModel : RecipeViewModelBase, IRecipeCollectionViewModel
    {
        #region Fields

        /// <summary>
        /// Backing field for <see cref="FlattenedRecipeViews"/>
        /// </summary>
        private ObservableCollection<IRecipeViewModel> flattenedRecipeViews;

        /// <summary>
        /// Backing field for <see cref="IsRoot"/>
        /// </summary>
        private bool isRoot;

        /// <summary>
        /// Backing field for <see cref="TopLevelRecipes"/>
        /// </summary>
        private ObservableCollection<IRecipeViewModel> topLevelRecipes;

        /// <summary>
        /// Backing field for <see cref="Messages"/> property.
        /// </summary>
        private ObservableCollection<MessageViewModel> messages;

        /// <summary>
        /// Backing field for <see cref="Messages"/> property.
        /// </summary>
        private ReadOnlyObservableCollection<MessageViewModel> readOnlyMessages;

        #endregion

        /// <summary>
        /// Gets the collection this viewmodel represents
        /// </summary>
        public IRecipeCollection CollectionModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="FlattenedRecipeViews"/> property.  This observable collection contains the <see cref="IRecipeViewModel"/>s for the 
        /// sub-recipes of <see cref="CollectionModel"/>.
        /// </summary>
        /// <value>The <see cref="FlattenedRecipeViews"/> property.</value>
        public ObservableCollection<IRecipeViewModel> FlattenedRecipeViews
        {
            // Holds the leaf recipes, with any nested collections replaced by their own flattened
            // lists.
            get { return this.flattenedRecipeViews; }
            private set
            {
                if (!Equals(value, this.flattenedRecipeViews))
                {
                    this.flattenedRecipeViews = value;
                    // The name raised, "RecipeViews", differs from this property's name, so
                    // bindings to FlattenedRecipeViews are not told of a new value.
                    this.OnPropertyChanged("RecipeViews");
                }
            }
        }

        /// <summary>
        /// Holds only the direct children; nested collections appear here as single items.
        /// </summary>
        public ObservableCollection<IRecipeViewModel> TopLevelRecipes
        {
            get { return this.topLevelRecipes; }
            private set
            {
                if (!Equals(value, this.topLevelRecipes))
                {
                    this.topLevelRecipes = value;
                    this.OnPropertyChanged("TopLevelRecipes");
                }
            }
        }

        public override IRecipe RecipeModel
        {
            // The collection model itself serves as this view model's recipe.
            get { return this.CollectionModel; }
        }

        public float ApplicationProgress { get; set; }

        /// <summary>
        /// Gets or sets the image data source for the recipe being modified.
        /// </summary>
        /// <value>The image data source for the recipe being modified.</value>
        public override IFieldListSource TargetImage
        {
            get
            {
                return base.TargetImage;
            }

            set
            {
                // The base value is set first, then each top-level child gets it; nested
                // collections pass it on further through their own override.
                base.TargetImage = value;

                // TopLevelRecipes is filled in the constructor, so this loop never meets a null
                // collection once built.
                foreach (IRecipeViewModel loTopLevelRecipeView in this.TopLevelRecipes)
                    loTopLevelRecipeView.TargetImage = value;
            }
        }

        /// <summary>
        /// A read-only wrapper over the gathered messages, so binders see changes but cannot edit
        /// the list.
        /// </summary>
        public override ReadOnlyObservableCollection<MessageViewModel> Messages
        {
            get { return this.readOnlyMessages; }
        }

        public override RecipeDependencyGraph BindingTable
        {
            get { return base.BindingTable; }
            set
            {
                // Each child receives the same dependency graph so bindings across recipes resolve
                // against one table.
                base.BindingTable = value;

                foreach (IRecipeViewModel loTopLevelRecipeView in this.TopLevelRecipes)
                    loTopLevelRecipeView.BindingTable = value;
            }
        }

        public override WizardDisplaySettingsViewModel DisplaySettings
        {
            get { return base.DisplaySettings; }
            set
            {
                // Here children get the settings before the base does, the reverse of the other
                // setters.
                foreach (IRecipeViewModel loTopLevelRecipeView in this.TopLevelRecipes)
                    loTopLevelRecipeView.DisplaySettings = value;

                base.DisplaySettings = value;
            }
        }

        /// <summary>
        /// Initializes an IRecipeCollectionViewModel given an IRecipeCollection model and a factory to create it's subrecipes
        /// </summary>
        /// <param name="collectionModel">The backing model for the recipe collection view model</param>
        /// <param name="subRecipeCreator">An object to create the viewmodels for each of the subrecipes in the collection</param>
        public RecipeCollectionViewModel(IRecipeCollection collectionModel, IRecipeViewModelFactory subRecipeCreator, bool isRoot = false)
        {
            // Store reference to the wrapped IRecipeCollection
            this.CollectionModel = collectionModel;

            // Initialize message collection and readonly wrapper
            this.messages = new ObservableCollection<MessageViewModel>();
            // The wrapper is created once over the same list, so later Adds and Removes on
            // messages show through it.
            this.readOnlyMessages = new ReadOnlyObservableCollection<MessageViewModel>(this.messages);
            this.isRoot = isRoot;

            // generate a RecipeViewModel for each of the recipes in the collection and store them in the RecipeViews collection
            // each RecipeViewModel must be built by the passed subRecipeCreator factory, since different implementations may be
            // created depending on context the collection is used in.
            this.topLevelRecipes = new ObservableCollection<IRecipeViewModel>(this.getRecipeViews(collectionModel.SubRecipes, subRecipeCreator));

            // Flatten recipe views
            this.flattenedRecipeViews = getFlattenedViews(topLevelRecipes);

            // The root is always modifiable; any other collection is modifiable only if some child
            // is.
            this.IsModifiable = isRoot || topLevelRecipes.Any(subRecipe => subRecipe.IsModifiable);
            // With no children these are false, as Any is false on an empty list.
            this.IsWizardUpdateable = topLevelRecipes.Any(subRecipe => subRecipe.IsWizardUpdateable);

            // Handlers are attached after the first values are set, so those values raise no child
            // events here.
            foreach (IRecipeViewModel subRecipe in topLevelRecipes)
                subRecipe.PropertyChanged += this.topRecipe_PropertyChanged;
        }

        /// <summary>
        /// Recomputes the combined flags when a child reports a change to one of them; other
        /// properties are ignored.
        /// </summary>
        private void topRecipe_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case IsModifiableKey:
                    this.IsModifiable = this.isRoot || this.topLevelRecipes.Any(subRecipe => subRecipe.IsModifiable);
                    return;
                case IsModifiedKey:
                    // Modified as soon as any child is, cleared only when none is.
                    this.IsModified = this.topLevelRecipes.Any(subRecipe => subRecipe.IsModified);
                    return;
                case IsWizardUpdateableKey:
                    this.IsWizardUpdateable = this.topLevelRecipes.Any(subRecipe => subRecipe.IsWizardUpdateable);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Creates each child view model, hooks its change events and copies its current messages
        /// into this collection.
        /// </summary>
        private List<IRecipeViewModel> getRecipeViews(IEnumerable<IRecipe> recipeModels, IRecipeViewModelFactory subRecipeCreator)
        {
            var subViews = new List<IRecipeViewModel>();

            // generate a RecipeViewModel for each of the recipes in the collection and store them in the RecipeViews collection
            // each RecipeViewModel must be built by the passed subRecipeCreator factory, since different implementations may be
            // created depending on context the collection is used in.
            foreach (IRecipe subRecipe in recipeModels)
            {
                // The factory provides the RecipeViewModelBase to display each sub recipe
                var subView = subRecipeCreator.CreateViewModel(subRecipe);

                if (subView != null)
                {
                    subViews.Add(subView);

                    // A child's parameter or layout change is passed upward through this
                    // collection's own notifications.
                    subView.CacheDependentPropertyChanged += this.SubRecipeParameterChanged;
                    subView.LayoutDependentPropertyChanged += this.SubRecipeLayoutChanged;

                    // Each topmost recipe's messages must be available in this VM
                    ((INotifyCollectionChanged)subView.Messages).CollectionChanged += this.SynchMessages;
                    foreach (MessageViewModel message in subView.Messages)
                        this.messages.Add(message);
                }
            }
            return subViews;
        }

        /// <summary>
        /// Mirrors a child's message additions and removals into the combined list.
        /// </summary>
        private void SynchMessages(object sender, NotifyCollectionChangedEventArgs e)
        {
            WPFUtil.HandleCollectionEvents<MessageViewModel>(
                e,
                message => this.messages.Add(message),
                message => this.messages.Remove(message));
        }

        /// <summary>
        /// Nested collections contribute their already flattened lists, so any depth comes out as
        /// one flat list of leaves.
        /// </summary>
        private ObservableCollection<IRecipeViewModel> getFlattenedViews(IEnumerable<IRecipeViewModel> recipesToFlatten)
        {
            var flattened = new ObservableCollection<IRecipeViewModel>();

            // flatten any embedded collection recipes
            foreach (var recipe in recipesToFlatten)
            {
                var innerCollection = recipe as IRecipeCollectionViewModel;
                if (innerCollection != null)
                {
                    foreach (var flatViewModel in innerCollection.FlattenedRecipeViews)
                    {
                        flattened.Add(flatViewModel);
                    }
                }
                else
                {
                    flattened.Add(recipe);
                }
            }

            return flattened;
        }

        /// <summary>
        /// Save and revert act on the leaf recipes only, covering nested ones once each.
        /// </summary>
        public override void SaveState()
        {
            foreach (var viewmodel in flattenedRecipeViews)
            {
                viewmodel.SaveState();
            }
        }

        public override void RevertState()
        {
            foreach (var viewmodel in flattenedRecipeViews)
            {
                viewmodel.RevertState();
            }
        }

        /// <summary>
        /// The base refreshes first, then each child, and nested collections recurse through their
        /// own override.
        /// </summary>
        public override void RefreshProperties()
        {
            base.RefreshProperties();

            foreach (IRecipeViewModel loTopRecipeView in this.TopLevelRecipes)
                loTopRecipeView.RefreshProperties();
        }

        /// <summary>
        /// Inform the viewmodel and its parents that properties have been modied
        /// </summary>
        private void SubRecipeParameterChanged(object sender, EventArgs e)
        {
            // The sender is marked modified before the change is passed on, which in turn can
            // update this collection's IsModified through the child's event.
            if (sender is IRecipeViewModel)
            {
                ((IRecipeViewModel)sender).IsModified = true;
            }
            
            this.NotifyCacheDependentPropertyChanged();
        }

        /// <summary>
        /// Inform the viewmodel and its parents that the layout has changed
        /// </summary>
        private void SubRecipeLayoutChanged(object sender, EventArgs e)
        {
            this.NotifyLayoutDependentPropertyChanged();
        }
    }
}
