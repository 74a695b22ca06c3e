// Stand-in for the native types of the tracking and neuron engine behind SoftTracking_m (the C++/CLI
// wrappers' native side): the std containers, iterators and allocators the decompiled plumbing in
// Module1.cs touches, and the engine's own structs. Plain unmanaged layouts; only the fields the
// wrappers read are declared, each at the offset the wrappers read it from (first int/float/byte).
using System.Runtime.InteropServices;

namespace std
{
    internal struct _Container_proxy { }
    internal struct _Container_base0 { }
    internal unsafe struct _Container_base12 { public _Container_proxy* _Myproxy; }
    internal struct _Iterator_base0 { }
    internal unsafe struct _Iterator_base12 { public _Container_proxy* _Myproxy; }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal unsafe struct _Exception_ptr { public void* _Data1, _Data2; }
    internal unsafe struct exception { public sbyte* _Mywhat; public byte _Mydofree; }
    internal struct runtime_error { public exception _Base; }
    internal struct system_error { public exception _Base; }
    internal struct ios_base { internal struct failure { public exception _Base; } }
    internal unsafe struct locale { public void* _Ptr; }
    internal struct BasicFacet { public int _Refs; }

    internal unsafe partial struct SpineVector { public Spine** _Myfirst; }
    internal unsafe struct SkeletonNodeVector { public SkeletonNode** _Myfirst, _Mylast, _Myend; }
    internal unsafe struct IntVector { public int* _Myfirst, _Mylast, _Myend; }
    internal unsafe struct FloatVector { public float* _Myfirst, _Mylast, _Myend; }
    internal unsafe struct IpPointVector { public IpPoint3D* _Myfirst, _Mylast, _Myend; }
    internal unsafe struct NeuronBranchVector { public NeuronBranch** _Myfirst, _Mylast, _Myend; }
    internal unsafe struct NeuronSpineVector { public NeuronSpine** _Myfirst, _Mylast, _Myend; }
    internal unsafe struct BoutonVector { public Bouton** _Myfirst, _Mylast, _Myend; }
    internal unsafe struct ActiveZoneVector { public ActiveZone** _Myfirst, _Mylast, _Myend; }

    internal unsafe struct SkeletonNodeIterator { public SkeletonNode** _Ptr; }
    internal unsafe struct IntIterator { public int* _Ptr; }
    internal unsafe struct SpineIterator { public Spine** _Ptr; }
    internal unsafe struct IpPointIterator { public IpPoint3D* _Ptr; }
    internal unsafe struct ActiveZoneIterator { public ActiveZone** _Ptr; }

    internal struct SkeletonNodeStorage { }
    internal struct IntStorage { }
    internal struct ListStorage { }
    internal struct SpineStorage { }
    internal struct IpPointStorage { }
    internal struct NeuronBranchStorage { }
    internal struct NeuronSpineStorage { }
    internal struct ActiveZoneStorage { }
    internal struct BoutonStorage { }
    internal struct NodeAllocator { }
    internal struct NeuronBranchAllocator { }
    internal struct NeuronSpineAllocator { }
    internal struct BoutonAllocator { }

    internal struct ListValue { public int _Key; public float _Value; }
    internal struct ListValueHolder { public ListValue _Myval; }
    internal struct ListElement { public ListValue _Myval; }
    internal unsafe struct NodeList
    {
        public _Node* _Myhead;
        public ulong _Mysize;
        internal struct _Node { public _Node* _Next; public _Node* _Prev; public ListValue _Myval; }
    }
    internal unsafe struct ListContainer { public NodeList._Node* _Myhead; public ulong _Mysize; }
    internal unsafe struct NodeIterator { public NodeList._Node* _Ptr; }
    internal unsafe struct ListIterator { public NodeList._Node* _Ptr; }
    internal unsafe struct ListIteratorBase { public NodeList._Node* _Myptr; }
}

// ---- engine structs ----
/// <summary>An image block of the engine; FENDEVO's SVImageStack.Native points at one (its NativeImageStack).</summary>
internal struct DataBlock { }
public struct Point4AlgNeuron { public float x, y, z, w; }
internal struct SkeletonNode { public float x, y, z, radius; }
internal struct Spine { public float length, volume; }
internal struct NeuronBranch { public int id; }
internal struct NeuronHead { public float _length; }
internal struct NeuronSpine { public NeuronHead _head; }
internal struct EdgeData { public int from, to; public float weight; }
internal struct ActiveZone { public int _priority; }
internal struct Bouton { public int id; }
/// <summary>The spine pointer vector sits at offset zero (see Module1.CastToSpineBase).</summary>
internal struct Dendrite { public std.SpineVector _spines; public float length, volume; }
internal struct NueronDendrite { public std.SpineVector _spines; }

public struct trackLearnedParams { public int threshold0; }
public struct SpotsLearnedData { public int wantSizeP1, wantT, initialized, wantSizeP2; }
/// <summary>Polar process features of one object; fits the 248 bytes PolarFeaturesWrapper allocates.</summary>
public unsafe struct PolarProcessFeature_s
{
    public int processCount, localMaxRadiusCnt, localMinRadiusCnt;
    public float avgIntensity, compactness, ellipseFittingAngle, intensityStdDev, major2minorRatio, maxIntensity, maxIntensityAngle, maxPolarRadius, minIntensity, minIntensityAngle, minPolarRadius, norMeanRadius, norProcessMeanRadius, relativeProcessAngleMean, relativeProcessAngleStd;
    public fixed float localMaxRadiuses[10], localMaxRadiusAngles[10], localMinRadiuses[10], localMinRadiusAngles[10];
}
public struct Mt3d_TrackingParameters
{
    public byte enabled, detectContacts, filterByMaximumCellSize, allowLineageSplits;
    public int minimumCellSize, maximumCellSize, searchRange, minimumTrackLength, peakSeperationDistance, minimumPeakIntensity;
    public int lowerConnectivityThreshold, upperConnectivityThreshold, stabilityFrames, maxGreyLevel;
    public double zAxisScaling;
}
public struct Cell3D { public int frame; public float x, y, z; public int volume; }
public struct CellTrajectory3D { public int state, startFrame, endFrame; }
public struct ContactPoint3D { public int x, y, z; }
public unsafe struct MotilityTracking_TrackPoint
{
    public int frameNum, objectSize, state, modeledState;
    public double xLoc, yLoc, zLoc, roiX0, roiY0, roiX1, roiY1, meanIntensity, avgIntensity, medianIntensity, velocityMag, velocityAngle, linearDistance, avgLinearDistance, curvatureDistance, avgCurvatureDistance, curvatureRate, lcDistanceRatio;
    public fixed double histPctIntensity[4];
    public PolarProcessFeature_s polar;
}
/// <summary>A track: id first, then its frame span, lineage links and one point per frame.</summary>
public unsafe struct MotilityTracking_Trajectory { public int trackId, startFrame, length, parentId, child1Id, child2Id; public MotilityTracking_TrackPoint* points; }
public struct MotilityTracking_Data { public int count; }
public struct SoftTrackingData { public int count; }
public struct LineageTrackingParams { public int maxSearchRange, minTrajectoryLength, maxGapFrames; public float divisionDistance; }
public struct TrackZoneParams { public int enabled; public float minorAxisFactor, majorAxisFactor, upperLimit, lowerLimit; }
public struct SoftTrackingLearnedParams
{
    public int xSearchRange, ySearchRange, trackPointRadius, outsideRingRadius, userDefinedSearchRange, trackZoneWindowSize;
    public int eventDetectionEnabled, eventDetectionMaskIndex, numSect, maxMomentantSkippedFrames, useGlobalNewObjects;
    public float minMeanIntensity, newObjConfThreshold, potentialObjConfThreshold;
    public TrackZoneParams append, association, disassociation, division;
    public int maxSize;
}

// Namespaces the wrapper files import; the engine's region and perception types they named are not used.
namespace DravoNia.Vision.Regions { }
namespace DravoNia.Vision.Regions.Common { }
namespace DravoNia.Perception { }
namespace DravoNia.Perception.Common { }
namespace SVImageProcessingCommon.Regions { }
namespace DravoNia.Measurement { }
