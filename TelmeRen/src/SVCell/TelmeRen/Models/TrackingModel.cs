/*
 * Holds the data behind two wizards. TrackingModel wraps a TrackingRecipe and its
 * TrackingRecipeFrame. For each tracking page it takes the matching parameter panel from the
 * frame's tracking panel, prepares it and returns it as the page view, and SaveControl writes it
 * back. Setting TrackType selects a type on that panel and reloads SubRecipe, which
 * ShouldDoMeasurements inspects. The recipe constructor takes a snapshot that RevertWizard
 * restores. FinishWizard saves the toolbars and, when RemoveWhenCancelled is set, imports the
 * recipe and refreshes the recipes tree. PartitionModel keeps non-null input and teaching image
 * lists, plus a working recipe and an optional original to revert to.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.DataSource;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVTracking.Controls;
using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.MotilityTracking_Cell3D;
using ValbeVio.SVTracking.PluginTracking;
using ValbeVio.SVTracking.SoftTracking;
using ValbeVio.SVTracking.TrackingProcessors;
using ValbeVio.SVTracking.Views;
using SVCell.TelmeRen.WizardPages;
using DravoNia.Recipe;
using ValbeVio.SVTracking.Recipes;
using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.SVTracking;

using SVCell.SVSubcellularTracking;
using ValbeVio.MainGUI.Views.ViewRecipe;




namespace SVCell.TelmeRen.Models
{
    
    /// <summary>
    /// The main model that contains all the data for the tracking wizard
    /// </summary>
    public class TrackingModel : WizardModel
    {
        /// <summary>
        /// Delegate shapes that carry a batch of parameter changes, keyed by parameter, for each
        /// value type.
        /// </summary>
        public delegate void UpdateRecipeInts(Dictionary<TrackingRecipeIntParameters, int> changes);
        public delegate void UpdateRecipeFloats(Dictionary<TrackingRecipeFloatParameters, float> changes);
        public delegate void UpdateRecipeBools(Dictionary<TrackingRecipeBoolParameters, bool> changes);
        protected TrackingRecipe WizRecipe { get; set; }
        protected ITrackingSubRecipe SubRecipe { get; set; }
        

        /// <summary>
        /// Either the frame's tracking panel or, after the mode-only constructor, a standalone
        /// panel.
        /// </summary>
        OldTrackingRecipeParamsPanel trackingPanel;
        TrackingRecipeFrame trackingFrame;
        /// <summary>
        /// Per-type panels cached by PrepareTracking and written back to trackingPanel by
        /// SaveControl.
        /// </summary>
        SoftTrackingParamsPanel softTrackingPanel;
        MotilityTrackingParamsPanel motilityTrackingPanel;
        PluginTrackingParamsPanel pluginTrackingPanel;
        MotilityTracking_Cell3DParamsPanel motilityTrackingCell3DPanel; 



        /// <summary>
        /// Selection panels are told whether this equals ApplicationWizardUpdate.
        /// </summary>
        private WizardMode currentMode;
        private TrackingType trackType;

        public bool RemoveWhenCancelled { get; set; }

        /// <summary>
        /// TrackType, CanBeDisabledByUser and Save all use trackingFrame, which only the
        /// two-argument constructor creates.
        /// </summary>
        public TrackingType TrackType
        {
            get { return trackType; }
            set
            {
                trackType = value;
                // Only soft, motility and plugin tracking are mapped; any other value passes -1,
                // which selects no type.
                if (trackType == TrackingType.SoftTracking)
                    trackingFrame.TrackingPanel.SetSelectedType(TrackingType.SoftTracking);
                else if (trackType == TrackingType.MotilityTracking)
                    trackingFrame.TrackingPanel.SetSelectedType(TrackingType.MotilityTracking);
                else if (trackType == TrackingType.Plugin)
                    trackingFrame.TrackingPanel.SetSelectedType(TrackingType.Plugin);
                else
                    trackingFrame.TrackingPanel.SetSelectedType((TrackingType)(-1)); // no type (TrackingType has no None)

                // SubRecipe is reloaded after the type changes, so ShouldDoMeasurements reflects
                // the new selection.
                SubRecipe = trackingFrame.TrackingPanel.TrackingParamsUpdatedRecipe.TrackingRecipe;
            }
        }

        public bool CanBeDisabledByUser
        {
            get
            {
                // Reads and writes the flag on the frame's model, cast to TrackingRecipe.
                return ((TrackingRecipe)trackingFrame.Model).TemplateCanBeDisabledByUser;
            }
            set
            {
                ((TrackingRecipe)trackingFrame.Model).TemplateCanBeDisabledByUser = value;

            }
        }

        public bool ShouldDoMeasurements
        {
            get
            {
                // A plugin sub-recipe gives false. Motility, soft and 3D motility sub-recipes give
                // true exactly when a measurement config is set. Null or any other type gives
                // false.
                if (SubRecipe is PluginTrackingSubRecipe)
                {
                    return false;
                }
                else if (SubRecipe is MotilityTrackingSubRecipe) 
                    return (SubRecipe as MotilityTrackingSubRecipe).MeasurementConfig != null;
                else if (SubRecipe is SoftTrackingSubRecipe) 
                    return (SubRecipe as SoftTrackingSubRecipe).MeasurementConfig != null;
                else if( SubRecipe is MotilityTracking_Cell3D_SubRecipe)
                    return (SubRecipe as MotilityTracking_Cell3D_SubRecipe).MeasurementConfig != null;
                
                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the TrackingModel class
        /// </summary>
        /// <param name="mode">Whether the model is in application wizard - new, or 
        /// update mode</param>
        public TrackingModel(WizardMode mode)
        {
            
            // This constructor creates no recipe and no frame, so WizRecipe and trackingFrame stay
            // null.
            currentMode = mode;
            trackingPanel = new OldTrackingRecipeParamsPanel();

        }

        /// <summary>
        /// Initializes a new instance of the TrackingModel class
        /// </summary>
        /// <param name="mode">The operating mode of the wizard</param>
        /// <param name="recipe">The recipe being updated</param>
        public TrackingModel(WizardMode mode, TrackingRecipe recipe)
        {
            
            currentMode = mode;
            WizRecipe = recipe;
            // Takes the first sub-recipe of the first channel recipe, so the recipe needs at least
            // one of each.
            if (recipe != null)
                SubRecipe = recipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe;
            // The frame is built even when the recipe is null.
            trackingFrame = new TrackingRecipeFrame(WizRecipe);
            trackingPanel = trackingFrame.TrackingPanel;
            // The snapshot of the panel's recipe is what RevertWizard later restores.
            if (WizRecipe != null)
                WizRecipe.TakeSnapshot(trackingPanel.Recipe);
        }

        #region Property updaters
        /// <summary>
        /// Each delegate handed out is an empty lambda, so invoking it has no effect.
        /// </summary>
        public void getUpdateDelegates(out UpdateRecipeInts intUpdate, out UpdateRecipeFloats floatUpdate, out UpdateRecipeBools boolUpdate)
        {
            intUpdate = (Dictionary<TrackingRecipeIntParameters, int> changes) => { };
            floatUpdate = (Dictionary<TrackingRecipeFloatParameters, float> changes) => { };
            boolUpdate = (Dictionary<TrackingRecipeBoolParameters, bool> changes) => { };
        }
        public void IntChanges(Dictionary<TrackingRecipeIntParameters, int> changes)
        {
        }

        public void FloatChanges(Dictionary<TrackingRecipeFloatParameters, float> changes)
        {
        }

        public void BoolChanges(Dictionary<TrackingRecipeBoolParameters, bool> changes)
        {
        }
        #endregion

        #region Methods

        public void Save()
        {
            trackingFrame.SaveToolbars();
        }

       
        /// <summary>
        /// A method that creates and sets the respective recipe panel for the current updated/new recipe.
        /// </summary>
        /// <param name="currentPage"></param>
        public void PrepareTracking(TrackingPage currentPage)
        {
            // Copies the panel for the page's tracking type from trackingPanel into its field,
            // then prepares either the options view or the selections view. Selections for plugin,
            // motility and 3D motility are told whether the wizard is updating; soft tracking
            // selections are not. Any other page does nothing.
            switch (currentPage)
            {
                case TrackingPage.PluginOptions:
                    pluginTrackingPanel = trackingPanel.PluginPanel;
                    pluginTrackingPanel.PrepareOptionsPanel();
                    break;
                case TrackingPage.PluginSelections:
                    pluginTrackingPanel = trackingPanel.PluginPanel;
                    pluginTrackingPanel.PrepareSelectionsPanel(currentMode == WizardMode.ApplicationWizardUpdate);
                    break;

                case TrackingPage.SoftTrackingOptions:
                    softTrackingPanel = trackingPanel.SoftTrackingPanel;
                    softTrackingPanel.PrepareOptionsPanel();
                    break;
                case TrackingPage.SoftTrackingSelections:
                    softTrackingPanel = trackingPanel.SoftTrackingPanel;
                    softTrackingPanel.PrepareSelectionsPanel();

                    break;

                case TrackingPage.MotilityOptions:
                    motilityTrackingPanel = trackingPanel.MotilityPanel;
                    motilityTrackingPanel.PrepareOptionsPanel();
                    break;
                case TrackingPage.MotilitySelections:

                    motilityTrackingPanel = trackingPanel.MotilityPanel;
                    motilityTrackingPanel.PrepareSelectionsPanel(currentMode == WizardMode.ApplicationWizardUpdate);
                    break;
                case TrackingPage.Motility3DFluorescentOptions:
                    motilityTrackingCell3DPanel = trackingPanel.MotilityCell3DPanel;
                    motilityTrackingCell3DPanel.PrepareOptionsPanel();
                    break;
                case TrackingPage.Motility3DFluorescentSelections:
                    motilityTrackingCell3DPanel = trackingPanel.MotilityCell3DPanel;
                    motilityTrackingCell3DPanel.PrepareSelectionsPanel(currentMode == WizardMode.ApplicationWizardUpdate);
                    break; 
            }
        }
        public void SaveControl(TrackingPage pageToSave)
        {
            // Options and selections pages of one type share one panel, so both write the same
            // property. If that type was never prepared, its field is still null and null is
            // assigned.
            switch (pageToSave)
            {
                case TrackingPage.PluginOptions:
                case TrackingPage.PluginSelections:
                    trackingPanel.PluginPanel = pluginTrackingPanel;
                    break;
                case TrackingPage.SoftTrackingOptions:
                case TrackingPage.SoftTrackingSelections:
                    trackingPanel.SoftTrackingPanel = softTrackingPanel;
                    break;
                case TrackingPage.MotilityOptions:
                case TrackingPage.MotilitySelections:
                    trackingPanel.MotilityPanel = motilityTrackingPanel;
                    break;
                case TrackingPage.Motility3DFluorescentOptions:
                case TrackingPage.Motility3DFluorescentSelections:
                    trackingPanel.MotilityCell3DPanel = motilityTrackingCell3DPanel;
                    break;
            }

        }

        /// <summary>
        /// Returns the User control of the ParamsPanel used by the current page.
        /// </summary>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public Control GetView(TrackingPage currentPage)
        {
            // Called first so the field returned below is filled for this page.
            PrepareTracking(currentPage);
            Control retVal;
            switch (currentPage)
            {
                //Motility Page
                case TrackingPage.MotilityOptions:
                case TrackingPage.MotilitySelections:

                    retVal = motilityTrackingPanel;
                    break;
                //Soft Tracking Page
                case TrackingPage.SoftTrackingOptions:
                case TrackingPage.SoftTrackingSelections:

                    retVal = softTrackingPanel;
                    break; 
                //Plugin Page
                case TrackingPage.PluginOptions:
                case TrackingPage.PluginSelections:
                    retVal = pluginTrackingPanel;
                    break;
                case TrackingPage.Motility3DFluorescentOptions:
                case TrackingPage.Motility3DFluorescentSelections:
                    retVal = motilityTrackingCell3DPanel;
                    break;

                // A page with no panel throws before any margin is set.
                default:
                    throw new Exception();
            }
            // The margin is cleared on the panel that is returned.
            retVal.Margin = Padding.Empty;
            return retVal;
        }

        public override void FinishWizard()
        {
            // The order is: toolbars saved, then base finish, then the recipe marked updateable.
            Save();
            base.FinishWizard();
            WizRecipe.IsUpdateable = true;
            // save the recipe if it has been created from scratch
            if( RemoveWhenCancelled)
            {
                ((TransientModelManager)WizardBeacon.GetObjectManager()).Import(WizRecipe);
                WizardBeacon.GetRecipesTreeView().Update(WizRecipe);
            }
        }
        
        public void RevertWizard()
        {
            // Needs WizRecipe, so it only applies to a model built with a non-null recipe.
            WizRecipe.RestoreSnapshot();
        }
        #endregion
    }

    public class PartitionModel : WizardModel
    {
        /// <summary>
        /// Both lists start empty, and their setters turn null into a new empty list, so readers
        /// never get null.
        /// </summary>
        private FieldList inputImages = new FieldList();
        private FieldList teachingImages = new FieldList();

        public FieldList InputImages
        {
            get
            {
                return inputImages;
            }
            set
            {
                inputImages = value ?? new FieldList();
            }
        }

        public FieldList TeachingImages
        {
            get
            {
                return teachingImages;
            }
            set
            {
                teachingImages = value ?? new FieldList();
            }
        }

        /// <summary>
        /// True when an original recipe was supplied, meaning an existing recipe is being edited.
        /// </summary>
        public bool IsPrexistingRecipe { get { return OriginalRecipe != null; } }

        public bool IsUpdateFromScrach
        {
            // Forwards to OriginalRecipe, so IsPrexistingRecipe must be true before use.
            get { return OriginalRecipe.UpdateFromScratch; }
            set { OriginalRecipe.UpdateFromScratch = value; }
        }

        public ValbeVio.SVRecognition.Partition.NewPartitionRecipe Recipe { get; set; }

        public ValbeVio.SVRecognition.Partition.NewPartitionRecipe OriginalRecipe { get; set; }

        public PartitionModel()
        {
            InputImages = new FieldList();
            TeachingImages = new FieldList();
        }

        public void RevertRecipeChanges()
        {
            // Copies the original back into the working recipe; for a new recipe nothing happens.
            if (IsPrexistingRecipe)
                Recipe.CopyFrom(OriginalRecipe);
        }

        private void invariantMethods()
        {
        }

    }
}
