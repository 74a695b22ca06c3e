using System.Collections.Generic;
using System.Windows.Forms;

using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// The derived measurement template dialog of the measurement wizard (written from its caller in
    /// TelmeRen): the measurements picked in the configuration panel, one equation applied to each of them,
    /// and the name the new measurements start with. OK and Cancel close the owning form.
    /// </summary>
    public class MeasurementEquationTemplateControl : UserControl
    {
        private readonly WizardMeasurementConfigPanel configPanel = new WizardMeasurementConfigPanel() { Dock = DockStyle.Fill };
        private readonly TextBox nameBox = new TextBox() { Dock = DockStyle.Top };
        private readonly TextBox equationBox = new TextBox() { Dock = DockStyle.Top };

        public MeasurementEquationTemplateControl(Form owner)
        {
            Dock = DockStyle.Fill;
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            owner.AcceptButton = ok;
            owner.CancelButton = cancel;

            Controls.Add(configPanel);
            Controls.Add(equationBox);
            Controls.Add(new Label() { Text = "Equation", Dock = DockStyle.Top });
            Controls.Add(nameBox);
            Controls.Add(new Label() { Text = "Name", Dock = DockStyle.Top });
            Controls.Add(buttons);
        }

        public WizardMeasurementConfigPanel ConfigPanel
        {
            get { return configPanel; }
        }

        public string DefaultMeasurementName
        {
            get { return nameBox.Text; }
        }

        public string EquationString
        {
            get { return equationBox.Text; }
        }

        public IEnumerable<WizardSingleMeasurement> MeasurementsToAdd
        {
            get { return configPanel.Config == null ? new List<WizardSingleMeasurement>() : configPanel.Config.SelectedFeatures; }
        }
    }
}
