/*
 * Hosts a segmentation wizard control inside a form. The constructor builds the designer layout,
 * sets the icon, passes the wizard to the base form's Init and wires its dispose, cancel and
 * finish events. The recipe constructors then initialise the wizard with a recipe, fields and
 * mode, and add the mode name to the title. Viewer and ContainedWizard both hand back parts of the
 * wrapped wizard.
 */
using System;
using System.Windows.Forms;

using DravoNia.Imaging;

using ValbeVio.MainGUI;

using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.SVRecognition.Recipes;
using ValbeVio.MainGUI.ProgressControl;

namespace SVCell.TelmeRen
{
    [Obsolete("Replaced by wpf version")]
    public partial class SegmentationWizardForm : TelmeRenForm
    {   
        public override TelmeRenUserControl ContainedWizard
        {
            get { return segmentationWizard; }
        }
         
        #region Constructors

        public SegmentationWizardForm() : base()
        {
            InitializeComponent();

            Icon = GlobalInfo.FrameIcon;

            Init(segmentationWizard);

            SetupEventHandlers();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the wizard exists and its handlers are
        /// attached before Init runs. ShowMode reads the wizard's Mode, so it comes after Init.
        /// </summary>
        public SegmentationWizardForm(RecognitionRecipe recipe, FieldList fovs, WizardMode mode) : this()
        {
            segmentationWizard.Init(recipe, fovs, mode);
            ShowMode();
        }

        /// <summary>
        /// With no fields given, fovs is passed as null. The mode defaults to AutoMode, which
        /// ShowMode leaves out of the title.
        /// </summary>
        public SegmentationWizardForm(RecognitionRecipe recipe)
            : this(recipe, null, WizardMode.AutoMode)
        {
        }

        public SegmentationWizardForm(RecognitionRecipe recipe, WizardMode mode)
            : this(recipe, null, mode)
        {
        }

        public SegmentationWizardForm(RecognitionRecipe recipe, FieldList fovs)
            : this(recipe, fovs, WizardMode.AutoMode)
        {
        }

        #endregion
        #region Viewer

        public override FieldViewer Viewer
        {
            get { return segmentationWizard.ActiveViewer; }
        }

        #endregion

        private void SetupEventHandlers()
        {
            // When the wizard is disposed, segmentationWizard1_Disposed runs and disposes it only
            // if IsDisposed is still false.
            segmentationWizard.Disposed += new EventHandler(segmentationWizard1_Disposed);
            segmentationWizard.CancelClick += new EventHandler(wizard_CancelClick);
            segmentationWizard.FinishClick += new EventHandler(wizard_FinishClick);
        }

        private void ShowMode()
        {
            if( segmentationWizard.Mode == WizardMode.TeachingMode)
            {
                // Appends to the designer title, for example giving "Segmentation Wizard- Teaching
                // Mode".
                Text += "- Teaching Mode";
            }
            else if(segmentationWizard.Mode == WizardMode.UpdateMode)
            {
                Text += "- Update Mode";
            }
            else if( segmentationWizard.Mode == WizardMode.ReviewOnlyMode)
            {
                Text += "- Review Mode";
            }
            else if (segmentationWizard.Mode == WizardMode.EditMode)
            {
                Text += "- Edit Mode";
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The base OnShown runs first, then the main form's LockMdiChild flag is set.
            MainForm.Instance.LockMdiChild = true;
        }
        public override void CloseWizardForm()
        {
            segmentationWizard.CloseWizard();
        }
    }
}
