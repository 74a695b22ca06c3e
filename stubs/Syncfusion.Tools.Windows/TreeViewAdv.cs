// Stands in for Syncfusion.Tools.Windows' TreeViewAdv and TreeNodeAdv: WinForms TreeView and TreeNode with
// the members and events the program uses. Written from the callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// Imitates the library's tree view and tree nodes on top of the WinForms TreeView, and passes
    /// its check, select and label-edit events on as the library's event types.
    /// </summary>
    public enum TreeViewAdvAction { Unknown, Collapse, Expand, ByKeyboard, ByMouse }

    public class TreeNodeAdv : TreeNode
    {
        public TreeNodeAdv() { }
        public TreeNodeAdv(string text) : base(text) { }

        private bool indeterminate;

        public new TreeNodeAdv Parent { get { return base.Parent as TreeNodeAdv; } }

        /// <summary>Checked, unchecked, or indeterminate (set by the program for partly checked parents).</summary>
        public CheckState CheckState
        {
            get { return indeterminate ? CheckState.Indeterminate : Checked ? CheckState.Checked : CheckState.Unchecked; }
            set
            {
                indeterminate = value == CheckState.Indeterminate;
                Checked = value == CheckState.Checked;
            }
        }

        /// <summary>
        /// Only stored in this stub, so it has no effect on the display. The WinForms tree shows a
        /// check box on every node when ShowCheckBoxes is on, while the library shows or hides each
        /// node's box as ShowCheckBox says.
        /// </summary>
        public bool ShowCheckBox { get; set; }
        public bool InteractiveCheckBox { get; set; }

        /// <summary>Image list indices shown left of the text; the first one is the node's image.</summary>
        public int[] LeftImageIndices
        {
            get { return ImageIndex < 0 ? new int[0] : new[] { ImageIndex }; }
            set
            {
                // Only the first index is kept, and it serves as both the image and the selected
                // image. Any further left images that the library would draw beside the text are
                // dropped.
                int i = value == null || value.Length == 0 ? -1 : value[0];
                ImageIndex = i;
                SelectedImageIndex = i;
            }
        }
    }

    public class TreeNodeAdvStyleInfo
    {
        public bool EnsureDefaultOptionedChild { get; set; }
    }

    public class StyleNamePair
    {
        public StyleNamePair(string name, TreeNodeAdvStyleInfo style) { Name = name; Style = style; }
        public string Name { get; private set; }
        public TreeNodeAdvStyleInfo Style { get; private set; }
    }

    public class StyleNamePairCollection : List<StyleNamePair> { }

    public class TreeNodeAdvEventArgs : EventArgs
    {
        public TreeNodeAdvEventArgs(TreeNode node, TreeViewAdvAction action) { Node = node as TreeNodeAdv; Action = action; }
        public TreeNodeAdv Node { get; private set; }
        public TreeViewAdvAction Action { get; private set; }
    }
    public delegate void TreeNodeAdvEventHandler(object sender, TreeNodeAdvEventArgs e);

    public class TreeViewAdvCancelableNodeEventArgs : CancelEventArgs
    {
        public TreeViewAdvCancelableNodeEventArgs(TreeNode node) { Node = node as TreeNodeAdv; }
        public TreeNodeAdv Node { get; private set; }
    }

    public class TreeNodeAdvBeforeCheckEventArgs : TreeViewAdvCancelableNodeEventArgs
    {
        public TreeNodeAdvBeforeCheckEventArgs(TreeNode node) : base(node) { }
    }
    public delegate void TreeViewAdvBeforeCheckEventHandler(object sender, TreeNodeAdvBeforeCheckEventArgs e);

    public class TreeNodeAdvBeforeEditEventArgs : TreeViewAdvCancelableNodeEventArgs
    {
        public TreeNodeAdvBeforeEditEventArgs(TreeNode node) : base(node) { }
    }
    public delegate void TreeViewAdvBeforeEditEventHandler(object sender, TreeNodeAdvBeforeEditEventArgs e);

    public class TreeNodeAdvCancelableEditEventArgs : TreeViewAdvCancelableNodeEventArgs
    {
        public TreeNodeAdvCancelableEditEventArgs(TreeNode node, string label) : base(node) { Label = label; }
        public string Label { get; set; }
    }
    public delegate void TreeNodeAdvCancelableEditEventHandler(object sender, TreeNodeAdvCancelableEditEventArgs e);

    public class TreeNodeAdvEditEventArgs : EventArgs
    {
        public TreeNodeAdvEditEventArgs(TreeNode node) { Node = node as TreeNodeAdv; }
        public TreeNodeAdv Node { get; private set; }
    }
    public delegate void TreeNodeAdvEditEventHandler(object sender, TreeNodeAdvEditEventArgs e);

    public class TreeViewAdv : TreeView, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
        /// <summary>
        /// These hidden labels are never added to the control, so any text set on them is not
        /// shown, unlike the library, which displays help text and tool tips.
        /// </summary>
        private readonly Label helpText = new Label { Visible = false };
        private readonly Label toolTip = new Label { Visible = false };

        public TreeViewAdv()
        {
            BaseStylePairs = new StyleNamePairCollection();
        }

        public ImageList LeftImageList
        {
            get { return ImageList; }
            set { ImageList = value; }
        }

        public bool ShowCheckBoxes
        {
            get { return CheckBoxes; }
            set { CheckBoxes = value; }
        }

        public bool InteractiveCheckBoxes { get; set; }
        /// <summary>
        /// Only stored: this stub draws no themed look, unlike the library, where this property
        /// turns on themed drawing.
        /// </summary>
        public bool ThemesEnabled { get; set; }
        public AccelerateScrollingBehavior AccelerateScrolling { get; set; }
        public StyleNamePairCollection BaseStylePairs { get; private set; }
        public Label HelpTextControl { get { return helpText; } }
        /// <summary>The label that shows node tool tips.</summary>
        public Label ToolTipControl { get { return toolTip; } }

        public new TreeNodeAdv SelectedNode
        {
            get { return base.SelectedNode as TreeNodeAdv; }
            set { base.SelectedNode = value; }
        }

        /// <summary>The node last pressed with the right mouse button.</summary>
        public TreeNodeAdv RMouseDownNode { get; private set; }

        public new event TreeNodeAdvEventHandler AfterCheck;
        public new event EventHandler AfterSelect;
        public new event TreeViewAdvBeforeCheckEventHandler BeforeCheck;
        public event TreeViewAdvBeforeEditEventHandler BeforeEdit;
        public event TreeNodeAdvCancelableEditEventHandler NodeEditorValidating;
        public event TreeNodeAdvEditEventHandler NodeEditorValidated;

        public void BeginEdit(TreeNode node)
        {
            if (node == null) return;
            LabelEdit = true;
            node.BeginEdit();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) RMouseDownNode = GetNodeAt(e.Location) as TreeNodeAdv;
            base.OnMouseDown(e);
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            base.OnBeforeCheck(e);
            if (BeforeCheck == null) return;
            var args = new TreeNodeAdvBeforeCheckEventArgs(e.Node);
            BeforeCheck(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (AfterSelect != null)
                AfterSelect(this, EventArgs.Empty);
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (AfterCheck != null)
                AfterCheck(this, new TreeNodeAdvEventArgs(e.Node, e.Action == TreeViewAction.ByMouse ? TreeViewAdvAction.ByMouse
                    : e.Action == TreeViewAction.ByKeyboard ? TreeViewAdvAction.ByKeyboard
                    : e.Action == TreeViewAction.Expand ? TreeViewAdvAction.Expand
                    : e.Action == TreeViewAction.Collapse ? TreeViewAdvAction.Collapse : TreeViewAdvAction.Unknown));
        }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            if (BeforeEdit == null) return;
            var args = new TreeNodeAdvBeforeEditEventArgs(e.Node);
            BeforeEdit(this, args);
            e.CancelEdit = args.Cancel;
        }

        /// <summary>Validating may refuse the new label; once accepted the node takes it and Validated follows.</summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            if (e.CancelEdit || e.Label == null) return;
            if (NodeEditorValidating != null)
            {
                var args = new TreeNodeAdvCancelableEditEventArgs(e.Node, e.Label);
                NodeEditorValidating(this, args);
                if (args.Cancel) { e.CancelEdit = true; return; }
            }
            e.Node.Text = e.Label;
            if (NodeEditorValidated != null) NodeEditorValidated(this, new TreeNodeAdvEditEventArgs(e.Node));
        }
    }
}
