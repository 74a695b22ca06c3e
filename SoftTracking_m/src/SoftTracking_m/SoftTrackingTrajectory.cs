/*
 * Represents one tracked object as a doubly linked chain of SoftTrackPoint from firstTrackPoint to
 * lastTrackPoint, with frame bounds and summary measurements. The indexer turns a zero-based index
 * into frame startFrame plus index and walks the chain to find it, and every per-point query goes
 * through it. calculateTrajectoryMeasurement fills the velocity sums and distances from XLoc and
 * YLoc. MeanSquareDisplacement and DiffusionCoefficient calculate once and record success in
 * MSD_OK and DIFF_COEF_OK. frameCount, startFrame, endFrame and the chain must agree for indexing
 * and averages to be right.
 */
using System;
using System.ComponentModel;
using DravoNia.Modeling;
using System.Runtime.InteropServices;

namespace SoftTracking_m
{
	[Serializable]
	public partial class SoftTrackingTrajectory : ModelBase
	{
		protected int id;
		protected int frameCount;
		protected int startFrame;
		protected int endFrame;
		protected int arrayOffset;
		protected double sumVx;
		protected double sumVy;
		protected double sumVz;
		protected double sqSumVx;
		protected double sqSumVy;
		protected double sqSumVz;
		protected double linearDistance;
		protected double avgLinearDistance;
		protected double curvatureDistance;
		protected double avgCurvatureDistance;
		protected double curvatureRate;
		protected double lcDistanceRatio;
		/// <summary>
		/// Both flags start false and are set only after a successful calculation. Nothing here
		/// clears them, so later changes to the points are not recalculated.
		/// </summary>
		protected bool MSD_OK;
		protected bool DIFF_COEF_OK;
		protected double confidence;
		/// <summary>
		/// The constructor fixes this array at 12 entries, and ConfMeas returns the array itself,
		/// so callers can change its elements.
		/// </summary>
		protected double[] confMeas;
		protected SoftTrackPoint firstTrackPoint;
		protected SoftTrackPoint lastTrackPoint;

		[Category("Component")]
		public int ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		[Category("Component")]
		public int FrameCount
		{
			get
			{
				return frameCount;
			}
			set
			{
				frameCount = value;
			}
		}

		[Category("Component")]
		public int StartFrame
		{
			get
			{
				return startFrame;
			}
			set
			{
				startFrame = value;
			}
		}

		[Category("Component")]
		public int EndFrame
		{
			get
			{
				return endFrame;
			}
			set
			{
				endFrame = value;
			}
		}

		[Category("Component")]
		public int StartIndex
		{
			get
			{
				int num = arrayOffset;
				return num;
			}
		}

		[Category("Component")]
		public int EndIndex
		{
			get
			{
				// This is the index of the last element: with arrayOffset 5 and frameCount 3 it is
				// 7, and with frameCount 0 it is arrayOffset minus 1.
				int num = arrayOffset + frameCount;
				int val = num - 1;
				return val;
			}
		}

		[Category("Component")]
		public int ArrayOffset
		{
			get
			{
				return arrayOffset;
			}
		}

		[Category("Component")]
		public double SumVx
		{
			get
			{
				return sumVx;
			}
			set
			{
				sumVx = value;
			}
		}

		[Category("Component")]
		public double SumVy
		{
			get
			{
				return sumVy;
			}
			set
			{
				sumVy = value;
			}
		}

		[Category("Component")]
		public double SumVz
		{
			get
			{
				return sumVz;
			}
			set
			{
				sumVz = value;
			}
		}

		[Category("Component")]
		public double SqSumVx
		{
			get
			{
				return sqSumVx;
			}
			set
			{
				sqSumVx = value;
			}
		}

		[Category("Component")]
		public double SqSumVy
		{
			get
			{
				return sqSumVy;
			}
			set
			{
				sqSumVy = value;
			}
		}

		[Category("Component")]
		public double SqSumVz
		{
			get
			{
				return sqSumVz;
			}
			set
			{
				sqSumVz = value;
			}
		}

		[Category("Component")]
		public double LinearDistance
		{
			get
			{
				return linearDistance;
			}
			set
			{
				linearDistance = value;
			}
		}

		[Category("Component")]
		public double AvgLinearDistance
		{
			get
			{
				return avgLinearDistance;
			}
			set
			{
				avgLinearDistance = value;
			}
		}

		[Category("Component")]
		public double CurvatureDistance
		{
			get
			{
				return curvatureDistance;
			}
			set
			{
				curvatureDistance = value;
			}
		}

		[Category("Component")]
		public double AvgCurvatureDistance
		{
			get
			{
				return avgCurvatureDistance;
			}
			set
			{
				avgCurvatureDistance = value;
			}
		}

		[Category("Component")]
		public double CurvatureRate
		{
			get
			{
				return curvatureRate;
			}
			set
			{
				curvatureRate = value;
			}
		}

		[Category("Component")]
		public double LCDistanceRatio
		{
			get
			{
				return lcDistanceRatio;
			}
			set
			{
				lcDistanceRatio = value;
			}
		}

		[Category("Component")]
		public double Confidence
		{
			get
			{
				return confidence;
			}
			set
			{
				confidence = value;
			}
		}

		[Category("Component")]
		public double[] ConfMeas
		{
			get
			{
				return confMeas;
			}
		}

		[Category("Component")]
		public SoftTrackPoint this[int index]
		{
			get
			{
				SoftTrackPoint softTrackPoint = null;
				if (firstTrackPoint == null || index < 0 || index >= frameCount)
				{
					return null;
				}
				// For startFrame 10 and index 2, the walk looks for frame 12. It takes time linear
				// in the chain length and returns the first match, or null when that frame is
				// missing.
				int frameNum = index + startFrame;
				softTrackPoint = firstTrackPoint;
				for (; softTrackPoint != null; softTrackPoint = softTrackPoint.NextTrackPoint)
				{
					if (softTrackPoint.FrameNum == frameNum)
					{
						return softTrackPoint;
					}
				}
				return null;
			}
		}

		[Category("Component")]
		public SoftTrackPoint FirstTrackPoint
		{
			get
			{
				return firstTrackPoint;
			}
		}

		public SoftTrackPoint LastTrackPoint
		{
			get
			{
				return lastTrackPoint;
			}
		}

		public SoftTrackingTrajectory()
		{
			confMeas = new double[12];
			MSD_OK = false;
			DIFF_COEF_OK = false;
		}

		/// <summary>
		/// Walks consecutive pairs to sum the x and y steps, their squares and the path length,
		/// then compares the first and last points. Example: points (0,0), (3,4) and (3,0) on
		/// frames 0 to 2 give steps of 5 and 4, a path of 9, an end-to-end distance of 3, averages
		/// of 1 and 3 per frame and an lcDistanceRatio of 33.3. sumVx is 3, sumVy 0, sqSumVx 9 and
		/// sqSumVy 32. sumVz and sqSumVz are not touched.
		/// </summary>
		public void calculateTrajectoryMeasurement()
		{
			SoftTrackPoint softTrackPoint = null;
			// Every frameCount other than 1, including 0, takes this branch, which dereferences
			// firstTrackPoint and lastTrackPoint, so both must be set.
			if (frameCount != 1)
			{
				double sumDy = default(double);
				double sumDySquared = default(double);
				double sumDx = (sumDy = 0.0);
				double num6;
				double num12;
				double endToEndSquared;
				double sumDxSquared;
				double num3 = (sumDxSquared = (sumDySquared = 0.0));
				double pathLength = (num12 = 0.0);
				double dy;
				double dx;
				double endDelta = (dy = (dx = 0.0));
				softTrackPoint = firstTrackPoint.NextTrackPoint;
				while (softTrackPoint != null)
				{
					dx = softTrackPoint.XLoc - softTrackPoint.PrevTrackPoint.XLoc;
					dy = softTrackPoint.YLoc - softTrackPoint.PrevTrackPoint.YLoc;
					sumDx += dx;
					sumDy += dy;
					dx *= dx;
					dy *= dy;
					sumDxSquared += dx;
					sumDySquared += dy;
					double stepLength;
					if (dx + dy > 0.0)
					{
						stepLength = Module1.sqrt(dx + dy);
					}
					else
					{
						stepLength = 0.0;
					}
					pathLength += stepLength;
					softTrackPoint = softTrackPoint.NextTrackPoint;
				}
				sumVx = sumDx;
				sumVy = sumDy;
				double num11;
				sqSumVx = (num11 = sumDxSquared);
				sqSumVy = (num11 = sumDySquared);
				endToEndSquared = 0.0;
				endDelta = firstTrackPoint.XLoc - lastTrackPoint.XLoc;
				endToEndSquared += endDelta * endDelta;
				endDelta = firstTrackPoint.YLoc - lastTrackPoint.YLoc;
				endToEndSquared += endDelta * endDelta;
				double endToEndDistance;
				if (endToEndSquared == 0.0)
				{
					endToEndDistance = 0.0;
				}
				else
				{
					endToEndDistance = Module1.sqrt(endToEndSquared);
				}
				num6 = endToEndDistance;
				linearDistance = num6;
				// The averages divide by the frame span endFrame minus startFrame plus 1, not by
				// frameCount, so frames missing from the chain still count in the denominator.
				avgLinearDistance = linearDistance / (double)(endFrame - startFrame + 1);
				curvatureDistance = pathLength;
				avgCurvatureDistance = pathLength / (double)(endFrame - startFrame + 1);
				// 100.0 is kept when the average path per frame is 1E-06 or less, such as for a
				// point that never moves, so the ratio never divides by a near-zero value.
				lcDistanceRatio = 100.0;
				if (avgCurvatureDistance > 1E-06)
				{
					lcDistanceRatio = avgLinearDistance / avgCurvatureDistance * 100.0;
				}
			}
			else
			{
				// A single point has no steps, so all sums and distances are zero and the ratio
				// takes its default of 100.0.
				double num11;
				sumVy = (num11 = 0.0);
				sumVx = num11;
				sqSumVy = (num11 = 0.0);
				sqSumVx = num11;
				double num16;
				linearDistance = (num16 = 0.0);
				avgLinearDistance = (num16 = 0.0);
				curvatureDistance = (num16 = 0.0);
				avgCurvatureDistance = 0.0;
				lcDistanceRatio = 100.0;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasEvent()
		{
			// The walk stops at the first point with HasEvent set, and an empty chain returns
			// false.
			SoftTrackPoint softTrackPoint = firstTrackPoint;
			bool found = false;
			while (softTrackPoint != null)
			{
				if (softTrackPoint.HasEvent)
				{
					found = true;
					break;
				}
				softTrackPoint = softTrackPoint.NextTrackPoint;
			}
			return found;
		}

		public double[] GetTrackPointEvents()
		{
			double[] events = null;
			double[] result;
			if (frameCount == 0)
			{
				result = null;
			}
			else
			{
				events = new double[frameCount];
				SoftTrackPoint softTrackPoint = firstTrackPoint;
				int i = 0;
				while (true)
				{
					if (i >= frameCount)
					{
						result = events;
						break;
					}
					// If the chain is shorter than frameCount, the remaining entries stay 0.0.
					if (softTrackPoint != null)
					{
						int eventValue;
						if (softTrackPoint.HasEvent)
						{
							eventValue = 1;
						}
						else
						{
							eventValue = 0;
						}
						events[i] = eventValue;
						softTrackPoint = softTrackPoint.NextTrackPoint;
					}
					i++;
				}
			}
			return result;
		}

		public double MeanSquareDisplacement(int index)
		{
			SoftTrackPoint softTrackPoint = this[index];
			if (softTrackPoint == null)
			{
				return 0.0;
			}
			// On failure the flag stays false and 0.0 is returned, so the next call retries the
			// calculation.
			if (!MSD_OK)
			{
				if (ClaculateMeanSquareDisplacement())
				{
					MSD_OK = true;
				}
				else
				{
					return 0.0;
				}
			}
			return softTrackPoint.MeanSqureDisplacement;
		}

		public double DiffusionCoefficient(int index, int winSize)
		{
			SoftTrackPoint softTrackPoint = this[index];
			if (softTrackPoint == null)
			{
				return 0.0;
			}
			// Once DIFF_COEF_OK is set, later winSize values are not used, and the stored
			// coefficients come from the first successful call.
			if (!DIFF_COEF_OK)
			{
				if (ClaculateDiffusionCoefficient(winSize))
				{
					DIFF_COEF_OK = true;
				}
				else
				{
					return 0.0;
				}
			}
			return softTrackPoint.DiffusionCoefficient;
		}

		public double Directedness(int index, int refDirectionAngle)
		{
			double result;
			// Index 0 is the reference point itself, so it yields 0.0. Other indexes also need a
			// point at startFrame, because this[0] is dereferenced.
			if (index == 0)
			{
				result = 0.0;
			}
			else
			{
				SoftTrackPoint softTrackPoint = this[index];
				if (softTrackPoint == null)
				{
					result = 0.0;
				}
				else
				{
					SoftTrackPoint firstPoint = this[0];
					double dx = softTrackPoint.XLoc - firstPoint.XLoc;
					double dy = softTrackPoint.YLoc - firstPoint.YLoc;
					if (dx == 0.0 && dy == 0.0)
					{
						result = 0.0;
					}
					else
					{
						double angleRadians = Math.PI * (double)refDirectionAngle / 180.0;
						double num5;
						double cosAngle = (num5 = Module1.cos(angleRadians));
						num5 = Module1.sin(angleRadians);
						double num6 = num5;
						// The result is the dot product of the displacement with the unit vector
						// of the reference direction, divided by the displacement length, which
						// gives a value from -1 to 1. Example: displacement (3,4) against 90
						// degrees gives about 4/5, or 0.8.
						result = ((!(cosAngle == 0.0) || !(num6 == 0.0)) ? ((dx * cosAngle + dy * num6) / Module1.sqrt(dx * dx + dy * dy)) : 0.0);
					}
				}
			}
			return result;
		}

		public double Directedness(int index)
		{
			if (index == 0)
			{
				return 0.0;
			}
			SoftTrackPoint softTrackPoint = this[index];
			if (softTrackPoint == null)
			{
				return 0.0;
			}
			SoftTrackPoint firstPoint = this[0];
			double dx = softTrackPoint.XLoc - firstPoint.XLoc;
			double dy = softTrackPoint.YLoc - firstPoint.YLoc;
			if (dx == 0.0 && dy == 0.0)
			{
				return 0.0;
			}
			// This matches the two-argument overload with a reference angle of 0: displacement
			// (3,4) gives 3/5, or 0.6.
			return dx / Module1.sqrt(dx * dx + dy * dy);
		}

		protected virtual void allocate(int size)
		{
		}

		protected virtual void deallocate()
		{
		}

		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
