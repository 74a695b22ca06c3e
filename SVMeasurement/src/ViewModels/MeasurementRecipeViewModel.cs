/*
 * Wraps a WizardMeasurementRecipe for the recipe view-model base class. It hands the wrapped
 * recipe out through RecipeModel and marks the view model as not modifiable. It also prefixes the
 * target image text with a mask label whenever the base class reports a target image update.
 */
#region Using using

using System;
using GalaSoft.MvvmLight;
using ValbeVio.SVMeasurement.WizardRecipes;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Recipe;

#endregion

namespace ValbeVio.SVMeasurement.ViewModels
{
    public class MeasurementRecipeViewModel : RecipeViewModelBase
    {
        #region Class member

        /// <summary>
        /// Set once in the constructor and returned unchanged by RecipeModel.
        /// </summary>
        private WizardMeasurementRecipe recipeModel;

        #endregion Class member

        #region model

        public override IRecipe RecipeModel
        {
            get { return recipeModel; }
        }

        public override WizardDisplaySettingsViewModel DisplaySettings
        {
            get { return base.DisplaySettings; }
            set { base.DisplaySettings = value; }
        }

        #endregion model

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MeasurementRecipeViewModel class.
        /// </summary>
        public MeasurementRecipeViewModel(WizardMeasurementRecipe dataModel)
        {
            // Initialize simple properties
            recipeModel = dataModel;
            IsModifiable = false;
            // Copied once at construction, so later changes to the recipe's IsUpdateable are not
            // reflected here.
            IsWizardUpdateable = recipeModel.IsUpdateable;
            
        }

        #endregion Constructors

        #region Public methods

        public override void SaveState()
        {

        }

        public override void RevertState()
        {

        }

        #endregion

        #region Protected methods

        protected override void OnTargetImageUpdated()
        {
            // The base handler runs first, so the prefix is applied to whatever text is present
            // after it returns.
            base.OnTargetImageUpdated();
            // For example, a TargetImageText of "Nuclei" becomes "Mask 0.Nuclei".
            TargetImageText = String.Format("Mask {0}.{1}", 0, TargetImageText);
        }
        #endregion
    }

}
