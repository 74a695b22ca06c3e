/*
 * Keeps the items of one tree level in a list and links each added item back to this collection
 * and to the owning item through the item's Parent and OwnerCollection, which is how an item finds
 * its level and its view. Every Add, Remove, Clear and Sort ends in Refresh, which redraws the
 * rows. A top-level collection does this through its view, and a child collection through its
 * owner item, which climbs to its top-level ancestor to reach the view. Sorting uses this level's
 * comparer, or else the top-level collection's.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Forms
{
    /// <summary>
    /// The items of one level of a TreeListView: the top-level items of the view or the children of
    /// an item. Changes show at once in the view.
    /// </summary>
    public class TreeListViewItemCollection : IEnumerable<TreeListViewItem>
    {
        /// <summary>
        /// Orders items by the text of one column.
        /// </summary>
        public class TreeListViewItemCollectionComparer : ITreeListViewItemComparer
        {
            public SortOrder SortOrder { get; set; }
            public int Column { get; set; }

            public TreeListViewItemCollectionComparer()
                : this(SortOrder.Ascending, 0)
            {
            }

            public TreeListViewItemCollectionComparer(SortOrder sortOrder, int column)
            {
                SortOrder = sortOrder;
                Column = column;
            }

            /// <summary>
            /// SortOrder.None leaves the order as it is by reporting every pair as equal;
            /// Descending flips the sign of the culture-aware text comparison.
            /// </summary>
            public int Compare(object x, object y)
            {
                if (SortOrder == SortOrder.None)
                    return 0;
                int result = string.Compare(Text(x as TreeListViewItem), Text(y as TreeListViewItem), StringComparison.CurrentCulture);
                return SortOrder == SortOrder.Descending ? -result : result;
            }

            /// <summary>
            /// Anything that is not an item gives null, which string.Compare puts before every
            /// other string. An item with too few sub items for Column gives empty text.
            /// </summary>
            private string Text(TreeListViewItem item)
            {
                if (item == null)
                    return null;
                return Column < item.SubItems.Count ? item.SubItems[Column].Text : string.Empty;
            }
        }

        private readonly List<TreeListViewItem> list = new List<TreeListViewItem>();
        private readonly TreeListViewItem owner;
        private ITreeListViewItemComparer comparer;

        /// <summary>
        /// A top-level collection gets the view and no owner, and a child collection gets its owner
        /// item and no view. Refresh chooses its path by which of the two is set.
        /// </summary>
        internal TreeListViewItemCollection(TreeListView view, TreeListViewItem owner)
        {
            TreeView = view;
            this.owner = owner;
        }

        internal TreeListView TreeView { get; private set; }

        public int Count
        {
            get { return list.Count; }
        }

        public TreeListViewItem this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// Sorts this level and the levels below (Sort).
        /// </summary>
        public ITreeListViewItemComparer Comparer
        {
            get { return comparer; }
            set { comparer = value; }
        }

        public TreeListViewItem Add(TreeListViewItem item)
        {
            // Parent is null at top level, so Level is 0 there and TreeListView finds the view
            // through OwnerCollection.
            item.Parent = owner;
            item.OwnerCollection = this;
            list.Add(item);
            Refresh();
            return item;
        }

        public TreeListViewItem Add(string text, int imageIndex)
        {
            return Add(new TreeListViewItem(text, imageIndex));
        }

        public void Remove(TreeListViewItem item)
        {
            // Links are cleared, and rows redrawn, only when the item was actually in this list.
            if (list.Remove(item))
            {
                item.Parent = null;
                item.OwnerCollection = null;
                Refresh();
            }
        }

        public void Clear()
        {
            // Each item is detached before the list is emptied so none still reports this level as
            // its parent.
            foreach (TreeListViewItem item in list)
            {
                item.Parent = null;
                item.OwnerCollection = null;
            }
            list.Clear();
            Refresh();
        }

        public bool Contains(TreeListViewItem item)
        {
            return list.Contains(item);
        }

        /// <summary>
        /// Sorts the items with the comparer of this level (or of the view); recursive sorts every
        /// level below with the same comparer.
        /// </summary>
        public void Sort(bool recursive)
        {
            // Only a top-level collection has TreeView set, so only there does a missing comparer
            // fall back to the view's top-level one. A child level sorts only with a comparer of
            // its own.
            IComparer use = comparer ?? (TreeView != null ? TreeView.Items.comparer : null);
            if (use != null)
                list.Sort((a, b) => use.Compare(a, b));
            if (recursive)
            {
                foreach (TreeListViewItem item in list)
                {
                    // A child level without a comparer takes this level's comparer field, which
                    // may be null. A child that already has one keeps it.
                    if (item.Items.comparer == null)
                        item.Items.comparer = comparer;
                    item.Items.Sort(true);
                }
            }
            Refresh();
        }

        private void Refresh()
        {
            // A detached item's children have neither a view nor a reachable one, so nothing is
            // redrawn.
            if (TreeView != null)
                TreeView.ShowRows();
            else if (owner != null)
                owner.Refresh();
        }

        public IEnumerator<TreeListViewItem> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
