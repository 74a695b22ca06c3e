using System.ComponentModel;

namespace System.Windows.Forms
{
    /// <summary>
    /// An item of a TreeListView and how it was acted on.
    /// </summary>
    public class TreeListViewEventArgs : EventArgs
    {
        public TreeListViewItem Item { get; private set; }
        public TreeListViewAction Action { get; private set; }

        public TreeListViewEventArgs(TreeListViewItem item, TreeListViewAction action)
        {
            Item = item;
            Action = action;
        }
    }

    /// <summary>
    /// An action on a TreeListView item that a handler may cancel.
    /// </summary>
    public class TreeListViewCancelEventArgs : CancelEventArgs
    {
        public TreeListViewItem Item { get; private set; }
        public TreeListViewAction Action { get; private set; }

        public TreeListViewCancelEventArgs(TreeListViewItem item, TreeListViewAction action)
        {
            Item = item;
            Action = action;
        }
    }

    /// <summary>
    /// The label of a TreeListView item after an edit; Cancel keeps the old label.
    /// </summary>
    public class TreeListViewLabelEditEventArgs : CancelEventArgs
    {
        public TreeListViewItem Item { get; private set; }
        public int ColumnIndex { get; private set; }
        public string Label { get; private set; }

        public TreeListViewLabelEditEventArgs(TreeListViewItem item, int columnIndex, string label)
        {
            Item = item;
            ColumnIndex = columnIndex;
            Label = label;
        }
    }

    /// <summary>
    /// A label edit about to begin; Cancel stops it.
    /// </summary>
    public class TreeListViewBeforeLabelEditEventArgs : TreeListViewLabelEditEventArgs
    {
        public TreeListViewBeforeLabelEditEventArgs(TreeListViewItem item, int columnIndex, string label)
            : base(item, columnIndex, label)
        {
        }
    }
}
