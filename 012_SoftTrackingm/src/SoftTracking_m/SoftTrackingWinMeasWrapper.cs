using System;
using DravoNia.Modeling;


namespace SoftTracking_m
{
	/// <summary>
	/// Per-window summary of shape and motion measures, stored as floats.
	/// </summary>
	[ModelAttribute(Name = "SoftTrackingWinMeasWrapper")]
	[Serializable]
	public class SoftTrackingWinMeasWrapper
	{
		private int startFrame;
		private int endFrame;
		private float centroidX;
		private float centroidY;
		private float majorAxis;
		private float minorAxis;
		private float majorAxisAngle;
		private float diffusionConstant;
		private float diffusionFitErr;
		private float randomWalk;
		private float totalPersistence;
		private float dirMoveVelocity;
		private float dirMoveVelocityFitErr;
		private float augDiffusionConstant;
		private float augDiffusionFitErr;
		private float persistentTime;

		/// <summary>
		/// Start and end frames bound the window the measures below describe.
		/// </summary>
		public int StartFrame
		{
			get
			{
				int result;
				int val = (result = startFrame);
				return result;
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
				int result;
				int frame2 = (result = endFrame);
				return result;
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
				float result;
				float val = (result = centroidX);
				return result;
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
				float result;
				float centroid2 = (result = centroidY);
				return result;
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
				float result;
				float val = (result = majorAxis);
				return result;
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
				float result;
				float axis2 = (result = minorAxis);
				return result;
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
				float result;
				float val = (result = majorAxisAngle);
				return result;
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
				float result;
				float val = (result = diffusionConstant);
				return result;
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
				float result;
				float val = (result = diffusionFitErr);
				return result;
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
				float result;
				float val = (result = randomWalk);
				return result;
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
				float result;
				float val = (result = totalPersistence);
				return result;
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
				float result;
				float val = (result = dirMoveVelocity);
				return result;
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
				float result;
				float val = (result = dirMoveVelocityFitErr);
				return result;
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
				float result;
				float val = (result = augDiffusionConstant);
				return result;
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
				float result;
				float num = (result = augDiffusionFitErr);
				return result;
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
				float result;
				float val = (result = persistentTime);
				return result;
			}
			set
			{
				persistentTime = value;
			}
		}

		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
