using System.Collections;
using System.Windows.Forms;

using ValbeVio.SVMeasurement.Recipes;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// The tracking measurement page of the measurement and tracking wizards (written from its callers in
    /// TelmeRen): the measurement groups of a tracking template as a checked tree; checking a measurement
    /// selects it in its group.
    /// </summary>
    public class MotilityTrackingMeasurementPanel : UserControl
    {
        private readonly TreeView tree = new TreeView() { CheckBoxes = true, Dock = DockStyle.Fill };

        public MotilityTrackingMeasurementPanel()
        {
            Controls.Add(tree);
            tree.AfterCheck += (s, e) =>
            {
                if (e.Action == TreeViewAction.Unknown || e.Node.Parent == null)
                    return;
                ((MeasurementGroup)e.Node.Parent.Tag).SelectAFeature(((SingleMeasurement)e.Node.Tag).Name, e.Node.Checked);
            };
        }

        public void SetGroups(ArrayList groups)
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (groups != null)
            {
                foreach (MeasurementGroup group in groups)
                {
                    if (group == null)
                        continue;
                    TreeNode groupNode = tree.Nodes.Add(group.GroupType);
                    groupNode.Tag = group;
                    foreach (MeasurementList list in group.MeasurementLists)
                    {
                        foreach (SingleMeasurement feature in list.Features)
                        {
                            TreeNode node = groupNode.Nodes.Add(feature.Name);
                            node.Tag = feature;
                            node.Checked = feature.IsSelected;
                        }
                    }
                }
            }
            tree.ExpandAll();
            tree.EndUpdate();
        }
    }
}
