/*
 * Shows one measurement category's features as a checkbox tree: group nodes (DEFAULT, ADDITIONAL,
 * ROBUST), each holding list nodes whose leaves carry a SingleMeasurement in Tag. UpdateCategory
 * sets the label and read-only flag, then rebuilds the tree. A user check writes IsSelected back
 * to the leaf's measurement, pushes the state down to all descendants, and recomputes ancestors so
 * a parent is checked if any child is. In read-only mode BeforeCheck cancels every check.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using ValbeVioMgd;
using ValbeVio.Sequence;

using DravoNia.ApplicationServices.Layers;
using DravoNia.Common.Painting.Drawing;

using ValbeVio.SVMeasurement.Recipes;

using DravoNia.Shared.Logs;
using DravoNia.Imaging;
using DravoNia.Measurement.FeatureCalculation;

namespace ValbeVio.SVMeasurement.Views
{
    public class MeasCategoryTreeView : UserControl
	{
		#region Intialization
        public MeasCategoryTreeView()
		{
			InitializeComponent();
        }
        #endregion

        #region Public members

		// Public method
		// Update the feature tree with new seq and category
		public bool UpdateCategory(MeasurementCategory theCategory, bool readOnlyFlag)
		{
			// Update category name
			categoryLabel.Text = (theCategory != null) ? theCategory.CategoryName : string.Empty;
			// Consulted by both check handlers on every later check, not only during this rebuild.
			isReadOnly = readOnlyFlag;

			// Update tree view contents
			return ShowFeatureTree(theCategory);
		}
		#endregion

        #region Private members
        private bool ShowFeatureTree(MeasurementCategory theCategory)
		{
			// Cleared first, so a null category leaves an empty tree and returns false.
			featureTreeView.Nodes.Clear();
			if( theCategory == null )
				return false;

			// A group with no displayable features yields null and is left out, so the tree may
			// hold fewer than three roots.
			TreeNode node = AddTreeNodes("DEFAULT", theCategory.DefaultGroup, true, Color.Black);
			if( node != null )
				featureTreeView.Nodes.Add(node);
			node = AddTreeNodes("ADDITIONAL", theCategory.AdditionalGroup, false, Color.Black);
			if( node != null )
				featureTreeView.Nodes.Add(node);
			node = AddTreeNodes("ROBUST", theCategory.RobustGroup, false, Color.Black);
			if( node != null )
				featureTreeView.Nodes.Add(node);

			return true;
		}

		/// <summary>
		/// Returns null when the group is null or none of its features is displayable. Labels show
		/// visible counts: FeatureCount 10 with 3 FT_NONE features becomes "DEFAULT: 7".
		/// </summary>
		private TreeNode AddTreeNodes(string groupName, MeasurementGroup group, bool shouldExpand, Color color)
		{
			if( group == null )
				return null;

			TreeNode groupNode = new TreeNode(groupName + ": " + group.FeatureCount);
			// Group check state comes from the group's SelectedFeatureCount, not from the visible
			// leaves counted below.
			if( group.SelectedFeatureCount > 0 )
				groupNode.Checked = true;
			groupNode.ForeColor = color;

			if( shouldExpand )
				groupNode.Expand();

			int totalNodeCount = 0;
			foreach( MeasurementList list in group.MeasurementLists )
			{
				if( list == null || list.Count == 0 )
					continue;

				TreeNode listNode = new TreeNode(list.ListType + ": " + list.Count);
				listNode.ForeColor = color;

				int featureCount = 0;
				int selFeatureCount = 0;

				foreach( SingleMeasurement feature in list.Features )
				{
					// Only show features with non-zero filter flags.
					if( SVCellFeatureMgr.GetFeatureType(feature.Feature1) == OfcMeasure.FT_NONE )
						continue;

					// Counts only leaves actually added, for the relabeling and pruning below.
					featureCount++;				// Number of valid features

					TreeNode node = new TreeNode(feature.Name);
					node.Checked = feature.IsSelected;

					if( feature.IsSelected ) 
						selFeatureCount++;

					node.ForeColor = color;
					node.Tag = feature;
					listNode.Nodes.Add(node);
				}
				// A list with no displayable features is dropped. Otherwise its label is recounted
				// (Count 5 with 2 hidden shows ": 3") and it is checked if any shown leaf is
				// selected.
				if( featureCount > 0 )
				{
					if( featureCount != list.Count )
						listNode.Text = list.ListType + ": " + featureCount;
					listNode.Checked = (selFeatureCount > 0);
					groupNode.Nodes.Add(listNode);
					totalNodeCount += featureCount;
				}
			}	// end of foreach measlist loop

			// Adjust number of features - Count only valid ones.
			if( group.FeatureCount != totalNodeCount )
				groupNode.Text = groupName + ": " + totalNodeCount;

			// Returning null keeps an all-hidden group out of the tree.
			if( totalNodeCount <= 0 )
				return null;

			return groupNode;
		}
		#endregion
		
		#region Premember variables
		bool isReadOnly;

		private System.ComponentModel.IContainer components;
		private DevComponents.DotNetBar.PanelEx treeViewPanelEx;
		private System.Windows.Forms.Label categoryLabel;
		private System.Windows.Forms.TreeView featureTreeView;
		#endregion
		#region Event handling

		// Handle the check event.
		private void featureTreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Read-only mode is also ignored here. Below, only user-driven changes are handled:
			// the Checked assignments made by CheckAllChildNodes and CheckAllParentNodes raise
			// this event with TreeViewAction.Unknown and would otherwise recurse.
			if( isReadOnly )
				return;

			// Update feature node's checked status in recipe
			if( e.Action != TreeViewAction.Unknown )
			{
				// Could be directly checked in a group node or
				// check status was propagated to a group node.
				if( e.Node.Nodes.Count > 0 )	
					CheckAllChildNodes(e.Node, e.Node.Checked);

				else if( e.Node.Tag != null && e.Node.Tag != null )
				{
					// A leaf: the check state is written back to the measurement's selection.
					SingleMeasurement oFeature = e.Node.Tag as SingleMeasurement;
					oFeature.IsSelected = e.Node.Checked;
				}
				// Runs for both inner nodes and leaves, so ancestors always reflect the new state.
				CheckAllParentNodes(e.Node);
			}
		}

		// Recursively check all the child ndoes
		private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
		{
			// Sets every descendant and updates each leaf's measurement directly, since the
			// AfterCheck events these assignments raise are ignored.
			foreach( TreeNode node in treeNode.Nodes )
			{
				node.Checked = nodeChecked;
				if( node.Nodes.Count > 0 )
					CheckAllChildNodes(node, nodeChecked);
				else if( node.Tag != null && node.Tag != null )
				{
					SingleMeasurement oFeature = node.Tag as SingleMeasurement;
					oFeature.IsSelected = nodeChecked;
				}
			}
		}

		// Recursively check all the parent ndoes
		private void CheckAllParentNodes(TreeNode treeNode)
		{
			// Walks to the root. For example, unchecking a list's last checked leaf unchecks the
			// list, then unchecks the group if no sibling list is checked.
			if( treeNode.Parent != null )
			{
				// Go thru all the sibling nodes, if any one node is checked,
				// then the parent node should be checked and vice versa.
				bool chkFlag = false;
				foreach( TreeNode node in treeNode.Parent.Nodes )
				{
					if( node.Checked )
					{
						chkFlag = true;
						break;
					}
				}
				// Set even when unchanged; the resulting AfterCheck carries an Unknown action and
				// is ignored.
				treeNode.Parent.Checked = chkFlag;

				// Check parent recursively
				CheckAllParentNodes(treeNode.Parent);
			}
		}

		// Avoid checking the node if this is readonly window
		private void featureTreeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			// Cancelling here also keeps AfterCheck from firing, so no measurement changes in
			// read-only mode.
			if( isReadOnly )
				e.Cancel = true; // Skip the checked action
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.treeViewPanelEx = new DevComponents.DotNetBar.PanelEx();
			this.categoryLabel = new System.Windows.Forms.Label();
			this.featureTreeView = new System.Windows.Forms.TreeView();
			this.treeViewPanelEx.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeViewPanelEx
			// 
			this.treeViewPanelEx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewPanelEx.CanvasColor = System.Drawing.SystemColors.GrayText;
			this.treeViewPanelEx.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2000;
			this.treeViewPanelEx.Controls.Add(this.categoryLabel);
			this.treeViewPanelEx.Controls.Add(this.featureTreeView);
			this.treeViewPanelEx.Location = new System.Drawing.Point(0, 0);
			this.treeViewPanelEx.Name = "treeViewPanelEx";
			this.treeViewPanelEx.Size = new System.Drawing.Size(300, 250);
			this.treeViewPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.treeViewPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
			this.treeViewPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.Control;
			this.treeViewPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.treeViewPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.treeViewPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.treeViewPanelEx.Style.GradientAngle = 90;
			this.treeViewPanelEx.TabIndex = 8;
			// 
			// categoryLabel
			// 
			this.categoryLabel.AutoSize = true;
			this.categoryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.categoryLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.categoryLabel.Location = new System.Drawing.Point(3, 4);
			this.categoryLabel.Name = "categoryLabel";
			this.categoryLabel.Size = new System.Drawing.Size(63, 15);
			this.categoryLabel.TabIndex = 6;
			this.categoryLabel.Text = "Category";
			// 
			// featureTreeView
			// 
			this.featureTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.featureTreeView.CheckBoxes = true;
			this.featureTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.featureTreeView.Location = new System.Drawing.Point(0, 23);
			this.featureTreeView.Name = "featureTreeView";
			this.featureTreeView.Size = new System.Drawing.Size(300, 227);
			this.featureTreeView.TabIndex = 0;
			this.featureTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.featureTreeView_AfterCheck);
			this.featureTreeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.featureTreeView_BeforeCheck);
			// 
			// MeasCategoryTreeView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeViewPanelEx);
			this.Name = "MeasCategoryTreeView";
			this.Size = new System.Drawing.Size(300, 250);
			this.treeViewPanelEx.ResumeLayout(false);
			this.treeViewPanelEx.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
    }
} //end of namespace
