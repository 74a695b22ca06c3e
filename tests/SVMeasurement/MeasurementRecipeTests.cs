/*
 * Runs measurement configuration end to end and also checks some of its parts on their own. The
 * cases are: a shipped XML template applied to a field built here, a save and reload of that
 * template, the default soft tracking template, a tracking feature lookup, a wizard procedure
 * export, and which config owns copied derived measurements. ShippedResource reads the templates
 * embedded next to NewMeasurementRecipe, so the tests use the same XML the program uses. Measured
 * values are read back from DataManager.Instance by sample ID and measurement name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using DravoNia.Imaging;
using ValbeVio.SVMeasurement.Configuration;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizardRecipes;
using Xunit;

namespace ValbeVio.Tests.SVMeasurement
{
    /// <summary>
    /// A classic measurement procedure as SVMeasurement.BuildMeasurementRecipe builds it from the shipped default
    /// template, mapped onto its example field as its window maps it, measured frame by frame as
    /// NewMeasurementRecipe.ApplyMeasurementRecipe does (the object manager that invokes it there needs the modules).
    /// </summary>
    public class MeasurementRecipeTests
    {
        static string ShippedResource(string name)
        {
            // ResourceManager.GetString returns null for a missing name, so a renamed resource
            // would hand null to the template loader.
            return new ResourceManager("SVCell.SVMeasurement.Properties.Resources", typeof(NewMeasurementRecipe).Assembly).GetString(name);
        }

        [Fact]
        public void ShippedTemplateMeasuresAreasAndMeansOfTheMappedField()
        {
            // Two objects in a 6x4 field: a 2x2 square of 10s and a 1x3 bar of 40s.
            var field = new Field { Name = "fov", BasePrecision = 8 };
            var channel = new Image(field, 6, 4, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            // The pixels are in row order. Rows 0 and 1 start with 10, 10 (the square), and column
            // 4 of rows 1 to 3 holds 40 (the bar). The two objects do not touch.
            channel.SetPixels(0, 0, new byte[] { 10, 10, 0, 0, 0, 0, 10, 10, 0, 0, 40, 0, 0, 0, 0, 0, 40, 0, 0, 0, 0, 0, 40, 0 });
            field.AddChannel(channel);
            var mask = new Image(field, 6, 4, 1, 1, 8) { Name = "Objects", ID = Guid.NewGuid() };
            // Any nonzero pixel becomes 255, so the mask holds the same two objects.
            mask.SetPixels(0, 0, channel.GetPixels(0, 0, true).Select(v => v > 0 ? (byte)255 : (byte)0).ToArray());
            field.AddMask(mask, 0);
            var template = new MeasurementTemplate();
            template.LoadTemplateFromXMLString(ShippedResource("CellMeasurementConfig"));
            foreach (MeasurementCategory category in template.Config.Categories)
            {
                // Area and Mean are selected in every category, so both are measured whichever
                // category the mask maps to.
                category.SelectAFeature("Area", true);
                category.SelectAFeature("Mean", true);
            }
            var recipe = new NewMeasurementRecipe(template, null, null);

            // Mapping runs before the invoke because it ties the recipe to channel C0 and mask
            // Objects. The names checked below, such as C0-Objects_Area, come from that pairing.
            MeasConfigUtil.MapRecipeToField(recipe, field);
            // Measures plane Z 0 at time T 0 of the field.
            SingleFrameMeasureOperation.Instance.Invoke(new Hashtable { { "MeasurementRecipe", recipe }, { "FOV", field }, { "Z", 0 }, { "T", 0 } }, null);

            // Sorted by label; the assertions expect the square, which is met first in row order,
            // to be objects[0].
            var objects = field.GetPrimaryObjects().OrderBy(o => o.Label).Select(o => DataManager.Instance.GetSampleID(o)).ToArray();
            Assert.Equal(2, objects.Length);
            // Area is a pixel count, 2 x 2 = 4 for the square and 1 x 3 = 3 for the bar. The means
            // are 40 / 4 = 10 and 120 / 3 = 40. Values are compared to 6 decimal places.
            Assert.Equal(4.0, DataManager.Instance.GetValueAt("C0-Objects_Area", objects[0], 0, 0), 6);
            Assert.Equal(10.0, DataManager.Instance.GetValueAt("C0-Objects_MeanIntensity", objects[0], 0, 0), 6);
            Assert.Equal(3.0, DataManager.Instance.GetValueAt("C0-Objects_Area", objects[1], 0, 0), 6);
            Assert.Equal(40.0, DataManager.Instance.GetValueAt("C0-Objects_MeanIntensity", objects[1], 0, 0), 6);
        }

        [Fact]
        public void SavedTemplateKeepsTheUnitDegreeOfArea()
        {
            var template = new MeasurementTemplate();
            template.LoadTemplateFromXMLString(ShippedResource("CellMeasurementConfig"));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The template is written to a uniquely named temp file and loaded back, so the check
            // covers what SaveTemplateAsXML writes.
            template.SaveTemplateAsXML(path);
            var saved = new MeasurementTemplate();
            Assert.True(saved.LoadTemplateFromXMLFile(path));
            File.Delete(path);

            MeasurementCategory category = saved.Config.Categories[0];
            category.SelectAFeature("Area", true);
            var area = new List<SingleMeasurement>();
            category.DefaultGroup.GetSelectedFeatures(area);
            // Single also requires that exactly one feature is selected. Area is a squared length,
            // so its unit degree is 2.
            Assert.Equal(2, area.Single().UnitDegree);
        }

        [Fact]
        public void ShippedSoftTrackingMeasuresHaveTheListsTheCalculatorReads()
        {
            TrackingMeasurementTemplate template = SoftTrackingMeasurementsCalculator.GetDefaultMeasurementConfig();

            // Each assertion checks one section and group that the calculator reads, and requires
            // that the named measurement is selected in it.
            Assert.Contains("Velocity Magnitude", template.GetSelectedFullNames("Track Point Measurements", "KINETIC"));
            Assert.Contains("Gaussian Mean X", template.GetSelectedFullNames("Track Point Measurements", "GAUSSIAN FITTING"));
            Assert.Contains("Avg Match Score", template.GetSelectedFullNames("Trajectory Measurements", "CONFIDENCE"));
            Assert.Contains("X", template.GetSelectedFullNames("Track Point Measurements", "DEFAULT"));
        }

        [Fact]
        public void NormProcessMeanRadiusIsTheProcessRadiusOfThePoint()
        {
            var traj = new MotilityTracking_m.MotilityTrajectory(1) { FrameCount = 1 };
            // The two radii get different values, so a lookup that read one field for the other
            // name would return the wrong number.
            traj.PolarFeaturesList[0] = new MotilityTracking_m.PolarFeaturesWrapper { norMeanRadius = 1, norProcessMeanRadius = 2 };

            double[] values = TrackingMeasurementCalculator.calcObjectFeatures(traj, 0, new[] { "Norm Mean Radius", "Norm Process Mean Radius" });

            Assert.Equal(new[] { 1.0, 2.0 }, values);
        }

        // A wizard soft tracking procedure has no object config; it exports its name without one.
        [Fact]
        public void SoftTrackingProcedureExportsWithoutObjectConfig()
        {
            var recipe = new WizardMeasurementRecipe { Name = "Soft" };
            recipe.ChangeRecipeType(MeasurementRecipeType.SoftTrackingTrajectory);

            Assert.StartsWith("Soft", recipe.ToExportString());
        }

        // A config set up from another (as MeasConfigUtil does) owns the copied advanced measurements, so
        // removing one through its parent (as the advanced measurement panel does) removes it from that config.
        [Fact]
        public void ReconfiguredConfigOwnsTheCopiedAdvancedMeasurements()
        {
            var source = new WizardMeasurementConfig();
            source.DerivedMeasurements.Add(new WizardDerivedMeasurement { Name = "Adv. Measurement 1", Parent = source });
            var config = new WizardMeasurementConfig();

            // Reconfigure copies the derived measurement from source. Removing the copy through
            // its Parent must empty config and leave source's entry alone, which holds only if the
            // copy's Parent is config.
            config.Reconfigure(source);
            WizardDerivedMeasurement copied = config.DerivedMeasurements.Single();
            copied.Parent.RemoveDerivedMeasurement(copied);

            Assert.Empty(config.DerivedMeasurements);
            Assert.Single(source.DerivedMeasurements);
        }
    }
}
