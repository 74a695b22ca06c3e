/*
 * Declares four event delegate signatures for the tree list view, each taking the sender plus its
 * own argument type.
 */
namespace System.Windows.Forms
{
    public delegate void TreeListViewBeforeLabelEditEventHandler(object sender, TreeListViewBeforeLabelEditEventArgs e);

    public delegate void TreeListViewCancelEventHandler(object sender, TreeListViewCancelEventArgs e);

    public delegate void TreeListViewEventHandler(object sender, TreeListViewEventArgs e);

    public delegate void TreeListViewLabelEditEventHandler(object sender, TreeListViewLabelEditEventArgs e);
}
