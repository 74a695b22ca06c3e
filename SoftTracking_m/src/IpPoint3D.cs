/*
 * Opaque 12-byte native point whose Destroy passes the pointer on to the native DestroyIpPoint3D.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct IpPoint3D
{
    private float data;

    [SpecialName]
    public unsafe static void Destroy(IpPoint3D* point)
    {
        Module1.DestroyIpPoint3D(point);
    }
}
