/*
 * Presents a RecognitionRecipe to the UI by wrapping its active sub-recipe's threshold parameters
 * in a ThresholdParamsViewModel, and keeps the recipe and the view model pointing at the same
 * ThresholdParams object. The Threshold setter swaps event subscriptions, writes the new data
 * model into the recipe, shares the target image and raises a cache-dependent change.
 * RefreshProperties rebuilds the wrapper when the recipe's object was replaced elsewhere.
 * SaveState and RevertState hold a cloned copy to restore. IsModifiable follows whether the
 * display settings show the recipe's visibility level.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using DravoNia.Recipe;
using DravoNia.Modeling;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Examination.Thresholding;

using ValbeVio.Presentation;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;

using ValbeVio.SVRecognition.Recipes;

namespace ValbeVio.SVRecognition.ViewModels
{
	public class RecognitionRecipeViewModel : RecipeViewModelBase, IRecipeViewModel, ICacheDependentViewModel
	{
		#region instance fields
		private RecognitionRecipe recipeModel;
		private ThresholdParamsViewModel threshold;
		private ObservableCollection<MessageViewModel> messages;
		private ReadOnlyObservableCollection<MessageViewModel> readOnlyMessages;
		private static readonly MessageViewModel WARNING_MESSAGE = new MessageViewModel("Soft matching update from scratch only.", WarningLevel.Info);
		#endregion

		public override IRecipe RecipeModel { get { return recipeModel; } }

		#region properties

		// the model for the view
		public ThresholdParamsViewModel Threshold
		{
			get { return threshold; }
			set
			{
				// Reference comparison, so assigning the same instance again raises no
				// notification and does not subscribe twice.
				if (threshold != value)
				{
					// unregister from changed notifications on previous value, if exists
					if (threshold != null)
					{
						// Detaching the old instance first stops it from forwarding its changes
						// after it is replaced.
						threshold.CacheDependentPropertyChanged -= threshold_CacheDependentPropertyChanged;
						threshold.PropertyChanged -= threshold_PropertyChanged;
					}

					threshold = value;
					// reset the data model to point to the one being viewed
					recipeModel.ActiveSubRecipe.ThresholdRecipe = value.DataModel;

					// register for changed notifications
					if (threshold != null)
					{
						// share the target image with the threshold view model
						threshold.TargetImage = TargetImage;
						threshold.CacheDependentPropertyChanged += threshold_CacheDependentPropertyChanged;
						threshold.PropertyChanged += threshold_PropertyChanged;
					}

					// Raised on every real swap, including the one made in the constructor.
					OnCacheDependentPropertyChanged("Threshold");
				}
			}
		}

		public override IFieldListSource TargetImage
		{
			get { return base.TargetImage; }
			set
			{
				base.TargetImage = value;
				// Relies on Threshold being non-null, which the constructor ensures before
				// anything else in this class uses it.
				Threshold.TargetImage = value;
			}
		}

		public override ReadOnlyObservableCollection<MessageViewModel> Messages
		{
			get { return readOnlyMessages; }
		}

		public override WizardDisplaySettingsViewModel DisplaySettings
		{
			get
			{
				return base.DisplaySettings;
			}
			set
			{
				base.DisplaySettings = value;
				if (value != null)
				{
					DisplaySettings.RegisterView(recipeModel.Visibility);
					IsModifiable = updateIsModifiable();
				}
			}
		}

		#endregion properties

		public RecognitionRecipeViewModel(RecognitionRecipe recipe)
		{
			this.recipeModel = recipe;

			// Goes through the property so that subscriptions and target-image sharing run;
			// recipeModel must already be set because the setter writes into
			// recipeModel.ActiveSubRecipe.
			Threshold = new ThresholdParamsViewModel(recipe.ActiveSubRecipe.ThresholdRecipe);

			messages = new ObservableCollection<MessageViewModel>();
			readOnlyMessages = new ReadOnlyObservableCollection<MessageViewModel>(messages);

			IsModifiable = updateIsModifiable();
		}

		#region IWizardViewModel methods

		#region state management

		// values to save
		private Dictionary<string, object> savedParameters = new Dictionary<string, object>();

		public override void SaveState()
		{
			// A clone is stored so that later edits through the live view model leave the saved
			// values unchanged.
			savedParameters["Threshold"] = recipeModel.ActiveSubRecipe.ThresholdRecipe.Clone();
		}

		public override void RevertState()
		{
			ThresholdParams p = (ThresholdParams)savedParameters["Threshold"];
			// Cloning again keeps the saved copy intact, so it can be restored more than once;
			// calling this before SaveState fails on the missing dictionary key.
			Threshold = new ThresholdParamsViewModel(p.Clone());
		}

		#endregion state management

		#endregion IWizardViewModel methods

		// propagate view model's change notification to the outside world
		void threshold_CacheDependentPropertyChanged(object sender, EventArgs e)
		{
			NotifyCacheDependentPropertyChanged();
		}

		// propagate data model changes from view model to data model
		void threshold_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a replacement of the whole DataModel object is pushed to the recipe, and the
			// inequality check skips a redundant write.
			if (e.PropertyName == "DataModel" && recipeModel.ActiveSubRecipe.ThresholdRecipe != Threshold.DataModel)
			{
				recipeModel.ActiveSubRecipe.ThresholdRecipe = Threshold.DataModel;
			}
		}

		public override void RefreshProperties()
		{
			base.RefreshProperties();

			// Inequality means something else replaced the recipe's ThresholdRecipe, so a new
			// wrapper is built and assigned through the setter.
			if (recipeModel.ActiveSubRecipe.ThresholdRecipe != Threshold.DataModel)
			{
				Threshold = new ThresholdParamsViewModel(recipeModel.ActiveSubRecipe.ThresholdRecipe);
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
			// With no display settings, editing is allowed; otherwise it depends on the recipe's
			// visibility at the current view level, which is rechecked on each ViewLevel change.
			return DisplaySettings == null || DisplaySettings.IsVisible(RecipeModel.Visibility);
		}
	}
}
