/*
 * Builds the samples a decision tree reads and checks two rules. Measurements are gathered per
 * named feature, with a placeholder for a missing one, and a tree handed to a recipe brings its
 * required feature list with it. Objects are measured through the shared DataManager by sample ID.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Mining.RTree.Objects;
using SVCell.CyriRex.Recipes;
using SVCell.CyriRex.Utility;
using ValbeVio.Tests.MainGUI;
using Xunit;

namespace ValbeVio.Tests.CyriRex
{
    /// <summary>Decision-tree data of CyriRex (014): the samples Apply Tree reads.</summary>
    public class DecisionTests
    {
        [Fact]
        public void TreeSamplesTakeUnlabelledObjectsAsNoneAndRefuseUnmeasuredOnes()
        {
            MainWindow.Get();
            var template = new LabelTemplate();
            template.AddLabel(new ObjectLabel("Mitotic", Color.Red));
            var labels = new ObjectLabelManager { LabelTmpl = template };
            var field = new Field { Name = "fov" };
            DataManager.Instance.AddDecisionLabelManager(field, labels);
            var objects = new ArrayList();
            foreach (double area in new[] { 10.0, 20.0 })
            {
                var f = new Feature { Field = field };
                field.Objects.Add(f);
                DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(f), area);
                objects.Add(f);
            }
            labels.Assign((Feature)objects[0], "Mitotic");

            // MiningRecipeFrame.GetObjectMeasurements, as Apply Tree calls it.
            RTreeDataSample[] samples = DecisionData.GetObjectMeasurements(objects, new[] { "Area", "Perimeter" }, new DecisionRecipe(template));

            // Both samples carry label index 0; only LabelName tells the labelled object from the
            // unlabelled one.
            Assert.Equal(new[] { 0, 0 }, samples.Select(s => s.Label));
            Assert.Equal(new[] { "Mitotic", "" }, samples.Select(s => s.LabelName));
            // The second object has an Area of 20 but no Perimeter stat, so that feature is
            // expected as -1.
            Assert.Equal(new[] { 20.0, -1 }, samples[1].Features);
            objects.Add(new Feature { Field = field });
            // The third object was never given a sample ID or stats, so the whole call is expected
            // to return null instead of a partial array.
            Assert.Null(DecisionData.GetObjectMeasurements(objects, new[] { "Area", "Perimeter" }, new DecisionRecipe(template)));
        }

        [Fact]
        public void TreeSetOnRecipeKeepsTheTreesRequiredFeatures()
        {
            double[][] feats = { new[] { 1.0, 5.0 }, new[] { 2.0, 1.0 }, new[] { 8.0, 1.0 }, new[] { 9.0, 2.0 } };
            // Label i / 2 puts the first two samples in category 0 and the last two in category 1.
            var samples = feats.Select((f, i) => new RTreeDataSample(f, i / 2, 1.0, Guid.NewGuid())).ToArray();
            var tree = new DravoNia.Mining.RTree.Objects.RTree(new RTreeDataSet(samples, new[] { "Area", "Perimeter" }, new[] { "A", "B" }) { DataSetName = "train" });
            var recipe = new DecisionRecipe(new LabelTemplate());

            // As CyriRex's regulation-tree creation hands its new tree to the recipe.
            recipe.Tree = tree;

            Assert.NotNull(tree.RequiredFeatures);
            Assert.Equal(tree.RequiredFeatures, recipe.RequiredFeatures);
        }
    }
}
