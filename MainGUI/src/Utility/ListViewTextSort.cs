using System;
using System.Collections;
using System.Windows.Forms;

using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{

	/// <summary>
	/// Summary description for ListViewTextSort.
	/// </summary>
	public class ListViewTextSort : IComparer
	{
		/// <summary>
		/// Each sorter has its own comparer, so a subclass changing its options affects only that
		/// sorter.
		/// </summary>
		protected NaturalStringComparer cmp = new NaturalStringComparer(true);

		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewTextSort(int sortColumn, bool ascending)
		{
			m_column = sortColumn;
			m_ascending = ascending;
		}

		#region IComparer Members

		public int Compare(object lhs, object rhs)
		{
			ListViewItem litem = lhs as ListViewItem;
			ListViewItem ritem = rhs as ListViewItem;

			// Arguments that are not ListViewItems compare as equal.
			if (litem == null || ritem == null)
			{
				return 0;
			}

			ListViewItem.ListViewSubItemCollection lsubs = litem.SubItems;
			ListViewItem.ListViewSubItemCollection rsubs = ritem.SubItems;

			// A row with fewer sub-items than the column index counts as empty text.
			string ltext = (lsubs.Count > m_column) ? lsubs[m_column].Text : string.Empty;
			string rtext = (rsubs.Count > m_column) ? rsubs[m_column].Text : string.Empty;

			int result = 0;

			// Empty text never reaches OnCompare, so the subclass parsers never see "". Empty text
			// sorts before non-empty text in ascending order and after it in descending order.
			if (ltext.Length == 0 || rtext.Length == 0)
			{
				result = ltext.CompareTo(rtext);
			}
			else
			{
				result = OnCompare(ltext, rtext);
			}

			if (!m_ascending)
			{
				result = -result;
			}
			return result;
		}

		#endregion

		protected virtual int OnCompare(string lhs, string rhs)
		{
			return cmp.Compare(lhs, rhs);
		}

		private int m_column;
		private bool m_ascending;
	}

	public class ListViewTextCaseInsensitiveSort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewTextCaseInsensitiveSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
			// Changes only this instance's comparer; the shared compare path is otherwise
			// unchanged.
			cmp.CaseSensitive = false;
		}
	}

	public class ListViewTextDoubleSort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewTextDoubleSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
		}

		protected override int OnCompare(string lhs, string rhs)
		{
			ArrayList lhsList = new ArrayList();
			ArrayList rhsList = new ArrayList();

			// Keeps only digits and dots, so "12.5 um" becomes "12.5". Text with no digits, or
			// with two dots such as "1.2.3", fails to parse and falls back to a string compare.
			for (int lhsIndex = 0; lhsIndex < lhs.Length; ++lhsIndex)
			{
				if (Char.IsNumber(lhs[lhsIndex]) || lhs[lhsIndex] == '.')
				{
					lhsList.Add(lhs[lhsIndex]);
				}
			}

			for (int rhsIndex = 0; rhsIndex < rhs.Length; ++rhsIndex)
			{
				if (Char.IsDigit(rhs[rhsIndex]) || rhs[rhsIndex] == '.')
				{
					rhsList.Add(rhs[rhsIndex]);
				}
			}

			try
			{
				double leftValue = Double.Parse(new String((char[])lhsList.ToArray(typeof(char))));
				double rightValue = Double.Parse(new String((char[])rhsList.ToArray(typeof(char))));
				return leftValue.CompareTo(rightValue);
			}
			catch (Exception)
			{
				// Case-sensitive comparison of the original strings.
				return String.Compare(lhs, rhs, false);
			}
		}
	}
	public class ListViewDateSort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewDateSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
		}

		protected override int OnCompare(string lhs, string rhs)
		{
			// Both values are parsed with the current culture's date formats.
			return (DateTime.Parse(lhs).CompareTo(DateTime.Parse(rhs)));
		}
	}

	public class ListViewInt32Sort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewInt32Sort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
		}

		protected override int OnCompare(string lhs, string rhs)
		{
			// NumberStyles.Number accepts a sign and thousands separators, so "1,234" compares as
			// 1234 under an English culture.
			return Int32.Parse(lhs, System.Globalization.NumberStyles.Number)
			- Int32.Parse(rhs, System.Globalization.NumberStyles.Number);
		}
	}

	public class ListViewInt64Sort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewInt64Sort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
		}

		protected override int OnCompare(string lhs, string rhs)
		{
			return Int64.Parse(lhs, System.Globalization.NumberStyles.Number)
			.CompareTo(Int64.Parse(rhs, System.Globalization.NumberStyles.Number));
		}
	}

	public class ListViewDoubleSort : ListViewTextSort
	{
		/// <summary>
		/// Create a new sort class.
		/// </summary>
		/// <param name="sortColumn">The 0 based index of the column to sort.</param>
		/// <param name="ascending">A boolean indicating whether to sort in an ascending or descending manner.</param>
		public ListViewDoubleSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{
		}

		protected override int OnCompare(string lhs, string rhs)
		{
			// Only the sign of the difference is returned; for example, 2.5 - 2.25 gives 1.
			double result = Double.Parse(lhs) - Double.Parse(rhs);
			if (result > 0)
			{
				return 1;
			}
			if (result < 0)
			{
				return -1;
			}
			return 0;
		}
	}
}
