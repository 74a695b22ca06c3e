/*
 * Holds one tracked position of an object in one frame, with its identifiers and its intensity,
 * shape and motion values, and links to its neighbours through NextTrackPoint and PrevTrackPoint.
 * SoftTrackingTrajectory walks these links from its first point. Its indexer matches FrameNum,
 * calculateTrajectoryMeasurement reads XLoc and YLoc of each point and its predecessor, and its
 * event and per-point motion queries read HasEvent, MeanSqureDisplacement and
 * DiffusionCoefficient. Every property is a plain get/set over one protected field with no checks,
 * so the code that builds the chain must keep the links and frame numbers consistent.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;


namespace SoftTracking_m
{
	[Serializable]
	[DefaultMember("Item")]
	public class SoftTrackPoint
	{
		/// <summary>
		/// trackId, id and groupid are stored as given, and nothing here enforces uniqueness, so
		/// duplicates are accepted.
		/// </summary>
		protected int trackId;
		protected int id;
		protected int groupid;
		/// <summary>
		/// trajPos is kept apart from frameNum, and the trajectory indexer locates points by
		/// frameNum alone, never by trajPos.
		/// </summary>
		protected int trajPos;
		/// <summary>
		/// The trajectory computations use only xLoc and yLoc, so zLoc has no effect on step
		/// lengths, distances or Directedness.
		/// </summary>
		protected double xLoc;
		protected double yLoc;
		protected double zLoc;
		/// <summary>
		/// frameNum should be unique within one chain, because the trajectory indexer returns the
		/// first point whose frameNum equals startFrame plus the index.
		/// </summary>
		protected int frameNum;
		protected int objectSize;
		protected int sharingTindex;
		protected int state;
		protected int modeledState;
		protected double matchScore;
		protected int maxConfidence;
		protected double avgConfidence;
		/// <summary>
		/// This is the flag that SoftTrackingTrajectory.hasEvent searches for and that
		/// GetTrackPointEvents turns into 1.0 or 0.0.
		/// </summary>
		protected bool hasEvent;
		protected double meanIntensity;
		protected double trackPointMeanIntensity;
		protected double outsideRingMeanIntensity;
		protected double trackPointAreaRatio;
		protected double outsideRingAreaRatio;
		protected double medianIntensity;
		protected double avgIntensity;
		/// <summary>
		/// These per-point motion values share their names with the trajectory-level ones, but
		/// calculateTrajectoryMeasurement writes only the trajectory's own fields, so these stay
		/// 0.0 unless other code sets them.
		/// </summary>
		protected double velocityMag;
		protected double velocityAngle;
		protected double linearDistance;
		protected double avgLinearDistance;
		protected double curvatureDistance;
		protected double avgCurvatureDistance;
		protected double curvatureRate;
		protected double lcDistanceRatio;
		/// <summary>
		/// The fields from centroidX to persistentTime share names with SoftTrackingWinMeasWrapper,
		/// which stores them as float, so copying a value there needs an explicit cast and keeps
		/// about seven significant digits.
		/// </summary>
		protected double centroidX;
		protected double centroidY;
		protected double majorAxis;
		protected double minorAxis;
		protected double majorAxisAngle;
		protected double gaussian2dX;
		protected double gaussian2dY;
		protected double gaussian2dCovariance11;
		protected double gaussian2dCovariance12;
		protected double gaussian2dCovariance22;
		protected double diffusionConstant;
		protected double diffusionFitErr;
		protected double randomWalk;
		protected double totalPersistence;
		protected double dirMoveVelocity;
		protected double dirMoveVelocityFitErr;
		protected double augDiffusionConstant;
		protected double augDiffusionFitErr;
		protected double persistentTime;
		/// <summary>
		/// These two hold what the trajectory's MeanSquareDisplacement and DiffusionCoefficient
		/// return for this point once their calculation has succeeded.
		/// </summary>
		protected double meanSqureDisplacement;
		protected double diffusionCoefficient;
		/// <summary>
		/// The two links form a trajectory's doubly linked chain. The walks in the trajectory's
		/// indexer, calculateTrajectoryMeasurement and hasEvent end only at a match or at a null
		/// NextTrackPoint, so the chain must end and must not loop back on itself.
		/// </summary>
		protected SoftTrackPoint nextTrackPoint;
		protected SoftTrackPoint prevTrackPoint;

		[Category("Component")]
		public int TrackID
		{
			get
			{
				return this.trackId;
			}
			set
			{
				trackId = value;
			}
		}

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
		public int GroupID
		{
			get
			{
				return groupid;
			}
			set
			{
				groupid = value;
			}
		}

		[Category("Component")]
		public int TrajPos
		{
			get
			{
				return trajPos;
			}
			set
			{
				trajPos = value;
			}
		}

		/// <summary>
		/// Setting XLoc or YLoc does not refresh any trajectory totals, so
		/// calculateTrajectoryMeasurement must be run again after a change.
		/// </summary>
		[Category("Component")]
		public double XLoc
		{
			get
			{
				return xLoc;
			}
			set
			{
				xLoc = value;
			}
		}

		[Category("Component")]
		public double YLoc
		{
			get
			{
				return yLoc;
			}
			set
			{
				yLoc = value;
			}
		}

		[Category("Component")]
		public double ZLoc
		{
			get
			{
				return zLoc;
			}
			set
			{
				zLoc = value;
			}
		}

		/// <summary>
		/// Changing FrameNum after the point is in a chain changes the index at which the
		/// trajectory indexer finds it: with startFrame 10, a point set to frame 12 is returned for
		/// index 2.
		/// </summary>
		[Category("Component")]
		public int FrameNum
		{
			get
			{
				return frameNum;
			}
			set
			{
				frameNum = value;
			}
		}

		[Category("Component")]
		public int State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
			}
		}

		[Category("Component")]
		public int ModeledState
		{
			get
			{
				return modeledState;
			}
			set
			{
				modeledState = value;
			}
		}

		[Category("Component")]
		public double MatchScore
		{
			get
			{
				return matchScore;
			}
			set
			{
				matchScore = value;
			}
		}

		[Category("Component")]
		public int ObjectSize
		{
			get
			{
				return objectSize;
			}
			set
			{
				objectSize = value;
			}
		}

		[Category("Component")]
		public int SharingTIndex
		{
			get
			{
				return sharingTindex;
			}
			set
			{
				sharingTindex = value;
			}
		}

		[Category("Component")]
		public int MaxConfidence
		{
			get
			{
				return maxConfidence;
			}
			set
			{
				maxConfidence = value;
			}
		}

		[Category("Component")]
		public double AvgConfidence
		{
			get
			{
				return avgConfidence;
			}
			set
			{
				avgConfidence = value;
			}
		}

		[Category("Component")]
		public bool HasEvent
		{
			// MarshalAs U1 passes the bool across interop as a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return hasEvent;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				hasEvent = value;
			}
		}

		[Category("Component")]
		public double MeanIntensity
		{
			get
			{
				return meanIntensity;
			}
			set
			{
				meanIntensity = value;
			}
		}

		[Category("Component")]
		public double TrackPointMeanIntensity
		{
			get
			{
				return trackPointMeanIntensity;
			}
			set
			{
				trackPointMeanIntensity = value;
			}
		}

		[Category("Component")]
		public double OutsideRingMeanIntensity
		{
			get
			{
				return outsideRingMeanIntensity;
			}
			set
			{
				outsideRingMeanIntensity = value;
			}
		}

		[Category("Component")]
		public double TrackPointAreaRatio
		{
			get
			{
				return trackPointAreaRatio;
			}
			set
			{
				trackPointAreaRatio = value;
			}
		}

		[Category("Component")]
		public double OutsideRingAreaRatio
		{
			get
			{
				return outsideRingAreaRatio;
			}
			set
			{
				outsideRingAreaRatio = value;
			}
		}

		[Category("Component")]
		public double MedianIntensity
		{
			get
			{
				return medianIntensity;
			}
			set
			{
				medianIntensity = value;
			}
		}

		[Category("Component")]
		public double AvgIntensity
		{
			get
			{
				return avgIntensity;
			}
			set
			{
				avgIntensity = value;
			}
		}

		[Category("Component")]
		public double Gaussian2dX
		{
			get
			{
				return gaussian2dX;
			}
			set
			{
				gaussian2dX = value;
			}
		}

		[Category("Component")]
		public double Gaussian2dY
		{
			get
			{
				return gaussian2dY;
			}
			set
			{
				gaussian2dY = value;
			}
		}

		[Category("Component")]
		public double Gaussian2dCovariance11
		{
			get
			{
				return gaussian2dCovariance11;
			}
			set
			{
				gaussian2dCovariance11 = value;
			}
		}

		[Category("Component")]
		public double Gaussian2dCovariance22
		{
			get
			{
				return gaussian2dCovariance22;
			}
			set
			{
				gaussian2dCovariance22 = value;
			}
		}

		[Category("Component")]
		public double Gaussian2dCovariance12
		{
			get
			{
				return gaussian2dCovariance12;
			}
			set
			{
				gaussian2dCovariance12 = value;
			}
		}

		[Category("Component")]
		public double VelocityMag
		{
			get
			{
				return velocityMag;
			}
			set
			{
				velocityMag = value;
			}
		}

		[Category("Component")]
		public double VelocityAngle
		{
			get
			{
				return velocityAngle;
			}
			set
			{
				velocityAngle = value;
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
		public double CentroidX
		{
			get
			{
				return centroidX;
			}
			set
			{
				centroidX = value;
			}
		}

		[Category("Component")]
		public double CentroidY
		{
			get
			{
				return centroidY;
			}
			set
			{
				centroidY = value;
			}
		}

		[Category("Component")]
		public double MajorAxis
		{
			get
			{
				return majorAxis;
			}
			set
			{
				majorAxis = value;
			}
		}

		[Category("Component")]
		public double MinorAxis
		{
			get
			{
				return minorAxis;
			}
			set
			{
				minorAxis = value;
			}
		}

		[Category("Component")]
		public double MajorAxisAngle
		{
			get
			{
				return majorAxisAngle;
			}
			set
			{
				majorAxisAngle = value;
			}
		}

		[Category("Component")]
		public double DiffusionConstant
		{
			get
			{
				return diffusionConstant;
			}
			set
			{
				diffusionConstant = value;
			}
		}

		[Category("Component")]
		public double DiffusionFitErr
		{
			get
			{
				return diffusionFitErr;
			}
			set
			{
				diffusionFitErr = value;
			}
		}

		[Category("Component")]
		public double RandomWalk
		{
			get
			{
				return randomWalk;
			}
			set
			{
				randomWalk = value;
			}
		}

		[Category("Component")]
		public double TotalPersistence
		{
			get
			{
				return totalPersistence;
			}
			set
			{
				totalPersistence = value;
			}
		}

		[Category("Component")]
		public double DirMoveVelocity
		{
			get
			{
				return dirMoveVelocity;
			}
			set
			{
				dirMoveVelocity = value;
			}
		}

		[Category("Component")]
		public double DirMoveVelocityFitErr
		{
			get
			{
				return dirMoveVelocityFitErr;
			}
			set
			{
				dirMoveVelocityFitErr = value;
			}
		}

		[Category("Component")]
		public double AugDiffusionConstant
		{
			get
			{
				return augDiffusionConstant;
			}
			set
			{
				augDiffusionConstant = value;
			}
		}

		[Category("Component")]
		public double AugDiffusionFitErr
		{
			get
			{
				return augDiffusionFitErr;
			}
			set
			{
				augDiffusionFitErr = value;
			}
		}

		[Category("Component")]
		public double PersistentTime
		{
			get
			{
				return persistentTime;
			}
			set
			{
				persistentTime = value;
			}
		}

		/// <summary>
		/// SoftTrackingTrajectory.MeanSquareDisplacement reads this only after MSD_OK is set.
		/// Before that, the field holds whatever was last stored, which is 0.0 for a new point.
		/// </summary>
		[Category("Component")]
		public double MeanSqureDisplacement
		{
			get
			{
				return meanSqureDisplacement;
			}
			set
			{
				meanSqureDisplacement = value;
			}
		}

		/// <summary>
		/// SoftTrackingTrajectory.DiffusionCoefficient reads this after DIFF_COEF_OK is set, so the
		/// value reflects the window size of the first successful calculation.
		/// </summary>
		[Category("Component")]
		public double DiffusionCoefficient
		{
			get
			{
				return diffusionCoefficient;
			}
			set
			{
				diffusionCoefficient = value;
			}
		}

		/// <summary>
		/// Setting this does not update the other point's PrevTrackPoint, so the caller must link
		/// both directions, because calculateTrajectoryMeasurement follows Next and then
		/// dereferences Prev.
		/// </summary>
		[Category("Component")]
		public SoftTrackPoint NextTrackPoint
		{
			get
			{
				SoftTrackPoint result;
				return (result = this.nextTrackPoint);
			}
			set
			{
				nextTrackPoint = value;
			}
		}

		/// <summary>
		/// This must be non-null for every point after the first in a chain, since
		/// calculateTrajectoryMeasurement subtracts the PrevTrackPoint coordinates from each later
		/// point.
		/// </summary>
		[Category("Component")]
		public SoftTrackPoint PrevTrackPoint
		{
			get
			{
				return this.prevTrackPoint;
			}
			set
			{
				prevTrackPoint = value;
			}
		}

		/// <summary>
		/// A new point starts unlinked, and its numeric fields keep their default 0 or 0.0, with
		/// hasEvent false until set.
		/// </summary>
		public SoftTrackPoint()
		{
			nextTrackPoint = null;
			prevTrackPoint = null;
		}

		/// <summary>
		/// The class holds no native memory, and this method only calls GC.SuppressFinalize. The
		/// links to neighbours are left in place, so the chain still references this point.
		/// </summary>
		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
