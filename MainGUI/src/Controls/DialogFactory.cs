/*
 * Builds WinForms dialogs in three layers. GetButtonPanel makes a centered row with a Save button
 * and an optional Cancel button. GetControlPanel puts a caller's user control above that button
 * row in a two-row table. DisplayControlDialog wraps that table in a modal form, and its save and
 * cancel wrappers run the caller's callbacks and then dispose and close the form. ShowDialog
 * blocks, so the panel is returned only after the dialog has been closed.
 */
using System.Windows.Forms;
using System.Drawing;


namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A class for creating simple control panels and standalone dialogs.
    /// </summary>
    public static class DialogFactory
    {

        /// <summary>
        /// Run when the save button is clicked. Inside DisplayControlDialog the dialog is closed
        /// after this callback returns.
        /// </summary>
        public delegate void SaveAction();
        public delegate void CancelAction();
        /// <summary>
        /// A table layout panel with a (optional) subcontrol. 
        /// </summary>
        public class DialogFactoryPanel : TableLayoutPanel
        {
            /// <summary>
            /// The caller's control for the first table row; it stays null when the parameterless
            /// constructor is used.
            /// </summary>
            protected UserControl subControl;

            public DialogFactoryPanel() { }
            public DialogFactoryPanel(UserControl subControl)
            {
                this.subControl = subControl;
            }

            public UserControl UserControl
            {
                get { return subControl; }
            }
        }



        /// <summary>
        /// Starting size for every button made by GetButtonPanel. It is a mutable static, so
        /// changing it affects buttons created later, and AutoSize can still grow a button past it.
        /// </summary>
        public static Size ButtonSize = new Size(80, 25);

        /// <summary>
        /// Creates a dialog from an inputted control. Displays the dialog and returns its panel. 
        /// </summary>
        public static DialogFactoryPanel DisplayControlDialog(Form parent, string title, SaveAction saveAct, CancelAction cancelAct, UserControl subControl, string saveButtonText)
        {
            Form dialog = new Form();
            dialog.Text = title;
            if(parent != null)
                dialog.Icon = parent.Icon;
            dialog.AutoSize = true;
            dialog.StartPosition = FormStartPosition.CenterParent;

            // Each wrapper runs the caller's action first and then disposes and closes the dialog.
            // saveAct is invoked without a null check, so it must be supplied. A null cancelAct is
            // tolerated, but the cancel wrapper itself is never null, so these dialogs always show
            // a Cancel button.
            DialogFactoryPanel panel =
                GetControlPanel(
                    new SaveAction(delegate() { saveAct(); dialog.Dispose(); dialog.Close(); }),
                    new CancelAction(delegate() { if (cancelAct != null) cancelAct(); dialog.Dispose(); dialog.Close(); }),
                    subControl, saveButtonText);

            panel.Dock = DockStyle.Fill;
            dialog.Controls.Add(panel);
            dialog.SizeGripStyle = SizeGripStyle.Hide;

			// The owner is the parent's MdiParent, not the parent itself, and it is null when
			// there is no parent or the parent is not an MDI child.
			dialog.ShowDialog (parent != null ? parent.MdiParent : null);

            // By now the form has been disposed together with its child controls, including this
            // panel.
            return panel;
        }

        public static DialogFactoryPanel GetControlPanel(SaveAction saveAct, CancelAction cancelAct, UserControl subControl, string saveButtonText)
        {
            Panel buttonPanel = GetButtonPanel(saveAct, cancelAct, saveButtonText);
            buttonPanel.Dock = DockStyle.Top;

            DialogFactoryPanel panel = new DialogFactoryPanel(subControl);
            panel.AutoSize = true;

            panel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
            // Row 0 takes all remaining height for the user control, and row 1 is fixed at 50
            // pixels for the buttons.
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));

            panel.Controls.Add(subControl, 0, 0);
            panel.Controls.Add(buttonPanel, 0, 1);
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            return panel;
        }

        public static Panel GetButtonPanel(SaveAction saveAct, CancelAction cancelAct, string saveButtonText)
        {
            var flow = new CenteredFlowPanel();
            Button saveButton = new Button();
            // A null or empty text falls back to "Save".
            saveButton.Text = string.IsNullOrEmpty(saveButtonText) ? "Save" : saveButtonText;
            saveButton.Size = ButtonSize;
            saveButton.AutoSize = true;
            saveButton.Click += (sender, e) => saveAct();
            flow.Add(saveButton);
            // The Cancel button exists only when a cancel callback is given, so the row holds one
            // or two buttons.
            if (cancelAct != null)
            {
                Button cancelButton = new Button();
                cancelButton.Text = "Cancel";
                cancelButton.Size = ButtonSize;
                cancelButton.AutoSize = true;
                cancelButton.Click += (sender, e) => cancelAct();
                flow.Add(cancelButton);
            }
            return flow;
        }
    }
}
