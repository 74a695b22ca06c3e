/*
 * Hosts the measurement wizard control inside a form. The designer code creates the wizard docked
 * to fill, and the base class receives it through Init. The wizard's cancel, finish and disposed
 * events are wired to this form. The two-argument constructor runs the parameterless one first,
 * then passes the recipe and input images to the wizard and appends the resulting mode to the
 * title. While the form is shown, the main form's LockMdiChild flag is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.WizardRecipes;
using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// This class wraps the form around the measurement wizard.
    /// This class is designed to solve "Must Provide Params" problems encountered in the WindowsHost class
    /// </summary>
    public class MeasurementWizardForm : TelmeRenForm
    {
        #region Properties

        private System.ComponentModel.IContainer components;
        private MeasurementWizard measurementWizard;

        public override TelmeRenUserControl ContainedWizard
        {
            get { return measurementWizard; }
        }

        public override FieldViewer Viewer
        {
            get { return measurementWizard.Viewer; }
        }
        #endregion

        public MeasurementWizardForm()
        {
            InitializeComponent();
            Icon = GlobalInfo.FrameIcon;
            // Init receives the control created by InitializeComponent, so InitializeComponent
            // must run first; SetupEventHandlers likewise needs measurementWizard to be non-null.
            Init(measurementWizard);
            SetupEventHandlers();
        }

        public MeasurementWizardForm(WizardMeasurementRecipe recipe, FieldList inputImages)
            : this()
        {
            // The wizard's Mode is read only after it is initialised with the recipe, so ShowMode
            // comes last; a mode other than the four tested leaves the title "Measurement Wizard"
            // unchanged.
            measurementWizard.Init(recipe, inputImages);
            ShowMode();
        }

        private void SetupEventHandlers()
        {
            measurementWizard.Disposed += measurementWizard1_Disposed;
            measurementWizard.CancelClick += wizard_CancelClick;
            measurementWizard.FinishClick += wizard_FinishClick;
        }

        private void ShowMode()
        {
            if (measurementWizard.Mode == WizardMode.TeachingMode)
            {
            	Text += "- Teaching Mode";
            }
            else if (measurementWizard.Mode == WizardMode.UpdateMode)
            {
                Text += "- Update Mode";
            }
            else if (measurementWizard.Mode == WizardMode.ReviewOnlyMode)
            {
                Text += "- Review Mode";
            }
            else if (measurementWizard.Mode == WizardMode.EditMode)
            {
                Text += "- Edit Mode";
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Set after base.OnShown, so the form is already visible when MainForm's LockMdiChild
            // flag is turned on.
            MainForm.Instance.LockMdiChild = true;
        }

        #region Finishing and cleaning up functions

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Delegates to the wizard's CloseWizard; the form does not close itself here.
        /// </summary>
        public override void CloseWizardForm()
        {
            measurementWizard.CloseWizard();
        }

        #endregion

        #region Handle Form Disposal Events

        private void measurementWizard1_Disposed(object sender, EventArgs e)
        {
            if (!measurementWizard.IsDisposed)
                measurementWizard.Dispose();
        }
        #endregion

        private void InitializeComponent()
        {
            this.measurementWizard = new MeasurementWizard();
            this.SuspendLayout();
            // 
            // measurementWizard
            // 
            this.measurementWizard.Dock = DockStyle.Fill;
            this.measurementWizard.Location = new Point(0, 0);
            this.measurementWizard.Name = "measurementWizard1";
            this.measurementWizard.Size = new Size(558, 477);
            this.measurementWizard.TabIndex = 0;
            // 
            // MeasurementWizardForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(558, 477);
            this.Controls.Add(this.measurementWizard);
            this.Name = "MeasurementWizardForm";
            this.ShowIcon = false;
            this.Text = "Measurement Wizard";
            this.ResumeLayout(false);
        }
    }
}
