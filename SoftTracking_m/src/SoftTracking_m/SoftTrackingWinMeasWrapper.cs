/*
 * Holds a frame window given by StartFrame and EndFrame, plus a set of float shape and motion
 * values whose names match double fields of SoftTrackPoint. Each property reads or writes its
 * field directly.
 */
using System;
using DravoNia.Modeling;


namespace SoftTracking_m
{
	[ModelAttribute(Name = "SoftTrackingWinMeasWrapper")]
	[Serializable]
	public class SoftTrackingWinMeasWrapper
	{
		/// <summary>
		/// No check ties startFrame to endFrame, so a window whose end comes before its start is
		/// stored as given.
		/// </summary>
		private int startFrame;
		private int endFrame;
		/// <summary>
		/// A float keeps about seven significant digits, so a double such as 16777217.0 assigned
		/// here through a cast is stored as 16777216.
		/// </summary>
		private float centroidX;
		private float centroidY;
		private float majorAxis;
		private float minorAxis;
		private float majorAxisAngle;
		/// <summary>
		/// The diffusion, walk, persistence and velocity values are stored without range checks, so
		/// negative or NaN values pass through unchanged.
		/// </summary>
		private float diffusionConstant;
		private float diffusionFitErr;
		private float randomWalk;
		private float totalPersistence;
		private float dirMoveVelocity;
		private float dirMoveVelocityFitErr;
		private float augDiffusionConstant;
		private float augDiffusionFitErr;
		private float persistentTime;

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

		public float CentroidX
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

		public float CentroidY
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

		public float MajorAxis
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

		public float MinorAxis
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

		public float MajorAxisAngle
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

		public float DiffusionConstant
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

		public float DiffusionFitErr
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

		public float RandomWalk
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

		public float TotalPersistence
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

		public float DirMoveVelocity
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

		public float DirMoveVelocityFitErr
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

		public float AugDiffusionConstant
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

		public float AugDiffusionFitErr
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

		public float PersistentTime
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
		/// The class has no native memory and no finalizer, and this method only calls
		/// GC.SuppressFinalize.
		/// </summary>
		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
