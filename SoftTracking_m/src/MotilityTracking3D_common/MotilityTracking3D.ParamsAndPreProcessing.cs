// The 3-D motility wrappers' halves: the parameter block and its settings, the cell trajectory's
// frame span, and the preprocessing entry ZenreRo calls (engine stand-in in
// stubs/SoftTracking_m/SegmentationEngine.cs).
using System;

namespace MotilityTracking3D_common
{
    public partial class MotilityTracking3D_ParamsWrapper
    {
        /// <summary>Allocates the native parameter block, enabled, with unit z scaling.</summary>
        public unsafe MotilityTracking3D_ParamsWrapper()
        {
            // The block is exactly the struct's size. Only enabled and zAxisScaling are set here,
            // and every other field keeps whatever Module1.Allocate leaves in it.
            @params = (Mt3d_TrackingParameters*)Module1.Allocate((ulong)sizeof(Mt3d_TrackingParameters));
            @params->enabled = 1;
            @params->zAxisScaling = 1.0;
        }

        /// <summary>
        /// Each property reads and writes the native block directly, with no managed copy, so a
        /// setter changes the block the engine later reads.
        /// </summary>
        public unsafe int minimumCellSize { get { return @params->minimumCellSize; } set { @params->minimumCellSize = value; } }
        public unsafe int maximumCellSize { get { return @params->maximumCellSize; } set { @params->maximumCellSize = value; } }
        public unsafe int searchRange { get { return @params->searchRange; } set { @params->searchRange = value; } }
        public unsafe int minimumTrackLength { get { return @params->minimumTrackLength; } set { @params->minimumTrackLength = value; } }
        public unsafe int peakSeperationDistance { get { return @params->peakSeperationDistance; } set { @params->peakSeperationDistance = value; } }
        public unsafe int minimumPeakIntensity { get { return @params->minimumPeakIntensity; } set { @params->minimumPeakIntensity = value; } }
        public unsafe int lowerConnectivityThreshold { get { return @params->lowerConnectivityThreshold; } set { @params->lowerConnectivityThreshold = value; } }
        public unsafe int upperConnectivityThreshold { get { return @params->upperConnectivityThreshold; } set { @params->upperConnectivityThreshold = value; } }
        public unsafe int stabilityFrames { get { return @params->stabilityFrames; } set { @params->stabilityFrames = value; } }
        public unsafe int maxGreyLevel { get { return @params->maxGreyLevel; } set { @params->maxGreyLevel = value; } }
        /// <summary>
        /// Flags are stored as bytes: true writes 1 and false writes 0, while any non-zero byte
        /// reads back as true.
        /// </summary>
        public unsafe bool detectContacts { get { return @params->detectContacts != 0; } set { @params->detectContacts = (byte)(value ? 1 : 0); } }
        public unsafe bool filterByMaximumCellSize { get { return @params->filterByMaximumCellSize != 0; } set { @params->filterByMaximumCellSize = (byte)(value ? 1 : 0); } }
        public unsafe bool allowLineageSplits { get { return @params->allowLineageSplits != 0; } set { @params->allowLineageSplits = (byte)(value ? 1 : 0); } }
        public unsafe double zAxisScaling { get { return @params->zAxisScaling; } set { @params->zAxisScaling = value; } }
    }

    public partial class MotilityTracking3D_CellTrajectoryWrapper
    {
        /// <summary>
        /// With no native trajectory both frames read -1, which cannot be told apart from a stored
        /// -1.
        /// </summary>
        public unsafe Int32 StartFrame { get { return this.trajectoryPtr == null ? -1 : this.trajectoryPtr->startFrame; } }
        public unsafe Int32 EndFrame { get { return this.trajectoryPtr == null ? -1 : this.trajectoryPtr->endFrame; } }
    }

    public class MotilityTracking3D_CellFunctionWrapper
    {
        /// <summary>Writes the confidence image and the cell mask (voxels at or above intensityThreshold) of a 3-D stack.</summary>
        public unsafe static bool Mt3d_PreProcessing(FENDEVO.SVImageStack inputImage, int openingClosingKernel, int smoothingKernel, int intensityThreshold,
            int holeSizeThreshold, FENDEVO.SVImageStack confidenceImage, FENDEVO.SVImageStack outputMask)
        {
            // The native data blocks of the three stacks are passed with intensityThreshold, and
            // the engine's result is returned unchanged. A null stack throws when its Native is
            // read.
            return Module1.Mt3dPreProcessing((DataBlock*)inputImage.Native.ToPointer(), intensityThreshold,
                (DataBlock*)confidenceImage.Native.ToPointer(), (DataBlock*)outputMask.Native.ToPointer());
        }
    }
}
