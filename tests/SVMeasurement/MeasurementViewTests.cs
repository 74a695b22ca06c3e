/*
 * Builds measurement and recognition forms and panels directly, checking that their designer code
 * and embedded resources load without throwing. It also drives each config tab strip through
 * private fields to see which mask a tab selects. Every control is disposed through a using block.
 */
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DevComponents.DotNetBar;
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
            // Each constructor runs its designer set-up. Reaching the assertion means all five
            // controls were built.
            using (var config = new MeasurementConfigForm(new MeasurementTemplate(MeasurementConfigType.Cell)))
            using (var panel = new MeasurementConfigPanel())
            using (var cvTree = new MeasCVTreeListView())
            using (var partition = new PartitionControlPanel())
            using (var regions = new PartitionRegionsPanel())
                Assert.NotNull(panel.TemplateConfig);
        }

        // A category without features gets a list row but no tab; the tab of a later one still highlights its own part.
        [Fact]
        public void TabAfterACategoryWithoutFeaturesHighlightsItsOwnPart()
        {
            var template = new MeasurementTemplate();
            template.LoadTemplateFromXMLString(new ResourceManager("SVCell.SVMeasurement.Properties.Resources", typeof(MeasurementTemplate).Assembly).GetString("CellMeasurementConfig"));
            MeasurementCategory cell = template.Config.Categories[0], nucleus = (MeasurementCategory)cell.Clone();
            nucleus.CategoryName = "Nucleus";
            cell.SelectAFeature("Area", true);
            nucleus.SelectAFeature("Area", true);
            // Two featureless categories come first, then cell and the cloned nucleus. Only cell
            // and nucleus have a selected feature, so only they get tabs, and nucleus is tab index
            // 1.
            template.Config.Categories = new[] { new MeasurementCategory { CategoryName = "Cell Boundary" }, new MeasurementCategory { CategoryName = "Cytoplasm" }, cell, nucleus };
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            using (var form = new MeasurementConfigForm(template))
            using (var panel = new MeasurementConfigPanel { TemplateConfig = template })
                foreach (var (view, strip) in new (Control, string)[] { (form, "categoryTabStrip"), (panel, "configTabStrip") })
                {
                    // The tab strip and selectedMask1 are private and are read by reflection under
                    // each view's own field names. Selecting tab 1 must give the Nucleus
                    // component, not the category at list position 1.
                    var tabs = (TabStrip)view.GetType().GetField(strip, Private).GetValue(view);
                    tabs.SelectedTab = tabs.Tabs[1];
                    Assert.Equal((int)CellComponents.Nucleus, view.GetType().GetField("selectedMask1", Private).GetValue(view));
                }
        }

        [Fact]
        public void SyncfusionDesignerControlsAreInitialised()
        {
            // The equation control needs an owner form. A non-null ConfigPanel shows that the
            // designer controls were created.
            using (var owner = new Form())
            using (var derived = new WizardDerivedMeasurementPanel())
            using (var equation = new MeasurementEquationTemplateControl(owner))
                Assert.NotNull(equation.ConfigPanel);
        }
    }
}
