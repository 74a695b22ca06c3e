using System;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using DevComponents.DotNetBar;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Teaching Form that will have its content replaced for different wizard applications.
    /// </summary>
    public abstract class TelmeRenForm : Form, IViewerForm
    {
        /// <summary>
        /// Cancel Click delegate. Will be hooked to a wizard's CancelClick event.
        /// Allows Teaching Form to only worry about this delegate on its controls and sub-controls
        /// rather than worrying about the wizard control itself.
        /// </summary>
        public event System.EventHandler CancelClick;

        /// <summary>
        /// Finish Click delegate. Will be hooked to a wizard's FnishClick event.
        /// Allows Teaching Form to only worry about this delegate on its controls and sub-controls
        /// rather than worrying about the wizard control itself.
        /// </summary>
        public event System.EventHandler FinishClick;

        /// <summary>
        /// Null means no state was recorded, so on close the active MDI child keeps whatever window
        /// state it has at that moment.
        /// </summary>
        private Nullable<FormWindowState> oldWindowState;  // Records window state when opening for wizard.
        private static ButtonItem wizardButton;

        /// <summary>
        /// The wizard contained within TelmeRenForm
        /// </summary>
        public abstract TelmeRenUserControl ContainedWizard { get; }

        /// <summary>
        /// The viewer this Form encapsulates
        /// </summary>
        public abstract FieldViewer Viewer { get; }

        /// <summary>
        /// Window state of the active MDI child recorded when opening the wizard.
        /// </summary>
        public Nullable<FormWindowState> OldWindowState
        {
            get { return oldWindowState; }
            set { oldWindowState = value; }
        }

        /// <summary>
        /// Subscribed to our wizard. Calls our own Cancel Click method to kill the 
        /// teaching form without the wizard object being subscribed to this event.
        /// </summary>
        /// <param name="e">Cancel Click arguments</param>
        protected void OnCancelClick(EventArgs e)
        {
            // With no subscriber the click is dropped, so nothing closes the form.
            if (CancelClick != null)
            {
                CancelClick(this, e);
            }
        }

        /// <summary>
        /// Subscribed to our wizard. Calls our own Finish Click method to kill the 
        /// teaching form without the wizard object being subscibed to this event.
        /// </summary>
        /// <param name="e">Finish Click argument</param>
        protected void OnFinishClick(EventArgs e)
        {
            if (FinishClick != null)
            {
                FinishClick(this, e);
            }
        }

        /// <summary>
        /// Stops the main form from accepting drops and tracks disposal of the wizard control.
        /// </summary>
        /// <param name="wizardControl">The wizard control hosted by this form</param>
        protected void Init(UserControl wizardControl)
        {
            // Drops stay ignored for the wizard's lifetime. In the code shown, only
            // wizardControlDisposed turns them back on.
            MainForm.Instance.IgnoreDrops = true;
            // The form's teardown is tied to the wizard control's disposal rather than to the
            // form's own closing.
            wizardControl.Disposed += new EventHandler(wizardControlDisposed);
        }

        /// <summary>
        /// Closes the wizard form.
        /// </summary>
        public virtual void CloseWizardForm()
        {
            // delegate the actions for closing the wizard to the controlling form
            this.Close();
        }

        /// <summary>
        /// Event handler for when the wizard control is disposed.
        /// </summary>        
        /// <param name="sender"> The Control calling the event. </param>
        /// <param name="e"> Data for the Control event. </param>
        private void wizardControlDisposed(object sender, EventArgs e)
        {
            // Layout is suspended so the splitter and MDI child changes below are applied together
            // when ResumeLayout runs.
            MainForm.Instance.SuspendLayout();

            MainForm.Instance.LockMdiChild = false;
            MainForm.Instance.DataExplorerPanelSplitter.Expanded = true;
            MainForm.Instance.DataExplorerPanelSplitter.Expandable = true;
            MainForm.Instance.DataExplorerPanelSplitter.Visible = true;

            // Both checks are needed: the MDI child may have closed while the wizard ran, and a
            // window state may never have been recorded.
            if ((MainForm.Instance.ActiveMdiChild != null) && oldWindowState != null)
            {
                // This returns the child to the state it had before the wizard opened, for example
                // Maximized after the wizard set it to Normal.
                MainForm.Instance.ActiveMdiChild.WindowState = oldWindowState.Value;
            }

            MainForm.Instance.IgnoreDrops = false;

            MainForm.Instance.ResumeLayout();
            // The form's lifetime follows the wizard control, so disposing the control also
            // disposes this form.
            this.Dispose();
        }



        /// <summary>
        /// This handler is hooked to the contained wizard's FinishClick and re-raises it with this
        /// form as sender. Listeners never see the wizard control.
        /// </summary>
        protected void wizard_FinishClick(object sender, EventArgs e)
        {
            // notify listeners that sub-control finished
            OnFinishClick(e);
        }

        /// <summary>
        /// This handler is hooked to the contained wizard's CancelClick and re-raises it with this
        /// form as sender.
        /// </summary>
        protected void wizard_CancelClick(object sender, EventArgs e)
        {
            // notify listeners that sub-control cancelled
            OnCancelClick(e);
        }

        /// <summary>
        /// The title defaults to the window caption; derived forms may supply another.
        /// </summary>
        public virtual string Title
        {
            get { return this.Text; }
        }
    }

}
