/*
 * Exposes a pixel classifier recipe to the wizard UI through a threshold parameters view model,
 * and keeps that view model's data model mirrored into the recipe. Replacing Threshold moves the
 * event subscriptions to the new view model, copies the target image to it and raises a
 * cache-dependent change under ThresholdKey. Cache-dependent changes from the threshold view model
 * are passed on the same way. IsModifiable is recomputed when the display settings are set, when
 * the view level changes and when properties are refreshed.
 */
#region using directives

using System;
using System.ComponentModel;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVRecognition.PixelClassifier;
using DravoNia.Recipe;
using DravoNia.Utility;
using PropertyChangedBase = DravoNia.Utility.PropertyChangedBase;

#endregion

namespace ValbeVio.SVRecognition.ViewModels
{
	public class PixelClassifierRecipeViewModel : RecipeViewModelBase
	{
		#region Constants
		public const string ThresholdKey = "Threshold";
		#endregion

		#region Member Variables

		private PixelClassifierRecipe recipe;
		private ThresholdParamsViewModel threshold;

		#endregion
		#region Properties
		public override IRecipe RecipeModel
		{
			get
			{
				return recipe;
			}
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
					DisplaySettings.RegisterView(recipe.Visibility);
					IsModifiable = calculateIsModifiable();
				}
			}
		}

		public ThresholdParamsViewModel Threshold
		{
			get
			{
				return threshold;
			}
			private set
			{
				// Handlers are detached from the old view model first, so a replaced instance no
				// longer forwards its changes here.
				if (threshold != value)
				{
					if (threshold != null)
					{
						threshold.CacheDependentPropertyChanged -= threshold_CacheDependentPropertyChanged;
						threshold.PropertyChanged -= threshold_PropertyChanged;
					}

					threshold = value;
					recipe.Threshold = value.DataModel;

					if (threshold != null)
					{
						threshold.TargetImage = TargetImage;
						threshold.CacheDependentPropertyChanged += threshold_CacheDependentPropertyChanged;
						threshold.PropertyChanged += threshold_PropertyChanged;
					}

					OnCacheDependentPropertyChanged(ThresholdKey);
				}
			}
		}

		public override IFieldListSource TargetImage
		{
			get
			{
				return base.TargetImage;
			}
			set
			{
				base.TargetImage = value;
				Threshold.TargetImage = value;
			}
		}
		#endregion

		#region Constructors
		public PixelClassifierRecipeViewModel(PixelClassifierRecipe recipeModel)
		{
			recipe = recipeModel;

			Threshold = new ThresholdParamsViewModel(recipe.Threshold);

			IsWizardUpdateable = true;

			IsModifiable = calculateIsModifiable();
		}
		#endregion

		#region Methods
		private ThresholdParams savedParams;

		public override void SaveState()
		{
			savedParams = Threshold.DataModel.Clone();
		}

		/// <summary>
		/// SaveState must run before RevertState, because reverting clones savedParams. Cloning
		/// again on revert keeps the saved snapshot untouched by later edits, so repeated reverts
		/// return the same values.
		/// </summary>
		public override void RevertState()
		{
			Threshold = new ThresholdParamsViewModel(savedParams.Clone());
		}

		public override void RefreshProperties()
		{
			base.RefreshProperties();

			Threshold.RefreshProperties();

			IsModifiable = calculateIsModifiable();
		}

		/// <summary>
		/// True when no display settings are attached; otherwise the recipe must be visible at the
		/// current view level and its threshold must be switched on.
		/// </summary>
		private bool calculateIsModifiable()
		{
			return DisplaySettings == null ||
			(
				DisplaySettings.IsVisible(RecipeModel.Visibility) &&
				(recipe.Threshold.ThresholdOn)
			);
		}

		private void threshold_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps the recipe pointing at the threshold view model's current data model when that
			// view model swaps it.
			if (e.PropertyName == "DataModel" && (recipe.Threshold != Threshold.DataModel))
			{
				recipe.Threshold = Threshold.DataModel;
			}
		}

		private void threshold_CacheDependentPropertyChanged(object sender, EventArgs e)
		{
			NotifyCacheDependentPropertyChanged();
		}

		protected override void OnDisplaySettingsChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "ViewLevel":
					IsModifiable = calculateIsModifiable();
					break;
			}
		}
		#endregion
	}
}
