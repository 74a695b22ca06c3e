/*
 * Wraps a segmentation recipe for the editing UI and exposes its threshold parameters through a
 * child view model, keeping the recipe's Threshold pointed at that child's DataModel. Changes in
 * the child are relayed as cache-dependent notifications, while display settings and the view
 * level decide whether editing is allowed. SaveState keeps a clone of the threshold parameters,
 * and RevertState rebuilds the child view model from that clone through the same wiring used at
 * construction.
 */
using System;
using System.ComponentModel;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVRecognition.DataModels;
using DravoNia.Recipe;
using ValbeVio.MainGUI;

namespace ValbeVio.SVRecognition.ViewModels
{
    public class SegmentationRecipeViewModel : RecipeViewModelBase
    {
        private SegmentationRecipe recipe;

        public override IRecipe RecipeModel
        {
            get { return recipe; }
        }

        public override WizardDisplaySettingsViewModel DisplaySettings
        {
            get
            {
                return base.DisplaySettings;
            }
            // Registers the recipe's visibility with the new settings and recomputes IsModifiable,
            // because that result depends on whether display settings exist.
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

        public const string ThresholdKey = "Threshold";
        private ThresholdParamsViewModel threshold;
        public ThresholdParamsViewModel Threshold
        {
            get
            {
                return threshold;
            }
            // Both event subscriptions move from the old child to the new one, so only the current
            // child reports changes. The recipe is repointed at the new DataModel and the child
            // gets the current target image before listeners are told about ThresholdKey.
            private set
            {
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

        public SegmentationRecipeViewModel(SegmentationRecipe recipeModel)
        {
            recipe = recipeModel;
            Threshold = new ThresholdParamsViewModel(recipe.Threshold);

            // Wizard updates are allowed exactly when the recipe's DoSoftMatching flag is set at
            // construction time.
            IsWizardUpdateable = recipe.DoSoftMatching;
            IsModifiable = calculateIsModifiable();
        }

        public override void SaveState()
        {
            savedParams = Threshold.DataModel.Clone();
        }

        private ThresholdParams savedParams;
        public override void RevertState()
        {
            // The snapshot is cloned again so the stored copy is never handed to the child and
            // stays usable for later reverts; going through the setter rewires events and the
            // recipe.
            Threshold = new ThresholdParamsViewModel(savedParams.Clone());
        }

        public override void RefreshProperties()
        {
            base.RefreshProperties();
            Threshold.RefreshProperties();
            IsModifiable = calculateIsModifiable();
        }

        /// <summary>
        /// Editing is always allowed when no display settings are attached; otherwise the recipe
        /// must be visible at those settings and thresholding must be on.
        /// </summary>
        private bool calculateIsModifiable()
        {
            return DisplaySettings == null || (DisplaySettings.IsVisible(RecipeModel.Visibility) && recipe.Threshold.ThresholdOn);
        }

        private void threshold_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the recipe in step when the child replaces its DataModel object; other
            // property names are ignored.
            if (e.PropertyName == "DataModel" && recipe.Threshold != this.Threshold.DataModel)
            {
                recipe.Threshold = this.Threshold.DataModel;
            }
        }

        void threshold_CacheDependentPropertyChanged(object sender, EventArgs e)
        {
            this.NotifyCacheDependentPropertyChanged();
        }

        /// <summary>
        /// Only a view level change recomputes IsModifiable; other display setting changes leave it
        /// unchanged.
        /// </summary>
        protected override void OnDisplaySettingsChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "ViewLevel":
                    IsModifiable = calculateIsModifiable();
                    break;
            }
        }
    }
}
