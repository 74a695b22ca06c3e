/*
 * Adapts the measurement update panel so that its recipe list, remembered selection and update
 * button use tracking recipes. Both Guid properties read and write the same TrackingProcedureGuid
 * on myFrame, so setting either one changes the other. The update button remeasures through the
 * tracking-recipe path.
 */
using System;
using System.Collections.Generic;
using ValbeVio.SVTracking.Controls;
using SVCell.Exams;
using DravoNia.Utility.GUI.List;
using System.Windows.Forms;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVTracking.Recipes;

namespace ValbeVio.SVTracking.Controls
{
    // modified version of UpdateMeasurementsPanel that uses Tracking Recipes
    class UpdateTrackingMeasurementsPanel : MainGUI.Controls.UpdateMeasurementsPanel
    {

        public UpdateTrackingMeasurementsPanel(RecognitionFrame rframe) : base(rframe)
        {
        }

        override protected string SelectRecipeLabel { get { return "Tracking procedure to use:"; } }

        override protected Guid procedureGuid
        {
            get 
            {
                if (myFrame.TrackingProcedureGuid != Guid.Empty) return myFrame.TrackingProcedureGuid;
                return Guid.Empty;
            }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        override protected Guid lastSelectedGuid 
        {
            get {return myFrame.TrackingProcedureGuid; }
            set { myFrame.TrackingProcedureGuid = value; }
        }

        override protected List<Tuple<string, DravoNia.Recipe.IRecipe>> Recipes
        {
            // Passes true to GetRecipesInProcedures and limits the result to TrackingRecipe. The
            // call is made again on every read of this property.
            get { return MainGUI.FieldManagement.GetRecipesInProcedures<TrackingRecipe>(true); }
        }

        override protected void updateNowButton_Click(object sender, EventArgs e)
        {
            // The Ctrl key is read at the moment of the click, and holding it passes true as the
            // second argument of the remeasure call.
            TrackEditing.TrackEditUtil.RemeasureFromRFrameTrackingRecipe(myFrame, (Control.ModifierKeys & Keys.Control) != 0);
        }
    }
}
