/*
 * Presents a switchable recipe as a set of alternative recipe view models, one per sub-list, with
 * one selected through the model's SelectedRecipeIndex. The selected alternative receives the
 * shared display settings and binding table, and its wizard-updateable flag is mirrored here
 * through a subscription that moves with the selection. Adding or removing wrappers in
 * Alternatives is copied into the model's sub-lists, and cache-dependent changes in any
 * alternative mark this recipe modified. Modifiability comes from comparing the display view level
 * with the visibility of this recipe and of the selected alternative.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using DravoNia.Recipe;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Utility;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using DravoNia.Recipe.Models;

namespace ValbeVio.Presentation.ViewModels
{
	public class SwitchableRecipeViewModel : RecipeViewModelBase
	{
		private SwitchableRecipe model;
		private ObservableCollection<IRecipeCollectionViewModel> alternatives;
		/// <summary>
		/// Index captured by SaveState and restored by RevertState.
		/// </summary>
		private int savedIndex;

		public IRecipeCollection CollectionModel
		{
			get { return model; }
		}

		public override IRecipe RecipeModel
		{
			get { return model; }
		}

		public int SelectedRecipeIndex
		{
			get { return model.SelectedRecipeIndex; }
			set
			{
				if (model.SelectedRecipeIndex != value)
				{
					// Moving from one out-of-range index to another does nothing; e.g. -1 to 5
					// with three alternatives returns early.
					if (!isValidIndex(SelectedRecipeIndex) && !isValidIndex(value)) { return; }

					// remove event handler to current SelectedRecipe (pre-change)
					if (SelectedRecipe != null)
					{
						// The outgoing alternative drops the shared settings so only the selected
						// one holds them.
						SelectedRecipe.DisplaySettings = null;
						SelectedRecipe.PropertyChanged -= SelectedRecipe_PropertyChanged;
					}

					// An out-of-range target such as 7 is stored as -1, leaving no selection.
					if (!isValidIndex(value))
					{
						model.SelectedRecipeIndex = -1;
					}
					else
					{
						model.SelectedRecipeIndex = value;
					}

					// add event handler to current SelectedRecipe (post-change)
					if (SelectedRecipe != null)
					{
						SelectedRecipe.DisplaySettings = DisplaySettings;
						SelectedRecipe.PropertyChanged += SelectedRecipe_PropertyChanged;

						IsWizardUpdateable = SelectedRecipe.IsWizardUpdateable;
					}
					else
					{
						// Without a selection the wizard is reported as not updateable.
						IsWizardUpdateable = false;
					}

					// Raises four notifications, each followed by a cache-dependent event.
					OnCacheDependentPropertyChanged("SelectedRecipeIndex",
					                                "SelectedRecipe",
					                                "SelectedFlattenedRecipes",
					                                "Messages");
				}
			}
		}

		private void SelectedRecipe_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case IsWizardUpdateableKey:
					IsWizardUpdateable = SelectedRecipe.IsWizardUpdateable;
					break;
			}
		}

		public IRecipeCollectionViewModel SelectedRecipe
		{
			get 
			{
				if (isValidIndex(SelectedRecipeIndex))
					return alternatives[SelectedRecipeIndex];
				return null;
			}
			set 
			{
				// Only existing alternatives can be selected; any other value, null included,
				// throws.
				if (!alternatives.Contains(value))
				{
					throw new NotImplementedException("No support yet for adding recipes");
				}
				else
				{
					SelectedRecipeIndex = alternatives.IndexOf(value);
				}                
			}
		}

		public ObservableCollection<IRecipeCollectionViewModel> Alternatives 
		{
			get { return alternatives; }
			set 
			{
				if (alternatives != value) 
				{
					alternatives = value;
					OnPropertyChanged("Alternatives");
				}
			}
		}

		public ObservableCollection<IRecipeViewModel> SelectedFlattenedRecipes
		{
			get { return SelectedRecipe.FlattenedRecipeViews; }
		}
		
        public override IFieldListSource TargetImage
        {
			get { return base.TargetImage; }
			set
			{
				// The target image goes to every alternative, not only the selected one.
				base.TargetImage = value;
				foreach (IRecipeViewModel recipe in Alternatives)
					recipe.TargetImage = value;
			} 
		}        

		public override void SaveState() 
		{
			savedIndex = SelectedRecipeIndex;
			foreach (IRecipeViewModel recipe in alternatives) 
			{
				recipe.SaveState();
			}
		}

		public override void RevertState() 
		{
			// Restoring goes through the setter so subscriptions and settings follow the restored
			// selection.
			SelectedRecipeIndex = savedIndex;
			foreach (IRecipeViewModel recipe in alternatives)
			{
				recipe.RevertState();
			}
		}

		public override ReadOnlyObservableCollection<MessageViewModel> Messages
		{
			get
			{
				return SelectedRecipe.Messages;
			}
		}

		public override RecipeDependencyGraph BindingTable 
		{
			get { return base.BindingTable; }
			set 
			{ 
				base.BindingTable = value;
				SelectedRecipe.BindingTable = value;
			}
		}

		public override WizardDisplaySettingsViewModel DisplaySettings 
		{
			get { return base.DisplaySettings; }
			set 
			{
				// The selected alternative gets the settings before the base setter subscribes to
				// them.
				SelectedRecipe.DisplaySettings = value;
				base.DisplaySettings = value;

				// Registers this recipe's visibility, and the selected one's too when this
				// recipe's visibility is not negative.
				DisplaySettings.RegisterView(RecipeModel.Visibility);

				if ((int) RecipeModel.Visibility > -1) 
				{
					DisplaySettings.RegisterView(SelectedRecipe.RecipeModel.Visibility);
				}
				
				IsModifiable = updateIsModifiable();
			}
		}

		public SwitchableRecipeViewModel(SwitchableRecipe Model, IRecipeViewModelFactory factory) 
		{
			// Alternatives are built before SelectedRecipe is read, since that property indexes
			// into them.
			model = Model;
			alternatives = initAlternatives(model, factory);
			// Subscribed after building, so the initial wrappers are not added to the model a
			// second time.
			alternatives.CollectionChanged += alternatives_CollectionChanged;	

			IsModifiable = true;
			IsWizardUpdateable = SelectedRecipe.IsWizardUpdateable;
		}

		private ObservableCollection<IRecipeCollectionViewModel> initAlternatives(SwitchableRecipe baseRecipe, IRecipeViewModelFactory factory) 
		{
			var resultList = new ObservableCollection<IRecipeCollectionViewModel>();
			foreach (var item in baseRecipe.SubLists) 
			{
				// Each factory product is used as a collection view model, and its cache events
				// are forwarded through this one.
				IRecipeCollectionViewModel modelView = factory.CreateViewModel(item) as IRecipeCollectionViewModel;
				modelView.CacheDependentPropertyChanged += cacheDependentPropertyOnSubRecipeChanged;
				resultList.Add(modelView);
			}
			return resultList;
		}

		/// <summary>
		/// Keeps the model's sub-lists in step with Alternatives; removing the wrapper of the
		/// selected recipe throws.
		/// </summary>
		private void alternatives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null) 
			{
				foreach (IRecipeCollectionViewModel item in e.NewItems) 
				{
					model.AddList(item.CollectionModel as RecipeList);
				}
			}

			if (e.OldItems != null) 
			{
				foreach (IRecipeCollectionViewModel item in e.OldItems) 
				{
					RecipeList toRemove = item.CollectionModel as RecipeList;

					if (toRemove == model.SelectedRecipe) { throw new NotImplementedException("Should not remove the currently selected recipe"); }

					model.RemoveList(toRemove);
				}
			}
		}

		private void cacheDependentPropertyOnSubRecipeChanged(object sender, EventArgs e)
		{
			// A cache-dependent change in any alternative is re-raised here and marks this recipe
			// modified.
			NotifyCacheDependentPropertyChanged();
			IsModified = true;
		}

		private bool isValidIndex(int index) 
		{
			return index >= 0 && index < alternatives.Count;
		}

		public override void RefreshProperties()
		{
			base.RefreshProperties();

			// Only the selected alternative's top-level recipes are refreshed.
			foreach (IRecipeViewModel rvm in SelectedRecipe.TopLevelRecipes)
			{
				rvm.RefreshProperties();
			}
		}

		protected override void OnDisplaySettingsChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "ViewLevel":
					IsModifiable = updateIsModifiable();
					break;
			}
        }

		private bool updateIsModifiable() 
		{
			// Modifiable when there are no settings, when both visibilities are -1, or when the
			// view level reaches a non-negative visibility of this recipe or the selected one;
			// e.g. for this recipe alone, visibility 2 is met by view level 2 but not by 1.
			return DisplaySettings == null 
				|| ((int) RecipeModel.Visibility == -1 && (int) SelectedRecipe.RecipeModel.Visibility == -1)
				|| ((int) RecipeModel.Visibility > -1 && !((int) DisplaySettings.ViewLevel < (int) RecipeModel.Visibility)) 
				|| ((int) SelectedRecipe.RecipeModel.Visibility > -1 && !((int) DisplaySettings.ViewLevel < (int) SelectedRecipe.RecipeModel.Visibility));
		}
	}
}
