using System.Drawing;
using System.Windows.Forms;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Builds the pages, header and navigation bar of a BaseWizardControl (written from its callers,
    /// in the manner of ProcedureControlFactory).
    /// </summary>
    static class WizardPageFactory
    {
        public static Panel GetPage(WizardType type)
        {
            return new Panel() { Name = type.ToString() + "Page", Margin = Padding.Empty };
        }

        /// <summary>
        /// Icon on the right, the wizard's display name on the left, the message in between.
        /// </summary>
        public static Panel GetHeaderPanel(WizardType type, string message, Image headerImage)
        {
            Panel control = new Panel() { Name = "HeaderPanel" };

            PictureBox headerBox = ProcedureControlFactory.GetHeaderIcon();
            headerBox.Image = headerImage;
            headerBox.Dock = DockStyle.Right;
            control.Controls.Add(headerBox);
            control.Controls.Add(new Label() { Text = type.GetDescription(),
                                Font = new Font("Microsoft Sans Serif", 9, FontStyle.Bold),
                                Dock = DockStyle.Left, AutoSize = true });
            control.Controls.Add(new Label() { Text = message, Dock = DockStyle.Fill });

            control.Margin = Padding.Empty;
            return control;
        }

        public static void SetupNavigationControl(ref WizardNavPanel navPanel, NavBarType type)
        {
            navPanel.Dock = DockStyle.Fill;
            navPanel.Margin = Padding.Empty;
            AdjustNavBarVisibility(ref navPanel, type);
        }

        /// <summary>
        /// First page: no Back, no Finish. Last page: no Next. Pages between: Back and Next.
        /// </summary>
        public static void AdjustNavBarVisibility(ref WizardNavPanel navPanel, NavBarType type)
        {
            navPanel.BackButton.Visible = type != NavBarType.FirstPage;
            navPanel.NextButton.Visible = type != NavBarType.LastPage;
            navPanel.FinishButton.Visible = type == NavBarType.LastPage;
        }
    }
}
