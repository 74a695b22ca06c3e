using System;
using System.Windows.Forms;
using System.Drawing;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A simple dialog with a panel on the top for user interaction and a Panel in the bottom of the fomr with "confirm" 
    /// and "cancel" buttons.
    /// </summary>
    public abstract partial class Dialog : Form
    {
        protected DialogResult confirmResult = DialogResult.OK;
        protected DialogResult cancelResult = DialogResult.Cancel;

        /// <summary>
        /// The application icon is set for every configuration except CellQuant, which keeps the
        /// designer icon.
        /// </summary>
        public Dialog()
        {
            InitializeComponent();

            // hope you can forgive me for the dirty hack below
            // it is a fix for Cell-Quant only
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                this.Icon = GlobalInfo.AppIcon;
            }
        }

        public String ConfirmationButtonText 
        { 
            get
            {
                return this.okBtn.Text;
            }
            set
            {
                this.okBtn.Text = value;
            } 
        }

        public String CancellationButtonText
        {
            get
            {
                return this.cancelBtn.Text;
            }
            set
            {
                this.cancelBtn.Text = value;
            }
        }

        public Panel ViewControls { get { return viewControlPnl; } }
        public Panel DialogOptions { get { return dialogOptionsPnl; } }

        /// <summary>
        /// Action to be performed on confirmation
        /// </summary>
        protected abstract void OnConfirm();

        /// <summary>
        /// OnConfirm runs before the result is set and the form closes. An exception thrown there
        /// leaves the dialog open.
        /// </summary>
        protected virtual void okBtn_Click(object sender, EventArgs e)
        {
            this.OnConfirm();
            // Subclasses can change confirmResult and cancelResult to return other DialogResult
            // values.
            this.DialogResult = this.confirmResult;
            this.Close();
        }

        /// <summary>
        /// Action to be performed on cancellation
        /// </summary>
        protected abstract void OnCancel();

        /// <summary>
        /// Private, unlike okBtn_Click, so subclasses can change the cancel behaviour only through
        /// OnCancel.
        /// </summary>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.OnCancel();
            this.DialogResult = this.cancelResult;
            this.Close();
        }

        public bool ConfirmButtonEnabled
        {
            get { return okBtn.Enabled; }
            set { okBtn.Enabled = value; }
        }
    }
}
