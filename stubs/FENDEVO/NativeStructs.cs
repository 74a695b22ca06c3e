// Stand-in for the native structs of the image engine behind FENDEVO (the C++/CLI wrapper's native side).
// Plain unmanaged layouts allocated with Module1.@new; every image kind (IpImage, NativeImage, IpRowWiseImage,
// RawRowWiseImage) shares the one NativeImage layout: width at offset 0, then height, precision, row stride, data.
// Structs are public because the wrapper classes hold them in protected fields; Point and Line live in
// FENDEVO.Native so that they do not hide System.Drawing.Point in code that imports it.
using System.Runtime.InteropServices;

namespace FENDEVO.Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Point { public float X, Y; }

    /// <summary>The line a*x + b*y + c = 0.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Line { public float a, b, c; }
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct NativeImage
{
    public int width, height, precision, stride;
    public byte* data;
}

[StructLayout(LayoutKind.Sequential, Size = 112)]
public struct IpRowWiseImage { private int width; }

[StructLayout(LayoutKind.Sequential, Size = 112)]
public struct RawRowWiseImage { private int width; }

/// <summary>A stack of images: count and an array of image pointers.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NativeImageStack
{
    public int count;
    public NativeImage** images;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct RawRowWiseImageStack
{
    public int count;
    public NativeImage** images;
}

[StructLayout(LayoutKind.Sequential)]
public struct Roi { public int x0, y0, x1, y1; }

[StructLayout(LayoutKind.Sequential)]
public struct Roi3D { public int x0, y0, z0, x1, y1, z1; }

public partial struct IpRect { public int x0, y0, x1, y1; }


[StructLayout(LayoutKind.Sequential)]
public unsafe struct IpPolygon
{
    public int numPoints;
    public System.Drawing.PointF* points;
    public int x0, y0, x1, y1, label;
    public float weight;
    public int closed, background;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct IplKernel
{
    public int xSize, ySize, xAnchor, yAnchor;
    public int* values;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct IpHistogram
{
    public int numBins;
    public uint* counts;
    public float minimum, maximum, mean, stddev;
    public int lowerEnd, upperEnd;
}

[StructLayout(LayoutKind.Sequential)]
public struct ConnComponent
{
    public ushort xMin, xMax, yMin, yMax;
    public uint area;
    public double m01, m10, m11, m02, m20, sum, sumSq;
    public float majorAxis, minorAxis, axisAngle;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct ConnComponentsResult
{
    public int again;
    public int numCC;
    public ConnComponent* items;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct GrayConnComponentsResult
{
    public int again;
    public int numCC;
    public ConnComponent* items;
}

[StructLayout(LayoutKind.Sequential)]
public struct ConnComponent3D { public int xMin, xMax, yMin, yMax, zMin, zMax, volume; }

[StructLayout(LayoutKind.Sequential)]
public unsafe struct ConnComponentsResult3D
{
    public int numCC;
    public int capacity;
    public ConnComponent3D* items;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct ItkCCResult3D
{
    public int numCC;
    public int capacity;
    public ConnComponent3D* items;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct Ip1DProjection
{
    public int type;
    public int length;
    public double* values;
}

/// <summary>Texture measures: 25 features (5 measures x 5 directions) per object.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct IpMacroTexture
{
    public int measured;
    public int count;
    public float* values;
}

[StructLayout(LayoutKind.Sequential)]
public struct IpArc { public int xCenter, yCenter, radius; public float startAngle, endAngle; }

[StructLayout(LayoutKind.Sequential)]
public struct IpEllipse { public int semiMajor, semiMinor, xCenter, yCenter; public float angle; }

[StructLayout(LayoutKind.Sequential, Size = 96)]
public unsafe partial struct X86ImageProcessor { public int threadCount; }
