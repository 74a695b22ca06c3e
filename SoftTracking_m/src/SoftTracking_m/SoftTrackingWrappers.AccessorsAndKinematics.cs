// The wrappers' halves that the decompiled files lack: the learned-parameter accessors the sub-recipe
// and tracking jobs use, serialization of the native blocks, and the trajectory kinematics passes.
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace SoftTracking_m
{
	public partial class SoftTrackingParamsWrapper
	{
		/// <summary>
		/// Each accessor reads or writes the native block directly through the trackingParams
		/// pointer, so the block must be allocated (see setDefaultLearnedParameters) before any of
		/// them is used.
		/// </summary>
		public int TrackPointRadius { get { unsafe { return trackingParams->trackPointRadius; } } set { unsafe { trackingParams->trackPointRadius = value; } } }
		public int OutsideRingRadius { get { unsafe { return trackingParams->outsideRingRadius; } } set { unsafe { trackingParams->outsideRingRadius = value; } } }
		public int UserDefinedSearchRange { get { unsafe { return trackingParams->userDefinedSearchRange; } } set { unsafe { trackingParams->userDefinedSearchRange = value; } } }
		public int TrackZoneWindowSize { get { unsafe { return trackingParams->trackZoneWindowSize; } } set { unsafe { trackingParams->trackZoneWindowSize = value; } } }
		/// <summary>
		/// The native flag is an int: any nonzero value reads as true, and the setter writes
		/// exactly 1 or 0.
		/// </summary>
		public bool EventDetectionEnabled { get { unsafe { return trackingParams->eventDetectionEnabled != 0; } } set { unsafe { trackingParams->eventDetectionEnabled = value ? 1 : 0; } } }
		public int EventDetectionMaskIndex { get { unsafe { return trackingParams->eventDetectionMaskIndex; } } set { unsafe { trackingParams->eventDetectionMaskIndex = value; } } }
		public int NumSect { get { unsafe { return trackingParams->numSect; } } set { unsafe { trackingParams->numSect = value; } } }
		public float MinMeanIntensity { get { unsafe { return trackingParams->minMeanIntensity; } } set { unsafe { trackingParams->minMeanIntensity = value; } } }
		public int MaxMomentantSkippedFrames { get { unsafe { return trackingParams->maxMomentantSkippedFrames; } } set { unsafe { trackingParams->maxMomentantSkippedFrames = value; } } }
		public float NewObjConfThreshold { get { unsafe { return trackingParams->newObjConfThreshold; } } set { unsafe { trackingParams->newObjConfThreshold = value; } } }
		public float PotentialObjConfThreshold { get { unsafe { return trackingParams->potentialObjConfThreshold; } } set { unsafe { trackingParams->potentialObjConfThreshold = value; } } }
		/// <summary>
		/// Read-only; the flag is written through setUseGlobalNewObjectsFlag, which uses the same 1
		/// or 0 encoding.
		/// </summary>
		public bool UseGlobalNewObjectsFlag { get { unsafe { return trackingParams->useGlobalNewObjects != 0; } } }

		/// <summary>
		/// The four track zones share one layout: enabled flag, minor and major axis factors, and
		/// upper and lower limits. Their getters are read-only, and each zone is written as a whole
		/// by its set...TrackZoneParameters method.
		/// </summary>
		public bool AppendEnabled { get { unsafe { return trackingParams->append.enabled != 0; } } }
		public float AppendMinorAxisFactor { get { unsafe { return trackingParams->append.minorAxisFactor; } } }
		public float AppendMajorAxisFactor { get { unsafe { return trackingParams->append.majorAxisFactor; } } }
		public float AppendUpperLimit { get { unsafe { return trackingParams->append.upperLimit; } } }
		public float AppendLowerLimit { get { unsafe { return trackingParams->append.lowerLimit; } } }
		public bool AssociationEnabled { get { unsafe { return trackingParams->association.enabled != 0; } } }
		public float AssociationMinorAxisFactor { get { unsafe { return trackingParams->association.minorAxisFactor; } } }
		public float AssociationMajorAxisFactor { get { unsafe { return trackingParams->association.majorAxisFactor; } } }
		public float AssociationUpperLimit { get { unsafe { return trackingParams->association.upperLimit; } } }
		public float AssociationLowerLimit { get { unsafe { return trackingParams->association.lowerLimit; } } }
		public bool DisassociationEnabled { get { unsafe { return trackingParams->disassociation.enabled != 0; } } }
		public float DisassociationMinorAxisFactor { get { unsafe { return trackingParams->disassociation.minorAxisFactor; } } }
		public float DisassociationMajorAxisFactor { get { unsafe { return trackingParams->disassociation.majorAxisFactor; } } }
		public float DisassociationUpperLimit { get { unsafe { return trackingParams->disassociation.upperLimit; } } }
		public float DisassociationLowerLimit { get { unsafe { return trackingParams->disassociation.lowerLimit; } } }
		public bool DivisionEnabled { get { unsafe { return trackingParams->division.enabled != 0; } } }
		public float DivisionMinorAxisFactor { get { unsafe { return trackingParams->division.minorAxisFactor; } } }
		public float DivisionMajorAxisFactor { get { unsafe { return trackingParams->division.majorAxisFactor; } } }
		public float DivisionUpperLimit { get { unsafe { return trackingParams->division.upperLimit; } } }
		public float DivisionLowerLimit { get { unsafe { return trackingParams->division.lowerLimit; } } }

		public void setUseGlobalNewObjectsFlag([MarshalAs(UnmanagedType.U1)] bool flag)
		{
			unsafe { trackingParams->useGlobalNewObjects = flag ? 1 : 0; }
		}

		public unsafe void setAppendTrackZoneParameters(bool enabled, double minorAxisFactor, double majorAxisFactor, double upperLimit, double lowerLimit)
		{
			// Passes the address of this zone inside the block, so the shared routine writes into
			// the wrapper's own parameters. The other three setters differ only in which zone they
			// point at.
			Module1.SetTrackZone(&trackingParams->append, enabled, minorAxisFactor, majorAxisFactor, upperLimit, lowerLimit);
		}

		public unsafe void setAssociationTrackZoneParameters(bool enabled, double minorAxisFactor, double majorAxisFactor, double upperLimit, double lowerLimit)
		{
			Module1.SetTrackZone(&trackingParams->association, enabled, minorAxisFactor, majorAxisFactor, upperLimit, lowerLimit);
		}

		public unsafe void setDisassociationTrackZoneParameters(bool enabled, double minorAxisFactor, double majorAxisFactor, double upperLimit, double lowerLimit)
		{
			Module1.SetTrackZone(&trackingParams->disassociation, enabled, minorAxisFactor, majorAxisFactor, upperLimit, lowerLimit);
		}

		public unsafe void setDivisionTrackZoneParameters(bool enabled, double minorAxisFactor, double majorAxisFactor, double upperLimit, double lowerLimit)
		{
			Module1.SetTrackZone(&trackingParams->division, enabled, minorAxisFactor, majorAxisFactor, upperLimit, lowerLimit);
		}

		/// <summary>Allocates the native block and fills it with the engine's defaults.</summary>
		public unsafe void setDefaultLearnedParameters()
		{
			// Allocates only on the first call; later calls reuse the same block and overwrite it
			// with defaults, so earlier settings are lost.
			if (trackingParams == null)
			{
				trackingParams = (SoftTrackingLearnedParams*)Module1.Allocate((ulong)sizeof(SoftTrackingLearnedParams));
			}
			Module1.SetDefaultSoftTrackingParams(trackingParams);
		}

		/// <summary>Forgets what teaching learned (search range, confidence and intensity limits); user settings stay.</summary>
		public unsafe void resetParameters()
		{
			Module1.ResetLearnedSoftTrackingParams(trackingParams);
		}

		public void Display()
		{
			unsafe { Console.WriteLine(Module1.DescribeBlock(trackingParams, sizeof(SoftTrackingLearnedParams))); }
		}

		/// <summary>A deep copy: the clone owns its own native block.</summary>
		public virtual object Clone()
		{
			unsafe
			{
				// The new wrapper must already own a block, because the next line writes through
				// clone.trackingParams. The struct assignment copies every field, so later edits
				// to either wrapper don't reach the other.
				SoftTrackingParamsWrapper clone = new SoftTrackingParamsWrapper();
				*clone.trackingParams = *trackingParams;
				return clone;
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The whole block is stored as bytes under the key LearnedParams, which SetObjectData
			// reads back. The bytes follow the struct's field layout, so changing
			// SoftTrackingLearnedParams changes how a stored stream maps onto the fields.
			unsafe { info.AddValue("LearnedParams", Module1.ReadBlock(trackingParams, sizeof(SoftTrackingLearnedParams))); }
		}

		public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Makes sure the block exists and holds defaults before the stored bytes are written
			// over it.
			setDefaultLearnedParameters();
			unsafe { Module1.WriteBlock(trackingParams, sizeof(SoftTrackingLearnedParams), (byte[])info.GetValue("LearnedParams", typeof(byte[]))); }
		}
	}

	public partial class SoftTrackingDataWrapper
	{
		/// <summary>
		/// Starts empty, and the setter replaces null with an empty array, so readers never get
		/// null.
		/// </summary>
		protected SoftTrackingTrajectory[] trajectories = new SoftTrackingTrajectory[0];

		public unsafe SoftTrackingDataWrapper()
		{
			trackingData = (SoftTrackingData*)Module1.Allocate((ulong)sizeof(SoftTrackingData));
		}

		/// <summary>The trajectories the engine combined or tracked, in track order.</summary>
		public SoftTrackingTrajectory[] Trajectories
		{
			get { return trajectories; }
			set
			{
				trajectories = value ?? new SoftTrackingTrajectory[0];
				// Keeps the native count equal to the managed array length, which is 0 when null
				// was assigned.
				unsafe { trackingData->count = trajectories.Length; }
			}
		}
	}

	public partial class SoftTrackingTrajectory
	{
		/// <summary>
		/// Mean square displacement per point: point i holds the mean of |r(k+i) - r(k)|^2 over the
		/// trajectory, for a lag of i frames. False when the trajectory has fewer than two points.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool ClaculateMeanSquareDisplacement()
		{
			// Needs point 0 and at least two frames; a missing first point fails the whole pass.
			if (frameCount < 2 || this[0] == null)
			{
				return false;
			}
			// Lag 0 compares each point with itself and always stores 0. For example, with three
			// points at x = 0, 1 and 3 on one row, lag 1 gives (1 + 4) / 2 = 2.5 and lag 2 gives 9
			// / 1 = 9, stored on points 1 and 2.
			for (int lag = 0; lag < frameCount; lag++)
			{
				double sum = 0.0;
				int n = 0;
				for (int k = 0; k + lag < frameCount; k++)
				{
					SoftTrackPoint a = this[k];
					SoftTrackPoint b = this[k + lag];
					// A pair with a missing point is left out of both the sum and the count n, so
					// gaps shrink the average's base rather than adding zeros.
					if (a == null || b == null)
					{
						continue;
					}
					double dx = b.XLoc - a.XLoc;
					double dy = b.YLoc - a.YLoc;
					sum += dx * dx + dy * dy;
					n++;
				}
				// The result for lag i is stored on point i. When that point is missing, the value
				// is computed but not kept; n = 0 stores 0.
				if (this[lag] != null)
				{
					this[lag].MeanSqureDisplacement = (n > 0) ? (sum / n) : 0.0;
				}
			}
			return true;
		}

		/// <summary>
		/// 2-D diffusion coefficient per point, D = mean squared step / 4 over the winSize steps
		/// centred on the point. False when winSize is below 1 or there are fewer than two points.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool ClaculateDiffusionCoefficient(int winSize)
		{
			if (winSize < 1 || frameCount < 2 || this[0] == null)
			{
				return false;
			}
			for (int i = 0; i < frameCount; i++)
			{
				// Step k runs from point k-1 to point k, and the window covers winSize steps. It
				// starts winSize/2 steps before point i, but never before step 1, and is cut at
				// the last point. For example, with winSize 3 and 5 points, point 0 uses steps 1
				// to 3, while point 4 uses only steps 3 and 4, because the window is shortened
				// rather than shifted at the end.
				int first = Math.Max(1, i - winSize / 2);
				int last = Math.Min(frameCount - 1, first + winSize - 1);
				double sum = 0.0;
				int n = 0;
				for (int k = first; k <= last; k++)
				{
					SoftTrackPoint a = this[k - 1];
					SoftTrackPoint b = this[k];
					if (a == null || b == null)
					{
						continue;
					}
					double dx = b.XLoc - a.XLoc;
					double dy = b.YLoc - a.YLoc;
					sum += dx * dx + dy * dy;
					n++;
				}
				if (this[i] != null)
				{
					// Dividing by 4 turns the mean squared step per frame into a 2-D diffusion
					// coefficient, from mean squared displacement = 4Dt with t one frame. For
					// example, squared steps 1, 4 and 9 give (14/3) / 4 ≈ 1.17. With no usable
					// step, 0 is stored.
					this[i].DiffusionCoefficient = (n > 0) ? (sum / n / 4.0) : 0.0;
				}
			}
			return true;
		}
	}
}
