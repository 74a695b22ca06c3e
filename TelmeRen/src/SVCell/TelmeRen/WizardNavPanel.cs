/*
 * A panel with a right-docked, auto-sized, single-row flow of five navigation buttons, exposed as
 * settable properties. The constructor builds the flow panel first and then the buttons, which
 * appear left to right as Back, Next, Cancel, Finish, Help. The panel only creates and lays out
 * the buttons; it attaches no click handlers.
 */
using System.Windows.Forms;



namespace SVCell.TelmeRen
{
    /// <summary>
    /// Panel that contains the navigation buttons for the wizard
    /// </summary>
    public class WizardNavPanel : Panel
    {
        /// <summary>
        /// Replacing a button through a setter does not change the button already placed in
        /// flowPanel.
        /// </summary>
        public Button FinishButton { get; set; }
        public Button NextButton { get; set; }
        public Button BackButton { get; set; }
        public Button CancelButton { get; set; }
        public Button HelpButton { get; set; }

        private FlowLayoutPanel flowPanel;

        public WizardNavPanel()
        {
            flowPanel = new FlowLayoutPanel();
            // No wrapping keeps all five buttons in one row even when space is short.
            flowPanel.WrapContents = false;
            flowPanel.Dock = DockStyle.Right;
            flowPanel.AutoSize = true;
            Controls.Add(flowPanel);

            PrepareButtons();
        }

        private void PrepareButtons()
        {
            BackButton   = new Button();
            NextButton   = new Button();
            CancelButton = new Button();
            FinishButton = new Button();
            HelpButton   = new Button();

            FinishButton.Text = "Finish";
            NextButton.Text   = "Next >>";
            BackButton.Text   = "<< Back";
            CancelButton.Text = "Cancel";
            HelpButton.Text   = "Help";

            // The order in which buttons are added is their left-to-right order.
            flowPanel.Controls.Add(BackButton);
            flowPanel.Controls.Add(NextButton);
            flowPanel.Controls.Add(CancelButton);
            flowPanel.Controls.Add(FinishButton);
            flowPanel.Controls.Add(HelpButton);

            // Back's right margin is set to 0 and Next's left margin to 1, so the two buttons sit
            // 1 pixel apart while the other margins keep their defaults.
            this.BackButton.Margin = new Padding(BackButton.Margin.Left, BackButton.Margin.Top, 0, BackButton.Margin.Bottom);
            this.NextButton.Margin = new Padding(1, NextButton.Margin.Top, NextButton.Margin.Right, NextButton.Margin.Bottom);
        }
    }
}
