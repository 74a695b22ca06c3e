/*
 * Holds a canvas width, height and intensity bit depth as one value and derives byte depth, row
 * sizes and area sizes from them; the static helpers build new values by mixing fields from
 * others.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace DravoNia.Imaging
{
  public struct SizeDepth
  {
    /// <summary>
    /// Canvas memory width.
    /// </summary>
    public int Width;

    /// <summary>
    /// Canvas memory height.
    /// </summary>
    public int Height;

    /// <summary>
    /// Intensity bit-depth.
    /// </summary>
    public int Bits;

    /// <summary>
    /// Intensity byte-depth.
    /// </summary>
    public int ByteDepth
    {
      // Rounds up to whole bytes: 1 to 8 bits give 1, 12 bits give 2, and 0 gives 0.
      get
      { return (Bits + 7) / 8; }
    }

    public int WidthInBytes
    {
      // For example, 640 pixels wide at 12 bits is 1280 bytes.
      get
      { return Width * ByteDepth; }
    }

    public long Area
    {
      // Both values are widened to long before multiplying, so 50000 × 50000 yields 2,500,000,000
      // rather than wrapping.
      get
      { return (long)Width * (long)Height; }
    }

    public long AreaInBytes
    {
      get
      { return (long)Width * (long)Height * ByteDepth; }
    }

    public Size Size
    {
      get
      { return new Size(Width, Height); }
    }

    public Size SizeInBytes
    {
      get
      { return new Size(WidthInBytes, Height); }
    }

    #region "Empty"

    public static SizeDepth Empty
    {
      get
      { return new SizeDepth(); }
    }

    public bool IsEmpty
    {
      // Empty is the default value, for which all three fields are 0.
      get
      { return Width == 0 && Height == 0 && Bits == 0; }
    }

    #endregion "Empty"

    /// <summary>
    /// Constructs a new SizeDepth.
    /// </summary>
    /// <param name="w">The width to assume.</param>
    /// <param name="h">The height to assume.</param>
    /// <param name="b">The bits to assume.</param>
    public SizeDepth(int w, int h, int b)
    {
      Width = w;
      Height = h;
      Bits = b;
    }

    ///<internalonly/>
    public override string ToString()
    {
      return string.Format("{0}×{1}×{2}", Width, Height, Bits);
    }

    public static SizeDepth From(int w, int h, SizeDepth bits)
    {
      return new SizeDepth(w, h, bits.Bits);
    }

    public static SizeDepth From(int bits, SizeDepth size)
    {
      return new SizeDepth(size.Width, size.Height, bits);
    }

    public static SizeDepth Max(SizeDepth dims1, SizeDepth dims2)
    {
      // Each field is maximised separately, so 640×480×8 and 320×1024×16 give 640×1024×16, which
      // matches neither input.
      return new SizeDepth(
          Math.Max(dims1.Width, dims2.Width), 
          Math.Max(dims1.Height, dims2.Height), 
          Math.Max(dims1.Bits, dims2.Bits));
    }
 
  }
}
