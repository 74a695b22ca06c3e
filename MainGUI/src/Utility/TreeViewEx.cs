/*
 * Extends TreeView with its own list of selected nodes, which it paints in the system highlight
 * colours itself. SetSelected replaces the list, moves the native SelectedNode to its first entry
 * while ignoreSelection is raised, and repaints by calling ClearHighlights before
 * HighlightSelected; gaining focus runs the same pair. Dragging over a node scrolls its neighbour
 * into view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility {
	/// <summary>
	/// TreeView with multiple node selection. Highlights the selected nodes.
	/// </summary>
	public class TreeViewEx : TreeView {
		/// <summary>
		/// Nodes sorter by level and index.
		/// </summary>
		protected class SubTreeComparer :
																							IComparer<TreeNode> {
			/// <summary>
			/// Null sorts before any node. Otherwise depth is compared first, counted as the number
			/// of path segments split on the first PathSeparator character, and then Index within
			/// the parent. For example, "Root\A" (2 segments) sorts after "Root" (1), and nodes at
			/// equal depth under different parents are ordered by Index alone.
			/// </summary>
			public int Compare(TreeNode x, TreeNode y) {
				if (x == null) {
					if (y == null)
						return 0;
					return -1;
				}
				if (y == null)
					return 1;
				string[] xss = x.FullPath.Split(x.TreeView.PathSeparator[0]);
				string[] yss = y.FullPath.Split(y.TreeView.PathSeparator[0]);

				int xt = xss.Length;
				int yt = yss.Length;

				if (xt != yt)
					return xt.CompareTo(yt);

				return x.Index.CompareTo(y.Index);
			}
		}





		/// <summary>
		/// Set of selected nodes. 
		/// </summary>
		[Browsable(false)]
		public virtual IList<TreeNode> SelectedNodes {
			// Returns a new list on each call, so changing it does not alter the selection.
			get { return new List<TreeNode>(selNodes); }
		}

		/// <summary>
		/// Raised only while SetSelected assigns SelectedNode.
		/// </summary>
		protected bool ignoreSelection = false;
		protected bool preventReselect = false;

		protected internal LogMessenger Msg = new LogMessenger("TreeView");

		protected System.Windows.Forms.TreeNode lastSelectedNode = null;
		protected List<TreeNode> selNodes = new List<TreeNode>();
		protected SubTreeComparer subTreeComparer = new SubTreeComparer();

		protected MouseButtons mouseDownButtons;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public TreeViewEx() : base() {
			this.selNodes = new List<TreeNode>();
		}


		#region event repatching

		/// <summary>
		/// With the cursor over a node, the next visible node is brought into view in the lower
		/// half of the control and the previous one in the upper half; for example, with Height
		/// 200, Y 150 reveals the node below.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e) {
			Point pt = this.PointToClient(new Point(e.X, e.Y));
			TreeNode nd = base.GetNodeAt(pt.X, pt.Y);
			if (nd != null) {
				if (pt.Y > Height / 2 && pt.Y < Height)
					nd = nd.NextVisibleNode;
				else if (pt.Y < Height / 2 && pt.Y > 0)
					nd = nd.PrevVisibleNode;
				if (nd != null)
					nd.EnsureVisible();
			}
			base.OnDragOver(e);
		}


		protected override void OnGotFocus(EventArgs e) {
			ClearHighlights();
			base.OnGotFocus(e);
			HighlightSelected();
		}

		/// <summary>
		/// The base is not called, so LostFocus handlers are not raised; the same holds for
		/// BeforeSelect and MouseUp below.
		/// </summary>
		protected override void OnLostFocus(EventArgs e) {
		}

		protected override void OnBeforeSelect(TreeViewCancelEventArgs e) {
		}

		// Test if parentNode is childNode or one of its ancestors
		protected bool isParent(TreeNode parentNode, TreeNode childNode) {

			if ((parentNode == null) || (childNode == null))
				return false;
			if (parentNode.Equals(childNode))
				return true;

			TreeNode currNode = childNode;
			bool found = false;
			while (!found && (currNode != null)) {

				currNode = currNode.Parent;
				found = (currNode == parentNode);
			}
			return found;
		}

		protected override void OnMouseUp(MouseEventArgs e) {
		}

		private bool SetSelected(TreeNode node) {
			List<TreeNode> list = new List<TreeNode>(1);
			list.Add(node);
			return SetSelected(list);
		}
		/// <summary>
		/// Always returns true. A null or empty list leaves the selection empty and clears
		/// SelectedNode; otherwise the nodes are copied in and the first becomes SelectedNode.
		/// </summary>
		protected virtual bool SetSelected(List<TreeNode> nodes) {

			BeginUpdate();

			ClearHighlights();

			selNodes.Clear();

			// sanity check
			if (nodes == null || nodes.Count == 0) {
				this.SelectedNode = null;
				EndUpdate();
				return true;
			}
			selNodes.AddRange(nodes);
			ignoreSelection = true;
			SelectedNode = nodes[0];
			ignoreSelection = false;
			HighlightSelected();
			EndUpdate();

			return true;
		}

		/// <summary>
		/// Skips nodes whose parent is collapsed, so only top-level nodes and nodes under an
		/// expanded parent get painted.
		/// </summary>
		protected virtual void HighlightSelected() {
			foreach (TreeNode tn in selNodes) {
				if (tn.Parent == null || tn.Parent.IsExpanded) {
					tn.BackColor = SystemColors.Highlight;
					tn.ForeColor = SystemColors.HighlightText;
				}
			}
		}

		/// <summary>
		/// Must run before selNodes is cleared; otherwise the previously listed nodes keep their
		/// highlight colours.
		/// </summary>
		protected void ClearHighlights() {
			Color bgColor = this.BackColor;
			Color fgColor = this.ForeColor;

			if (SelectedNode != null) {
				SelectedNode.BackColor = bgColor;
				SelectedNode.ForeColor = fgColor;
			}
			if (selNodes.Count != 0) {
				foreach (TreeNode tn in selNodes) {
					tn.BackColor = bgColor;
					tn.ForeColor = fgColor;
				}
			}
		}

		#endregion







	}
}
