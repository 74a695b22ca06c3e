/*
 * A form that holds a TrackingWizard filling its client area, and exposes the wizard and an
 * optional FieldViewer to the TelmeRenForm base. InitializeComponent creates a wizard only when
 * none has been assigned yet. The default and recipe-list constructors therefore get a new wizard,
 * and the wizard-and-viewer constructor reuses the one it is given. That constructor also routes
 * cancel, finish and form closing to handlers. The recipe-list constructor starts the wizard on
 * the recipe in teaching mode and labels the title for edit or update. When the wizard is
 * disposed, learn mode is switched off.
 */
using System;

using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.SVTracking;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Recipe;
using DravoNia.Modeling;
using SVCell.TelmeRen.WizardPages;

namespace SVCell.TelmeRen
{

    public class TrackingWizardForm : TelmeRenForm
    {
        #region Fields

        private TrackingWizard trackingWizard;
        private FieldViewer viewer;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Properties

        /// <summary>
        /// returns the tracking wizard contained in this form.
        /// </summary>
        public override TelmeRenUserControl ContainedWizard  { get { return trackingWizard; }  }

        /// <summary>
        /// Returns the fieldViewer associated to this wizard
        /// </summary>
        public override FieldViewer Viewer { get { return viewer; } }
        #endregion
        
        #region Constructors and Destructors

        public TrackingWizardForm()
        {
            InitializeComponent();
            Icon = GlobalInfo.FrameIcon;            
        }
        public TrackingWizardForm(TrackingWizard wiz, FieldViewer theViewer)
        {
            // Assigned before InitializeComponent so the designer code reuses this wizard instead
            // of creating its own.
            trackingWizard = wiz;
            viewer = theViewer;
            InitializeComponent();
            Icon = GlobalInfo.FrameIcon;
            trackingWizard.Disposed += trackingWizard_Disposed;
            Controls.Add(trackingWizard);
            Init(trackingWizard);
            SetupEventHandlers();
        }

        // This constructor is to be used if you are modifying an existing wizard tab
        public TrackingWizardForm(RecipeList recipeList)
        {
            InitializeComponent();
            Icon = GlobalInfo.FrameIcon;          

            // Here trackingWizard is the instance just made by InitializeComponent.
            Init(trackingWizard);
            trackingWizard.InitWithRecipe(recipeList, WizardMode.TeachingMode);
            // The title suffix depends only on Settings.IsSupportLicensed.
            if (Settings.IsSupportLicensed)
                Text += "- Edit Mode";
            else
                Text += "- Update Mode";
            trackingWizard.Disposed += trackingWizard_Disposed;
        }

        void trackingWizard_Disposed(object sender, EventArgs e)
        {
            // Leaving the wizard in any way that disposes it ends learn mode.
            CoreModule.InLearnMode = false;
            if (trackingWizard.IsDisposed)
                trackingWizard.Dispose();
            
        }
        private void SetupEventHandlers()
        {
            trackingWizard.Disposed += trackingWizard_Disposed;
            trackingWizard.CancelClick += wizard_CancelClick;
            trackingWizard.FinishClick += wizard_FinishClick;
            // Closing the form runs the wizard's cancel handling.
            this.FormClosing += trackingWizard.HandleCancel;

        }

        /// <summary>
        /// Close the form
        /// </summary>
        public override void CloseWizardForm()
        {
            // Closing is delegated to the wizard rather than done on the form.
            trackingWizard.CloseWizard();
        }
        #endregion
        #region Methods
       
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only on explicit disposal, not from a finalizer.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        
        #endregion
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TrackingWizardForm
            //
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "TrackingWizardForm";
            // 
            // trackingWizard
            // 
            if (this.trackingWizard == null)
                this.trackingWizard = new TrackingWizard();
            this.trackingWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackingWizard.Location = new System.Drawing.Point(0, 0);
            this.trackingWizard.Name = "trackingWizard";
            this.trackingWizard.Size = new System.Drawing.Size(725, 647);
            this.trackingWizard.TabIndex = 0;

            // 
            // TrackingWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(725, 647);
            this.Controls.Add(this.trackingWizard);
            this.Name = "TrackingWizardForm";
            this.Text = "Tracking Wizard";
            this.ResumeLayout(false);

        }

        #endregion

    }
}
