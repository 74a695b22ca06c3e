/*
 * Holds an immutable four-axis extent in which width and height share one unit while depth and
 * span each have their own, as Convert shows. Every derived value is computed on demand from the
 * four readonly doubles. Every transform (Convert, FlipZT, the From builders and the arithmetic
 * operators) returns a new instance rather than changing an existing one. Volume, the product of
 * all four axes, drives IsEmpty, IsUndefined and ordering, while equality compares the axes one by
 * one. The count methods turn fractional extents into whole sample counts, optionally after
 * dividing by a resolution.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
  [Serializable]
  [Immutable]
  [ModelValue(Name = "Extent")]
  public sealed class FourSpace : IEquatable<FourSpace>, IComparable, DravoNia.Utility.Interfaces.IFourSpace
  {
    public static readonly FourSpace Empty = new FourSpace(0, 0, 0, 0);
    /// <summary>
    /// All four axes are NaN, so Volume is NaN and IsUndefined is true; an extent with NaN on only
    /// one axis counts as undefined as well.
    /// </summary>
    public static readonly FourSpace Undefined = new FourSpace(double.NaN, double.NaN, double.NaN, double.NaN);

    private readonly double width,
      height,
      depth,
      span;

    [ModelProperty]
    public double Width
    {
      [DebuggerStepThrough]
      get { return width; }
    }
    [ModelProperty]
    public double Height
    {
      [DebuggerStepThrough]
      get { return height; }
    }
    [ModelProperty]
    public double Depth
    {
      [DebuggerStepThrough]
      get { return depth; }
    }
    [ModelProperty]
    public double Span
    {
      [DebuggerStepThrough]
      get { return span; }
    }
    /// <summary>
    /// Keeps only width and height, narrowed to float, so depth and span are dropped and large or
    /// precise values can lose digits.
    /// </summary>
    public SizeF Size
    {
      [DebuggerStepThrough]
      get { return new SizeF((float)width, (float)height); }
    }
    public double Volume
    {
      [DebuggerStepThrough]
      get { return width*height*depth*span; }
    }
    /// <summary>
    /// True whenever any axis is exactly zero, since the product is then zero; a NaN axis makes the
    /// product NaN instead, so an extent with both a zero and a NaN axis is undefined rather than
    /// empty.
    /// </summary>
    public bool IsEmpty
    {
      [DebuggerStepThrough]
      get { return Volume==0; }
    }
    public bool IsUndefined
    {
      [DebuggerStepThrough]
      get { return double.IsNaN(Volume); }
    }

    public FourSpace() { width=height=depth=span=0; }
    public FourSpace(FourSpace source)
    {
      this.width=source.width;
      this.height=source.height;
      this.depth=source.depth;
      this.span=source.span;
    }
    public FourSpace(double width, double height, double depth, double span)
    {
      this.width=width;
      this.height=height;
      this.depth=depth;
      this.span=span;
    }

    /// <summary>
    /// Uses double.Equals per axis, which treats NaN as equal to NaN, so Undefined equals another
    /// all-NaN extent even though NaN == NaN is false.
    /// </summary>
    public bool Equals(FourSpace other)
    {
      if(ReferenceEquals(other, null)) return false;
      if(ReferenceEquals(this, other)) return true;
      return other.width.Equals(width) && other.height.Equals(height) && other.depth.Equals(depth) && other.span.Equals(span);
    }
    public override bool Equals(object obj)
    {
      if(ReferenceEquals(obj, null)) return false;
      if(ReferenceEquals(this, obj)) return true;
      if(!(obj is FourSpace)) return false;
      FourSpace fourSpace=(FourSpace)obj;
      return fourSpace.width.Equals(width) && fourSpace.height.Equals(height) && fourSpace.depth.Equals(depth) && fourSpace.span.Equals(span);
    }
    public override int GetHashCode()
    {
      return (int)(
        ((ulong)this.width ^
        (((ulong)this.height << 27) | ((ulong)this.height >> 37)) ^
        (((ulong)this.depth << 53) | ((ulong)this.depth >> 13)) ^
        (((ulong)this.span << 15) | ((ulong)this.span >> 49))) << 32);
    }

    /// <summary>
    /// Orders by Volume alone, so 2×3×1×1 and 3×2×1×1 compare as 0 while Equals says they differ; a
    /// null or non-FourSpace argument throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
      var extent=obj as FourSpace;
      if(extent==null)
        throw new ArgumentException("Cannot compare FourSpace to "+(obj==null? "null": obj.GetType().Name)+".", "obj");
      else
        return Volume.CompareTo(extent.Volume);
    }

    public override string ToString()
    {
      // Each axis is rounded to a whole number for display, so 2.6×1.2×1×1 prints as 3×1×1×1 and
      // fractional extents cannot be told apart.
      return IsUndefined?"undefined":string.Format("{0:0}×{1:0}×{2:0}×{3:0}", width, height, depth, span);
    }

    [DebuggerStepThrough]
    public Size GetSizeCount()
    {
      // Rounding to three decimals before Ceiling absorbs tiny floating-point error: a width of
      // 10.0004 rounds to 10.000 and counts as 10, while 10.0006 becomes 10.001 and counts as 11.
      return new Size((int)Math.Ceiling(Math.Round(width, 3)), (int)Math.Ceiling(Math.Round(height, 3)));
    }
    [DebuggerStepThrough]
    public Size GetSizeCount(double xres, double yres)
    {
      // Divides by the resolution before rounding, so a width of 100 at xres 3 gives 33.333 and a
      // count of 34.
      return new Size((int)Math.Ceiling(Math.Round(width/xres, 3)), (int)Math.Ceiling(Math.Round(height/yres, 3)));
    }
    [DebuggerStepThrough]
    public int GetWidthCount()
    {
      return (int)Math.Ceiling(Math.Round(width, 3));
    }
    [DebuggerStepThrough]
    public int GetWidthCount(double res)
    {
      return (int)Math.Ceiling(Math.Round(width/res, 3));
    }
    [DebuggerStepThrough]
    public int GetHeightCount()
    {
      return (int)Math.Ceiling(Math.Round(height, 3));
    }
    [DebuggerStepThrough]
    public int GetHeightCount(double res)
    {
      return (int)Math.Ceiling(Math.Round(height/res, 3));
    }
    [DebuggerStepThrough]
    public int GetDepthCount()
    {
      return (int)Math.Ceiling(Math.Round(depth, 3));
    }
    [DebuggerStepThrough]
    public int GetDepthCount(double res)
    {
      return (int)Math.Ceiling(Math.Round(depth/res, 3));
    }
    [DebuggerStepThrough]
    public int GetSpanCount()
    {
      return (int)Math.Ceiling(Math.Round(span, 3));
    }
    [DebuggerStepThrough]
    public int GetSpanCount(double res)
    {
      return (int)Math.Ceiling(Math.Round(span/res, 3));
    }
    /// <summary>
    /// Maps an axis to its unscaled count; any Axis value other than X, Y, Z or T throws
    /// NotImplementedException.
    /// </summary>
    public int GetDimCount(Axis axis)
    {
      switch(axis)
      {
        case Axis.X: return GetWidthCount();
        case Axis.Y: return GetHeightCount();
        case Axis.Z: return GetDepthCount();
        case Axis.T: return GetSpanCount();
        default: throw new NotImplementedException();
      }
    }

    public Size GetDimCounts(Axis rightAxis, Axis upAxis)
    {
      return new Size(GetDimCount(rightAxis), GetDimCount(upAxis));
    }

    /// <summary>
    /// Width and height are both converted with the XY unit, depth with the Z unit and span with
    /// the T unit, so src and dst must carry all three units.
    /// </summary>
    public FourSpace Convert(FourRes src, FourRes dst)
    {
      return new FourSpace(FourRes.Convert(width, src.XYUnit, dst.XYUnit),
        FourRes.Convert(height, src.XYUnit, dst.XYUnit),
        FourRes.Convert(depth, src.ZUnit, dst.ZUnit),
        FourRes.Convert(span, src.TUnit, dst.TUnit));
    }

    /// <summary>
    /// Swaps the depth and span values and leaves width and height as they are.
    /// </summary>
    public FourSpace FlipZT()
    {
      return new FourSpace(width, height, span, depth);
    }

    /// <summary>
    /// Two null references are equal, and a null on only one side is unequal; otherwise Equals
    /// decides axis by axis.
    /// </summary>
    public static bool operator==(FourSpace left, FourSpace right)
    {
      if(ReferenceEquals(left, null)) return ReferenceEquals(right, null);
      return left.Equals(right);
    }
    public static bool operator!=(FourSpace left, FourSpace right)
    {
      if(ReferenceEquals(left, null)) return !ReferenceEquals(right, null);
      return !left.Equals(right);
    }
    /// <summary>
    /// Each builder copies the axes it is not given from baseExtent, so FromX(5, 2×3×4×1) gives
    /// 5×3×4×1.
    /// </summary>
    public static FourSpace FromX(double width, FourSpace baseExtent)
    {
      return new FourSpace(width, baseExtent.Height, baseExtent.Depth, baseExtent.Span);
    }
    public static FourSpace FromY(double height, FourSpace baseExtent)
    {
      return new FourSpace(baseExtent.Width, height, baseExtent.Depth, baseExtent.Span);
    }
    public static FourSpace FromZ(double depth, FourSpace baseExtent)
    {
      return new FourSpace(baseExtent.Width, baseExtent.Height, depth, baseExtent.Span);
    }
    public static FourSpace FromT(double span, FourSpace baseExtent)
    {
      return new FourSpace(baseExtent.Width, baseExtent.Height, baseExtent.Depth, span);
    }
    public static FourSpace FromXY(double width, double height, FourSpace baseExtent)
    {
      return new FourSpace(width, height, baseExtent.Depth, baseExtent.Span);
    }
    public static FourSpace FromXY(SizeF size, FourSpace baseExtent)
    {
      return new FourSpace(size.Width, size.Height, baseExtent.Depth, baseExtent.Span);
    }
    public static FourSpace FromZT(double depth, double span, FourSpace baseExtent)
    {
      return new FourSpace(baseExtent.Width, baseExtent.Height, depth, span);
    }
    /// <summary>
    /// The arithmetic operators work axis by axis, so multiplying 2×3×1×1 by 2×2×1×1 gives 4×6×1×1;
    /// dividing by a zero axis follows IEEE rules and yields infinity or NaN, and a NaN makes the
    /// result undefined.
    /// </summary>
    public static FourSpace operator+(FourSpace left, FourSpace right)
    {
      return new FourSpace(left.width+right.width, left.height+right.height, left.depth+right.depth, left.span+right.span);
    }
    public static FourSpace operator-(FourSpace left, FourSpace right)
    {
      return new FourSpace(left.width-right.width, left.height-right.height, left.depth-right.depth, left.span-right.span);
    }
    public static FourSpace operator*(FourSpace left, FourSpace right)
    {
      return new FourSpace(left.width*right.width, left.height*right.height, left.depth*right.depth, left.span*right.span);
    }
    public static FourSpace operator/(FourSpace left, FourSpace right)
    {
      return new FourSpace(left.width/right.width, left.height/right.height, left.depth/right.depth, left.span/right.span);
    }
  }
}
