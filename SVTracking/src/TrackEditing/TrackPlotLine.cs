/*
 * Models one row of a track plot: a chain of features followed from a head through Successor
 * links, each wrapped in a TrackPlotCell. Lines sort by the frame T of their head feature. The
 * distance and frame-gap helpers compare the end of one line with the start of another.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;


namespace ValbeVio.SVTracking.TrackEditing
{
	[SpecAttribute(SpecID.VideoMotilityTracking)]
	public class TrackPlotLine : IComparable
	{
		#region Members
		/// <summary>
		/// Cells run in successor order; head and tail read the first and last cell, so they throw
		/// when the list is empty.
		/// </summary>
		public List<TrackPlotCell> cells { get; set; } 

		public bool Pinned{get; set;}

		public Feature head
		{
			get {return cells.First().ParentFeature; }
		}		
		public Feature tail
		{ 
			get
			{
				return cells.Last().ParentFeature; 
			}
		}	
		public bool dirty{get;set;}
		public int Col { get; set; }
		public int Row { get; set;}
		#endregion
		#region Constructor
		/// <summary>
		/// Follows Successor links until null, adding one cell per feature; a new line starts
		/// pinned and not dirty.
		/// </summary>
		public TrackPlotLine(Feature head, int row) 
		{
			this.Row = row;
			cells = new List<TrackPlotCell>();
			for(Feature f = head; f != null; f = f.Successor)
			{
				TrackPlotCell c = new TrackPlotCell(f, this);

				cells.Add(c);
			}
			
			Pinned = true;
			dirty = false;

		}
		#endregion
		#region Methods
		/// <summary>
		/// A single cell matches only its own Col. Otherwise the column must fall in the inclusive
		/// T range from the trajectory head to the trajectory tail of the first cell's feature.
		/// </summary>
		public bool hasCol(int inputCol)
		{
			bool retVal = false;
			if(cells != null && cells.Count > 0)
			{
				if(cells.Count == 1)
				{
					retVal = inputCol == cells.First().Col;
				}
				else
				{
					retVal = (inputCol >= ((FourDimensional)cells[0].ParentFeature.TrajectoryHead).T) &&
					(inputCol <= ((FourDimensional)cells[0].ParentFeature.TrajectoryTail).T);
				}
			}

			return retVal;
		}

		public TrackPlotCell getCol(int inputCol)
		{
			foreach(TrackPlotCell cell in cells)
			{
				if(cell.Col == inputCol)
				{
					return cell;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns -1 when neither line ends before the other begins. If this line ends first, the
		/// result is the distance from its tail to the other head. It is replaced by the
		/// head-to-other-tail distance when the other line ends first and no earlier gap was found
		/// or this gap is smaller.
		/// </summary>
		public double calculateLowestHeadTailDistance(TrackPlotLine otherLine)
		{
			double retVal = -1;
			int lowestCol = 0;
			if(this.tail.T < otherLine.head.T)
			{
				lowestCol = ((FourDimensional)otherLine.head).T - ((FourDimensional)this.tail).T;
				retVal = otherLine.head.DistanceXYZ(this.tail);
			}
			if(otherLine.tail.T < this.head.T)
			{
				if(lowestCol == 0 || ((FourDimensional)this.head).T - ((FourDimensional)otherLine.tail).T < lowestCol)
				{
						retVal = this.head.DistanceXYZ(otherLine.tail);
				}
				
			}
			otherLine.head.DistanceXYZ(otherLine.head);
			return retVal;
		}
		public double calculateLowestHeadTailDistanceDown(TrackPlotLine otherLine)
		{
			return otherLine.head.DistanceXYZ(this.tail);
		}
		/// <returns> Returns the lowest number of frames that exist between "this" and otherLine.</returns>
		public int calculateLowestValidT(TrackPlotLine otherLine)
		{
			int retVal = -1;

			if(((FourDimensional)this.head).T > ((FourDimensional)otherLine.tail).T)
			{
				retVal = ((FourDimensional)this.head).T - ((FourDimensional)otherLine.tail).T;
			}
			if(((FourDimensional)otherLine.head).T > ((FourDimensional)this.tail).T)
			{
				if(retVal == -1 || (retVal > 0 && (((FourDimensional)otherLine.head).T - 
									((FourDimensional)this.tail).T) > retVal))
				{
					retVal = ((FourDimensional)otherLine.head).T - ((FourDimensional)this.tail).T;
				}
				
			}
			return retVal;
		}
		
		/// <summary>
		/// Frame gap from this tail to the other head, or -1 when that head is not later: tail at T
		/// 4 and head at T 7 give 3.
		/// </summary>
		public int calculateLowestValidTDown(TrackPlotLine otherLine)
		{
			int retVal = -1;
			if(((FourDimensional)otherLine.head).T > ((FourDimensional)this.tail).T)
			{
				retVal = ((FourDimensional)otherLine.head).T - ((FourDimensional)this.tail).T;
			}
			return retVal;
		}

		#endregion
		#region IComparable members
		/// <summary>
		/// Orders lines by the T of their head feature, earliest first.
		/// </summary>
		public int CompareTo(Object obj)
		{
			return ((FourDimensional)this.head).T.CompareTo(((FourDimensional)(obj as TrackPlotLine).head).T);
		}
		#endregion
	}

}
