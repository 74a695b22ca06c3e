/*
 * Fills a check-box tree from the template in UpdateView and writes each user check back to the
 * measurements' IsSelected, pushing the new state down to every node below. The shared filling
 * flag marks checks made by code: while it is set, BeforeCheck lets them through even on a
 * read-only template, and AfterCheck ignores them. Setting Model swaps the template and rebuilds
 * the tree. The IView selection forwards to the main window's object explorer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DravoNia.Modeling;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.SVMeasurement.Recipes;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Window of a tracking measurement template: its groups, lists and measurements as a tree whose
    /// check boxes select the measurements (a group or list checks or clears all below it). A read-only
    /// template cannot be changed.
    /// </summary>
    public class TrackingMeasurementConfigForm : Form, IView
    {
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        private TrackingMeasurementTemplate template;
        private bool filling;

        public TrackingMeasurementConfigForm(TrackingMeasurementTemplate template)
        {
            this.template = template;
            Text = template == null ? "Tracking Measurements" : template.Name;
            ClientSize = new System.Drawing.Size(360, 480);
            Controls.Add(tree);
            // Only a user's check is cancelled on a read-only template, because fills and cascades
            // run with filling set.
            tree.BeforeCheck += (s, e) => { if (!filling && this.template != null && this.template.IsReadOnly) e.Cancel = true; };
            tree.AfterCheck += HandleAfterCheck;
            UpdateView();
        }

        private void HandleAfterCheck(object sender, TreeViewEventArgs e)
        {
            if (filling)
                return;
            // Without the flag, each node.Checked set in SetChecked would raise AfterCheck again
            // and restart the cascade from that child.
            filling = true;
            SetChecked(e.Node, e.Node.Checked);
            filling = false;
        }

        private static void SetChecked(TreeNode node, bool isChecked)
        {
            node.Checked = isChecked;
            // Only measurement nodes carry a Tag, so group and list nodes change nothing in the
            // template themselves.
            SingleMeasurement measurement = node.Tag as SingleMeasurement;
            if (measurement != null)
                measurement.IsSelected = isChecked;
            foreach (TreeNode child in node.Nodes)
                SetChecked(child, isChecked);
        }

        public void UpdateView()
        {
            filling = true;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (template != null)
                foreach (MeasurementGroup group in template.Groups)
                {
                    TreeNode groupNode = tree.Nodes.Add(group.GroupType);
                    foreach (MeasurementList list in group.MeasurementLists)
                    {
                        TreeNode listNode = groupNode.Nodes.Add(list.ListType);
                        foreach (SingleMeasurement measurement in list.Features)
                        {
                            if (measurement == null)
                                continue;
                            TreeNode node = listNode.Nodes.Add(measurement.Name);
                            node.Tag = measurement;
                            node.Checked = measurement.IsSelected;
                            // A list shows checked if any of its measurements is selected, and a
                            // group if any of its lists is: one selected measurement out of five
                            // checks both its list and its group.
                            listNode.Checked |= node.Checked;
                        }
                        groupNode.Checked |= listNode.Checked;
                    }
                    groupNode.Expand();
                }
            tree.EndUpdate();
            filling = false;
        }

        public Form ContainerForm
        {
            get { return this; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IModel Model
        {
            get { return template; }
            // A model that is not a tracking template leaves template null, which gives an empty
            // tree.
            set { template = value as TrackingMeasurementTemplate; UpdateView(); }
        }

        bool IView.Selected
        {
            get { return MainForm.Instance.SVCellObjectExplorer.IsSelected(Model); }
            set { MainForm.Instance.SVCellObjectExplorer.SetSelected(Model, value); }
        }

        void IView.Close()
        {
            Close();
        }

        bool IView.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
    }
}
