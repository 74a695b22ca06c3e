/*
 * Extends a plain comparer with the sort direction and the column index it sorts by.
 */
using System.Collections;
using System.Windows.Forms;


namespace System.Windows.Forms
{
    public interface ITreeListViewItemComparer : IComparer
    {
        SortOrder SortOrder { get; set; }

        int Column { get; set; }
    }
}
