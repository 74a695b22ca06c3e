// The motility wrappers' halves the decompiled files lack, and the types their callers in 005 and
// 018 use from this namespace: the managed motility trajectory, the tracking parameters, the
// tracking data and contact trajectories.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace MotilityTracking_m
{
    public partial class MotilityTracking_TrackPointWrapper
    {
        /// <summary>
        /// With a null trackPt every getter here returns -1 and every setter does nothing, so a
        /// detached point reads -1 throughout.
        /// </summary>
        public unsafe int ObjectSize { get { return trackPt == null ? -1 : trackPt->objectSize; } set { if (trackPt != null) trackPt->objectSize = value; } }
        public unsafe int State { get { return trackPt == null ? -1 : trackPt->state; } set { if (trackPt != null) trackPt->state = value; } }
        public unsafe int ModeledState { get { return trackPt == null ? -1 : trackPt->modeledState; } set { if (trackPt != null) trackPt->modeledState = value; } }
        public unsafe double XLoc { get { return trackPt == null ? -1 : trackPt->xLoc; } set { if (trackPt != null) trackPt->xLoc = value; } }
        public unsafe double YLoc { get { return trackPt == null ? -1 : trackPt->yLoc; } set { if (trackPt != null) trackPt->yLoc = value; } }
        public unsafe double ZLoc { get { return trackPt == null ? -1 : trackPt->zLoc; } set { if (trackPt != null) trackPt->zLoc = value; } }
        public unsafe double RoiX0 { get { return trackPt == null ? -1 : trackPt->roiX0; } set { if (trackPt != null) trackPt->roiX0 = value; } }
        public unsafe double RoiY0 { get { return trackPt == null ? -1 : trackPt->roiY0; } set { if (trackPt != null) trackPt->roiY0 = value; } }
        public unsafe double RoiX1 { get { return trackPt == null ? -1 : trackPt->roiX1; } set { if (trackPt != null) trackPt->roiX1 = value; } }
        public unsafe double RoiY1 { get { return trackPt == null ? -1 : trackPt->roiY1; } set { if (trackPt != null) trackPt->roiY1 = value; } }
        public unsafe double MeanIntensity { get { return trackPt == null ? -1 : trackPt->meanIntensity; } set { if (trackPt != null) trackPt->meanIntensity = value; } }
        public unsafe double AvgIntensity { get { return trackPt == null ? -1 : trackPt->avgIntensity; } set { if (trackPt != null) trackPt->avgIntensity = value; } }
        public unsafe double MedianIntensity { get { return trackPt == null ? -1 : trackPt->medianIntensity; } set { if (trackPt != null) trackPt->medianIntensity = value; } }
        public unsafe double VelocityMag { get { return trackPt == null ? -1 : trackPt->velocityMag; } set { if (trackPt != null) trackPt->velocityMag = value; } }
        public unsafe double VelocityAngle { get { return trackPt == null ? -1 : trackPt->velocityAngle; } set { if (trackPt != null) trackPt->velocityAngle = value; } }
        public unsafe double LinearDistance { get { return trackPt == null ? -1 : trackPt->linearDistance; } set { if (trackPt != null) trackPt->linearDistance = value; } }
        public unsafe double AvgLinearDistance { get { return trackPt == null ? -1 : trackPt->avgLinearDistance; } set { if (trackPt != null) trackPt->avgLinearDistance = value; } }
        public unsafe double CurvatureDistance { get { return trackPt == null ? -1 : trackPt->curvatureDistance; } set { if (trackPt != null) trackPt->curvatureDistance = value; } }
        public unsafe double AvgCurvatureDistance { get { return trackPt == null ? -1 : trackPt->avgCurvatureDistance; } set { if (trackPt != null) trackPt->avgCurvatureDistance = value; } }
        public unsafe double CurvatureRate { get { return trackPt == null ? -1 : trackPt->curvatureRate; } set { if (trackPt != null) trackPt->curvatureRate = value; } }
        public unsafe double LCDistanceRatio { get { return trackPt == null ? -1 : trackPt->lcDistanceRatio; } set { if (trackPt != null) trackPt->lcDistanceRatio = value; } }
        /// <summary>
        /// The histogram is read through Module1.Element with its fixed length of 4 passed along
        /// with the index.
        /// </summary>
        public unsafe double getHistPctIntensity(int index) { return Module1.Element(trackPt->histPctIntensity, 4, index); }
        /// <summary>
        /// The polar accessors take the address of the nested polar struct, so reads and writes
        /// reach trackPt's own storage rather than a copy of the struct.
        /// </summary>
        public unsafe int processCount { get { return (&trackPt->polar)->processCount; } set { (&trackPt->polar)->processCount = value; } }
        public unsafe int localMaxRadiusCnt { get { return (&trackPt->polar)->localMaxRadiusCnt; } set { (&trackPt->polar)->localMaxRadiusCnt = value; } }
        public unsafe int localMinRadiusCnt { get { return (&trackPt->polar)->localMinRadiusCnt; } set { (&trackPt->polar)->localMinRadiusCnt = value; } }
        public unsafe float avgIntensity { get { return (&trackPt->polar)->avgIntensity; } set { (&trackPt->polar)->avgIntensity = value; } }
        public unsafe float compactness { get { return (&trackPt->polar)->compactness; } set { (&trackPt->polar)->compactness = value; } }
        public unsafe float ellipseFittingAngle { get { return (&trackPt->polar)->ellipseFittingAngle; } set { (&trackPt->polar)->ellipseFittingAngle = value; } }
        public unsafe float intensityStdDev { get { return (&trackPt->polar)->intensityStdDev; } set { (&trackPt->polar)->intensityStdDev = value; } }
        public unsafe float major2minorRatio { get { return (&trackPt->polar)->major2minorRatio; } set { (&trackPt->polar)->major2minorRatio = value; } }
        public unsafe float maxIntensity { get { return (&trackPt->polar)->maxIntensity; } set { (&trackPt->polar)->maxIntensity = value; } }
        public unsafe float maxIntensityAngle { get { return (&trackPt->polar)->maxIntensityAngle; } set { (&trackPt->polar)->maxIntensityAngle = value; } }
        public unsafe float maxPolarRadius { get { return (&trackPt->polar)->maxPolarRadius; } set { (&trackPt->polar)->maxPolarRadius = value; } }
        public unsafe float minIntensity { get { return (&trackPt->polar)->minIntensity; } set { (&trackPt->polar)->minIntensity = value; } }
        public unsafe float minIntensityAngle { get { return (&trackPt->polar)->minIntensityAngle; } set { (&trackPt->polar)->minIntensityAngle = value; } }
        public unsafe float minPolarRadius { get { return (&trackPt->polar)->minPolarRadius; } set { (&trackPt->polar)->minPolarRadius = value; } }
        public unsafe float norMeanRadius { get { return (&trackPt->polar)->norMeanRadius; } set { (&trackPt->polar)->norMeanRadius = value; } }
        public unsafe float norProcessMeanRadius { get { return (&trackPt->polar)->norProcessMeanRadius; } set { (&trackPt->polar)->norProcessMeanRadius = value; } }
        public unsafe float relativeProcessAngleMean { get { return (&trackPt->polar)->relativeProcessAngleMean; } set { (&trackPt->polar)->relativeProcessAngleMean = value; } }
        public unsafe float relativeProcessAngleStd { get { return (&trackPt->polar)->relativeProcessAngleStd; } set { (&trackPt->polar)->relativeProcessAngleStd = value; } }
        /// <summary>
        /// Each local extremum array has ten slots, and that length is passed to Module1.Element
        /// with the index.
        /// </summary>
        public unsafe float getLocalMaxRadiuses(int index) { return Module1.Element((&trackPt->polar)->localMaxRadiuses, 10, index); }
        public unsafe float getLocalMaxRadiusAngles(int index) { return Module1.Element((&trackPt->polar)->localMaxRadiusAngles, 10, index); }
        public unsafe float getLocalMinRadiuses(int index) { return Module1.Element((&trackPt->polar)->localMinRadiuses, 10, index); }
        public unsafe float getLocalMinRadiusAngles(int index) { return Module1.Element((&trackPt->polar)->localMinRadiusAngles, 10, index); }
    }

    public partial class PolarFeaturesWrapper
    {
        /// <summary>
        /// These are the same accessors as a track point's polar part, here on the block
        /// polarFeatures points to.
        /// </summary>
        public unsafe int processCount { get { return polarFeatures->processCount; } set { polarFeatures->processCount = value; } }
        public unsafe int localMaxRadiusCnt { get { return polarFeatures->localMaxRadiusCnt; } set { polarFeatures->localMaxRadiusCnt = value; } }
        public unsafe int localMinRadiusCnt { get { return polarFeatures->localMinRadiusCnt; } set { polarFeatures->localMinRadiusCnt = value; } }
        public unsafe float avgIntensity { get { return polarFeatures->avgIntensity; } set { polarFeatures->avgIntensity = value; } }
        public unsafe float compactness { get { return polarFeatures->compactness; } set { polarFeatures->compactness = value; } }
        public unsafe float ellipseFittingAngle { get { return polarFeatures->ellipseFittingAngle; } set { polarFeatures->ellipseFittingAngle = value; } }
        public unsafe float intensityStdDev { get { return polarFeatures->intensityStdDev; } set { polarFeatures->intensityStdDev = value; } }
        public unsafe float major2minorRatio { get { return polarFeatures->major2minorRatio; } set { polarFeatures->major2minorRatio = value; } }
        public unsafe float maxIntensity { get { return polarFeatures->maxIntensity; } set { polarFeatures->maxIntensity = value; } }
        public unsafe float maxIntensityAngle { get { return polarFeatures->maxIntensityAngle; } set { polarFeatures->maxIntensityAngle = value; } }
        public unsafe float maxPolarRadius { get { return polarFeatures->maxPolarRadius; } set { polarFeatures->maxPolarRadius = value; } }
        public unsafe float minIntensity { get { return polarFeatures->minIntensity; } set { polarFeatures->minIntensity = value; } }
        public unsafe float minIntensityAngle { get { return polarFeatures->minIntensityAngle; } set { polarFeatures->minIntensityAngle = value; } }
        public unsafe float minPolarRadius { get { return polarFeatures->minPolarRadius; } set { polarFeatures->minPolarRadius = value; } }
        public unsafe float norMeanRadius { get { return polarFeatures->norMeanRadius; } set { polarFeatures->norMeanRadius = value; } }
        public unsafe float norProcessMeanRadius { get { return polarFeatures->norProcessMeanRadius; } set { polarFeatures->norProcessMeanRadius = value; } }
        public unsafe float relativeProcessAngleMean { get { return polarFeatures->relativeProcessAngleMean; } set { polarFeatures->relativeProcessAngleMean = value; } }
        public unsafe float relativeProcessAngleStd { get { return polarFeatures->relativeProcessAngleStd; } set { polarFeatures->relativeProcessAngleStd = value; } }
        public unsafe float getLocalMaxRadiuses(int index) { return Module1.Element(polarFeatures->localMaxRadiuses, 10, index); }
        public unsafe float getLocalMaxRadiusAngles(int index) { return Module1.Element(polarFeatures->localMaxRadiusAngles, 10, index); }
        public unsafe float getLocalMinRadiuses(int index) { return Module1.Element(polarFeatures->localMinRadiuses, 10, index); }
        public unsafe float getLocalMinRadiusAngles(int index) { return Module1.Element(polarFeatures->localMinRadiusAngles, 10, index); }
    }

    public partial class MotilityTracking_TrajectoryWrapper
    {
        /// <summary>
        /// The lineage ids read -1 when no native trajectory is attached.
        /// </summary>
        public unsafe Int32 ParentID { get { return this.trajectory == null ? -1 : this.trajectory->parentId; } }
        public unsafe Int32 Child1ID { get { return this.trajectory == null ? -1 : this.trajectory->child1Id; } }
        public unsafe Int32 Child2ID { get { return this.trajectory == null ? -1 : this.trajectory->child2Id; } }
    }

    public partial class MotilityTracking_DataWrapper
    {
        /// <summary>
        /// The array starts empty, and the setter below never stores null.
        /// </summary>
        protected MotilityTracking_TrajectoryWrapper[] trajectories = new MotilityTracking_TrajectoryWrapper[0];

        public unsafe MotilityTracking_DataWrapper()
        {
            // Each wrapper allocates its own native data block, and this class writes only its
            // count.
            this.trackingData = (MotilityTracking_Data*)Module1.Allocate((ulong)sizeof(MotilityTracking_Data));
        }

        /// <summary>One wrapper per native track the engine produced.</summary>
        public MotilityTracking_TrajectoryWrapper[] Trajectories
        {
            get { return trajectories; }
            set
            {
                // A null value becomes an empty array, and the native count is kept equal to the
                // managed length: three wrappers write count 3, and null writes 0.
                trajectories = value ?? new MotilityTracking_TrajectoryWrapper[0];
                unsafe { this.trackingData->count = trajectories.Length; }
            }
        }
    }

    /// <summary>A motility track in managed form: one TrajectoryPoint per frame from StartFrame.</summary>
    [Serializable]
    public class MotilityTrajectory : ObjectTracking_m.Trajectory
    {
        protected PolarFeaturesWrapper[] polarFeaturesList;

        /// <summary>
        /// This constructor leaves polarFeaturesList null; only the frame-count constructor
        /// allocates it.
        /// </summary>
        public MotilityTrajectory() : base() { }

        public MotilityTrajectory(int numFrames) : base(numFrames)
        {
            // Math.Max turns a negative frame count into an empty array, so -2 gives length 0
            // instead of throwing.
            polarFeaturesList = new PolarFeaturesWrapper[Math.Max(numFrames, 0)];
        }

        /// <summary>Polar process features per point, filled by the polar measurement pass.</summary>
        public PolarFeaturesWrapper[] PolarFeaturesList
        {
            get { return polarFeaturesList; }
        }
    }

    /// <summary>Two tracks in contact over a frame span; SumVx/SumVy/SumVz sum the contact centre over the frames.</summary>
    [Serializable]
    public class ContactTrajectory : ObjectTracking_m.Trajectory
    {
        protected int firstTrajectoryID;
        protected int secondTrajectoryID;
        protected int[][] contactPixels;

        public ContactTrajectory(int firstTrajectoryID, int secondTrajectoryID, int numFrames) : base(numFrames)
        {
            this.firstTrajectoryID = firstTrajectoryID;
            this.secondTrajectoryID = secondTrajectoryID;
            // There is one entry per frame, and each entry starts null until set_ContactPixels
            // fills it.
            contactPixels = new int[Math.Max(numFrames, 0)][];
        }

        public int FirstTrajectoryID { get { return firstTrajectoryID; } }
        public int SecondTrajectoryID { get { return secondTrajectoryID; } }

        /// <summary>The contact pixels of frame index as packed x, y, z triples (empty when none).</summary>
        public int[] get_ContactPixels(int index)
        {
            // A frame that was never set yields a new empty array on each call; an index outside
            // 0..numFrames-1 throws.
            return contactPixels[index] ?? new int[0];
        }

        public void set_ContactPixels(int index, int[] pixels)
        {
            // The caller's array is stored as given; null is accepted and later reads back as
            // empty.
            contactPixels[index] = pixels;
        }
    }

    /// <summary>Settings of the motility tracker; the defaults are those of a new sub-recipe.</summary>
    [Serializable]
    public class MotilityTrackingParamsWrapper
    {
        public enum MergeOption { None, Merge }

        public int minObjectSize = 50;
        public int maxObjectSize = 3000;
        public float splitThreshold = 0.5f;
        public float mergeThreshold = 0.5f;
        public bool cutUsingCentroids;
        public bool ignoreSmallMatches;
        public bool uniqueMutualMatchesOnly = true;
        public bool objToObjOverlap = true;
        public MergeOption mergeOption;
        public bool allowSplit = true;
        public int sizeConstraintPct = -1;
        public int minTrajLengthForMerge;
        public bool removeShortTrackWhenMerging;
        public bool detect3DContacts;
        public int minFramesToBecomeClustered = 1;
        public int maxSearchRange = 1000;
        public bool trackWithConfidenceImg;
        public int trackWithConfidenceType;
        public int bimodalThresholdOffset;
        public int seedContrastThreshold = 13;
        public int stabilityFrames = 5;
        public int minSeedSize = 50;
        public int smoothingKernelSize = 5;
        public int confScaleFactor = 1;
        public int maskShrinkingKernelSize = 1;
        public bool considerOpticalFlowOnChannelImage = true;
    }

    /// <summary>The motility tracker's result: its tracks and the contacts between them.</summary>
    [Serializable]
    public class MotilityTrackingDataWrapper : IDisposable
    {
        /// <summary>
        /// Both arrays start empty, and their setters replace null with empty, so neither is ever
        /// null.
        /// </summary>
        protected MotilityTrajectory[] trajectories = new MotilityTrajectory[0];
        protected ContactTrajectory[] contactTrajectories = new ContactTrajectory[0];

        public MotilityTrajectory[] Trajectories
        {
            get { return trajectories; }
            set { trajectories = value ?? new MotilityTrajectory[0]; }
        }

        /// <summary>The same tracks, as the managed objects the tracked-object pass walks.</summary>
        public MotilityTrajectory[] ManagedTrajectories
        {
            // This returns the same array instance as Trajectories, not a copy.
            get { return trajectories; }
        }

        public ContactTrajectory[] ContactTrajectories
        {
            get { return contactTrajectories; }
            set { contactTrajectories = value ?? new ContactTrajectory[0]; }
        }

        /// <summary>
        /// Tracks the objects of frameNum's label mask: each continues the nearest track that ended
        /// in the previous frame within parameters.maxSearchRange (engine stand-in, see
        /// stubs/SoftTracking_m/TrackingEngine.cs) or starts a new one. Trajectories then holds
        /// every track, in the order they started.
        /// </summary>
        public bool TrackFrame(int frameNum, FENDEVO.SVImage labelMask, MotilityTrackingParamsWrapper parameters)
        {
            if (labelMask == null) throw new ArgumentNullException("labelMask");
            if (parameters == null) throw new ArgumentNullException("parameters");
            // Labelled objects are read from the mask and kept only within the size limits.
            var objects = Module1.FindObjects(Module1.Read(labelMask), parameters.minObjectSize, parameters.maxObjectSize);
            // There is one entry per existing track, in track order: the last point's x and y if
            // the track ended at frameNum - 1, else null. For frameNum 5, a track ending at 4
            // contributes its final point, and one ending at 3 contributes null.
            var ends = trajectories.Select(t => t.EndFrame == frameNum - 1 ? new[] { t[t.FrameCount - 1].XLoc, t[t.FrameCount - 1].YLoc } : null).ToList();
            // link[i] is the index into trajectories of the track object i continues, or negative
            // when it starts a new one.
            int[] link = Module1.LinkObjects(objects, ends, parameters.maxSearchRange);
            // The working list keeps link's indices valid, because continued tracks are replaced
            // in place and new ones are only appended after the existing ones.
            var tracks = trajectories.ToList();
            for (int i = 0; i < objects.Count; i++)
            {
                MotilityTrajectory old = link[i] >= 0 ? tracks[link[i]] : null;
                // A continued track is rebuilt one slot longer instead of growing in place, and
                // the old points are copied into it by setFrom.
                MotilityTrajectory grown = new MotilityTrajectory(old == null ? 1 : old.FrameCount + 1);
                // A new track's ID is one more than the tracks counted so far: with 3 tracks the
                // first new object gets 4 and the next gets 5.
                grown.ID = old == null ? tracks.Count + 1 : old.ID;
                grown.StartFrame = old == null ? frameNum : old.StartFrame;
                grown.EndFrame = frameNum;
                // The count comes from the frame span. A track from frame 2 continued at 5 gets 5
                // - 2 + 1 = 4, matching its old 3 points plus one, since only tracks ending the
                // frame before are linked.
                grown.FrameCount = grown.EndFrame - grown.StartFrame + 1;
                grown.MaxLength = grown.FrameCount;
                for (int k = 0; old != null && k < old.FrameCount; k++) grown[k].setFrom(old[k]);
                ObjectTracking_m.TrajectoryPoint p = grown[grown.FrameCount - 1];
                p.ID = objects[i].Label;
                p.XLoc = objects[i].X;
                p.YLoc = objects[i].Y;
                p.FrameNum = frameNum;
                p.TrajPos = grown.FrameCount - 1;
                p.ObjectSize = objects[i].Size;
                p.RoiX0 = objects[i].X0; p.RoiY0 = objects[i].Y0; p.RoiX1 = objects[i].X1; p.RoiY1 = objects[i].Y1;
                // Every point added here starts in the stable state.
                p.State = ObjectTracking_m.TrajectoryPoint.ALG_STABLE_STATE_VAL();
                if (old == null) tracks.Add(grown); else tracks[link[i]] = grown;
            }
            // With no objects this stores a copy of the old tracks, unchanged.
            trajectories = tracks.ToArray();
            // The result is always true; the only failures are the exceptions for null arguments.
            return true;
        }

        /// <summary>Writes the tracking and modelled states of frames startFrame..endFrame into trajectory trajIndex.</summary>
        public void setStates(int trajIndex, int[] states, int[] modeledStates, int startFrame, int endFrame)
        {
            MotilityTrajectory t = trajectories[trajIndex];
            for (int f = startFrame; f <= endFrame; f++)
            {
                // Points are indexed from the track's own start and states from startFrame. For a
                // track starting at 10 with startFrame 12 and endFrame 14, points 2..4 take
                // states[0..2].
                ObjectTracking_m.TrajectoryPoint p = t[f - t.StartFrame];
                // An empty point slot is skipped, and its states are left unwritten.
                if (p == null) continue;
                p.State = states[f - startFrame];
                p.ModeledState = modeledStates[f - startFrame];
            }
        }

        public void Dispose()
        {
            // Disposing only resets both arrays to empty; no native memory is freed here.
            trajectories = new MotilityTrajectory[0];
            contactTrajectories = new ContactTrajectory[0];
            GC.SuppressFinalize(this);
        }
    }
}
