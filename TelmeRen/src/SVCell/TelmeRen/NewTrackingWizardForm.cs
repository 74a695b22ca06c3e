/*
 * Hosts a NewTrackingWizard built from a tracking recipe in a fixed-size form. The constructor
 * hands the teaching set to the wizard's TeachingFOVs, docks the wizard and ties its Finish and
 * Cancel events to the form's handlers. ContainedWizard and Viewer forward to the wizard, and
 * CloseWizardForm closes through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVTracking.Recipes;
using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// The form around the tracking wizard of the recipe wizard (written from TelmeRen's callers, as
    /// MeasurementWizardForm). The teaching set is shown when the image page loads.
    /// </summary>
    public class NewTrackingWizardForm : TelmeRenForm
    {
        private NewTrackingWizard trackingWizard;

        public override TelmeRenUserControl ContainedWizard
        {
            get { return trackingWizard; }
        }

        public override FieldViewer Viewer
        {
            get { return trackingWizard.Viewer; }
        }

        public NewTrackingWizardForm(TrackingRecipe recipe, FieldList teachingSet)
        {
            trackingWizard = new NewTrackingWizard(recipe);
            trackingWizard.TeachingFOVs = teachingSet;
            trackingWizard.Dock = DockStyle.Fill;
            ClientSize = new Size(558, 477);
            Controls.Add(trackingWizard);
            Name = "NewTrackingWizardForm";
            ShowIcon = false;
            Text = "Tracking Wizard";
            Icon = GlobalInfo.FrameIcon;
            Init(trackingWizard);
            trackingWizard.Disposed += (s, e) => { if (!trackingWizard.IsDisposed) trackingWizard.Dispose(); };
            trackingWizard.CancelClick += wizard_CancelClick;
            trackingWizard.FinishClick += wizard_FinishClick;
        }

        /// <summary>
        /// Closing goes through the wizard's own CloseWizard; the form itself is not closed here.
        /// </summary>
        public override void CloseWizardForm()
        {
            trackingWizard.CloseWizard();
        }
    }
}
