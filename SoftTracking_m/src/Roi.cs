/*
 * Opaque 16-byte native region of interest. CopyFrom copies source into target through CloneRoi,
 * and Clear releases target through ReleaseRoi.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Roi
{
    private int data;

    [SpecialName]
    public unsafe static void CopyFrom(Roi* target, Roi* source)
    {
        Module1.CloneRoi(target, source);
    }

    [SpecialName]
    public unsafe static void Clear(Roi* target)
    {
        Module1.ReleaseRoi(target);
    }
}
