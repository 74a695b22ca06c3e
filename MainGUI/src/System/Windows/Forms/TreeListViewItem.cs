namespace System.Windows.Forms
{
    /// <summary>
    /// A row of a TreeListView with child rows of its own.
    /// </summary>
    public class TreeListViewItem : ListViewItem
    {
        private readonly TreeListViewItemCollection items;
        private bool expanded;

        public TreeListViewItem()
            : this(string.Empty, -1)
        {
        }

        public TreeListViewItem(string text)
            : this(text, -1)
        {
        }

        public TreeListViewItem(string text, int imageIndex)
            : base(text, imageIndex)
        {
            items = new TreeListViewItemCollection(null, this);
        }

        /// <summary>
        /// The child items.
        /// </summary>
        public TreeListViewItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// The item this one is a child of; null for a top-level item.
        /// </summary>
        public TreeListViewItem Parent { get; internal set; }

        /// <summary>
        /// The tree view this item belongs to (through its top-level ancestor).
        /// </summary>
        public TreeListView TreeListView
        {
            get
            {
                TreeListViewItem top = this;
                while (top.Parent != null)
                    top = top.Parent;
                return top.OwnerCollection == null ? null : top.OwnerCollection.TreeView;
            }
        }

        internal TreeListViewItemCollection OwnerCollection { get; set; }

        /// <summary>
        /// 0 for a top-level item, one more for each ancestor.
        /// </summary>
        public int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }

        public bool IsExpanded
        {
            get { return expanded; }
        }

        public void Expand()
        {
            expanded = true;
            Refresh();
        }

        public void Collapse()
        {
            expanded = false;
            Refresh();
        }

        internal void Refresh()
        {
            TreeListView view = TreeListView;
            if (view != null)
                view.ShowRows();
        }
    }
}
