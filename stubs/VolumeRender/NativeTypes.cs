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
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct01 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct02 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct04 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct05 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct06 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct07 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct08 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct09 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct12 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct13 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct14 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeCppStruct15 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ParticleCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackNodeCursor { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct TrackNodeVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Iterator { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct Vector3Vector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct WideString { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _Container_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ey { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct pb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct pk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct pl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct px { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct qf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rd { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rh { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ri { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rm { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ro { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct rr { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct si { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sr { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ss { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct st { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sw { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct sz { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct td { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tj { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tk { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tl { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tn { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct to { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tq { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tw { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tx { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ty { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct uf { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ug { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct um { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct un { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct uo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct up { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct uv { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vb { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vc { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vg { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vo { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vp { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vs { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vv { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vy { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct va { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vh { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct vn { [StructLayout(LayoutKind.Sequential, Size = 32)] public struct _Node { } }
}

namespace std.tr1 { [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct se { } }
namespace msclr.interop.details { [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct pq { } }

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
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct HWND__ { }
/// <summary>A gating ellipse: centre, radii and ARGB colour.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct EllipseChangedEventArgs { public float x, y, z, sx, sy, sz; public uint color; }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct D3DXMATRIX { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ContactCreationData { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct _RTL_CRITICAL_SECTION { }
/// <summary>Viewer settings; the first int is the channel shown.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ViewerSettings { public int channel; }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROScatterPlotGatingControl { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct ROField { }
