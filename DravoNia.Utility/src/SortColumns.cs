/*
 * Holds a primary and a secondary sort column, each with a direction; the one-column constructor
 * sets the secondary to -1, ascending.
 */
using System.ComponentModel;

namespace DravoNia.Utility {
	public struct SortColumns {
		public int Col;
		public int Col2;
		public ListSortDirection Dir;
		public ListSortDirection Dir2;
		/// <summary>
		/// Swapped exchanges primary and secondary; Reversed flips only the primary direction.
		/// </summary>
		public SortColumns Swapped { get { return new SortColumns(Col2, Dir2, Col, Dir); } }
		public SortColumns Reversed { get { return new SortColumns(Col, Dir == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending, Col2, Dir2); } }

		public SortColumns(int col, ListSortDirection dir) { Col = col; Dir = dir; Col2 = -1; Dir2 = ListSortDirection.Ascending; }
		public SortColumns(int col, ListSortDirection dir, int alt, ListSortDirection altDir) { Col = col; Dir = dir; Col2 = alt; Dir2 = altDir; }
	}

}
