// Stand-in for the native types of the Direct3D renderer behind VolumeRender (the C++/CLI wrapper's native side:
// standard-library containers and iterators, Eigen matrices, D3DX vectors, renderer objects). Opaque blocks of
// unmanaged memory; the fields named are those the wrapper code reads or writes. Internal, except the four that
// public members of the wrapper classes name.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct BasicString { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ContactVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct DrawCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct DrawVertexVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct BasicStringAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct WideStringAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ParticleAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct DrawVertexAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackNodeAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackDataAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ContactAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct12 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct MatrixBaseAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct RecoloringRegionAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct15 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ParticleCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackNodeCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackNodeVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Iterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Vector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct WideString { }
    /// <summary>
    /// MSVC declares _Container_base0 as an empty base with no data members, so on its own it has
    /// size 1; this stub gives it 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _Container_base0 { }
    /// <summary>
    /// In MSVC's standard library this is an empty tag type of size 1, used only to pick an
    /// overload. This stub gives it 32 bytes, and the UninitializedCopy overloads take it by value
    /// without reading it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct MatrixBaseVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct RecoloringRegionIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct RecoloringRegionVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct RecoloringRegionCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct px { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Cursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROMaskPtrVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROMaskPtrIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct SkeletonNodePtrIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct FloatIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rm { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ro { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rr { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct FloatVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct SkeletonNodePtrVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct IntVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct BranchDataVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROMaskPtrCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector4Vector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ss { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct SkeletonNodePtrAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct IntAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct FloatAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct BranchDataAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROMaskPtrAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct to { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tw { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct IntKeyComparer { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ty { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct uf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ug { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct um { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct un { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct uo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct up { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ContactIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vc { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vg { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector4Allocator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vv { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vy { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct va { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vh { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vn { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
}

namespace std.tr1 { [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct se { } }
namespace msclr.interop.details { [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CharBuffer { } }

namespace Eigen
{
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct DynamicMatrix { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct FloatStorage { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct MatrixBase { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct MatrixView { }
}

/// <summary>A gating ellipse: centre, radii and ARGB colour.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct RecoloringRegion { public float x, y, z, sx, sy, sz; public uint color; }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct TrackNodeData { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct DRAW_VERTEX { }
[StructLayout(LayoutKind.Sequential, Size = 192)] internal struct ContactData { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct PARTICLE_VERTEX { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROMask { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct D3DXVECTOR3 { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackData { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcHandleHolder { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct SkeletonNode { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct D3DXVECTOR4 { }
[StructLayout(LayoutKind.Sequential, Size = 928)] public struct DXRenderer { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct BranchData { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct Renderable { }
/// <summary>
/// With STRICT, the Windows headers declare HWND__ as a struct holding one int, with HWND a pointer
/// to it. Here it is 32 bytes, and the code only uses pointers to it as window handles:
/// AttachRendererWindow stores the handle, and Render looks up the control for it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct HWND__ { }
/// <summary>A gating ellipse: centre, radii and ARGB colour.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct EllipseChangedEventArgs { public float x, y, z, sx, sy, sz; public uint color; }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct D3DXMATRIX { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ContactCreationData { }
/// <summary>
/// The size matches the 40 bytes this structure has on 64-bit Windows. Windows fills it with
/// debug-info, lock-count, recursion-count, owner-thread, semaphore and spin-count fields. The
/// stub's InitializeCriticalSection instead stores only a GCHandle to a monitor object in its first
/// 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct _RTL_CRITICAL_SECTION { }
/// <summary>Viewer settings; the first int is the channel shown.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ViewerSettings { public int channel; }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROScatterPlotGatingControl { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROField { }
