/*
 * Hosts a step-by-step wizard inside a WinForms user control, with a fixed-width column holding a
 * header, a page and a navigation bar, and an optional side control to its left. Derived classes
 * supply the page order, the nav bar type for each step and the wizard type, register per-step
 * load, header, save and leave delegates, and then call Initialize, which creates the panels and
 * lays them out through PrepareUI. Next runs the current step's save delegate and Back does not.
 * Both go through GoToPage, which runs the leave delegate, swaps in a new page and loads the new
 * step. Finish and Cancel run their closing steps and then dispose the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ValbeVio.MainGUI;

using DravoNia.Utility;
using System.Windows.Media.Media3D;
namespace SVCell.TelmeRen
{
    /// <summary>
    /// Derived classes must call Initialize themselves, because the constructor only creates the
    /// component container and no panels exist before Initialize runs.
    /// </summary>
    public abstract class BaseWizardControl : TelmeRenUserControl
    {
        /// <summary>
        /// HandleFinish calls FinishWizard on the value returned by the default GetModel, so this
        /// must be set before Finish is clicked unless GetModel is overridden.
        /// </summary>
        protected WizardModel ca;
        /// <summary>
        /// The width is the fixed width of the wizard column in MetaLayoutPanel, and the height is
        /// the height of the navigation row.
        /// </summary>
        public static Size WIZARD_SIZE = new Size(450, 25);
        /// <summary>
        /// The height is the fixed height of the header row, and the header panel is sized to match
        /// it.
        /// </summary>
        public static Size HEADER_SIZE = new Size(450, 70);
        /// <summary>
        /// This is the key into every per-step dictionary. It starts at 0, so the first page loaded
        /// by PrepareUI runs the step-0 hooks.
        /// </summary>
        protected int CurrentPageStep;
        protected Control DoNotDisposeMeControl;
        protected TableLayoutPanel layoutPanel;
        protected TableLayoutPanel NavLayoutPanel;
        protected TableLayoutPanel MetaLayoutPanel;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// These are per-step hooks keyed by page step, and a step with no entry skips that hook.
        /// Hooks for the first step must be registered before Initialize if they are to run on the
        /// first page.
        /// </summary>
        protected Dictionary<int, PageHeaderMethod> PageHeaderMethods = new Dictionary<int, PageHeaderMethod>();
        protected Dictionary<int, SavePageMethod> PageSaveMethods = new Dictionary<int, SavePageMethod>();
        protected Dictionary<int, LoadPageMethod> PageLoadMethods = new Dictionary<int, LoadPageMethod>();
        protected Dictionary<int, LeavePageMethod> PageLeaveMethods = new Dictionary<int, LeavePageMethod>();
        protected Dictionary<int, String> PageHelpFiles = new Dictionary<int, string>();

        protected WizardNavPanel NavigationControl { get; set; }
        protected Panel CurrentPage { get; set; }
        protected Panel HeaderPanel { get; set; }

        public BaseWizardControl()
        {
            this.InitializeComponent();
        }

        #region Initialization

        protected delegate void SavePageMethod();
        protected delegate void LoadPageMethod();
        protected delegate void PageHeaderMethod();
        protected delegate void LeavePageMethod();

        /// <summary>
        /// Initialization that is needed by derived classes of the BaseWizardControl.
        /// </summary>
        public void Initialize()
        {
            // Layout is suspended while all the panels are created and filled, so the control lays
            // out once at ResumeLayout.
            SuspendLayout();
           
            layoutPanel = new TableLayoutPanel();
            MetaLayoutPanel = new TableLayoutPanel();
            NavLayoutPanel = new TableLayoutPanel();

            

            NavigationControl = new WizardNavPanel();
           
            // PrepareUI reads WizType, NavType and HeaderImage, so the derived class must be able
            // to answer these when Initialize runs.
            PrepareUI();
            ResumeLayout();

        }

        /// <summary>
        /// Builds a two-level layout. MetaLayoutPanel has a zero-percent side column and a fixed
        /// 450-pixel wizard column that holds layoutPanel. The single column of layoutPanel stacks
        /// the header in row 0, the page in row 1 and the navigation bar in row 2. This method
        /// depends on the panels created in Initialize.
        /// </summary>
        public void PrepareUI(){
            Dock = DockStyle.Fill;
            Controls.Add(MetaLayoutPanel);
            Padding p = new Padding(0, 0, 0, 0);
            NavLayoutPanel.Margin = Padding.Empty;
            layoutPanel.Margin = p;
            layoutPanel.Padding = p;
            layoutPanel.Dock = DockStyle.Fill;
            layoutPanel.ColumnCount = 1;
            // With only one percent column, any positive percentage fills the full width.
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, int.MaxValue));

            this.Name = "Wizard";
            this.Text = "Wizard";
            
           
            WizardNavPanel navPage = NavigationControl;
            Panel currentPage = CurrentPage;
            Panel headerPanel = WizardPageFactory.GetHeaderPanel(WizType, "Welcome", HeaderImage);
            // The factory sets up the nav panel for the current NavType, which is still its
            // default unless a derived class set it before Initialize.
            WizardPageFactory.SetupNavigationControl(ref navPage, NavType);
            // The page built here replaces the local value taken from CurrentPage. CurrentPage is
            // still null at this point, so nothing is disposed.
            currentPage = WizardPageFactory.GetPage(WizType);

            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, HEADER_SIZE.Height));
            PrepareHeaderPanel(ref headerPanel);

            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, int.MaxValue));
            layoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Placing the page here also runs LoadPage for CurrentPageStep.
            PrepareCurrentPage(ref currentPage, false);

            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, WIZARD_SIZE.Height));
            PrepareNavPage(ref navPage);



            layoutPanel.RowCount = 3;

            // Column 0 takes no space until PrepareASidePanel raises its percentage.
            MetaLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));
            MetaLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, WIZARD_SIZE.Width));
            MetaLayoutPanel.Dock = DockStyle.Fill;
            MetaLayoutPanel.Controls.Add(layoutPanel, 1, 0);




            // The help button is wired here, while the other four buttons are wired in
            // PrepareNavButtons.
            navPage.HelpButton.Click += new EventHandler(HandleHelpClick);

        }

        private void PrepareNavPage(ref WizardNavPanel navPage)
        {
            navPage.Name = "Navigation";
            navPage.Size = WIZARD_SIZE;
            PrepareNavButtons(ref navPage);
        }



        /// <summary>
        /// The previous header is disposed before it is replaced, so callers must pass a new panel
        /// each time. The new panel goes into cell 0,0.
        /// </summary>
        protected void PrepareHeaderPanel(ref Panel header)
        {
            header.Size = HEADER_SIZE;
            if (HeaderPanel != null)
            {
                HeaderPanel.Dispose();
            }
            HeaderPanel = header;
            layoutPanel.Controls.Add(HeaderPanel, 0, 0);
        }

        /// <summary>
        /// Drops a panel on top of the external panel to left of the WizardForm.
        /// </summary>
        public void PrepareASidePanel(Control zeForm)
        {
            SuspendLayout();
            zeForm.Dock = DockStyle.Fill;
            zeForm.Margin = new Padding(3, 0, 3, 0);
            layoutPanel.Dock = DockStyle.Fill;
            // This control is held apart from CurrentPage and HeaderPanel, which
            // PrepareCurrentPage and PrepareHeaderPanel dispose when they replace them.
            DoNotDisposeMeControl = zeForm;
            MetaLayoutPanel.Controls.Add(DoNotDisposeMeControl, 0, 0);
            // Setting column 0 to the largest percentage gives the side control all the width left
            // after the fixed 450-pixel wizard column. For example, a 1000-pixel host gives it 550
            // pixels.
            MetaLayoutPanel.ColumnStyles[0].Width = int.MaxValue;
            MetaLayoutPanel.ColumnStyles[1].Width = WIZARD_SIZE.Width;
            ResumeLayout(true);
        }

        /// <summary>
        /// Replaces the page in row 1. The old CurrentPage is disposed, and the new page is docked
        /// and made scrollable. LoadPage then runs for whatever CurrentPageStep already holds, so
        /// callers must set the step first.
        /// </summary>
        protected void PrepareCurrentPage(ref Panel currentPage, bool back)
        {
            layoutPanel.SuspendLayout();
            currentPage.Dock = DockStyle.Fill;
            currentPage.AutoScroll = true;
            currentPage.BorderStyle = BorderStyle.FixedSingle;
           
            if (CurrentPage != null)
            {
                CurrentPage.Dispose();
            }

            CurrentPage = currentPage;
            
            CurrentPage.Margin = Padding.Empty;
            layoutPanel.Controls.Add(CurrentPage, 0, 1);
            LoadPage();
            layoutPanel.ResumeLayout();
        }

        protected void PrepareNavButtons(ref WizardNavPanel navPage)
        {
            // Handlers are added on every call. PrepareNavButtons runs once from PrepareUI, so
            // each button gets a single handler.
            navPage.NextButton.Click += new EventHandler(NextClick);
            navPage.BackButton.Click += new EventHandler(PreviousClick);
            navPage.CancelButton.Click += new EventHandler(HandleCancel);
            navPage.FinishButton.Click += new EventHandler(HandleFinish);
            NavigationControl = navPage;
            layoutPanel.Controls.Add(NavigationControl, 0, 2);
        }


        #endregion 
        
        #region Pure Virtuals

        /// <summary>
        /// Image shown in the header panel.
        /// </summary>
        protected Image HeaderImage
        {
            // A new bitmap is created on each read.
            get { return GlobalInfo.AppIcon.ToBitmap(); }
        }

        /// <summary>
        /// Derived classes must return the next page step.
        /// </summary>
        protected abstract int GetNextPage();

        /// <summary>
        /// Derived classesm ust return the previous page step.
        /// </summary>
        protected abstract int GetPreviousPage();

        /// <summary>
        /// Derived classes must return the nav bar type based on pagestep.
        /// </summary>
        protected abstract NavBarType GetPageNavType(int pageStep);

        #endregion

        #region Helper Functions 
        private NavBarType navType;
        protected NavBarType NavType
        {
            get { return navType; }
            set 
            {
                navType = value;
                
                // Before Initialize creates NavigationControl, only the field is stored. The
                // factory adjusts button visibility once the panel exists.
                if (NavigationControl != null)
                {
                    WizardNavPanel nc = NavigationControl;
                    WizardPageFactory.AdjustNavBarVisibility(ref nc, navType);
                    NavigationControl = nc;
                }
            }
        }

        protected abstract WizardType WizType { get; }
       
        /// <summary>
        /// Handles the loading of the current page.
        /// </summary>
        protected void LoadPage()
        {
            // The load hook runs before the header hook for the same step.
            if (PageLoadMethods.ContainsKey(CurrentPageStep))
            {
                PageLoadMethods[CurrentPageStep]();
            }
            if (PageHeaderMethods.ContainsKey(CurrentPageStep))
            {
                PageHeaderMethods[CurrentPageStep]();
            }
        }

        /// <summary>
        /// Handles the switching between pages.
        /// </summary>
        protected void GoToPage(int pageStep, bool back)
        {
            // The leave hook runs for the step being left, before CurrentPageStep changes.
            if (PageLeaveMethods.ContainsKey(CurrentPageStep))
            {
                PageLeaveMethods[CurrentPageStep]();
            }
            // The new page starts as an empty Panel, and the step's load hook is what fills it.
            Panel currentPage = new Panel();
            Panel headerPanel = WizardPageFactory.GetHeaderPanel(WizType, "Welcome", HeaderImage);

            // This must be set before PrepareCurrentPage, because its LoadPage call reads the
            // step.
            CurrentPageStep = pageStep;

            CurrentPage.SuspendLayout();

            // The header is replaced only when the target step's nav bar type differs from the
            // current one. A move between two steps of different types swaps the header, while a
            // move between steps of the same type keeps it. NavType is then updated after the page
            // so that the bar matches the new step.
            if (NavType != GetPageNavType(pageStep))
            {
                PrepareHeaderPanel(ref headerPanel);
            }
            PrepareCurrentPage(ref currentPage, back);
            NavType = GetPageNavType(pageStep);

            CurrentPage.ResumeLayout();
 
        }
        #endregion

        #region Events

        protected void HandleHelpClick(object sender, EventArgs e)
        {
            string topicID;
            topicID = GetHelpFileLocation(CurrentPageStep);
            // The help topic comes from GetHelpFileLocation for the step that is currently shown.
            HelpManager.ShowHelp(this, GlobalInfo.HelpFilePath, topicID, null);
       
        }

        protected void NextClick(object sender, EventArgs e)
        {
            // Only Next saves. Back leaves the step without running its save hook.
            if (PageSaveMethods.ContainsKey(CurrentPageStep))
            {
                PageSaveMethods[CurrentPageStep]();
              
            }
            GoToPage(GetNextPage(), false);
        }

        protected void PreviousClick(object sender, EventArgs e)
        {
            GoToPage(GetPreviousPage(), true);
        }

        public void HandleFinish(object sender, EventArgs e)
        {
         
            // The model finishes first, then the finish event is raised, then ClosingOperation
            // runs, and the control disposes itself last. Nothing may use the control after this
            // handler.
            GetModel().FinishWizard();
            OnFinishClick(e); 
            ClosingOperation();
            
            this.Dispose();
        }

        // This is done to get derived classes to get the model, or the method a pure virtual function.
        protected virtual WizardModel GetModel()
        {
            return ca;
        }
        /// <summary>
        /// Maps a page step to the help topic passed to HelpManager.ShowHelp. Wizards with help for
        /// each page override this.
        /// </summary>
        protected virtual string GetHelpFileLocation(int page)
        {
            return "";
        }

        /// <summary>
        /// A hook for derived classes to undo their changes when the user confirms Cancel. It runs
        /// before ClosingOperation and disposal.
        /// </summary>
        protected virtual void RevertActions()
        {

        }
        public void HandleCancel(object sender, EventArgs e)
        {
            // Answering Yes reverts the changes, pauses, closes, raises the cancel event and then
            // disposes the control.
            if (MessageBox.Show("Close Wizard?", "Wizard", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                RevertActions();
                WizardBeacon.PauseMovie(activeViewer);
                ClosingOperation();
                OnCancelClick(e);
                this.Dispose();
                
               
            }
            else
            {
                // When this handler receives a cancellable event such as a form closing, answering
                // No cancels that event so the host stays open.
                if (e is System.ComponentModel.CancelEventArgs)
                {
                    ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
                }
                if (e is FormClosingEventArgs)
                {
                    ((FormClosingEventArgs)e).Cancel = true;
                }

            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed here. Child panels in Controls are disposed by
            // the base Control disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

         protected void InitializeComponent()
        {
          
            this.components = new System.ComponentModel.Container();
      
            this.AutoScaleMode = AutoScaleMode.Font;
           
        }

    }
}
