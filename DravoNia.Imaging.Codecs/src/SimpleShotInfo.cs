/*
 * Holds a grid of shot offsets and file paths indexed [z, t, c, col, row], and takes every
 * dimension count from the lengths of the offsets array. The constructor fills Missing with one
 * bit per (z, t, c) plane, and IsMissing reads it back. A plane is marked missing when no tile in
 * it has a path.
 */
using System.Drawing;

using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs
{
	public class SimpleShotInfo : IStitchInfo
	{
		private Point[,,,,] offsets;
		private string[,,,,] paths;

		public int Width { get; private set; }
		public int Height { get; private set; }

		public int NumZ { get { return offsets.GetLength( 0 ); } }
		public int NumT { get { return offsets.GetLength( 1 ); } }
		public int NumC { get { return offsets.GetLength( 2 ); } }

		public int ShotWidth { get; private set; }
		public int ShotHeight { get; private set; }

		public int NumCols { get { return offsets.GetLength( 3 ); } }
		public int NumRows { get { return offsets.GetLength( 4 ); } }

		public int Overlap { get; private set; }

		public string BasePath { get; private set; }
		public System.Collections.BitArray Missing { get; private set; }

		private SimpleShotInfo()
		{
		}

		/// <summary>
		/// The loops size paths by the offsets array, so paths must be at least that large in every
		/// dimension.
		/// </summary>
		public SimpleShotInfo( Point[,,,,] offsets, string[,,,,] paths, string basePath, int overlap, int shotWidth, int shotHeight, int totalWidth, int totalHeight )
		{
			this.offsets = offsets;
			this.paths = paths;
			this.BasePath = basePath;

			this.Overlap = overlap;
			this.ShotWidth = shotWidth;
			this.ShotHeight = shotHeight;
			this.Width = totalWidth;
			this.Height = totalHeight;

			Missing = new System.Collections.BitArray( NumZ * NumT * NumC );
			// iPath advances with z innermost, then t, then c, which gives the same layout
			// IsMissing computes.
			for( int c= 0, iPath= 0; c < NumC; c ++ )
				for( int t= 0; t < NumT; t ++ )
					for( int z= 0; z < NumZ; z ++, iPath ++ )
					{
						bool exists= false;
						for( int r= 0; r < NumRows; r ++ )
							for( int cc= 0; cc < NumCols; cc ++ )
								exists |= this.paths[ z, t, c, cc, r ] != null;
						Missing[ iPath ]= !exists;
					}
		}

		public bool IsMissing( int z, int t, int c )
		{
			// For example, with NumZ 3 and NumT 2, the plane (z 1, t 1, c 1) maps to bit 6 + 2 + 1
			// = 9.
			return Missing[ c * ( NumZ * NumT ) + t * NumZ + z ];
		}

		public Point GetOffset( int z, int t, int c, int col, int row )
		{
			return offsets[ z, t, c, col, row ];
		}

		public string GetOffsetPath( int z, int t, int c, int col, int row )
		{
			return paths[ z, t, c, col, row ];
		}

		public IStitchInfo Clone()
		{
			// Hands back this same object without making a copy.
			return this;
		}
	}
}
