using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;


namespace SoftTracking_m
{
	/// <summary>
	/// A tracked point in one frame, holding its location, shape, intensity and motion features,
	/// and doubly linked to its neighbours in the same trajectory.
	/// </summary>
	[Serializable]
	[DefaultMember("Item")]
	public class SoftTrackPoint
	{
		/// <summary>
		/// Identifies the trajectory this point belongs to; the point itself is identified by id.
		/// </summary>
		protected int trackId;
		protected int id;
		protected int groupid;
		/// <summary>
		/// Position of this point within its trajectory.
		/// </summary>
		protected int trajPos;
		protected double xLoc;
		protected double yLoc;
		protected double zLoc;
		/// <summary>
		/// Frame index in the image series; the trajectory indexer matches on this value, so it
		/// must be unique along one trajectory's chain.
		/// </summary>
		protected int frameNum;
		protected int objectSize;
		protected int sharingTindex;
		/// <summary>
		/// State and modeledState are plain integers with no range check here, so any value set is
		/// stored as given.
		/// </summary>
		protected int state;
		protected int modeledState;
		protected double matchScore;
		protected int maxConfidence;
		protected double avgConfidence;
		protected bool hasEvent;
		/// <summary>
		/// The intensity and ratio features below are stored as given and never derived in this
		/// class.
		/// </summary>
		protected double meanIntensity;
		protected double trackPointMeanIntensity;
		protected double outsideRingMeanIntensity;
		protected double trackPointAreaRatio;
		protected double outsideRingAreaRatio;
		protected double medianIntensity;
		protected double avgIntensity;
		protected double velocityMag;
		protected double velocityAngle;
		protected double linearDistance;
		protected double avgLinearDistance;
		protected double curvatureDistance;
		protected double avgCurvatureDistance;
		protected double curvatureRate;
		protected double lcDistanceRatio;
		/// <summary>
		/// Centroid, axes, Gaussian and diffusion fields copy the per-window measurements, but as
		/// doubles rather than floats.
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
		/// Filled per point by the trajectory's mean-square displacement pass and read back through
		/// MeanSquareDisplacement.
		/// </summary>
		protected double meanSqureDisplacement;
		/// <summary>
		/// Filled per point by the trajectory's diffusion pass and read back through
		/// DiffusionCoefficient.
		/// </summary>
		protected double diffusionCoefficient;
		/// <summary>
		/// The next and previous links form the trajectory chain; setting one does not update the
		/// other, so callers must keep both directions consistent.
		/// </summary>
		protected SoftTrackPoint nextTrackPoint;
		protected SoftTrackPoint prevTrackPoint;

		[Category("Component")]
		public int TrackID
		{
			get
			{
				int trackID2;
				int trackID = (trackID2 = this.trackId);
				return trackID2;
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
				int iD2;
				int iD = (iD2 = id);
				return iD2;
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
				int gID2;
				int gID = (gID2 = groupid);
				return gID2;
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
				int trajPos2;
				int val = (trajPos2 = trajPos);
				return trajPos2;
			}
			set
			{
				trajPos = value;
			}
		}

		[Category("Component")]
		public double XLoc
		{
			get
			{
				double result;
				double val = (result = xLoc);
				return result;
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
				double result;
				double val = (result = yLoc);
				return result;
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
				double result;
				double val = (result = zLoc);
				return result;
			}
			set
			{
				zLoc = value;
			}
		}

		[Category("Component")]
		public int FrameNum
		{
			get
			{
				int result;
				int val = (result = frameNum);
				return result;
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
				int result;
				int num = (result = state);
				return result;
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
				int result;
				int num = (result = modeledState);
				return result;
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
				double result;
				double val = (result = matchScore);
				return result;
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
				int result;
				int val = (result = objectSize);
				return result;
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
				int result;
				int num = (result = sharingTindex);
				return result;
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
				int result;
				int val = (result = maxConfidence);
				return result;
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
				double result;
				double val = (result = avgConfidence);
				return result;
			}
			set
			{
				avgConfidence = value;
			}
		}

		/// <summary>
		/// HasEvent is marshalled as a one-byte boolean so native code sees a single byte rather
		/// than a four-byte BOOL.
		/// </summary>
		[Category("Component")]
		public bool HasEvent
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result;
				bool val = (result = hasEvent);
				return result;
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
				double result;
				double val = (result = meanIntensity);
				return result;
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
				double result;
				double val = (result = trackPointMeanIntensity);
				return result;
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
				double result;
				double val = (result = outsideRingMeanIntensity);
				return result;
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
				double result;
				double val = (result = trackPointAreaRatio);
				return result;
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
				double result;
				double val = (result = outsideRingAreaRatio);
				return result;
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
				double result;
				double val = (result = medianIntensity);
				return result;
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
				double result;
				double val = (result = avgIntensity);
				return result;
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
				double result;
				double val = (result = gaussian2dX);
				return result;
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
				double result;
				double val = (result = gaussian2dY);
				return result;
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
				double result;
				double val = (result = gaussian2dCovariance11);
				return result;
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
				double result;
				double val = (result = gaussian2dCovariance22);
				return result;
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
				double result;
				double val = (result = gaussian2dCovariance12);
				return result;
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
				double result;
				double val = (result = velocityMag);
				return result;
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
				double result;
				double val = (result = velocityAngle);
				return result;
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
				double result;
				double val = (result = linearDistance);
				return result;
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
				double result;
				double val = (result = avgLinearDistance);
				return result;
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
				double result;
				double val = (result = curvatureDistance);
				return result;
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
				double result;
				double val = (result = avgCurvatureDistance);
				return result;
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
				double result;
				double val = (result = curvatureRate);
				return result;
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
				double result;
				double val = (result = lcDistanceRatio);
				return result;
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
				double result;
				double val = (result = centroidX);
				return result;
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
				double result;
				double val = (result = centroidY);
				return result;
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
				double result;
				double val = (result = majorAxis);
				return result;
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
				double result;
				double val = (result = minorAxis);
				return result;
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
				double result;
				double val = (result = majorAxisAngle);
				return result;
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
				double result;
				double val = (result = diffusionConstant);
				return result;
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
				double result;
				double val = (result = diffusionFitErr);
				return result;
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
				double result;
				double val = (result = randomWalk);
				return result;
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
				double result;
				double val = (result = totalPersistence);
				return result;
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
				double result;
				double val = (result = dirMoveVelocity);
				return result;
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
				double result;
				double val = (result = dirMoveVelocityFitErr);
				return result;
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
				double result;
				double num = (result = augDiffusionConstant);
				return result;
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
				double result;
				double val = (result = augDiffusionFitErr);
				return result;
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
				double result;
				double val = (result = persistentTime);
				return result;
			}
			set
			{
				persistentTime = value;
			}
		}

		[Category("Component")]
		public double MeanSqureDisplacement
		{
			get
			{
				double result;
				double val = (result = meanSqureDisplacement);
				return result;
			}
			set
			{
				meanSqureDisplacement = value;
			}
		}

		[Category("Component")]
		public double DiffusionCoefficient
		{
			get
			{
				double result;
				double val = (result = diffusionCoefficient);
				return result;
			}
			set
			{
				diffusionCoefficient = value;
			}
		}

		/// <summary>
		/// Null at the last point of a trajectory; trajectory walks stop there.
		/// </summary>
		[Category("Component")]
		public SoftTrackPoint NextTrackPoint
		{
			get
			{
				SoftTrackPoint result;
				SoftTrackPoint nextTrackPoint;
				SoftTrackPoint val = (nextTrackPoint = (result = this.nextTrackPoint));
				return nextTrackPoint;
			}
			set
			{
				nextTrackPoint = value;
			}
		}

		/// <summary>
		/// Null at the first point; calculateTrajectoryMeasurement reads it on every point after
		/// the first, so it must be set there.
		/// </summary>
		[Category("Component")]
		public SoftTrackPoint PrevTrackPoint
		{
			get
			{
				SoftTrackPoint prevTrackPoint;
				SoftTrackPoint val = (prevTrackPoint = this.prevTrackPoint);
				return prevTrackPoint;
			}
			set
			{
				prevTrackPoint = value;
			}
		}

		/// <summary>
		/// A new point starts unlinked; it joins a chain only when a caller sets both links.
		/// </summary>
		public SoftTrackPoint()
		{
			nextTrackPoint = null;
			prevTrackPoint = null;
		}

		/// <summary>
		/// Only suppresses finalization; it frees nothing and does not unlink the point.
		/// </summary>
		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
