using System.Collections.Generic;

namespace System.Windows.Forms
{
    /// <summary>
    /// A list view in details mode whose rows form a tree: Items holds the top-level
    /// TreeListViewItems, each with its own Items; the rows shown are the items whose parents are
    /// all expanded, indented by their level.
    /// </summary>
    public class TreeListView : ListView
    {
        private readonly TreeListViewItemCollection items;
        private int updating;

        public TreeListView()
        {
            items = new TreeListViewItemCollection(this, null);
            View = View.Details;
            FullRowSelect = true;
        }

        /// <summary>
        /// The top-level items.
        /// </summary>
        /// <summary>Check boxes of the items (Simple and Recursive both show them).</summary>
        public new CheckBoxesTypes CheckBoxes
        {
            get { return base.CheckBoxes ? CheckBoxesTypes.Simple : CheckBoxesTypes.None; }
            set { base.CheckBoxes = value != CheckBoxesTypes.None; }
        }

        public new TreeListViewItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Sorts the items of every level.
        /// </summary>
        public ITreeListViewItemComparer Comparer
        {
            get { return items.Comparer; }
            set { items.Comparer = value; }
        }

        public bool UseXPHighlightStyle { get; set; }

        public new event TreeListViewLabelEditEventHandler AfterLabelEdit;

        /// <summary>
        /// Removes every item; the columns stay.
        /// </summary>
        public new void Clear()
        {
            items.Clear();
        }

        public new void BeginUpdate()
        {
            updating++;
            base.BeginUpdate();
        }

        public new void EndUpdate()
        {
            if (updating > 0 && --updating == 0)
                ShowRows();
            base.EndUpdate();
        }

        /// <summary>
        /// Shows the rows again after the tree changed.
        /// </summary>
        internal void ShowRows()
        {
            if (updating > 0)
                return;
            List<ListViewItem> rows = new List<ListViewItem>();
            AddRows(items, rows);
            base.BeginUpdate();
            base.Items.Clear();
            base.Items.AddRange(rows.ToArray());
            base.EndUpdate();
        }

        private static void AddRows(TreeListViewItemCollection level, List<ListViewItem> rows)
        {
            foreach (TreeListViewItem item in level)
            {
                item.IndentCount = item.Level;
                rows.Add(item);
                if (item.IsExpanded)
                    AddRows(item.Items, rows);
            }
        }

        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            TreeListViewItem item = e.Item >= 0 && e.Item < base.Items.Count ? base.Items[e.Item] as TreeListViewItem : null;
            TreeListViewLabelEditEventArgs args = new TreeListViewLabelEditEventArgs(item, 0, e.Label);
            args.Cancel = e.CancelEdit;
            if (AfterLabelEdit != null)
                AfterLabelEdit(this, args);
            e.CancelEdit = args.Cancel;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // A double click on a row with children opens or closes it.
            TreeListViewItem item = SelectedItems.Count == 1 ? SelectedItems[0] as TreeListViewItem : null;
            if (item != null && item.Items.Count > 0)
            {
                if (item.IsExpanded)
                    item.Collapse();
                else
                    item.Expand();
            }
        }
    }
}
