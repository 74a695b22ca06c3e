/*
 * Hosts an EnhancementWizard in a fixed-size form. Both public constructors build the wizard,
 * either from images alone or from a recipe, images and mode, and pass it to the private
 * constructor. That constructor docks the wizard, sets up the window and ties the wizard's Finish
 * and Cancel events to the form's handlers. ContainedWizard and Viewer forward to the hosted
 * wizard, and CloseWizardForm closes through the wizard rather than the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement.Recipes;
using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// The form around the enhancement wizard (written from TelmeRen's callers, as MeasurementWizardForm).
    /// </summary>
    public class EnhancementWizardForm : TelmeRenForm
    {
        private EnhancementWizard enhancementWizard;

        public override TelmeRenUserControl ContainedWizard
        {
            get { return enhancementWizard; }
        }

        public override FieldViewer Viewer
        {
            get { return enhancementWizard.Viewer; }
        }

        public EnhancementWizardForm(FieldList imageSet)
            : this(new EnhancementWizard(imageSet))
        {
        }

        public EnhancementWizardForm(EnhancementRecipe recipe, FieldList imageSet, WizardMode mode)
            : this(new EnhancementWizard(recipe, imageSet, mode))
        {
        }

        /// <summary>
        /// Both public constructors end here, so the window setup and event wiring are written
        /// once.
        /// </summary>
        private EnhancementWizardForm(EnhancementWizard wizard)
        {
            enhancementWizard = wizard;
            enhancementWizard.Dock = DockStyle.Fill;
            ClientSize = new Size(558, 477);
            Controls.Add(enhancementWizard);
            Name = "EnhancementWizardForm";
            ShowIcon = false;
            Text = "Enhancement Wizard";
            Icon = GlobalInfo.FrameIcon;
            Init(enhancementWizard);
            enhancementWizard.Disposed += (s, e) => { if (!enhancementWizard.IsDisposed) enhancementWizard.Dispose(); };
            enhancementWizard.CancelClick += wizard_CancelClick;
            enhancementWizard.FinishClick += wizard_FinishClick;
        }

        public override void CloseWizardForm()
        {
            enhancementWizard.CloseWizard();
        }
    }
}
