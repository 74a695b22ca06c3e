// Stand-in for the native types of the Direct3D renderer behind VolumeRender (the C++/CLI wrapper's native side:
// standard-library containers and iterators, Eigen matrices, D3DX vectors, renderer objects). Opaque blocks of
// unmanaged memory; the fields named are those the wrapper code reads or writes.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct BasicString { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ContactVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct DrawCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct DrawVertexVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct01 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct02 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct04 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct05 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct06 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct07 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct08 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct09 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct12 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct13 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct14 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct NativeCppStruct15 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ParticleCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct TrackNodeCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct TrackNodeVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct Vector3Iterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct Vector3Vector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct WideString { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Container_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ey { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct pb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct pk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct pl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct px { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct qf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rd { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rh { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ri { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rm { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ro { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct rr { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct si { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sr { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ss { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct st { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sw { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct sz { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct td { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct to { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tw { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct tx { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ty { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct uf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct ug { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct um { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct un { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct uo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct up { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct uv { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vc { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vg { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vs { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vv { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vy { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct va { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vh { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct vn { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
}

namespace std.tr1 { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct se { } }
namespace msclr.interop.details { [StructLayout(LayoutKind.Sequential, Size = 16)] public struct pq { } }

namespace Eigen
{
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct DynamicMatrix { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct FloatStorage { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] public struct MatrixBase { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct MatrixView { }
}

/// <summary>A gating ellipse: centre, radii and ARGB colour.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct RecoloringRegion { public float x, y, z, sx, sy, sz; public uint color; }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct TrackNodeData { }
[StructLayout(LayoutKind.Sequential, Size = 48)] public struct DRAW_VERTEX { }
[StructLayout(LayoutKind.Sequential, Size = 192)] public struct ContactData { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct PARTICLE_VERTEX { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct ROMask { }
[StructLayout(LayoutKind.Sequential, Size = 12)] public struct D3DXVECTOR3 { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct TrackData { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct GcHandleHolder { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct SkeletonNode { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct D3DXVECTOR4 { }
[StructLayout(LayoutKind.Sequential, Size = 928)] public struct DXRenderer { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct BranchData { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct Renderable { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct HWND__ { }
/// <summary>A gating ellipse: centre, radii and ARGB colour.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct EllipseChangedEventArgs { public float x, y, z, sx, sy, sz; public uint color; }
[StructLayout(LayoutKind.Sequential, Size = 64)] public struct D3DXMATRIX { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct ContactCreationData { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct _RTL_CRITICAL_SECTION { }
/// <summary>Viewer settings; the first int is the channel shown.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct ViewerSettings { public int channel; }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct ROScatterPlotGatingControl { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct ROField { }
