using System;
using System.Windows.Forms;

using System.Windows;
using System.Windows.Controls;

using ValbeVio.MainGUI;

using UserControl = System.Windows.Controls.UserControl;

namespace SVCell.TelmeRen.Controls
{
    public class TelmeRenWpfForm : Window
    {
        /// <summary>
        /// The given control becomes the window content, and ContainedWizard casts Content back to
        /// UserControl.
        /// </summary>
        public TelmeRenWpfForm(UserControl wizard)
        {
            Content = wizard;
        }
        /// <summary>
        /// Accessor for the contained wizard
        /// </summary>
        public UserControl ContainedWizard
        {
            get { return (UserControl)(this.Content); }
        }

        // Fires when user clicks Cancel
        public event EventHandler CancelClick;

        // Fires when user clicks Close
        public event EventHandler FinishClick;

        /// <summary>
        /// Null until set; the restore step runs only when this has a value and an MDI child is
        /// active.
        /// </summary>
        private WindowState? oldWindowState = null;

        public WindowState? OldWindowState
        {
            get
            {
                return oldWindowState;
            }
            set
            {
                oldWindowState = value;
            }
        }

        protected void OnCancelClick(EventArgs e)
        {
            if (this.CancelClick != null)
            {
                this.CancelClick(this, e);
            }
        }

        protected void OnFinishClick(EventArgs e)
        {
            if (this.FinishClick != null)
            {
                this.FinishClick(this, e);
            }
        }

        /// <summary>
        /// Drops on the main form stay ignored until wizardControlDisposed turns them back on, so
        /// the two calls must pair.
        /// </summary>
        protected void Init(UserControl wizardControl)
        {
            ValbeVio.MainGUI.MainForm.Instance.IgnoreDrops = true;
        }

        /// <summary>
        /// Undoes the main form changes made while the wizard was open. Layout stays suspended
        /// until every change is applied, so the form redraws once.
        /// </summary>
        private void wizardControlDisposed(object sender, EventArgs e)
        {
            MainForm.Instance.SuspendLayout();
            // Turn off the MDI child's locking mechanism
            MainForm.Instance.LockMdiChild = false;

            // Restore controls that were hidden
            MainForm.Instance.DataExplorerPanelSplitter.Expanded = true;
            MainForm.Instance.DataExplorerPanelSplitter.Expandable = true;
            MainForm.Instance.DataExplorerPanelSplitter.Visible = true;

            // Restore the window state of the MDI child to the value it had
            // before this form opened.
            if ((MainForm.Instance.ActiveMdiChild != null) && oldWindowState != null)
            {
                // WPF and Windows Forms each have their own window state enum; this cast maps the
                // stored WPF value onto the Windows Forms one by its numeric value.
                MainForm.Instance.ActiveMdiChild.WindowState =
                    (FormWindowState)oldWindowState;
            }

            // Allow the main form to accept dropped recipes again
            MainForm.Instance.IgnoreDrops = false;
            MainForm.Instance.ResumeLayout();
        }

        /// <summary>
        /// Closes the wizard form.
        /// </summary>
        public virtual void CloseWizardForm()
        {
            this.Close();
        }

        protected void wizard_FinishClick(object sender, EventArgs e)
        {
            OnFinishClick(e);
        }

        protected void wizard_CancelClick(object sender, EventArgs e)
        {
            OnCancelClick(e);
        }

    }
}
