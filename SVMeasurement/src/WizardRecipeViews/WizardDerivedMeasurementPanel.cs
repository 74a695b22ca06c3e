/*
 * Shows a list of WizardDerivedMeasurement objects as a tree and writes the user's changes back
 * into those objects. UpdateDerivedMeasurements rebuilds the tree. It adds a root node labelled
 * with the count and one node per measurement. Under each measurement node go an operation node
 * and one node per input measurement. Node Tags tell the handlers what a node is: the measurement
 * itself, an OperationNode wrapper, or nothing for the root and input nodes. The read-only flag
 * set at rebuild blocks checking, editing and the context menu. The menu caches the selected node
 * when it opens, and its Rename, Remove and Modify Equation handlers act on that node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    public partial class WizardDerivedMeasurementPanel : UserControl
    {
        /// <summary>
        /// Set on each UpdateDerivedMeasurements call. While it is true, the check, edit and menu
        /// handlers cancel or ignore user actions.
        /// </summary>
        protected bool isReadOnly = false;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        /// <summary>
        /// Decides whether Remove is shown in the context menu and whether removeMenuItem_Click
        /// does anything.
        /// </summary>
        protected bool allowRemoval = true;
        protected bool AllowRemoval
        {
            get { return allowRemoval; }
            set { allowRemoval = value; }
        }

        protected TreeNodeAdv rightMouseDownNodeCached = null;

        public WizardDerivedMeasurementPanel()
        {
            InitializeComponent();
        }

        #region Measurement Tree View

        public bool UpdateDerivedMeasurements(List<WizardDerivedMeasurement> derivedMeasList, bool readOnlyFlag)
        {
            // The flag is stored before the tree is built, so it already applies to the new nodes.
            // The result is false, with the tree left empty, for a null or empty list.
            isReadOnly = readOnlyFlag;
            return ShowFeatureTree(derivedMeasList);
        }

        private bool ShowFeatureTree(List<WizardDerivedMeasurement> derivedMeasList)
        {
            featureTreeView.Nodes.Clear();
            if (derivedMeasList == null || derivedMeasList.Count == 0)
            {
                return false;
            }

            // The root has no Tag, so it cannot be edited and opens no menu. With three
            // measurements its text is "Advanced: 3".
            TreeNodeAdv node = new TreeNodeAdv("Advanced: " + derivedMeasList.Count);
            node.ShowCheckBox = true;
            node.InteractiveCheckBox = true;
            featureTreeView.Nodes.Add(node);

            for (int i = 0; i < derivedMeasList.Count; i++)
            {
                TreeNodeAdv newNode = CreateTreeNode(derivedMeasList[i]);
                if (newNode != null)
                {
                    node.Nodes.Add(newNode);
                }
            }

            node.Expand();

            return true;
        }

        /// <summary>
        /// Returns null for a null entry, which ShowFeatureTree skips. Otherwise it returns a node
        /// tagged with the measurement and using icon 0. Its children are the operation node and
        /// one node for each non-null input.
        /// </summary>
        private TreeNodeAdv CreateTreeNode(WizardDerivedMeasurement meas)
        {
            if (meas == null) { return null; }

            TreeNodeAdv advNode = new TreeNodeAdv(meas.Name);
            advNode.Checked = (meas.IsSelected ? true : false);
            advNode.Tag = meas;
            advNode.ShowCheckBox = true;
            advNode.LeftImageIndices = new int[] { 0 }; // functional derived

            string operationString = "";
            // A non-empty equation takes precedence over the operation type. An equation "A/B"
            // shows as "Operation: Equation: A/B".
            if (!String.IsNullOrEmpty(meas.EquationString))
            {
                operationString = "Equation: " + meas.EquationString;
            }
            else
            {
                operationString = meas.OperationType.ToString();
            }

            TreeNodeAdv newNode1 = new TreeNodeAdv("Operation: " + operationString);
            // The operation node is tagged with an OperationNode wrapper rather than the
            // measurement itself. This is how the context menu tells it apart and offers Modify
            // Equation instead of Rename and Remove.
            OperationNode node1 = new OperationNode();
            node1.measurement = meas;
            newNode1.Tag = node1;
            newNode1.LeftImageIndices = new int[] { 3 };

            advNode.Nodes.Add(newNode1);

            if (meas.Measurement1 != null)
            {
                TreeNodeAdv newNode2 = new TreeNodeAdv("Measurement 1: " + meas.Measurement1.GroupName + "." + meas.Measurement1.CategoryName + "." + meas.Measurement1.MeasurementName);
                // Icon 1 (Morphology.ico in iconImageList) is used for the Morphology group, and
                // icon 2 (Intensity.ico) for any other group. Input nodes have no Tag, so they
                // cannot be edited.
                newNode2.LeftImageIndices = new int[] { (meas.Measurement1.GroupName.Equals("Morphology") ? 1 : 2) };

                advNode.Nodes.Add(newNode2);
            }

            if (meas.Measurement2 != null)
            {

                TreeNodeAdv newNode3 = new TreeNodeAdv("Measurement 2: " + meas.Measurement2.GroupName + "." + meas.Measurement2.CategoryName + "." + meas.Measurement2.MeasurementName);
                newNode3.LeftImageIndices = new int[] { (meas.Measurement2.GroupName.Equals("Morphology") ? 1 : 2) };

                advNode.Nodes.Add(newNode3);
            }

            return advNode;
        }

        // events
        private void featureTreeView_AfterCheck(object sender, TreeNodeAdvEventArgs e)
        {
            if (isReadOnly) { return; }

            if (e.Action != TreeViewAdvAction.Expand)
            {
                // Only nodes tagged with a WizardDerivedMeasurement pass their checked state to
                // IsSelected. Checking the root or a child node changes no model here.
                if (e.Node != null && e.Node.Tag != null)
                {
                    WizardDerivedMeasurement wizMeas = e.Node.Tag as WizardDerivedMeasurement;
                    if (wizMeas != null)
                    {
                        wizMeas.IsSelected = e.Node.Checked;
                    }
                }
            }
        }

        private void featureTreeView_BeforeCheck(object sender, TreeNodeAdvBeforeCheckEventArgs e)
        {
            if (isReadOnly) { ((TreeViewAdvCancelableNodeEventArgs)e).Cancel = true; }
        }

        private void featureTreeView_BeforeEdit(object sender, TreeNodeAdvBeforeEditEventArgs e)
        {
            if (isReadOnly)
            {
                ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
                return;
            }
            // Any tagged node may be edited, so operation nodes pass this check too.
            // NodeEditorValidated copies text back only for measurement nodes.
            if (e.Node.Tag == null)
            {
                ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
            }
        }

        private void featureTreeView_NodeEditorValidated(object sender, TreeNodeAdvEditEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null)
            {
                WizardDerivedMeasurement wizMeas = e.Node.Tag as WizardDerivedMeasurement;
                if (wizMeas != null)
                {
                    // The trimmed label becomes the measurement's Name.
                    wizMeas.Name = e.Node.Text.Trim();
                }
            }
        }

        private void featureTreeView_NodeEditorValidating(object sender, TreeNodeAdvCancelableEditEventArgs e)
        {
            if (isReadOnly)
            {
                e.Cancel = true;
                return;
            }

            // Only a zero-length label is rejected here; the text is trimmed later, when it is
            // copied to the name.
            if (e.Label.Length == 0)
            {
                e.Cancel = true;
            }
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isReadOnly)
            {
                e.Cancel = true;
                return;
            }

            // The menu is built for the selected node, which need not be the node under the
            // pointer.
            if (featureTreeView.SelectedNode == null)
            {
                e.Cancel = true;
                return;
            }

            // Operation nodes offer only Modify Equation. Measurement nodes offer Rename, plus
            // Remove when allowRemoval is true. Untagged nodes get no menu.
            if (featureTreeView.SelectedNode.Tag is OperationNode)
            {
                this.removeMenuItem.Visible = false;
                this.renameMenuItem.Visible = false;
                this.toolStripModifyEquation.Visible = true;
            }
            else
            {
                if (featureTreeView.SelectedNode.Tag == null)
                {
                    e.Cancel = true;
                    return;
                }

                this.removeMenuItem.Visible = allowRemoval;
                this.renameMenuItem.Visible = true;
                this.toolStripModifyEquation.Visible = false;
            }
            // The node the menu was built for is cached here because the click handlers run after
            // the menu has closed. They act on this node.
            rightMouseDownNodeCached = featureTreeView.SelectedNode;
        }

        private void toolStripModifyEquation_Click(object sender, EventArgs e)
        {
            // The menu item is visible only when an OperationNode was selected, so the cached
            // node is expected to be set.
            OperationNode opNode = rightMouseDownNodeCached.Tag as OperationNode;

            if (opNode != null)
            {
                if (opNode.measurement != null)
                {
                    // RenameForm acts as the text editor, opened with the current equation; only
                    // OK commits the change.
                    RenameForm renameForm = new RenameForm(opNode.measurement.EquationString, "Modify Advanced Measurement...");
                    renameForm.ShowDialog();

                    if (renameForm.DialogResult == DialogResult.OK)
                    {
                        opNode.measurement.EquationString = renameForm.NewString;

                        // Rebuilds the label with the same prefixes that CreateTreeNode uses for
                        // an equation.
                        string nodeString = "Operation: " + "Equation: " + opNode.measurement.EquationString;
                        rightMouseDownNodeCached.Text = nodeString;
                    }
                }
            }
        }

        private void renameMenuItem_Click(object sender, EventArgs e)
        {
            if (rightMouseDownNodeCached != null)
            {
                // Starts in-place editing, which then goes through BeforeEdit,
                // NodeEditorValidating and NodeEditorValidated.
                featureTreeView.BeginEdit(rightMouseDownNodeCached);
            }
        }

        private void removeMenuItem_Click(object sender, EventArgs e)
        {
            if (allowRemoval)
            {
                // The node is first taken out of the tree and the root count refreshed, so
                // "Advanced: 3" becomes "Advanced: 2". The measurement is then removed from its
                // owning Parent. If the node has no parent node, nothing is removed from either.
                TreeNodeAdv parentNode = rightMouseDownNodeCached.Parent;

                if (parentNode != null && parentNode.Nodes != null)
                {
                    parentNode.Nodes.Remove(rightMouseDownNodeCached);
                    parentNode.Text = "Advanced: " + parentNode.Nodes.Count;

                    WizardDerivedMeasurement removedMeas = rightMouseDownNodeCached.Tag as WizardDerivedMeasurement;

                    if (removedMeas != null && removedMeas.Parent != null)
                    {
                        removedMeas.Parent.RemoveDerivedMeasurement(removedMeas);
                    }
                }
            }
        }
        
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menu and the image list created in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Tag wrapper for operation nodes. It holds the measurement whose operation or equation the
    /// node shows.
    /// </summary>
    public class OperationNode
    {
        public WizardDerivedMeasurement measurement;
    }
}
