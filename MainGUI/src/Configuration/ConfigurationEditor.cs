/*
 * Shows a settings dialog whose pages register themselves through AddPanel, each under a category
 * path that uses ':' to mark nesting. The constructor copies those registrations into a static
 * path-to-page table shared by all editors, then builds the category tree from the paths in
 * registration order. Selecting a node moves that page into the scroll panel. Showing the dialog
 * reloads every page, Apply applies every page, and Reset reloads the pages and then deletes the
 * stored configuration. Pages registered after an editor is built only appear in editors built
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Configuration
{
	[Spec(141)]
	[Spec(142)]
	[Spec(143)]
	public class ConfigurationEditor : Form
	{
		private Container components;
		private TreeView categoryTreeView;
		private Button cancelButton;
		private Button resetButton;
		private Button acceptButton;
		private Panel panel1;
		private Label label1;
		private GroupBox panelBox;
		private Panel scrollPanel;
		/// <summary>
		/// Maps full category path to its page; filled only by the constructor and never cleared,
		/// so a page object is reused by every later editor.
		/// </summary>
		private static Hashtable panels = new Hashtable();
		/// <summary>
		/// Registration list in call order; tree building depends on this order, and the list is
		/// never cleared, so each new editor walks all registrations again.
		/// </summary>
		private static List<KeyValuePair<object, object>> panelsAdded = new List<KeyValuePair<object, object>>();

		public ConfigurationEditor() {
			this.InitializeComponent();
			// One slot per registration, duplicates included, so a repeated top-level path yields
			// two tree nodes that both open the first page.
			string[] strArrays = new string[ConfigurationEditor.panelsAdded.Count];
			for (int i = 0; i < ConfigurationEditor.panelsAdded.Count; i++) {
				KeyValuePair<object, object> item = ConfigurationEditor.panelsAdded[i];
				strArrays[i] = item.Key as string;
				// Registrations are static and shared by every editor instance; for a repeated
				// path the first page registered is kept.
				if (!ConfigurationEditor.panels.ContainsKey(item.Key)) {
					ConfigurationEditor.panels.Add(item.Key, item.Value);
				}
			}
			for (int j = 0; j < strArrays.Length; j++) {
				// Paths without ':' become top-level nodes; the rest are reached through
				// GetSubNodes.
				if (strArrays[j].IndexOf(':') == -1) {
					TreeNode treeNode = new TreeNode(strArrays[j], ConfigurationEditor.GetSubNodes(strArrays, j));
					treeNode.Tag = strArrays[j];
					this.categoryTreeView.Nodes.Add(treeNode);
				}
			}
			this.categoryTreeView.ExpandAll();
		}

        /// <summary>
        /// Returns the direct children of paths[parent], recursing once per child. For "Display",
        /// "Display:Colors", "Display:Colors:Text", Display gets "Colors", whose own call yields
        /// "Text".
        /// </summary>
        private static TreeNode[] GetSubNodes(string[] paths, int parent)
        {
            // The last path, or one whose next path does not share its prefix, has no children.
            if (parent > paths.Length - 2 || !paths[parent + 1].StartsWith(paths[parent] + ":"))
            {
                return new TreeNode[0];
            }
            ArrayList nodes = new ArrayList();
            int child = parent + 1;
            // Children must follow their parent directly in registration order. The scan stops at
            // the first path that does not start with the parent's path, so for "Display",
            // "Display:Colors", "Camera", Display gets one child and Camera none.
            while (child < paths.Length && paths[child].StartsWith(paths[parent] + ":"))
            {
                // Deeper descendants are skipped here and picked up by the recursive call on their
                // own parent. A grandchild whose middle path was never registered gets no node.
                if (paths[child].IndexOf(':', paths[parent].Length + 1) != -1)
                {
                    child++;
                    continue;
                }
                string[] parts = paths[child].Split(new char[] { ':' });
                // Only the text after the last ':' is shown, trimmed, so "Display: Colors" is
                // labelled "Colors".
                TreeNode treeNode = new TreeNode(parts[parts.Length - 1].Trim(), ConfigurationEditor.GetSubNodes(paths, child))
                {
                    Tag = paths[child]
                };
                nodes.Add(treeNode);
                child++;
            }
            // Copied into a typed array because the TreeNode constructor takes TreeNode[].
            TreeNode[] result = new TreeNode[nodes.Count];
            nodes.CopyTo(result);
            return result;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ConfigurationEditor));
            this.categoryTreeView = new TreeView();
            this.resetButton = new Button();
            this.acceptButton = new Button();
            this.cancelButton = new Button();
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.panelBox = new GroupBox();
            this.scrollPanel = new Panel();
            this.panel1.SuspendLayout();
            this.panelBox.SuspendLayout();
            base.SuspendLayout();
            this.categoryTreeView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            this.categoryTreeView.Location = new Point(8, 8);
            this.categoryTreeView.Name = "categoryTreeView";
            this.categoryTreeView.PathSeparator = ":";
            this.categoryTreeView.Size = new Size(144, 326);
            this.categoryTreeView.TabIndex = 0;
            this.categoryTreeView.AfterSelect += new TreeViewEventHandler(this.categoryTreeView_AfterSelect);
            this.resetButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.resetButton.Location = new Point(8, 342);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new Size(75, 23);
            this.resetButton.TabIndex = 2;
            this.resetButton.Text = "Reset";
            this.resetButton.Click += new EventHandler(this.resetButton_Click);
            this.acceptButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.acceptButton.Location = new Point(394, 342);
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new Size(75, 23);
            this.acceptButton.TabIndex = 3;
            this.acceptButton.Text = "Apply";
            this.acceptButton.Click += new EventHandler(this.acceptButton_Click);
            this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(474, 342);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.panel1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.panel1.BackColor = Color.Black;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new Point(168, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(382, 40);
            this.panel1.TabIndex = 5;
            this.label1.Dock = DockStyle.Fill;
            this.label1.Font = new Font("Georgia", 20.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(382, 40);
            this.label1.TabIndex = 0;
            this.label1.Text = "Category";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.panelBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.panelBox.Controls.Add(this.scrollPanel);
            this.panelBox.Location = new Point(168, 52);
            this.panelBox.Name = "panelBox";
            this.panelBox.Size = new Size(382, 282);
            this.panelBox.TabIndex = 1;
            this.panelBox.TabStop = false;
            this.scrollPanel.AutoScroll = true;
            this.scrollPanel.Dock = DockStyle.Fill;
            this.scrollPanel.Location = new Point(3, 16);
            this.scrollPanel.Name = "scrollPanel";
            this.scrollPanel.Size = new Size(376, 263);
            this.scrollPanel.TabIndex = 0;
            base.AcceptButton = this.acceptButton;
            base.AutoScaleBaseSize = new Size(5, 13);
            base.CancelButton = this.cancelButton;
            base.ClientSize = new Size(562, 371);
            base.Controls.Add(this.panel1);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.acceptButton);
            base.Controls.Add(this.resetButton);
            base.Controls.Add(this.panelBox);
            base.Controls.Add(this.categoryTreeView);
            base.Icon = GlobalInfo.FrameIcon;
            base.MinimumSize = new Size(570, 398);
            base.Name = "ConfigurationEditor";
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.VisibleChanged += new EventHandler(this.ConfigurationEditor_VisibleChanged);
            this.panel1.ResumeLayout(false);
            this.panelBox.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void categoryTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            IConfigurationPanel panel;
            // The node Tag holds the full path, which is the table key. If no page is found, the
            // area is still cleared but the heading keeps its old text.
            Control control = ConfigurationEditor.panels[e.Node.Tag.ToString()] as Control;
            IConfigurationPanel configPanel = control as IConfigurationPanel;
            // Reset scrolling before swapping pages so the new page starts at the top.
            this.scrollPanel.AutoScrollPosition = Point.Empty;
            this.scrollPanel.Controls.Clear();
            if (control != null && configPanel != null)
            {
                this.label1.Text = e.Node.Text;
                // Placed just inside the scroll panel's top-left corner.
                control.Location = new Point(3, 6);
                panel = control as IConfigurationPanel;
                // Tracking stays off while the page is parented, so anything it raises during Add
                // happens untracked.
                panel.TrackChanges = false;
                this.scrollPanel.Controls.Add(control);
                panel.TrackChanges = true;
            }
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Reset will not take effect until the next launch.  Continue with reset?", 
                "Reset", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                // Pending edits are not applied: the pages are reloaded from current settings, the
                // stored configuration is deleted, and the dialog closes.
                this.UpdateSettings();
                DravoNia.Utility.ConfigurationManager.Instance.DeleteConfiguration();
                this.Close();
            }
        }

        private void acceptButton_Click(object sender, EventArgs e)
        {
            // Every registered page is applied, including ones never opened.
            foreach (IConfigurationPanel value in ConfigurationEditor.panels.Values)
            {
                value.ApplySettings();
            }
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Edits stay in the page controls without being applied; the next showing reloads them
            // through VisibleChanged.
            this.Close();
        }

        private void ConfigurationEditor_VisibleChanged(object sender, EventArgs e)
        {
            // Reload each page from stored settings whenever the dialog is shown.
            if (base.Visible)
            {
                this.UpdateSettings();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Detach the shared static page first, so disposing this form does not dispose a page
            // a later editor will reuse.
            this.scrollPanel.Controls.Clear();
            base.OnClosing(e);
        }

        /// <summary>
        /// Public, so callers can reload every registered page, shown or not, without reopening the
        /// dialog.
        /// </summary>
        public void UpdateSettings() {
            foreach (IConfigurationPanel value in ConfigurationEditor.panels.Values) {
                value.RefreshSettings();
            }
        }

        /// <summary>
        /// Only appends; it must run before an editor is constructed for that page to appear in its
        /// tree.
        /// </summary>
        public static void AddPanel(IConfigurationPanel panel) {
            ConfigurationEditor.panelsAdded.Add(new KeyValuePair<object, object>(panel.CategoryPath, panel));
        }
    }
}
