using System.Windows.Forms;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.Views;
using ValbeVio.SVMeasurement.WizardRecipeViews;
using ValbeVio.SVRecognition.Partition;
using Xunit;

namespace ValbeVio.Tests.SVMeasurement
{
    /// <summary>Windows of the measurement and recognition modules built as their modules build them.</summary>
    public class MeasurementViewTests
    {
        [Fact]
        public void FormsReadTheirImagesFromTheirResources()
        {
            // Building each form must not throw while it loads its resource images. The assert
            // only gives the using block a body.
            using (var config = new MeasurementConfigForm(new MeasurementTemplate(MeasurementConfigType.Cell)))
            using (var panel = new MeasurementConfigPanel())
            using (var cvTree = new MeasCVTreeListView())
            using (var partition = new PartitionControlPanel())
            using (var regions = new PartitionRegionsPanel())
                Assert.NotNull(panel.TemplateConfig);
        }

        [Fact]
        public void SyncfusionDesignerControlsAreInitialised()
        {
            // The equation control takes an owner form, which is disposed after the control.
            using (var owner = new Form())
            using (var derived = new WizardDerivedMeasurementPanel())
            using (var equation = new MeasurementEquationTemplateControl(owner))
                Assert.NotNull(equation.ConfigPanel);
        }
    }
}
