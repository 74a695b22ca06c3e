using System;

namespace System.Windows.Forms
{
	/// <summary>
	/// Snapshot of an edit on a TreeListViewItem, taken at construction. Being a struct, it is
	/// copied by value, and CreationTime uses local time.
	/// </summary>
	public struct EditItemInfo
	{
		// Time at which this instance was created
		internal DateTime CreationTime;
		string _label;
		TreeListViewItem _item;
		int _colindex;

		/// <summary>
		/// Gets the label of the item being edited.
		/// </summary>
		public string Label {
			get { return _label; }
		}

		/// <summary>
		/// Gets the item being edited.
		/// </summary>
		public TreeListViewItem Item {
			get { return _item; }
		}

		/// <summary>
		/// Gets the zero-based column index of the subitem being edited.
		/// </summary>
		public int ColumnIndex {
			get { return _colindex; }
		}

		/// <summary>
		/// Constructs a new instance of EditItemInfo.
		/// </summary>
		/// <param name="item">An instance of TreeListViewItem.</param>
		/// <param name="column">The zero-based index of the subitem.</param>
		/// <param name="label">The string value.</param>
		public EditItemInfo (TreeListViewItem item, int column, string label)
		{
			_item = item;
			_colindex = column;
			_label = label;
			CreationTime = DateTime.Now;
		}
	}
}
