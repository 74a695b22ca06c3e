/*
 * Managed views onto native 2D motility tracking results. Setting Native on a trajectory wrapper
 * attaches a native trajectory and rebuilds one track point wrapper per frame, with slot i mapping
 * to frame StartFrame + i. calculateTrajectoryMeasurement then turns those points into
 * displacement sums, straight-line and path distances and their ratio, cached in fields that the
 * property getters read. Directedness compares one point's displacement from the first point with
 * a reference direction. The data wrapper owns a native tracking data block and releases it in
 * Dispose.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using DravoNia.Modeling;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MotilityTracking_m {
    /// <summary>
    /// Wrapper class for MotilityTracking_TrackPoint objects in C++.
    /// </summary>
    [Serializable]
    [DefaultMember("Item")]
    public partial class MotilityTracking_TrackPointWrapper
    {
        /// <summary>
        /// A pointer to the native MotilityTracking_TrackPoint pointer.
        /// </summary>
        protected unsafe MotilityTracking_TrackPoint* trackPt;

        public MotilityTracking_TrackPointWrapper() {
            unsafe {
                this.trackPt = null;
            }
        }

        /*
         * MotilityTracking_TrackPoint attributes:
         */
        public unsafe IntPtr Native {
            set {
                unsafe {
                    // There is no zero check, so IntPtr.Zero simply becomes a null pointer, which
                    // FrameNum then treats as detached.
                    this.trackPt = (MotilityTracking_TrackPoint*)(value.ToPointer());
                }
            }
        }
        public unsafe Int32 FrameNum {
            get {
                unsafe {
                    // The frame number is the first int of the native track point, and -1 means no
                    // point is attached.
                    return trackPt == null ? -1 : *(int*)trackPt;
                }
            }
            set {
                unsafe {
                    // Writes go straight into native memory and are dropped when no point is
                    // attached.
                    if(trackPt == null)
                        return;
                    *(int*)trackPt = value;
                }
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Wrapper class for MotilityTracking_Trajectory objects in C++.
    /// </summary>
    [Serializable]
    public partial class MotilityTracking_TrajectoryWrapper : ModelBase
    {
        protected unsafe MotilityTracking_Trajectory* trajectory;

        /// <summary>
        /// One wrapper per frame of the attached trajectory, with slot 0 being StartFrame; rebuilt
        /// whenever Native is set.
        /// </summary>
        protected MotilityTracking_TrackPointWrapper[] trackPts;
        
        /// <summary>
        /// Sums of per-step displacements (sumV*) and of their squares (sqSumV*), valid only after
        /// calculateTrajectoryMeasurement has run.
        /// </summary>
        protected double sumVx;
        protected double sumVy;
        protected double sumVz;
        protected double sqSumVx;
        protected double sqSumVy;
        protected double sqSumVz;

        /// <summary>
        /// Straight-line distance, summed path length, each averaged over the frame span, their
        /// ratio in percent, and the last point's curvature rate; all filled by
        /// calculateTrajectoryMeasurement.
        /// </summary>
        protected double linearDistance;
        protected double avgLinearDistance;
        protected double curvatureDistance;
        protected double avgCurvatureDistance;
        protected double lcDistanceRatio;
        protected double curvatureRate;

        /*
         * Constructors
         */
        public MotilityTracking_TrajectoryWrapper() : base()
        {
            unsafe
            {
                this.trajectory = null;
            }
        }

        /*
         * MotilityTracking_Trajectory attributes:
         */
        public unsafe Int32 FrameCount
        {
            get
            {
                unsafe
                {
                    // These getters ask native code on each read instead of caching, so they
                    // follow the attached trajectory; -1 means none is attached.
                    return this.trajectory == null ? -1 : Module1.GetTrajectoryLength(this.trajectory);
                }
            }
        }
        public unsafe Int32 StartFrame
        {
            get
            {
                unsafe
                {
                    return this.trajectory == null ? -1 : Module1.GetTrajectoryStart(this.trajectory);
                }
            }
        }
        public unsafe Int32 EndFrame
        {
            get
            {
                unsafe
                {
                    return this.trajectory == null ? -1 : Module1.GetTrajectoryEnd(this.trajectory);
                }
            }
        }
        public unsafe Int32 TrackID
        {
            get
            {
                unsafe
                {
                    // The track id is the first int of the native trajectory.
                    return this.trajectory == null ? -1 : *(int*)this.trajectory;
                }
            }
        }




        //convenience method for wrapping data.
        public unsafe IntPtr Native
        {
            set
            {
                unsafe
                {
                    // The pointer is stored before the rebuild. Detaching with IntPtr.Zero
                    // therefore clears trajectory and, through the null check below, leaves
                    // trackPts null.
                    MotilityTracking_Trajectory* mtrackStruct = (MotilityTracking_Trajectory*)(value.ToPointer());
                    this.trajectory = mtrackStruct;
                    // Old point wrappers are released first, so no slot keeps pointing into the
                    // previous trajectory.
                    deallocate();
                    if (mtrackStruct != null)
                    {
                        Int32 length = Module1.GetTrajectoryLength(mtrackStruct);
                        Int32 start = Module1.GetTrajectoryStart(mtrackStruct);

                        allocate(length);
                        // i walks the array while j walks native frames. For start 5 and length 3,
                        // slots 0, 1 and 2 get the points of frames 5, 6 and 7.
                        for (Int32 i = 0, j = start; i < length; ++i, ++j)
                        {
                            trackPts[i].Native = new IntPtr(Module1.GetTrackPointAtFrame(mtrackStruct, j));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// index is relative to StartFrame, unlike the 3D trajectory indexer. It is checked against
        /// the native length, so out-of-range values give null.
        /// </summary>
        public MotilityTracking_TrackPointWrapper this[Int32 index]
        {
            get
            {
                unsafe
                {
                    if (trackPts == null || index < 0 || index >= FrameCount)
                    {
                        return null;
                    }
                    return trackPts[index];
                }
            }
        }

        public double SumVx
        {
            get
            {
                return sumVx;
            }
        }
        public double SumVy
        {
            get
            {
                return sumVy;
            }
        }
        public double SumVz
        {
            get
            {
                return sumVz;
            }
        }
        public double SqSumVx
        {
            get
            {
                return sqSumVx;
            }
        }
        public double SqSumVy
        {
            get
            {
                return sqSumVy;
            }
        }
        public double SqSumVz {
            get
            {
                return sqSumVz;
            }
        }

        public double LinearDistance
        {
            get
            {
                return linearDistance;
            }
        }
        public double AvgLinearDistance
        {
            get
            {
                return avgLinearDistance;
            }
        }
        public double CurvatureDistance
        {
            get
            {
                return curvatureDistance;
            }
        }
        public double AvgCurvatureDistance
        {
            get
            {
                return avgCurvatureDistance;
            }
        }
        public double CurvatureRate
        {
            get
            {
                return curvatureRate;
            }
        }
        public double LCDistanceRatio
        {
            get
            {
                return lcDistanceRatio;
            }
        }

        /// <summary>
        /// Creates size empty wrappers, which the Native setter then points at their frames.
        /// </summary>
        protected virtual void allocate(Int32 size)
        {
            trackPts = new MotilityTracking_TrackPointWrapper[size];
            for (Int32 i = 0; i < size; ++i)
            {
                trackPts[i] = new MotilityTracking_TrackPointWrapper();
            }
        }
        /// <summary>
        /// Suppresses each wrapper's finalizer and drops the array; the native points are not freed
        /// here.
        /// </summary>
        protected virtual void deallocate()
        {
            if (trackPts != null)
            {
                for (Int32 i = 0; i < trackPts.Length; ++i)
                {
                    MotilityTracking_TrackPointWrapper trackPt = trackPts[i];
                    if (trackPt != null)
                    {
                        trackPt.SuppressAndFinalize();
                    }
                }
                trackPts = null;
            }
        }


        /// <summary>
        /// Computes 2D path measures from successive points; the z sums are set only for a single
        /// point or when trackPts is null.
        /// </summary>
        public void calculateTrajectoryMeasurement()
        {
            // With no wrappers, or exactly one point, there is no step to measure. All sums and
            // distances are zeroed, and the ratio is set to 100, the same value as a path equal to
            // its straight line.
            if (trackPts == null || trackPts.Length == 1)
            {// single point
                sumVx = 0.0;
                sumVy = 0.0;
                sumVz = 0.0;
                sqSumVx = 0.0;
                sqSumVy = 0.0;
                sqSumVz = 0.0;

                linearDistance = 0.0;
                avgLinearDistance = 0.0;
                linearDistance = 0.0;
                curvatureDistance = 0.0;
                avgCurvatureDistance = 0.0;
                lcDistanceRatio = 100;
            }
            else
            {
                Int32 i;

                double tmpDiffX = 0;
                double tmpDiffY = 0;
                double tmpDiffZ = 0;

                double tmpCurrSumVx = 0;
                double tmpCurrSumVy = 0;
                double tmpCurrSqSumVx = 0;
                double tmpCurrSqSumVy = 0;
                double tmpCurvatureDistance = 0;

                double linearDistanceSquared;
                Int32 trajPtsMax;

                // Each step from point i-1 to point i adds its dx and dy to the sums, their
                // squares to the square sums, and its length sqrt(dx²+dy²) to the path. For points
                // (0,0), (3,4), (3,0), this gives sums 3 and 0, square sums 9 and 32, and a path
                // of 5 + 4 = 9.
                for (i = 1; i < trackPts.Length; ++i)
                {
                    tmpDiffX = trackPts[i].XLoc - trackPts[i - 1].XLoc;
                    tmpDiffY = trackPts[i].YLoc - trackPts[i - 1].YLoc;

                    tmpCurrSumVx += tmpDiffX;
                    tmpCurrSumVy += tmpDiffY;

                    tmpDiffX *= tmpDiffX;
                    tmpDiffY *= tmpDiffY;

                    tmpCurrSqSumVx += tmpDiffX;
                    tmpCurrSqSumVy += tmpDiffY;

                    // The guard skips Math.Sqrt for zero-length steps, which add nothing to the
                    // path.
                    tmpCurvatureDistance += ((tmpDiffX + tmpDiffY) > 0.0) ? Math.Sqrt(tmpDiffX + tmpDiffY) : 0.0;
                }

                sumVx = tmpCurrSumVx;
                sumVy = tmpCurrSumVy;

                sqSumVx = tmpCurrSqSumVx;
                sqSumVy = tmpCurrSqSumVy;

                // From here on, tmpDiffZ (still 0) collects the squared straight-line distance
                // between the first and last points.
                trajPtsMax = trackPts.Length - 1;
                tmpDiffX = 0;

                tmpDiffX = trackPts[0].XLoc - trackPts[trajPtsMax].XLoc;
                tmpDiffZ += tmpDiffX * tmpDiffX;

                tmpDiffY = trackPts[0].YLoc - trackPts[trajPtsMax].YLoc;
                tmpDiffZ += tmpDiffY * tmpDiffY;

                // In the example, first minus last is (-3, 0), so the squared distance is 9 and
                // linearDistance is 3.
                linearDistanceSquared = tmpDiffZ;

                linearDistance = (linearDistanceSquared == 0.0) ? 0.0 : Math.Sqrt(linearDistanceSquared);
                // Averages divide by the native frame span, not by trackPts.Length. For StartFrame
                // 0 and EndFrame 2, the example gives 3 / 3 = 1 and 9 / 3 = 3.
                avgLinearDistance = linearDistance / (double)(EndFrame - StartFrame + 1);

                curvatureDistance = tmpCurvatureDistance;
                avgCurvatureDistance = tmpCurvatureDistance / (double)(EndFrame - StartFrame + 1);

                // The ratio is in percent and stays at 100 when the average path is too small to
                // divide by. The example gives 1 / 3 * 100 ≈ 33.3, and more winding paths give
                // lower values.
                lcDistanceRatio = 100;
                if (avgCurvatureDistance > 0.000001)
                {
                    lcDistanceRatio = avgLinearDistance / avgCurvatureDistance * 100;
                }

                // The curvature rate comes from the last point only, not from the loop above.
                curvatureRate = trackPts[trackPts.Length - 1].CurvatureRate;
            }
        }

        /* ------------------------------------------------------------------------------------ directedness methodologies:  */

        public double Directedness(Int32 index, Int32 refDirectionAngle)    // angle in degrees
        {
            // Index 0 has no displacement from itself, and indexes past the end also give 0.
            if (index == 0 || index >= trackPts.Length)
            {
                return 0;
            }
            else
            {
                double diffX = trackPts[index].XLoc - trackPts[0].XLoc;
                double diffY = trackPts[index].YLoc - trackPts[0].YLoc;

                // A point at the same place as the first point has no direction, so 0 is returned
                // instead of dividing by zero.
                if (diffX == 0 && diffY == 0)
                {
                    return 0;
                }
                else
                {
                    double refUnitVectorX;
                    double refUnitVectorY;

                    // Converts degrees to radians; for example, 90 gives π/2 and a unit vector of
                    // about (0, 1).
                    double refAngle = (double)refDirectionAngle * Math.PI / 180.0;

                    refUnitVectorX = Math.Cos(refAngle);
                    refUnitVectorY = Math.Sin(refAngle);

                    if (refUnitVectorX == 0 && refUnitVectorY == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        // The dot product with the unit reference vector, divided by the
                        // displacement length, is the cosine of the angle between them, from -1 to
                        // 1. A displacement of (1, 1) against 0 degrees gives about 0.707.
                        return (diffX * refUnitVectorX + diffY * refUnitVectorY) / Math.Sqrt(diffX * diffX + diffY * diffY);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the two-argument form with a reference angle of 0, giving the cosine against the
        /// positive x axis; a displacement of (-2, 0) gives -1.
        /// </summary>
        public double Directedness(Int32 index)
        {
            if (index == 0 || index >= trackPts.Length)
            {
                return 0;
            }
            else
            {
                double diffX = trackPts[index].XLoc - trackPts[0].XLoc;
                double diffY = trackPts[index].YLoc - trackPts[0].YLoc;

                if (diffX == 0 && diffY == 0)
                {
                    return 0;
                }
                else
                {
                    return diffX / Math.Sqrt(diffX * diffX + diffY * diffY);
                }
            }
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }

    [Serializable]
    [ModelAttribute(Name = "MotilityTracking_Data")]
    public partial class MotilityTracking_DataWrapper : ModelBase, ISerializable, IDisposable
    {
        /// <summary>
        /// Guards Dispose so that native data is released at most once.
        /// </summary>
        protected bool isDisposed;

        /// <summary>
        /// The native pointer to our data.
        /// </summary>
        protected unsafe MotilityTracking_Data* trackingData;

        /// <summary>
        /// The resource associated with this instance.
        /// </summary>
        protected Resource resource;

        /// <summary>
        /// Serialization Constructor.
        /// </summary>
        /// <param name="info">The Serialization Info.</param>
        /// <param name="context">The Serialization Context.</param>
        public MotilityTracking_DataWrapper(SerializationInfo info, StreamingContext context)
        {
            // State comes from SetObjectData, which is virtual, so a subclass's override decides
            // what is read from info.
            this.SetObjectData(info, context);
            this.isDisposed = false;
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!this.isDisposed)
            {
                // Release runs before delete, and the pointer is nulled afterwards. Together with
                // isDisposed, this keeps a second Dispose from freeing the data again.
                if (this.trackingData != null)
                {
                    // Cleanup native data here.
                    unsafe
                    {
                        Module1.ReleaseMotilityTrackingData(this.trackingData);
                        Module1.delete(this.trackingData);
                    }
                    this.trackingData = null;
                }

                // Finalization is suppressed only on the explicit path, while native data is freed
                // on either path.
                if (disposing)
                {
                    // Cleanup managed data here.
                    GC.SuppressFinalize(this);
                }

                this.isDisposed = true;
            }
        }
        public virtual void Dispose()
        {
            Dispose(true);
        }

        public unsafe IntPtr WrappedData
        {
            get
            {
                unsafe
                {
                    // Gives IntPtr.Zero once disposed, since Dispose nulls trackingData.
                    IntPtr result = new IntPtr(trackingData);
                    return result;
                }
            }
        }
        [ModelProperty]
        public Resource Data
        {
            get
            {
                return this.resource;
            }
        }

        /// <summary>
        /// Empty and virtual, so any serialized state comes only from overrides.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {

        }
        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {

        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }
}
