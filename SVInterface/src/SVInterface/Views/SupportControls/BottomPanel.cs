using System;
using System.Drawing;
using System.Windows.Forms;

namespace SVInterface.Views.SupportControls
{
    /// <summary>
    /// The button row at the bottom of the import and export dialogs.
    /// </summary>
    public class BottomPanel : UserControl
    {
        public Button applyButton;
        public Button cancelButton;
        private FlowLayoutPanel buttonPanel;

        public BottomPanel()
        {
            applyButton = new Button();
            cancelButton = new Button();
            buttonPanel = new FlowLayoutPanel();
            SuspendLayout();
            applyButton.Text = "Apply";
            cancelButton.Text = "Cancel";
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Dock = DockStyle.Fill;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(applyButton);
            Controls.Add(buttonPanel);
            Size = new Size(300, 36);
            ResumeLayout(false);
        }

        /// <summary>
        /// Sizes the buttons to their captions and uses the dialog font for them.
        /// </summary>
        public void ApplyLabelStyle()
        {
            foreach (Button button in new Button[] { applyButton, cancelButton })
            {
                button.Font = SystemFonts.DialogFont;
                button.AutoSize = true;
                button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                button.MinimumSize = new Size(75, 0);
            }
        }
    }
}
