using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DravoNia.Recipe;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.TrackEditing;

namespace ValbeVio.SVTracking.ViewModels
{
    /// <summary>
    /// View model of the track edit tool's "update measurements" popup: the tracking procedures to choose
    /// from, the frame's chosen one, and re-measuring the frame's tracks with it (as UpdateTrackingMeasurementsPanel).
    /// </summary>
    public class TrackMeasurementUpdateViewModel : IMeasurementUpdateViewModel
    {
        private List<Tuple<string, IRecipe>> recipesCached = null;
        private RecognitionFrame myFrame;

        public TrackMeasurementUpdateViewModel(RecognitionFrame inputRF)
        {
            myFrame = inputRF;
        }

        public string SelectRecipeLabel { get { return "Tracking procedure to use:"; } }

        public Guid ProcedureGuid
        {
            get { return myFrame.TrackingProcedureGuid; }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        public Guid LastSelectedGuid
        {
            get { return myFrame.TrackingProcedureGuid; }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        public List<Tuple<string, IRecipe>> Recipes
        {
            get
            {
                if (recipesCached == null) recipesCached = FieldManagement.GetRecipesInProcedures<TrackingRecipe>(true);
                return recipesCached;
            }
        }

        /// <summary>Holding Ctrl re-measures all tracks, as the panel's button does.</summary>
        public void UpdateNow()
        {
            TrackEditUtil.RemeasureFromRFrameTrackingRecipe(myFrame, (Control.ModifierKeys & Keys.Control) != 0);
        }
    }
}
