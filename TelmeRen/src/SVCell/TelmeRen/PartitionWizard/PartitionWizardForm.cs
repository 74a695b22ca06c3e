/*
 * Hosts the partition wizard control inside a form, much like the measurement wizard form. The
 * wizard control is handed to the base class through Init and linked back to this form, and its
 * cancel and finish clicks are routed to the base handlers. The parameterless constructor builds
 * the control through the designer code. The recipe constructor builds it directly from the
 * recipe, mode and input images and makes it the only child control. While the form is shown, the
 * main form's LockMdiChild flag is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.Partition;
using ValbeVio.SVRecognition.PostProcessing;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;

namespace SVCell.TelmeRen.PartitionWizard
{
    /// <summary>
    /// This class wraps the form around the SVPartitionWizard.
    /// This class is designed to solve "Must Provide Params" problems encountered in the WindowsHost class
    /// </summary>
    public class PartitionWizardForm : TelmeRenForm
    {
        #region Properties
        /// <summary>
        /// Holds the mode passed to the recipe constructor; the parameterless constructor leaves it
        /// at the enum's default.
        /// </summary>
        private WizardMode viewMode;
        private System.ComponentModel.IContainer components;
        private ValbeVio.TelmeRen.PartitionWizard.PartitionWizard partitionWizard;

        public override TelmeRenUserControl ContainedWizard
        {
            get { return partitionWizard; }
        }

        public override FieldViewer Viewer
        {
            get { return partitionWizard.Viewer; }
        }
        #endregion

        [Documentation("Partition Welcome Page",
            Summary =
                "This is the first page of the [[Partition Wizard|partition wizard]]. It welcomes the user to the partition procedure wizard. ." +
                "\r\n\r\n[[File:PartWelcome.PNG]]",
            Actions =
                "Clicking the next button will take the user to the [[Partition Select Images Page|select image page]]" +
                "\r\n\r\nClicking the cancel button will [[Partition Cancel|cancel]] updates to the partition procedure." +
                "\r\n\r\nClicking the help button will provide the [[Partition Help|partition help]]"
            )]
        public bool IsPartitionWizardDisposed()
        {
            // Returns false when the wizard field is null, so a form whose control was never
            // created is not reported as disposed.
            return partitionWizard != null && partitionWizard.IsDisposed;
        }

        public PartitionWizardForm()
        {
            InitializeComponent();
            Init(partitionWizard);
            SetupEventHandlers();
            initWizardView();
        }

        /// <summary>
        /// Mode defaults to UpdateMode when the caller gives none; the wizard control is built with
        /// the same recipe, mode and images.
        /// </summary>
        public PartitionWizardForm(NewPartitionRecipe recipe, FieldList inputImages, WizardMode mode = WizardMode.UpdateMode)
        {
            this.InitializeLifetimeService();
            viewMode = mode;
            Icon = GlobalInfo.FrameIcon;
            partitionWizard = new ValbeVio.TelmeRen.PartitionWizard.PartitionWizard(recipe, mode, inputImages)
            {
                Dock = DockStyle.Fill
            };
            // Clearing first leaves the new wizard as the only control, docked to fill the form's
            // client area.
            Controls.Clear();
            Controls.Add(partitionWizard);
            // Init and SetupEventHandlers both use partitionWizard, so they must follow its
            // creation.
            Init(partitionWizard);
            SetupEventHandlers();
            initWizardView();
        }

        private void initWizardView()
        {
			Icon = GlobalInfo.FrameIcon;
        }

        private void SetupEventHandlers()
        {
            // Passes this form to the wizard before the cancel and finish clicks are routed to the
            // base class handlers.
            partitionWizard.LinkToForm(this);
            partitionWizard.CancelClick += wizard_CancelClick;
            partitionWizard.FinishClick += wizard_FinishClick;
        }

        private void OnPartitionWizardDisposed(object sender, EventArgs e)
        {
            if (!partitionWizard.IsDisposed)
                partitionWizard.Dispose();
        }

        /// <summary>
        /// Appends a suffix for four modes; any other mode leaves Text unchanged. For example,
        /// UpdateMode turns "Partition Wizard" into "Partition Wizard- Update Mode", with no space
        /// before the dash.
        /// </summary>
        private void ShowMode()
        {
            if (partitionWizard.Mode == WizardMode.TeachingMode)
            {
                Text += "- Teaching Mode";
            }
            else if (partitionWizard.Mode == WizardMode.UpdateMode)
            {
                Text += "- Update Mode";
            }
            else if (partitionWizard.Mode == WizardMode.ReviewOnlyMode)
            {
                Text += "- Review Mode";
            }
            else if (partitionWizard.Mode == WizardMode.EditMode)
            {
                Text += "- Edit Mode";
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Set after base.OnShown, so the flag changes only once the form is visible.
            MainForm.Instance.LockMdiChild = true;
        }

        [Documentation("Partition Finish Page",
            Summary =
                "This is the final page of the [[Partition Wizard|partition wizard]].\r\n\r\n[[File:PartFinish.PNG]]\t",
            Actions =
                "Clicking the finish Button will save updates to procedure and close the partition procedure]]" +
                "\r\n\r\nClicking the help button will provide the [[Partition Help|partition help]]"
            )]
        public override void CloseWizardForm()
        {
            // Closing is delegated to the wizard's CloseWizard rather than closing the form here.
            partitionWizard.CloseWizard();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.partitionWizard = new ValbeVio.TelmeRen.PartitionWizard.PartitionWizard();
            this.SuspendLayout();
            // 
            // partitionWizard
            // 
            this.partitionWizard.Dock = DockStyle.Fill;
            this.partitionWizard.Location = new Point(0, 0);
            this.partitionWizard.Name = "partitionWizard";
            this.partitionWizard.Size = new Size(725, 647);
            this.partitionWizard.TabIndex = 0;
            // 
            // PartitionWizardForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(725, 647);
            this.Controls.Add(this.partitionWizard);
            this.Name = "PartitionWizardForm";
            this.Text = "Partition Wizard";
            this.ResumeLayout(false);
        }
    }
}
