/*
 * Drives a setup view that decides which recipe lists belong to a switchable recipe as its
 * alternatives and which stay among the main lists. Both sides are view-model wrappers held in
 * private collections and exposed read-only; each move or swap updates those collections and the
 * SwitchableRecipe model, and may call the import or remove callback for the main side. After each
 * change it recomputes CanRemove and calls the tree refresh action given by the caller.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Recipe;
using System;

namespace ValbeVio.Presentation.ViewModels
{
	public class SwitchableRecipeSetupViewModel : ViewModelBase
	{
		public const string
			PrimaryRecipeKey = "PrimaryRecipe",
			CanRemoveKey = "CanRemove",
			RecipeNameKey = "RecipeName";



		private SwitchableRecipe model;
		private RecipeTreeItemViewModel primaryRecipe;
		private bool canRemove;
		private ObservableCollection<RecipeTreeItemViewModel> alternatives;
		private ReadOnlyObservableCollection<RecipeTreeItemViewModel> readonlyAlternatives;
		private ObservableCollection<RecipeTreeItemViewModel> mainItems;
		private ReadOnlyObservableCollection<RecipeTreeItemViewModel> readonlyMainItems;
		/// <summary>
		/// Callbacks supplied by the caller; the constructor's export argument is stored as remove.
		/// </summary>
		private RecipeUIHack import, remove;
		private Action updateTreeView;



		public SwitchableRecipeSetupViewModel(SwitchableRecipe recipe, IEnumerable<RecipeList> mainList, RecipeUIHack import, RecipeUIHack export, Action updateTreeView)
		{
			this.model = recipe;
			this.alternatives = new ObservableCollection<RecipeTreeItemViewModel>();
			this.readonlyAlternatives = new ReadOnlyObservableCollection<RecipeTreeItemViewModel>(alternatives);
			foreach (RecipeList l in recipe.SubLists)
			{
				alternatives.Add(new RecipeTreeItemViewModel(l));
			}
			// Works only because alternatives is already filled; if no wrapper matches, the setter
			// rejects the null result and primaryRecipe stays null.
			PrimaryRecipe = alternatives.FirstOrDefault(item => item.Model == model.SelectedRecipe);
			this.mainItems = new ObservableCollection<RecipeTreeItemViewModel>();
			this.readonlyMainItems = new ReadOnlyObservableCollection<RecipeTreeItemViewModel>(mainItems);
			foreach (RecipeList l in mainList)
			{
				// Lists that already contain this switchable recipe are left out of the main
				// items.
				if (!l.Contains(recipe))
				{
					mainItems.Add(new RecipeTreeItemViewModel(l));
				}
			}
			this.import = import;
			this.remove = export;
			this.updateTreeView = updateTreeView;
			updateCanRemove();
		}



		public System.Collections.ObjectModel.ReadOnlyObservableCollection<RecipeTreeItemViewModel> Alternatives
		{
			get { return readonlyAlternatives; }
		}

		public System.Collections.ObjectModel.ReadOnlyObservableCollection<RecipeTreeItemViewModel> MainItems
		{
			get { return readonlyMainItems; }
		}

		public RecipeTreeItemViewModel PrimaryRecipe
		{
			get { return primaryRecipe; }
			set
			{
				// Only a current alternative can become primary; any other value, including null,
				// is ignored without notice.
				if (!alternatives.Contains(value))
				{
					return;
				}
				if (primaryRecipe != value)
				{
					primaryRecipe = value;
					// Writing the model's selection keeps the switchable recipe in step with the
					// chosen wrapper.
					model.SelectedRecipe = primaryRecipe.Model as RecipeList;
					OnPropertyChanged(PrimaryRecipeKey);
				}
			}
		}

		public bool CanRemove
		{
			get { return canRemove; }
			private set
			{
				if (canRemove != value)
				{
					canRemove = value;
					OnPropertyChanged(CanRemoveKey);
				}
			}
		}

		public string RecipeName
		{
			get { return model.Name; }
		}



		public void Move(RecipeTreeItemViewModel moving, RecipeTreeItemViewModel destination)
		{
			bool movingIsAlternativeList = IsAlternative(moving);
			bool destinationIsAlternativeList = IsAlternative(destination);
			// Alternative onto alternative: a top-level alternative is taken out of the model and
			// nested under the destination wrapper.
			if (movingIsAlternativeList && destinationIsAlternativeList && moving.IsRoot)
			{
				model.RemoveList((moving.Model as RecipeList));
				alternatives.Remove(moving);
				destination.AddChild(moving);
			}
			else if (!movingIsAlternativeList && destinationIsAlternativeList)
			{
				// Main item onto an alternative: a top-level one leaves the main items and goes
				// through remove, while a nested one is only detached from its parent.
				if (moving.IsRoot)
				{
					mainItems.Remove(moving);
					remove(moving.Model);
				}
				else
				{
					moving.Parent.RemoveChild(moving);
				}
				// Either way it becomes a top-level alternative and is added to the model.
				alternatives.Add(moving);
				model.AddList(moving.Model as RecipeList);
			}
			// Any other pairing changes nothing, yet CanRemove and the tree are still refreshed.
			updateCanRemove();
			updateTreeView();
		}

		private void updateCanRemove()
		{
			// Removal is allowed only while more than one alternative remains; e.g. two
			// alternatives give true, one gives false.
			CanRemove = (Alternatives.Count > 1);
		}

		public void Swap(RecipeTreeItemViewModel moving)
		{
			bool movingIsAlternativeList = IsAlternative(moving);
			if (movingIsAlternativeList)
			{
				if (moving.Model == model.SelectedRecipe)
				{
					// A leaving selected alternative passes the selection to the previous index,
					// or to the next when it is first; e.g. index 0 of three becomes index 1.
					if (model.SelectedRecipeIndex > 0)
					{
						model.SelectedRecipeIndex -= 1;
					}
					else
					{
						model.SelectedRecipeIndex += 1;
					}
					PrimaryRecipe = alternatives.FirstOrDefault(item => item.Model == model.SelectedRecipe);
				}
				// Removal comes after reselecting, so PrimaryRecipe can still find the new choice
				// among the alternatives.
				model.RemoveList(moving.Model as RecipeList);
				alternatives.Remove(moving);
				mainItems.Add(moving);
				import(moving.Model);
			}
			else
			{ //moving is main list
				mainItems.Remove(moving);
				alternatives.Add(moving);
				model.AddList(moving.Model as RecipeList);
				remove(moving.Model);
			}
			updateCanRemove();
			updateTreeView();
		}

		private bool IsAlternative(RecipeTreeItemViewModel item)
		{
			return alternatives.Contains(item);
		}

		private bool IsMain(RecipeTreeItemViewModel item)
		{
			return mainItems.Contains(item);
		}

	}
}
