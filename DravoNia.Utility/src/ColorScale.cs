using SevenZip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DravoNia.Utility
{
  /// <summary>
  /// A scale for converting an index (usually less than 256) to a color.
  /// </summary>
  public class ColorScale : IComparable<ColorScale>
  {
    /// <summary>
    /// Written first in the binary header by Write; Read rejects any stream whose major version is
    /// higher than this.
    /// </summary>
    const ushort VersionMajor = 1;
    const ushort VersionMinor = 0;
    /// <summary>
    /// Big-endian magic that starts an NIH Image lookup-table header, tested in ImportLutBinary.
    /// </summary>
    const int NihLutMagic = 0x49434F4C;

    string name = "Unnamed";

    /// <summary>
    /// Max displayed and stored lut length (not the array length).
    /// </summary>
    public int MaxPos = 100;

    /// <summary>
    /// File from which this scale instance was loaded.
    /// </summary>
    public string Path;

    /// <summary>
    /// Used only by Clone, which fills the fields directly and skips the stop validation in
    /// UpdateMaxPos.
    /// </summary>
    ColorScale () { }

    /// <summary>
    /// Construct a ColorFile.
    /// </summary>
    public ColorScale (params ColorStop[] stops) : this (null, stops) { }

    /// <summary>
    /// Construct a ColorFile with a name.
    /// </summary>
    public ColorScale (string name, params ColorStop[] stops)
    {
      Name = name;
      Stops = stops;
    }

    /// <summary>
    /// Construct a ColorFile.
    /// </summary>
    public ColorScale (params Color[] colors) : this (null, colors) { }

    /// <summary>
    /// Construct a ColorFile with a name.
    /// </summary>
    public ColorScale (string name, params Color[] colors)
    {
      // A single color is turned into a black-to-color ramp, so the scale always has at least the
      // two stops UpdateMaxPos requires.
      if (colors.Length > 256)
        throw new ArgumentException (DravoNia.Utility.StringUtil.With ("The number of colors ({}) exceeds the maximum supported (256)", colors.Length));
      else if (colors.Length == 0)
        throw new ArgumentException ("No colors specified.");
      else if (colors.Length == 1)
        colors = ArrayUtil.Insert (colors, 0, Color.Black);
      int len = colors.Length;

      // Evenly spaced stops are used only when 100 divides exactly into the segments. For example,
      // 3 colors give 2 segments, step 50 and positions 0, 50, 100. With 4 colors, 3 × 33 = 99, so
      // the step falls back to 1 and the positions are 0, 1, 2, 3. In both cases UpdateMaxPos then
      // takes MaxPos from the last position.
      int segments = len - 1;
      int step = 100 / segments;
      if (segments * step == 100)
        segments = 100;
      else
        step = 1;

      seq = new ColorStop[len];
      for (int i = 0; i < len; ++i)
        seq[i] = new ColorStop (i * step, colors[i]);
      UpdateMaxPos ();
      this.Name = name;
    }

    /// <summary>
    /// Construct a ColorFile with a name.  The table consists of 
    /// quadruples of index, R, G, and B components.
    /// </summary>
    public ColorScale (string name, params int[] table)
    {
      // Each group of four values is one stop: position, R, G, B. The positions must start at 0,
      // rise, and not exceed 255, or UpdateMaxPos throws.
      if (table.Length % 4 != 0)
        throw new ArgumentException ("Expected table of (Pos,R,G,B) values");
      seq = new ColorStop[table.Length / 4];
      for (int i = 0; i < table.Length; i += 4)
        seq[i / 4] = new ColorStop (table[i], table[i + 1], table[i + 2], table[i + 3]);
      UpdateMaxPos ();
      this.Name = name;
    }

    /// <summary>
    /// Color scale name, or "Unnamed" if none is set.
    /// </summary>
    public string Name
    {
      get { return name == null ? "Unnamed" : name; }
      set { name = value; }
    }

    /// <summary>
    /// Color scale name for menu.  This is the Name but with ampersands doubled.
    /// </summary>
    public string MenuName
    {
      get { return Name.Replace("&", "&&"); }
    }

    ColorStop[] seq;

    /// <summary>
    /// Array of color stops; if any are out of order throw ArgumentException.
    /// </summary>
    public ColorStop[] Stops
    {
      get
      {
        // Returns a copy, so callers cannot reorder the internal stops and break the
        // ascending-order rule. A null scale gives an empty array.
        return seq == null ? new ColorStop[0] : (ColorStop[]) seq.Clone();
      }
      set
      {
        if (value == null)
          seq = null;
        else
          seq = (ColorStop[]) value.Clone();
        // Validation happens after the stops are stored. If it throws, the invalid stops remain in
        // place.
        UpdateMaxPos ();
      }
    }

    /// <summary>
    /// Access <paramref name="i"/>'th color stop.
    /// </summary>
    public ColorStop this[int i] { get { return seq[i]; } }

    /// <summary>
    /// Number of color stops.
    /// </summary>
    public int Count { get { return seq == null ? 0 : seq.Length; } }

    /// <summary>
    /// Count of significantly different colors in scale: Empty, Gray, SingleN, DoubleN, Solid.
    /// </summary>
    public ColorLevel Complexity
    {
      get
      {
        if (Count < 2)
          return ColorLevel.Empty;

        // Counts how many of the first two or three stops carry any saturation. Gray stops count
        // as 0, and the result picks the ColorLevel.
        int n = seq[0].Color.GetSaturation () == 0 ? 0 : 1;
        n += seq[1].Color.GetSaturation () == 0 ? 0 : 1;

        if (Count == 2)
        {
          // Two identical end colors make a solid scale. It is Solid2 when the color is saturated
          // and Solid1 when it is gray.
          if (seq[0].Color.ToArgb () == seq[1].Color.ToArgb ())
            return n > 0 ? ColorLevel.Solid2 : ColorLevel.Solid1;
          else if (n == 0)
            return ColorLevel.Gray;
          else if (n == 1)
            return ColorLevel.Single1;
          else
            return ColorLevel.Duo1;
        }
        else if (Count == 3)
        {
          n += seq[2].Color.GetSaturation () == 0 ? 0 : 1;
          if (n == 0)
            return ColorLevel.Gray;
          else if (n == 1)
            return ColorLevel.Single2;
          else if (n == 2)
            return ColorLevel.Duo2;
          else
            return ColorLevel.Trio;
        }
        else
        {
          // Four or more stops are always ranked High, whatever their colors.
          return ColorLevel.High;
        }
      }
    }

    /// <summary>
    /// Create the text stream.
    /// </summary>
    /// <param name="path">Color file path</param>
    /// <param name="scale">Color map to write.</param>
    public static void Save (String path, ColorScale scale)
    {
      if (String.IsNullOrEmpty (path) || scale == null)
        throw new ArgumentNullException (scale == null ? "scale" : "path");

      // Only a .lut extension produces the 256-row text table. Any other extension gets the stop
      // list with the name on its first line.
      if (FileUtil.GetLastExtensionLower (path) == "lut")
        ExportLutText (path, scale);
      else
        SavePointText (path, scale);
    }

    /// <summary>
    /// Load a scale from a file.  It may be in .cm format or .lut or .lu8 format.
    /// </summary>
    /// <param name="path">Path to file</param>
    /// <returns>scale created</returns>
    public static ColorScale Load (string path)
    {
      // The formats are tried in order, and the first reader that does not throw wins.
      // ImportLutBinary can also return null without throwing when the size does not fit.
      try
      {
        return LoadPointText (path);
      }
      catch { }
      try
      {
        return ImportLutText (path);
      }
      catch { }
      try
      {
        return ImportLutBinary (path);
      }
      catch { }

      return null;
    }

    #region File I/O

    /// <summary>
    /// Create a text-based color point file, like a conventional MathWorks Colormap.
    /// </summary>
    public static void SavePointText (String path, ColorScale scale)
    {
      // An unnamed scale takes the file's base name. This changes the caller's instance.
      if (scale.Name == "Unnamed")
        scale.Name = FileUtil.GetBaseName (path);

      var lines = new String[scale.Count + 1];

      // Always save the name as the first line, in quotes so
      // we don't confuse it with a point specifier.
      lines[0] = StringUtil.With ("\"{}\"", scale.Name);
      for (var i = 0; i < scale.seq.Length; ++i)
        lines[i + 1] = scale.seq[i].ToString ();

      File.WriteAllLines (path, lines, Encoding.UTF8);

      scale.Path = path;
      AddUserInstance (scale);
    }

    /// <summary>
    /// Load a text-based color point file, like a conventional MathWorks Colormap.
    /// </summary>
    public static ColorScale LoadPointText (string path)
    {
      var lines = File.ReadAllLines (path, Encoding.UTF8);
      // Sized for every line after the name line, then trimmed to the lines that actually parsed
      // as stops.
      var stops = new ColorStop[lines.Length - 1];
      int stopCount = 0;
      for (int i = 1; i < lines.Length; ++i)
      {
        ColorStop stop;
        // Ignore comment lines begin with #
        if (!lines[i].TrimStart ().StartsWith ("#") && ColorStop.TryParse (lines[i], out stop))
          stops[stopCount++] = stop;
      }
      if (stopCount < stops.Length)
        stops = stops.Copy (0, stopCount);

      // If first line begins and ends in quotes, remove them and use as name.
      string name = lines[0].StartsWith ("\"") && lines[0].EndsWith ("\"")
                  ? lines[0].Slice (1, -1) : lines[0];

      // The result may be a known scale that shares the same name, instead of the newly built one.
      return AddUserInstance (new ColorScale (name, stops) { Path = path });
    }

    /// <summary>
    /// Write the color scale to a stream, assuming it is open for writing.
    /// </summary>
    public static void Write (Stream bytes, ColorScale scale)
    {
      // Byte count of the UTF-16 name. It is stored in 16 bits, as is the stop count.
      var nameBytes = Encoding.Unicode.GetByteCount (scale.Name);
      var ptCount = scale.Count;
      // The header is 12 bytes: major version, minor version, name length, stop count and a
      // reserved 32-bit word. The name follows, then one 64-bit value per stop.
      ByteUtil.Write16 (bytes, VersionMajor);
      ByteUtil.Write16 (bytes, VersionMinor);
      ByteUtil.Write16 (bytes, nameBytes);
      ByteUtil.Write16 (bytes, ptCount);
      ByteUtil.Write32 (bytes, 0);        // Reserved
      bytes.Write (Encoding.Unicode.GetBytes (scale.Name), 0, nameBytes);
      for (var i = 0; i < ptCount; ++i)
        ByteUtil.Write64 (bytes, scale.seq[i].ToInt ());

      AddUserInstance (scale);
    }

    /// <summary>
    /// Read a color scale from a stream, assuming it is open for reading.
    /// </summary>
    public static unsafe ColorScale Read (Stream bytes)
    {
      var fileV1 = ByteUtil.Read16 (bytes);
      var fileV2 = ByteUtil.Read16 (bytes);
      if (fileV1 > VersionMajor)
        throw new FormatException (DravoNia.Utility.StringUtil.With ("Color data is in an unsupported format (v{}.{}).  The latest supported is v{}.{}.", fileV1, fileV2, VersionMajor, VersionMinor));

      var nameBytes = ByteUtil.Read16 (bytes);
      var ptCount = ByteUtil.Read16 (bytes);
      ByteUtil.Read32 (bytes);      // Reserved

      // Files below version 1 store each stop as a 32-bit ARGB value. Later versions store the
      // full 64-bit form that Write produces.
      var ptBytes = ptCount * (fileV1 < 1 ? sizeof (int) : sizeof (long));
      // One buffer is reused for the name and then the stops, so it is sized for whichever is
      // larger.
      var bytesIn = new byte[Math.Max (nameBytes, ptBytes)];
      if (bytes.Read (bytesIn, 0, nameBytes) != nameBytes)
        throw new IOException ("Unable to read data");

      var name = new string (Encoding.Unicode.GetChars (bytesIn, 0, nameBytes));

      if (bytes.Read (bytesIn, 0, ptBytes) != ptBytes)
        throw new IOException ("Unable to read data");

      var stops = new ColorStop[ptCount];
      fixed (byte* bytesPtr = bytesIn)
      {
        if (fileV1 < 1)
        {
          int* ptArray = (int*) bytesPtr;
          for (int i = 0; i < ptCount; ++i)
            stops[i] = ColorStop.FromArgb (*ptArray++);
        }
        else
        {
          long* ptArray = (long*) bytesPtr;
          for (int i = 0; i < ptCount; ++i)
            stops[i] = ColorStop.From (*ptArray++);
        }
      }

      return AddUserInstance (new ColorScale (name, stops));
    }

    /// <summary>
    /// Create a Labview/Nih Image text color lookup table (.lut) file.
    /// </summary>
    public static void ExportLutText (String path, ColorScale scale)
    {
      byte[] r, g, b;
      // maxIndex 255 gives exactly 256 entries, matching the 256 rows written below.
      GetLuts (scale, 255, out r, out g, out b);

      using (StreamWriter w = File.CreateText (path))
      {
        w.WriteLine ("Index\tRed\tGreen\tBlue");
        for (int i = 0; i < 256; ++i)
          w.WriteLine ("{0}\t{1}\t{2}\t{3}", i, r[i], g[i], b[i]);
      }
      AddUserInstance (scale);
    }

    /// <summary>
    /// Try to load a 256-entry lut.
    /// </summary>
    /// <param name="path">Path to file</param>
    /// <returns>lut, or null if not right</returns>
    public static ColorScale ImportLutText (string path)
    {
      ColorStop[] stops = new ColorStop[256];
      string[] lines = File.ReadAllLines (path, Encoding.UTF8);
      int i = 0, count = 0;
      while (i < lines.Length && count < 256)
      {
        // Columns may be separated by spaces, tabs or commas.
        string[] cols = lines[i++].Split (new char[] { ' ', '\t', ',' },
                                          StringSplitOptions.RemoveEmptyEntries);

        // Assume only one header line; certainly <= 1.
        int numstart = Array.FindIndex (cols, s => !Char.IsNumber (s[0]));
        // Any token that does not start with a digit, such as a header word, ends the numeric part
        // of the row. A header row therefore has 0 leading numbers and is skipped.
        if (numstart == -1) numstart = cols.Length;

        // Assume three or four elements for index, R, G, and maybe B.
        if (numstart == 3 || numstart == 4)
          stops[count] = new ColorStop (count++,
            int.Parse (cols[numstart - 3]),
            int.Parse (cols[numstart - 2]),
            int.Parse (cols[numstart - 1]));
      }

      return AddUserInstance (new ColorScale (FileUtil.GetBaseName (path), stops) { Path = path });
    }

    /// <summary>
    /// Create a binary color lookup table (.lut) file.
    /// </summary>
    public static void ExportLutBinary (String path, ColorScale scale)
    {
      byte[] r, g, b;
      // The binary layout is 256 red bytes, then 256 green bytes, then 256 blue bytes, with no
      // header.
      GetLuts (scale, 255, out r, out g, out b);

      using (FileStream bytes = File.Create (path))
      {
        bytes.Write (r, 0, 256);
        bytes.Write (g, 0, 256);
        bytes.Write (b, 0, 256);
      }
      AddUserInstance (scale);
    }

    /// <summary>
    /// Try to load a standard binary (.lut or .lu8) file of any length.
    /// </summary>
    /// <param name="path">Path to file</param>
    /// <returns>lut, or null if not right</returns>
    public static ColorScale ImportLutBinary (string path)
    {
      using (FileStream bytes = File.OpenRead (path))
      {
        int lookupCount = 256;
        // An NIH header is 32 bytes: the 4-byte magic, a 2-byte version, a 2-byte entry count and
        // 24 more bytes. Its count may be below 256 but not above.
        if (ByteUtil.Read32 (bytes, true) == NihLutMagic)   // detect NIH header
        {
          bytes.Position += 2;              // skip 2-byte version
          lookupCount = ByteUtil.Read16 (bytes, true);
          if (lookupCount > 256)
            throw new FormatException ();
          bytes.Position += 24;             // skip the remaining 24 bytes
        }
        else if (bytes.Length == 896)       // detect ImageMagick header
          bytes.Position += 124;
        else
          bytes.Position -= 4;              // put back rogue bytes

        // The remaining bytes must be exactly three planar tables of lookupCount bytes. Anything
        // else returns null instead of throwing.
        if (bytes.Length - bytes.Position != 3 * lookupCount)
          return null;

        byte[] r = new byte[lookupCount], g = new byte[lookupCount], b = new byte[lookupCount];

        bytes.Read (r, 0, lookupCount);
        bytes.Read (g, 0, lookupCount);
        bytes.Read (b, 0, lookupCount);

        ColorStop[] seq = new ColorStop[lookupCount];
        for (int i = 0; i < lookupCount; ++i)
          seq[i] = new ColorStop (i, (int) r[i], (int) g[i], (int) b[i]);

        return AddUserInstance (new ColorScale (FileUtil.GetBaseName (path), seq) { Path = path });
      }
    }

    #endregion


    #region Utility

    /// <summary>
    /// Clone the scale and change its name.  The path of the clone is set to this path.
    /// </summary>
    public ColorScale Clone () { return Clone (name); }


    /// <summary>
    /// Clone the scale and change its name.  The path of the clone is set to this path.
    /// </summary>
    public ColorScale Clone (String newName)
    {
      // The clone shares the stop array. This is harmless because the Stops setter replaces the
      // array instead of editing it.
      return new ColorScale() { Path = Path, name = newName, seq = seq, MaxPos = MaxPos }; 
    }

    /// <summary>
    /// Interpolate a color at any fractional position in [0,1].
    /// </summary>
    public Color GetColor (Double pos)
    {
      if (seq == null || seq.Length < 1)
        return Color.Empty;

      // pos is a fraction of the scale, so with MaxPos 100, pos 0.25 lands at stop position 25.
      pos *= MaxPos;
      if (pos < seq[0].Pos)  // Don't wrap around ends because we don't know MaxPos.
        return seq[0].Color;

      ColorStop stop = seq[0];
      for (int i = 1; i < seq.Length; ++i)
      {
        if (pos < seq[i].Pos)
        {
          Int32 range = seq[i].Pos - stop.Pos;
          // Positions strictly ascend, so range is always positive here.
          if (range > 0)
            return DrawUtil.Blend (stop.Color, seq[i].Color, ((pos - stop.Pos) / range));
        }
        stop = seq[i];
      }

      return seq[seq.Length - 1].Color;
    }

    /// <summary>
    /// Convert the scale to a GDI+ ColorBlend for use with brushes, which interpolate over all stops.
    /// </summary>
    public ColorBlend ToColorBlend ()
    {
      if (seq == null || seq.Length < 2)
        return null;
      var blend = new ColorBlend (seq.Length);
      for (int i = 0; i < seq.Length; i++)
      {
        blend.Colors[i] = seq[i].Color;
        // GDI+ blend positions are fractions from 0 to 1, so each stop position is divided by
        // MaxPos.
        blend.Positions[i] = (Single) seq[i].Pos / MaxPos;
      }
      return blend;
    }

    public Bitmap ToBitmap (int width, int height)
    {
      Bitmap prototype = new Bitmap (width, height, PixelFormat.Format32bppPArgb);
      ToBitmapInner (prototype, new Rectangle (0, 0, width, height));
      return prototype;
    }

    /// <summary>
    /// Create a scale colorbar.
    /// </summary>
    public void ToBitmap (Bitmap bmp, Rectangle area)
    {
      // ToBitmapInner writes 4 bytes per pixel, so only 32-bit formats are accepted.
      if (bmp.DecodeFormat () != 32)
        throw new System.ArgumentException ("Bitmap is not 32-bit");
      area.Intersect (new Rectangle (0, 0, bmp.Width, bmp.Height));
      if (area.Width <= 0 || area.Height <= 0)
        return;

      ToBitmapInner (bmp, area);
    }

    unsafe void ToBitmapInner (Bitmap bmp, Rectangle area)
    {
      // Get the colors from the color scale.
      byte[] r, g, b;
      // maxIndex Width-1 yields one entry per column across the area.
      GetLuts (this, area.Width - 1, out r, out g, out b);

      // Update bitmap pixels from the color scale.
      var data = bmp.LockBits (area, ImageLockMode.WriteOnly, bmp.PixelFormat);
      try
      {
        for (int i = 0; i < area.Height; i++)
        {
          // Each row starts at the area's left edge, 4 bytes per pixel. The byte order is blue,
          // green, red, alpha, which is the in-memory order of 32-bit GDI+ pixels.
          byte* p = (byte*) data.Scan0 + i * data.Stride;
          for (int j = 0; j < area.Width; j++)
          {
            *p++ = b[j];
            *p++ = g[j];
            *p++ = r[j];
            *p++ = unchecked ((byte) 255);
          }
        }
      }
      finally
      {
        bmp.UnlockBits (data);
      }
    }

    /// <summary>
    /// Create a 16x16 bitmap that shows the color gradient.
    /// </summary>
    public Bitmap ToIcon ()
    {
      Bitmap icon = new Bitmap (16, 16);
      int w = 16, h = 10;
      // A 10-pixel-high band is centered vertically in the 16-pixel icon, from y = 3 to y = 12.
      ToBitmap (icon, new Rectangle (0, (icon.Height - h) / 2, w, h));
      using (Graphics o = Graphics.FromImage (icon))
        o.DrawRectangle (Pens.Black, 0, (icon.Height - h) / 2, w - 1, h - 1);
      return icon;
    }

    /// <summary>
    /// Represent the color scale as a debugger-displayable string.
    /// </summary>
    public override string ToString ()
    {
      StringBuilder s = new StringBuilder (Name);
      int n = Count;
      if (n == 0)
        s.Append (": empty");
      else
      {
        s.AppendFormat (" ({0} stops): ", n);
        for (int i = 0; i < n - 1; ++i)
          s.Append (seq[i]).Append ("; ");
        s.Append (seq[n - 1]);
      }
      return s.ToString ();
    }

    /// <summary>
    /// Compare two instances for complexity and name.
    /// </summary>
    public int CompareTo (ColorScale other)
    {
      // Sorts simpler scales first by Complexity, then by name. KnownColorScales relies on this
      // ordering.
      var result = Complexity.CompareTo (other.Complexity);
      return result != 0 ? result : Name.CompareTo (other.Name);
    }

    void UpdateMaxPos ()
    {
      if (seq == null)
        return;

      int n = seq.Length;
      // A scale must have at least two stops, start at 0, rise strictly, and end no higher than
      // 255. The last position becomes MaxPos.
      if (n < 2)
        throw new ArgumentException ("A color scale requires at least two colors");
      else if (seq[0].Pos != 0)
        throw new ArgumentException ("Color scale positions must begin at 0");
      for (int i = 1; i < n; ++i)
        if (seq[i].Pos <= seq[i - 1].Pos)   // These must be ascending.
          throw new ArgumentException ("Color scale positions must be in ascending order");
      MaxPos = seq[n - 1].Pos;
      if (MaxPos > 255)
        throw new ArgumentException ("Color scale positions must not exceed 255");
    }

    /// <summary>
    /// Shared, recent-use cache.
    /// </summary>
    static Lazy<LutCache> cache = new Lazy<LutCache> (() => new LutCache ());

    /// <summary>
    /// Lazily created cache that provides recently requested LUTs.
    /// </summary>
    public static LutCache LutCacheInstance { get { return cache.Value; } }

    #endregion

    #region Lut generation

    public static void GetLuts (ColorScale seq, int maxIndex, out byte[] rLut, out byte[] gLut, out byte[] bLut)
    {
      GetLuts (seq, null, maxIndex, Color.Empty, Color.Empty, false, false, out rLut, out gLut, out bLut);
    }

    /// <summary>
    /// A single color becomes a black-to-color scale through the Color[] constructor.
    /// </summary>
    public static void GetLuts (Color color, int[] mapping, int maxIndex, Color over, Color under, bool inclusive, bool cached, out byte[] rLut, out byte[] gLut, out byte[] bLut)
    {
      GetLuts (new ColorScale (color), mapping, maxIndex, over, under, inclusive, cached, out rLut, out gLut, out bLut);
    }

    /// <summary>
    /// Fill in LUTs from a scale, clipping and scaling according to a mapping appropriate for the image.
    /// </summary>
    /// <param name="seq">Color map</param>
    /// <param name="mapping">Mapping, as [Out0, In0, Out1, In1, ... OutN, InN], or null; may be less than 4 values</param>
    /// <param name="maxIndex">Maximum input value, or less than zero for maximum for the input type</param>
    /// <param name="over">Optional color for values higher than the maximum</param>
    /// <param name="under">Optional color for values lower than the minimum</param>
    /// <param name="inclusive">True to include the top (or bottom) in the 'over' (or 'under') region</param>
    /// <param name="cached">True to cache LUTs</param>
    /// <param name="rLut">Array of red values</param>
    /// <param name="gLut">Array of green values</param>
    /// <param name="bLut">Array of blue values</param>
    public static void GetLuts (ColorScale seq, int[] mapping, int maxIndex, Color over, Color under, bool inclusive, bool cached, out byte[] rLut, out byte[] gLut, out byte[] bLut)
    {
      // A null scale falls back to a fresh black-to-white scale.
      if (seq == null)
        seq = Gray;

      // Sanitize inputs.
      if (maxIndex < 0)
        maxIndex = 65535;
      else
        maxIndex = MathUtil.Clamp (maxIndex, 1, 65535);
      // The default mapping sends input 0 to color index 0 and input maxIndex to color index 255,
      // which is a plain full-range ramp.
      if (mapping == null || mapping.Length < 4)
        mapping = new int[] { 0, 0, maxIndex, 255 };

      // Pull from cache if instructed.
      if (cached)
      {
        // Cached tables are the cache's own arrays, not copies. Callers share them with later
        // cache hits.
        LutCacheInstance.GetLuts (seq, mapping, maxIndex, over, under, inclusive, out rLut, out gLut, out bLut);
        return;
      }

      int len = maxIndex + 1;
      rLut = new byte[len];
      gLut = new byte[len];
      bLut = new byte[len];
      if (len == 1)
      {
        Fill (rLut, gLut, bLut, 0, 1, seq[0].Color);
        return;
      }

      // Keep the mapping within 0 to 65535; the end does not pass maxIndex.
      int start = MathUtil.Clamp (mapping[0], 65535);
      int end = MathUtil.Clamp (Math.Min (maxIndex, mapping[mapping.Length - 2]), 65535);

      // Get interpolated LUT contents.
      int range = Math.Max (0, end - start);
      // The mapping is copied so the caller's array, which may also serve as a cache key, is not
      // rescaled. Its second value of each pair is stretched from the 0–255 range onto 0..range.
      // For example, with range 1000, 255 becomes 1000.
      mapping = (int[]) mapping.Clone ();
      for (int i = 1; i < mapping.Length; i += 2)
        mapping[i] = mapping[i] * range / 255;
      ushort[] indexInto = ImageUtil.GetLut16 (mapping, maxIndex, true);

      // When the ramp has fewer than 32 entries but the scale has more than 32 positions, each
      // entry averages several stops weighted by how much of its span they cover, so narrow stops
      // are not skipped.
      bool indexOnly = range < 32 && seq.MaxPos > 32;

      // Fill color lut contents from scale using either range or single sample.
      // Allocate rgb array regardless because we need to read end-1 in case end > 0 == start.
      var luts = new Color[range + 1];
      int j = 1, cur = 0;
      // Entry j covers scale positions from (j-0.5)·inc to (j+0.5)·inc. For example, MaxPos 100
      // and range 200 give inc 0.5, so entry 1 spans 0.25 to 0.75.
      double inc = (double) seq.MaxPos / range, p1 = 0.5 * inc;
      while (seq[cur + 1].Pos < p1)   // advance cur to first stop to the right of current range
        ++cur;
      while (j < range)
      {
        double p2 = (j + 0.5) * inc;
        // If the whole span lies inside one stop segment, the color is interpolated at its
        // midpoint. Otherwise the span crosses stops and is averaged over them.
        if (seq[cur + 1].Pos >= p2)   // Simple linear interpolation
          luts[j++] = Sample (seq[cur], seq[cur + 1], (p1 + p2) / 2);
        else if (indexOnly)
          luts[j++] = Sample (seq, ref cur, p1, p2);
        else
          luts[j++] = Sample (seq, ref cur, p2);
        p1 = p2;
      }
      // The first and last entries are pinned to the exact end colors of the scale and never
      // interpolated.
      if (range >= 0)
      {
        luts[0] = seq[0].Color;
        if (range > 0 || start == 0)
          luts[range] = seq[seq.Count - 1].Color;
      }

      // The under fill runs first, because with inclusive set it moves start past the bottom value
      // before the ramp is written.
      FillUnder (rLut, gLut, bLut, luts[0], under, inclusive, ref start);
      for (int i = start; i <= end; ++i)
      {
        Color rgb = luts[indexInto[i]];
        rLut[i] = rgb.R;
        gLut[i] = rgb.G;
        bLut[i] = rgb.B;
      }
      // The over fill runs last and may overwrite the top ramp value when inclusive is set.
      FillOver (rLut, gLut, bLut, luts[luts.Length - 1], over, inclusive, ref end, len);
    }

    static Color Sample (ColorStop s1, ColorStop s2, double p)
    {
      // Converts the absolute position into a fraction of the segment from s1 to s2, and then
      // blends.
      p = (p - s1.Pos) / (s2.Pos - s1.Pos);
      return DrawUtil.BlendClamped (s1.Color, s2.Color, 1.0 - p, p); 
    }

    static Color Sample (ColorScale seq, ref int offset, double p2)
    {
      // Each stop passed within the span adds its color, and the result is the plain average of
      // those stops. offset is left at the last stop reached, so the next span resumes from there.
      int count = offset++;
      if (offset == seq.Count - 1 || seq[offset + 1].Pos >= p2)
        return seq[offset].Color;

      double r = seq[offset].Color.R, g = seq[offset].Color.G, b = seq[offset].Color.B;
      for (; offset < seq.Count - 1 && seq[offset + 1].Pos < p2; ++offset)
      {
        r += seq[offset + 1].Color.R;
        g += seq[offset + 1].Color.G;
        b += seq[offset + 1].Color.B;
      }

      count = offset - count;
      return Color.FromArgb(
        MathUtil.Clamp ((int) Math.Round ((double) r / count), 255), 
        MathUtil.Clamp ((int) Math.Round ((double) g / count), 255), 
        MathUtil.Clamp ((int) Math.Round ((double) b / count), 255));
    }

    static Color Sample (ColorScale seq, ref int offset, double p1, double p2)
    {
      ColorStop s1 = seq[offset], s2 = seq[offset + 1];
      // m is the fraction of the span [p1, p2] covered by each piece. The partial segments at both
      // ends use the color at their midpoint, while whole segments in between use the mean of
      // their two end colors. The weights add up to the full span.
      double p, sum = p2 - p1, m = (s2.Pos - p1) / sum;
      p = (p1 + s2.Pos) / 2;
      p = (p - s1.Pos) / (s2.Pos - s1.Pos);
      double r = (s1.Color.R * (1.0 - p) + s2.Color.R * p) * m, g = (s1.Color.G * (1.0 - p) + s2.Color.G * p) * m, b = (s1.Color.B * (1.0 - p) + s2.Color.B * p) * m;
      while (++offset < seq.Count - 1 && seq[offset + 1].Pos < p2)
      {
        s1 = seq[offset];
        s2 = seq[offset + 1];
        m = (s2.Pos - s1.Pos) / sum;
        m /= 2;
        r += (s1.Color.R + s2.Color.R) * m;
        g += (s1.Color.G + s2.Color.G) * m;
        b += (s1.Color.B + s2.Color.B) * m;
      }
      if (offset < seq.Count - 1)
      {
        s1 = seq[offset];
        s2 = seq[offset + 1];
        p = (s1.Pos + p2) / 2;
        p = (p - s1.Pos) / (s2.Pos - s1.Pos);
        m = (p2 - s1.Pos) / sum;
        r += (s1.Color.R * (1.0 - p) + s2.Color.R * p) * m;
        g += (s1.Color.G * (1.0 - p) + s2.Color.G * p) * m;
        b += (s1.Color.B * (1.0 - p) + s2.Color.B * p) * m;
      }
      return Color.FromArgb (
        MathUtil.Clamp ((int) Math.Round (r), 255),
        MathUtil.Clamp ((int) Math.Round (g), 255),
        MathUtil.Clamp ((int) Math.Round (b), 255));
    }

    static void FillUnder (byte[] rLut, byte[] gLut, byte[] bLut, Color first, Color under, bool inclusive, ref int start)
    {
      if (!under.IsEmpty)
      {
        first = under;
        // With inclusive set, the start value itself also takes the under color.
        if (inclusive)
          ++start;
      }
      Fill (rLut, gLut, bLut, 0, start, first);
    }

    static void FillOver (byte[] rLut, byte[] gLut, byte[] bLut, Color last, Color over, bool inclusive, ref int end, int len)
    {
      if (!over.IsEmpty)
      {
        last = over;
        // With inclusive set, the end value itself also takes the over color.
        if (inclusive)
          --end;
      }
      // Fills from just past end to the final entry, so len must be the table length.
      Fill (rLut, gLut, bLut, end + 1, len, last);
    }

    static void Fill (byte[] rLut, byte[] gLut, byte[] bLut, int start, int end, Color c)
    {
      byte r = c.R, g = c.G, b = c.B;
      for (int i = start; i < end; ++i)
      {
        rLut[i] = r;
        gLut[i] = g;
        bLut[i] = b;
      }
    }
    #endregion

    #region Static instances
    
    /// <summary>
    /// Static scales of this class, sorted by complexity and name.
    /// </summary>
    public static ColorScale[] KnownColorScales
    {
      get
      {
        // Built once, by reflection over public static read-only ColorScale properties. Each
        // getter makes a new instance, so the cached array holds one fixed set. Getters that throw
        // are skipped.
        if (known == null)
        {
          var list = new List<ColorScale> ();
          PropertyInfo[] props = typeof (ColorScale).GetProperties (BindingFlags.Public | BindingFlags.Static);
          foreach (var p in props)
          {
            try
            {
              if (!p.CanWrite && p.PropertyType == typeof (ColorScale))
                list.Add ((ColorScale) p.GetValue (null, null));
            }
            catch { }
          }

          // Sort by number of distinct colors, then by name.
          list.Sort ();
          known = list.ToArray ();
        }
        return known;
      }
      private set { known = value; }
    }

    public static ColorScale Gray
    {
      get { return new ColorScale ("Gray 1", Color.Black, Color.White); }
    }

    public static ColorScale GrayReverse
    {
      get { return new ColorScale ("Gray 2", Color.White, Color.Black); }
    }

    public static ColorScale SolidBlack
    {
      get { return new ColorScale ("Solid Black", Color.Black, Color.Black); }
    }

    public static ColorScale SolidWhite
    {
      get { return new ColorScale ("Solid White", Color.White, Color.White); }
    }

    public static ColorScale ColorRed { get { return new ColorScale ("Red", Color.Red); } }
    public static ColorScale ColorGreen { get { return new ColorScale ("Green", Color.Lime); } }
    public static ColorScale ColorBlue { get { return new ColorScale ("Blue", Color.Blue); } }
    public static ColorScale ColorCyan { get { return new ColorScale ("Cyan", Color.Cyan); } }
    public static ColorScale ColorMagenta { get { return new ColorScale ("Magenta", Color.Magenta); } }
    public static ColorScale ColorYellow { get { return new ColorScale ("Yellow", Color.Yellow); } }

    public static ColorScale BlueWhiteMagenta { get { return new ColorScale ("Blue White Magenta", Color.Blue, Color.White, Color.Magenta); } }
    public static ColorScale NeonRed { get { return new ColorScale ("Neon Red", Color.Black, Color.Red, Color.White); } }
    public static ColorScale NeonGreen { get { return new ColorScale ("Neon Green", Color.Black, Color.Lime, Color.White); } }
    public static ColorScale NeonBlue { get { return new ColorScale ("Neon Blue", Color.Black, Color.Blue, Color.White); } }
    public static ColorScale NeonCyan { get { return new ColorScale ("Neon Cyan", Color.Black, Color.Cyan, Color.White); } }
    public static ColorScale NeonMagenta { get { return new ColorScale ("Neon Magenta", Color.Black, Color.Magenta, Color.White); } }
    public static ColorScale NeonYellow { get { return new ColorScale ("Neon Yellow", Color.Black, Color.Yellow, Color.White); } }

    public static ColorScale Rainbow1
    {
      get
      {
        var name = "Rainbow 1";
        var table = new int[5 * 4] {
           0, 128,   0,   0,
           2, 255, 128,   0,
           4, 255, 255,   0,
           5,   0, 128,   0,
          10,   0,   0, 160 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Rainbow2
    {
      get
      {
        var name = "Rainbow 2";
        var table = new int[5 * 4] {
         0,   0,   0, 160,
         5,   0, 128,   0,
         6, 255, 255,   0,
         8, 255, 128,   0,
        10, 128,   0,   0 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Rainbow3
    {
      get
      {
        var name = "Rainbow 3";
        var table = new int[12 * 4] {
          0,   0,   0,   0,
          1,   4,   0,   0,
         20,  80,   0,  57,
         45,  55,   0, 132,
         86,  14, 123, 255,
        100,   0, 165, 185,
        128,   0, 249,  45,
        130,   8, 255,  35,
        137,  36, 255,   0,
        191, 252, 255,   0,
        192, 255, 252,   0,
        255, 255,   0,   0 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Rainbow4
    {
      get
      {
        var name = "Rainbow 4";
        var table = new int[10 * 4] {
          0, 255,   0,   0,
         42, 255, 252,   0,
         43, 252, 255,   0,
         85,   0, 255,   0,
        127,   0, 255, 252,
        128,   0, 252, 255,
        170,   0,   0, 255,
        212, 252,   0, 255,
        213, 255,   0, 252,
        255, 255,   0,   0
        };
        return new ColorScale (name, table);
      }
    }

    /// <summary>
    /// Black, then red, green, and blue, then cyan, magenta and yellow, then white.
    /// </summary>
    public static ColorScale RGBCMY
    {
      get
      {
        var name = "RGBCMY";
        var table = new int[8 * 4] {
          0,   0,   0,   0,
          1, 255,   0,   0,
          2,   0, 255,   0,
          3,   0,   0, 255,
          4,   0, 255, 255,
          5, 255,   0, 255,
          6, 255, 255,   0,
          7, 255, 255, 255,
        };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Fire
    {
      get
      {
        var name = "Fire";
        var table = new int[18 * 4] {
          0,   0,   0,   0,
          8,   0,   0,  61,
         15,   0,   0,  89,
         48,  94,   0, 220,
         56, 117,   0, 227,
         64, 139,   0, 210,
         72, 162,   0, 181,
         96, 196,   0,  93,
        120, 230,  61,   5,
        127, 239,  78,   0,
        136, 252, 101,   0,
        144, 255, 116,   0,
        208, 255, 233,   0,
        216, 255, 248,  35,
        224, 255, 255,  98,
        240, 255, 255, 223,
        248, 255, 255, 255,
        255, 255, 255, 255 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Ice
    {
      get
      {
        var name = "Ice";
        var table = new int[18 * 4] {
          0,   0, 156, 140,
         18,   0, 174, 162,
         40,   0, 196, 175,
         50,  21, 192, 212,
         64,  50, 169, 234,
         72,  48, 154, 226,
         92, 121, 116, 250,
        110, 186,  82, 250,
        124, 207,  91, 250,
        135, 224,  98, 230,
        152, 250,  93, 230,
        180, 250,  86, 156,
        192, 250,  67, 125,
        222, 250,  18,  95,
        233, 250,   0,  53,
        240, 241,   4,  26,
        248, 230,   0,  26,
        255, 230,   0,  26 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Amber
    {
      get
      {
        var name = "Amber";
        var table = new int[5 * 4] {
                   0,  238, 255, 156,
                  32,  255, 255, 122,
                  98,  255, 180,  53,
                 148,  174,  78,   0,
                 255,    0,   0,   0 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Gold
    {
      get
      {
        var name = "Gold";
        var table = new int[8 * 4] {
          0,   0,   0,   0,
         79, 213, 123,  11,
        111, 218, 173,  16,
        127, 251, 198,  18,
        159, 252, 233,  66,
        175, 253, 250, 185,
        208, 232, 210, 107,
        255, 255, 255, 255 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Auxctq
    {
      get
      {
        var name = "Auxctq";
        var table = new int[12 * 4] {
          0,   1,   4,   1,
         75,   1,  82,   1,
         90,   1,  97,  57,
        105,   1,  21, 113,
        109,   1,   1, 117,
        119,   1,   1, 128,
        135, 144,   1, 144,
        149, 159,   1, 159,
        151, 161,   6, 161,
        212, 224, 148,   1,
        240, 253, 253, 253,
        255, 253, 253, 253
        };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Flag
    {
      get
      {
        var name = "Flag";
        var table = new int[5 * 4] {
        0,   0,   0,   0,
        1,   0,   0, 190,
        2, 255, 255, 255,
        3, 190,   0,   0,
        4, 255, 255, 255 };
        return new ColorScale (name, table);
      }
    }

    public static ColorScale Sepia
    {
      get
      {
        var name = "Sepia";
        var table = new int[4 * 4] {
          0,   0,   0,   0,
        189, 255, 227, 177,
        212, 255, 255, 199,
        255, 255, 255, 239 };
        return new ColorScale (name, table);
      }
    }

    #endregion

    // Cached set of the known scales.
    private static ColorScale[] known = null;

    // Contains the most recently used user color maps.
    public static LinkedList<ColorScale> UserColorScales = new LinkedList<ColorScale> ();

    /// <summary>
    /// Last-used cache for scale-generated look up tables.
    /// </summary>
    public class LutCache
    {
      public ColorScale scale;

      public int MaxEntries
      {
        get { return max; }
        set { max = value; Trim (); }
      }

      LinkedList<Entry> contents = new LinkedList<Entry> ();
      int max = 10;

      public void GetLuts (ColorScale seq, int[] mapping, int maxIndex, Color over, Color under, bool inclusive, out byte[] rLut, out byte[] gLut, out byte[] bLut)
      {
        // Did we replace the map instance?  If so, clear the cache.
        if (scale == null ^ seq == null ||
          (scale != null && !ArrayUtil.ContentsAreSame (seq.Stops, scale.Stops)))
        {
          contents.Clear ();
          scale = seq;
        }

        // Are we dealing with a cached palette at a maximum or higher?
        Entry palette = null;
        foreach (var map in contents)
        {
          // A cached table built for a larger maxIndex is reused for smaller requests. It is at
          // least as long, but callers may receive more entries than they asked for.
          if (ArrayUtil.ContentsAreSame (map.Mapping, mapping) && maxIndex <= map.MaxIndex &&
            over.ToArgb () == map.ColorOver.ToArgb () && under.ToArgb () == map.ColorUnder.ToArgb () &&
            inclusive == map.ColorInclusive)
          {
            palette = map;
            break;
          }
        }

        // Re-use: Pull the Entry to the front so it is not deleted prematurely.
        if (palette != null)
        {
          // Moving the hit to the front keeps the list in recent-use order, so Trim removes the
          // least recently used entry.
          contents.Remove (palette);
          contents.AddFirst (palette);
          rLut = palette.RLut;
          gLut = palette.GLut;
          bLut = palette.BLut;
          return;
        }

        // Rounding maxIndex up to a standard maximum lets nearby requests share one table.
        maxIndex = ImageUtil.RoundToStandardMax (maxIndex, 0);
        ColorScale.GetLuts (seq, mapping, maxIndex, over, under, inclusive, false, out rLut, out gLut, out bLut);
        palette = new Entry ()
        {
          Mapping = mapping,
          MaxIndex = maxIndex,
          ColorOver = over,
          ColorUnder = under,
          ColorInclusive = inclusive,
          RLut = rLut,
          GLut = gLut,
          BLut = bLut
        };
        contents.AddFirst (palette);
        Trim ();
      }

      public void Clear ()
      {
        scale = null;
        contents.Clear ();
      }

      void Trim ()
      {
        // A limit below 1 disables caching entirely.
        if (max < 1) { Clear (); return; }
        while (contents.Count > max)
          contents.RemoveLast ();
      }

      class Entry
      {
        public int[] Mapping;
        public int MaxIndex;
        public Color ColorOver;
        public Color ColorUnder;
        public bool ColorInclusive;
        public byte[] RLut; 
        public byte[] GLut; 
        public byte[] BLut;
      }
    }


    #region Scale management

    /// <summary>
    /// Add a user instance of a colormap, ensuring only one instance per name.
    /// </summary>
    /// <param name="scale">Colormap</param>
    /// <returns>Accepted scale; can be 'scale' or a known scale with the same name</returns>
    public static ColorScale AddUserInstance (ColorScale scale)
    {
      try
      {
        // A name that matches a built-in scale returns the built-in instance, and the user list is
        // left untouched.
        foreach (var k in KnownColorScales)
          if (k.Name == scale.Name)
            return k;

        // Find a scale that matches; discard old and insert new.
        ColorScale match = null;
        foreach (var s in UserColorScales)
          if (Match (scale, s))
          {
            match = s;
            break;
          }
        // An equal scale is replaced by the new instance and moved to the front. New scales are
        // also placed first, and the list keeps at most 10 entries.
        if (match != null)
        {
          UserColorScales.Remove (match);
          UserColorScales.AddFirst (scale);
        }

        // Scale does not exist; add and opportunistically remove the oldest.
        else
        {
          UserColorScales.AddFirst (scale);
          if (UserColorScales.Count > 10)
            UserColorScales.RemoveLast ();
        }
      }
      catch { }
      return scale;
    }


    /// <summary>
    /// Remove a colormap, using any means to find matches.
    /// </summary>
    /// <param name="scale">Colormap</param>
    /// <returns>True if 'scale' was found and removed.</returns>
    public static bool RemoveInstance (ColorScale scale)
    {
      bool result = false;
      try
      {
        // Remove from known list.
        for (int i = 0; i < KnownColorScales.Length; ++i)
          if (Match (scale, KnownColorScales[i]))
          {
            // This can remove built-in scales from the cached array. The array is rebuilt only
            // when known is null.
            KnownColorScales = ArrayUtil.Remove (KnownColorScales, i, false);
            result = true;
          }

        // Remove from user map.
        foreach (var s in UserColorScales)
          if (Match (scale, s))
          {
            UserColorScales.Remove (s);
            return true;
          }
      }
      catch { }
      return result;
    }


    /// <summary>
    /// Tell if two color scales have identical RGB and names.
    /// </summary>
    /// <param name="scale1">Colormap (non-null)</param>
    /// <param name="scale2">Potential colormap match</param>
    /// <returns>True if the scales match</returns>
    public static bool Match(ColorScale scale1, ColorScale scale2)
    {
      if (object.ReferenceEquals(scale1, scale2))
        return true;
      if (scale1 == null)
        return false;

      // Scales match only if they have the same name, the same number of stops, and identical
      // packed stop values.
      int len = scale1.Count;
      if (scale2 == null || scale2.Name != scale1.Name || scale2.Count != len)
        return false;

      for (int i = 0; i < len; ++i)
        if (scale2.seq[i].ToInt() != scale1.seq[i].ToInt())
          return false;
      return true;
    }


    /// <summary>
    /// Search the user and known scales for a matching scale.
    /// </summary>
    /// <param name="test">Scale to look for.</param>
    /// <returns>First matching scale, or null</returns>
    public static ColorScale Match (ColorScale test)
    {
      // Is there an exact match in our recently used scales?
      foreach (var s in UserColorScales)
        if (Match(test, s))
          return s;

      // Maybe there is an exact match in the known scales?
      foreach (var s in KnownColorScales)
        if (Match(test, s))
          return s;

      return null;
    }

    #endregion
  }
}
