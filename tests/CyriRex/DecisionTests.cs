using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Mining.RTree.Objects;
using SVCell.CyriRex.Recipes;
using SVCell.CyriRex.Utility;
using SVCell.CyriRex.Views;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.Tests.MainGUI;
using Xunit;

namespace ValbeVio.Tests.CyriRex
{
    /// <summary>Decision-tree data of CyriRex (014): the samples Apply Tree reads and the tree panel's context menu.</summary>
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

            Assert.Equal(new[] { 0, 0 }, samples.Select(s => s.Label));
            Assert.Equal(new[] { "Mitotic", "" }, samples.Select(s => s.LabelName));
            Assert.Equal(new[] { 20.0, -1 }, samples[1].Features);
            objects.Add(new Feature { Field = field });
            Assert.Null(DecisionData.GetObjectMeasurements(objects, new[] { "Area", "Perimeter" }, new DecisionRecipe(template)));
        }

        [Fact]
        public void TreeContextMenuItemsFollowTheSelectedNode()
        {
            var window = MainWindow.Get();
            // ToolBarAndMenuManager.Initialize takes the main window's bar manager (it needs a ModuleManager, which
            // cannot be created under Mono); the module's DesignForm reads the bar file beside CyriRex.dll (out/CyriRex)
            // and SVModule.RegisterContextMenus hands its context menus to the main window.
            typeof(ToolBarAndMenuManager).GetField("mainBarManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(ToolBarAndMenuManager.Instance, window.BarManager);
            var design = new SVCell.CyriRex.DesignForm();
            design.BarManager.LoadDefinition(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(DecisionTests).Assembly.Location), "..", "CyriRex", "DesignForm.barManager.xml"));
            foreach (BaseItem menu in design.ContextMenus)
                ToolBarAndMenuManager.Instance.AddContextMenu(menu);
            var samples = new[] { new[] { 1.0 }, new[] { 2.0 }, new[] { 8.0 }, new[] { 9.0 } }
                .Select((f, i) => new RTreeDataSample(f, i / 2, 1.0, Guid.NewGuid())).ToArray();
            var template = new LabelTemplate();
            template.AddLabel(new ObjectLabel("A", Color.Red));
            var panel = new RTreePlotPanel(new DravoNia.Mining.RTree.Objects.RTree(new RTreeDataSet(samples, new[] { "f" }, new[] { "A", "B" })), template);

            Assert.True(panel.UpdateToolbar());
            BaseItem items = ToolBarAndMenuManager.Instance.GetContextMenu("RTreeContextMenu");
            Assert.False(items.SubItems["DisplayNodeSamples#Enable:i#Handle:i"].Enabled);
            Assert.True(items.SubItems["RankAllRules#Enable:i#Handle:i"].Enabled);
        }
    }
}
