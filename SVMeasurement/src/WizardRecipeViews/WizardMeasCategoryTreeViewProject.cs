/*
 * Shows one wizard measurement category as a checkable tree and writes the user's check and rename
 * actions back to the underlying measurement objects. ShowFeatureTree builds root nodes through
 * two AddTreeNodes overloads, one for WizardMeasurementGroup lists and one for the nested
 * MeasureOp table, and tags each leaf with its WizardSingleMeasurement or MeasureOp. The check and
 * edit handlers act only on nodes that carry a Tag, so category and group nodes are never written
 * back. The isReadOnly flag, set through UpdateCategory or IsReadOnly, cancels checking, editing
 * and the context menu. Renaming relies on nodeContextMenu_Opening caching the selected node
 * before renameMenuItem_Click starts the edit.
 */
namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Syncfusion.Windows.Forms.Tools;
    using ValbeVio.MainGUI;
    using ValbeVio.SVMeasurement.MeasurementOperations;
    using ValbeVio.SVMeasurement.WizardRecipes;

    public partial class WizardMeasCategoryTreeView : UserControl
    {
        /// <summary>
        /// Read by every check, edit and context-menu handler; true blocks all changes to the
        /// tagged measurement objects.
        /// </summary>
        private bool isReadOnly;
        /// <summary>
        /// Set only in nodeContextMenu_Opening, to a selected node that has a Tag, and read by
        /// renameMenuItem_Click; it keeps the previous node until the menu opens again on another
        /// one.
        /// </summary>
        protected TreeNodeAdv rightMouseDownNodeCached;
        #region Getter/Setter
        /// <summary>
        /// Setting this does not rebuild the tree; the new value applies to the next check, edit or
        /// menu event.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set { this.isReadOnly = value; }
        }
        #endregion

        public WizardMeasCategoryTreeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets the label and read-only state first, then rebuilds the tree. A null theCategory
        /// gives an empty label, and ShowFeatureTree then clears the tree.
        /// </summary>
        public bool UpdateCategory(WizardMeasurementCategory theCategory, bool readOnlyFlag)
        {
            this.categoryLabel.Text = theCategory != null ? theCategory.CategoryName : String.Empty;
            this.isReadOnly = readOnlyFlag;
            return this.ShowFeatureTree(theCategory);
        }

        /// <summary>
        /// Clears the tree first, so a null category leaves it empty and returns false. Roots are
        /// added in this order: morphology, each intensity group, each key of the measurement table
        /// in the order the dictionary enumerates it, then each external group. A root is added
        /// only if its builder returned non-null, that is, it has at least one visible feature.
        /// </summary>
        private bool ShowFeatureTree(WizardMeasurementCategory theCategory)
        {
            this.featureTreeView.Nodes.Clear();
            if (theCategory == null)
            {
                return false;
            }

            // Morphology.
            TreeNodeAdv morphologyNode = this.AddTreeNodes("MORPHOLOGY", theCategory.MorphologyGroup, false, Color.Black, 1);
            if (morphologyNode != null)
            {
                this.featureTreeView.Nodes.Add(morphologyNode);
            }

            // Intensity.
            for (int i = 0; i < theCategory.IntensityGroups.Count; i++)
            {
                // Intensity and external groups pass icon index 4, so their group, list and leaf
                // nodes get images 4, 5 and 6 ("Intensity.ico", "MeasOrange.ico",
                // "MeasOrange1.ico"). Morphology passes 1 and gets 1, 2 and 3.
                TreeNodeAdv intensityNode = this.AddTreeNodes("INTENSITY(" + theCategory.IntensityGroups[i].GroupType + ")", theCategory.IntensityGroups[i], false, Color.Black, 4);
                if (intensityNode != null)
                {
                    this.featureTreeView.Nodes.Add(intensityNode);
                }
            }

            // Measurements.
            Dictionary<string, Dictionary<string, List<MeasureOp>>> measurementTable = theCategory.MeasurementOpGroup.GetMeasurementTable();
            // The table maps a category key to group keys, and each group key to a list of
            // MeasureOp. Each category key becomes one root built by the dictionary overload.
            foreach (string measurementCategoryKey in measurementTable.Keys)
            {
                Dictionary<string, List<MeasureOp>> measurementCategory = measurementTable[measurementCategoryKey];

                TreeNodeAdv measurementNode = this.AddTreeNodes(measurementCategoryKey, measurementCategory, false, Color.Black, 1);
                if (measurementNode != null)
                {
                    this.featureTreeView.Nodes.Add(measurementNode);
                }
            }

            // External.
            for (int i = 0; i < theCategory.ExternalGroups.Count; i++)
            {
                TreeNodeAdv externalNode = this.AddTreeNodes("External(" + theCategory.ExternalGroups[i].GroupType + ")", theCategory.ExternalGroups[i], false, Color.Black, 4);
                if (externalNode != null)
                {
                    this.featureTreeView.Nodes.Add(externalNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a three-level subtree: category, then one node per group key, then one leaf per
        /// visible MeasureOp. Group and category nodes use iconIdx and leaves use iconIdx + 2.
        /// Returns null when no group kept a visible op, so the caller adds nothing.
        /// </summary>
        private TreeNodeAdv AddTreeNodes(string categoryName, Dictionary<string, List<MeasureOp>> measurementCateogry, bool shouldExpand, Color color, int iconIdx)
        {
            int totalFeatureCount = 0;

            TreeNodeAdv thisParent = new TreeNodeAdv();
            thisParent.ShowCheckBox = true;
            thisParent.InteractiveCheckBox = true;
            if (iconIdx >= 0)
            {
                thisParent.LeftImageIndices = new int[] { iconIdx };
            }

            foreach (string measurementGroupKey in measurementCateogry.Keys)
            {
                List<MeasureOp> measurementGroup = measurementCateogry[measurementGroupKey];

                TreeNodeAdv thisNode = new TreeNodeAdv();
                thisNode.ShowCheckBox = true;
                thisNode.InteractiveCheckBox = true;
                if (iconIdx >= 0)
                {
                    thisNode.LeftImageIndices = new int[] { iconIdx };
                }

                int usedFeatureCount = 0;
                int usedFeatureSelectedCount = 0;

                foreach (MeasureOp op in measurementGroup)
                {
                    // An op is shown when it has no BaseOp, or when its BaseOp is not ignored and
                    // is either not support-only or the support license is active.
                    if (op.BaseOp == null || ((!op.BaseOp.Ignore) && ((!op.BaseOp.SupportOnly || Settings.IsSupportLicensed))))
                    {
                        usedFeatureCount++;

                        TreeNodeAdv node = new TreeNodeAdv(op.Name);
                        node.Checked = op.Selected;
                        if (op.Selected)
                        {
                            usedFeatureSelectedCount++;
                        }

                        node.Tag = op;
                        node.ShowCheckBox = true;
                        node.InteractiveCheckBox = true;
                        node.LeftImageIndices = new int[] { iconIdx + 2 };

                        thisNode.Nodes.Add(node);
                    }
                }

                // A group key with no visible ops gets no node. For example, a key "Area" holding
                // three ops, one ignored, becomes "Area: 2" and adds 2 to the category total.
                if (usedFeatureCount > 0)
                {
                    thisNode.Text = measurementGroupKey + ": " + usedFeatureCount.ToString();
                    thisParent.Nodes.Add(thisNode);
                    totalFeatureCount += usedFeatureCount;
                }
            }

            // The count is the number of visible ops across all kept groups, not the raw list
            // sizes.
            thisParent.Text = categoryName + ": " + totalFeatureCount;

            if (shouldExpand)
            {
                thisParent.Expand();
            }

            if (thisParent.GetNodeCount(false) <= 0)
            {
                return null;
            }

            return thisParent;
        }

        /// <summary>
        /// Builds group, then list, then leaf nodes from a WizardMeasurementGroup. The label starts
        /// from group.FeatureCount and is rewritten if support-only features were hidden. Null
        /// lists and lists with Count &lt;= 0 are skipped. Returns null for a null group or when no
        /// feature is visible.
        /// </summary>
        private TreeNodeAdv AddTreeNodes(string groupName, WizardMeasurementGroup group, bool shouldExpand, Color clr, int iconIdx)
        {
            if (group == null)
            {
                return null;
            }

            TreeNodeAdv tPNode = new TreeNodeAdv(groupName + ": " + group.FeatureCount);
            tPNode.ShowCheckBox = true;
            tPNode.InteractiveCheckBox = true;
            if (iconIdx >= 0)
            {
                tPNode.LeftImageIndices = new int[] { iconIdx };
            }

            if (shouldExpand)
            {
                tPNode.Expand();
            }

            int totalFeatureCount = 0;
            foreach (WizardMeasurementList list in group.MeasurementLists)
            {
                if (list == null || list.Count <= 0)
                {
                    continue;
                }

                TreeNodeAdv tNode = new TreeNodeAdv(list.ListType + ": " + list.Count);
                tNode.ShowCheckBox = true;
                tNode.InteractiveCheckBox = true;
                tNode.LeftImageIndices = new int[] { iconIdx + 1 };

                int validFeatureCount = 0;
                int validSelectedCnt = 0;

                foreach (WizardSingleMeasurement smt in list.Features)
                {
                    // Support-only features are hidden unless the support license is active, which
                    // can make the shown counts smaller than the stored ones.
                    if (smt.IsSupportOnly && !Settings.IsSupportLicensed)
                    {
                        continue;
                    }

                    validFeatureCount++;
                    // The leaf shows GivenName unless it is empty or the literal "None", in which
                    // case it falls back to Name.
                    TreeNodeAdv child = new TreeNodeAdv(smt.GivenName != String.Empty && !smt.GivenName.Equals("None") ? smt.GivenName : smt.Name);
                    child.Checked = smt.IsSelected;
                    if (smt.IsSelected)
                    {
                        validSelectedCnt++;
                    }

                    child.Tag = smt;
                    child.ShowCheckBox = true;
                    child.InteractiveCheckBox = true;
                    child.LeftImageIndices = new int[] { iconIdx + 2 };

                    tNode.Nodes.Add(child);
                }

                if (validFeatureCount > 0)
                {
                    // The list label is rewritten only when some features were hidden. For
                    // example, "Cell: 4" with one hidden support-only feature becomes "Cell: 3".
                    if (validFeatureCount != list.Count)
                    {
                        tNode.Text = list.ListType + ": " + validFeatureCount;
                    }
                    tPNode.Nodes.Add(tNode);
                    totalFeatureCount += validFeatureCount;
                }
            }

            // For example, FeatureCount 5 with one feature hidden gives "MORPHOLOGY: 4".
            if (group.FeatureCount != totalFeatureCount)
            {
                tPNode.Text = groupName + ": " + totalFeatureCount;
            }

            if (totalFeatureCount <= 0)
            {
                return null;
            }

            return tPNode;
        }

        /// <summary>
        /// Copies a leaf's new check state to its tagged object: IsSelected for a
        /// WizardSingleMeasurement, Selected for a MeasureOp. Nodes with children and nodes without
        /// a Tag are ignored, as are checks whose action is reported as Unknown.
        /// </summary>
        private void featureTreeView_AfterCheck(object sender, TreeNodeAdvEventArgs e)
        {
            if (this.isReadOnly)
            {
                return;
            }

            if (e.Action != TreeViewAdvAction.Unknown && e.Node.Nodes.Count <= 0 && e.Node != null && e.Node.Tag != null)
            {
                if (e.Node.Tag is WizardSingleMeasurement)
                {
                    WizardSingleMeasurement smt = e.Node.Tag as WizardSingleMeasurement;

                    smt.IsSelected = e.Node.Checked;

                    return;
                }

                MeasureOp op = e.Node.Tag as MeasureOp;

                op.Selected = e.Node.Checked;
            }
        }

        /// <summary>
        /// Recursively sets every descendant's Checked to nodeChecked and copies the value to
        /// IsSelected on leaves whose Tag is a WizardSingleMeasurement.
        /// </summary>
        private void CheckAllChildNodes(TreeNodeAdv treeNode, bool nodeChecked)
        {
            foreach (TreeNodeAdv tN in treeNode.Nodes)
            {
                tN.Checked = nodeChecked;
                if (tN.Nodes.Count > 0)
                {
                    // If the current node has child nodes, call the CheckAllChildNodes method recursively.
                    this.CheckAllChildNodes(tN, nodeChecked);
                }
                else if (tN.Tag != null && tN.Tag != null)
                {
                    WizardSingleMeasurement smt = tN.Tag as WizardSingleMeasurement;
                    smt.IsSelected = nodeChecked;
                }
            }
        }

        /// <summary>
        /// Walks up from treeNode. Each ancestor becomes checked if at least one of its direct
        /// children is checked, and unchecked otherwise.
        /// </summary>
        private void CheckAllParentNodes(TreeNodeAdv treeNode)
        {
            if (treeNode.Parent != null)
            {
                bool hasSelect = false;

                foreach (TreeNodeAdv tN in treeNode.Parent.Nodes)
                {
                    if (tN.Checked)
                    {
                        hasSelect = true;
                        break;
                    }
                }

                treeNode.Parent.Checked = hasSelect;
                this.CheckAllParentNodes(treeNode.Parent);
            }
        }

        /// <summary>
        /// Cancelling here keeps the checkbox from changing in read-only mode. AfterCheck also
        /// returns early in that mode.
        /// </summary>
        private void featureTreeView_BeforeCheck(object sender, TreeNodeAdvBeforeCheckEventArgs e)
        {
            if (this.isReadOnly)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Starting the edit goes through BeforeEdit, so read-only mode and untagged nodes still
        /// block the rename.
        /// </summary>
        private void renameMenuItem_Click(object sender, EventArgs e)
        {
            if (this.rightMouseDownNodeCached != null)
            {
                this.featureTreeView.BeginEdit(this.rightMouseDownNodeCached);
            }
        }

        /// <summary>
        /// Only tagged leaves can be renamed. Category, group and list nodes have no Tag, so
        /// editing their count labels is cancelled.
        /// </summary>
        private void featureTreeView_BeforeEdit(object sender, TreeNodeAdvBeforeEditEventArgs e)
        {
            if (this.isReadOnly)
            {
                e.Cancel = true;
                return;
            }

            if (e.Node.Tag == null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Stores the trimmed edited text. For a WizardSingleMeasurement, the same name also goes
        /// to its Op's CustomName, when it has an Op, so both objects keep the same name.
        /// </summary>
        private void featureTreeView_NodeEditorValidated(object sender, TreeNodeAdvEditEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null)
            {
                if (e.Node.Tag is WizardSingleMeasurement)
                {
                    WizardSingleMeasurement smt = e.Node.Tag as WizardSingleMeasurement;

                    smt.GivenName = e.Node.Text.Trim();
                    if (smt.Op != null)
                    {
                        smt.Op.CustomName = smt.GivenName;
                    }
                }
                else if (e.Node.Tag is MeasureOp)
                {
                    MeasureOp smt = e.Node.Tag as MeasureOp;

                    smt.CustomName = e.Node.Text.Trim();
                }
            }
        }

        /// <summary>
        /// Runs before NodeEditorValidated and rejects an empty label, so a rename never stores a
        /// zero-length name typed by the user.
        /// </summary>
        private void featureTreeView_NodeEditorValidating(object sender, TreeNodeAdvCancelableEditEventArgs e)
        {
            if (this.isReadOnly)
            {
                e.Cancel = true;
                return;
            }

            if (e.Label.Length == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The Rename menu is offered only when editing is allowed and the selected node is a
        /// tagged leaf. Otherwise the menu does not open, and the cached node keeps its previous
        /// value.
        /// </summary>
        private void nodeContextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (this.isReadOnly)
            {
                e.Cancel = true;
                return;
            }

            if (this.featureTreeView.SelectedNode == null || this.featureTreeView.SelectedNode.Tag == null)
            {
                e.Cancel = true;
                return;
            }

            // Cache the node the menu was checked for, since the click handlers
            // run after the context menu has closed.
            this.rightMouseDownNodeCached = this.featureTreeView.SelectedNode;
        }
    }
}
