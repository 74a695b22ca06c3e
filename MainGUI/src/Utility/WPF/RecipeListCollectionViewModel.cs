/*
 * Holds the ordered recipe collection view models shown in a panel and which one is selected,
 * exposed to bindings through a read-only wrapper over a private ObservableCollection. The
 * selection is stored only as an index; SelectedRecipe reads through that index and, when set,
 * first adds a view model that is not yet listed. Removing and moving entries recompute the index
 * so it keeps pointing at the same view model when that one stays in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVio.Presentation.Interfaces;
using System.Collections.ObjectModel;
using DravoNia.Utility;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.Utility.WPF
{
	public class RecipeListCollectionViewModel : DravoNia.Utility.ViewModelBase
	{
		#region Keys
		public const string SelectedRecipeKey = "SelectedRecipe";
		#endregion

		#region Fields
		private ObservableCollection<IRecipeCollectionViewModel> collections;
		private ReadOnlyObservableCollection<IRecipeCollectionViewModel> readonlyCollections;
		private int selectedRecipeIndex = -1;
		#endregion

		public ReadOnlyObservableCollection<IRecipeCollectionViewModel> Collections
		{
			get { return readonlyCollections; }
		}

		public int SelectedRecipeIndex
		{
			get { return selectedRecipeIndex; }
			set
			{
				// Any out-of-range value clears the selection to -1; both the index and the
				// SelectedRecipe key are raised so bindings to either refresh.
				if (!isValidIndex(value)) { value = -1; }
				if (selectedRecipeIndex != value)
				{
					selectedRecipeIndex = value;
					OnPropertyChanged("SelectedRecipeIndex");
					OnPropertyChanged(SelectedRecipeKey);
				}
			}
		}
		private bool isValidIndex(int value)
		{
			return value >= 0 && value < Collections.Count;
		}
		public IRecipeCollectionViewModel SelectedRecipe
		{
			get
			{
				if (selectedRecipeIndex >= 0 && selectedRecipeIndex < Collections.Count)
				{
					return Collections[selectedRecipeIndex];
				}
				else { return null; }
			}
			set
			{
				if (value != null)
				{
					// AddRecipes may skip this view model when its collection model is already
					// shown; IndexOf then gives -1, which clears the selection.
					if (!Collections.Contains(value))
					{
						AddRecipes(new IRecipeCollectionViewModel[] { value });
					}

					int index = Collections.IndexOf(value);
					if (selectedRecipeIndex != index)
					{
						SelectedRecipeIndex = index;
					}
				}
				else
				{
					SelectedRecipeIndex = -1;
				}
			}
		}
		#region Constructors
		public RecipeListCollectionViewModel()
		{
			collections = new ObservableCollection<IRecipeCollectionViewModel>();
			readonlyCollections = new ReadOnlyObservableCollection<IRecipeCollectionViewModel>(collections);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds recipes to be displayed in the Recipe List/Graph panel. Each top-level recipe of an added collection
		/// is given a new WizardDisplaySettingsViewModel instance.
		/// 
		/// Recipes that already exist in the list, or whose collection model is already shown, are skipped.
		/// </summary>
		public void AddRecipes(params IRecipeCollectionViewModel[] toAdd)
		{
			foreach (var recipe in toAdd)
			{
				// Skips a view model already listed or one whose CollectionModel equals some
				// entry's RecipeModel; only entries that are actually added get new display
				// settings.
				if (Collections.Contains(recipe) || ContainsRecipe(recipe.CollectionModel)) { continue; }

				collections.Add(recipe);
				foreach (var top in recipe.TopLevelRecipes)
				{
					top.DisplaySettings = new WizardDisplaySettingsViewModel();
				}
			}
		}
		public void RemoveRecipes(params IRecipeCollectionViewModel[] toRemove)
		{
			// Clears the selection if it is being removed; otherwise the selected view model is
			// set again afterwards so its index is recomputed, e.g. selected at 3 with entry 0
			// removed becomes 2.
			if (SelectedRecipe != null && ArrayUtil.Contains(toRemove, SelectedRecipe)) { SelectedRecipe = null; }

			var currentSelected = SelectedRecipe;
			foreach (var recipe in toRemove)
			{
				collections.Remove(recipe);
			}
			SelectedRecipe = currentSelected;
		}
		public void MoveRecipe(int startIndex, int destinationIndex)
		{
			if (startIndex == destinationIndex || !isValidIndex(startIndex) || !isValidIndex(destinationIndex)) { return; }

			var selected = SelectedRecipe;
			collections.Move(startIndex, destinationIndex);
			// Set on the field, so no change notification is raised; with nothing selected
			// IndexOf(null) keeps it at -1.
			selectedRecipeIndex = Collections.IndexOf(selected);
		}
		public bool ContainsRecipe(IRecipeCollectionViewModel recipe)
		{
			return Collections.Contains(recipe);
		}
		public bool ContainsRecipe(IRecipeCollection recipe)
		{
			return GetViewModel(recipe) != null;
		}

		public IRecipeCollectionViewModel GetViewModel(IRecipeCollection recipe)
		{
			foreach (var vm in Collections)
			{
				if (vm.RecipeModel == recipe)
				{
					return vm;
				}
			}
			return null;
		}
		public void SelectFirstRecipeWithName(string recipeName)
		{
			// No match leaves the current selection unchanged.
			if (Collections.Any(vm => vm.RecipeName == recipeName))
			{
				SelectedRecipe = Collections.First(vm => vm.RecipeName == recipeName);
			}
		}
		#endregion
	}
}
