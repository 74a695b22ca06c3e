/*
 * Writes an image as text header lines on one stream and raw pixel pages on a second. WriteIcsFile
 * must come first: it writes the header, stores the metadata and sets a page budget of Depth ×
 * Span. Each WriteIdsPage call then splices one page's channel buffers into a single byte array,
 * appends it and counts the budget down, closing an owned pixel stream after the last page.
 * WriteIcsIds runs this sequence for every page of an ImageReader.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
  /// <summary>
  /// Provides basic write access to standard Image Cytometry Standard format,
  /// whereby image planes are spliced into one large slice.
  /// </summary>
  public class IcsWriter : DisposableBase
  {
    internal static LogMessenger Msg = new LogMessenger("IcsWriter");

    protected ImageMetaData info;
    private Stream icsStream = null, idsStream = null;
    /// <summary>
    /// Restrict writing to only stated number of pages.
    /// </summary>
    private int pagesLeft = 0;
    public string IcsPath;

    public bool OwnsStreams
    {
      get { return ownsStreams; }
      set { ownsStreams = value; }
    }
    private bool ownsStreams = true;

    /// <summary>
    /// Only file-backed streams contribute a name, so memory streams give an empty array, and once
    /// the pixel stream is closed after its last page only the header file name remains.
    /// </summary>
    public string[] Connections
    {
      get
      {
        FileStream fIcs = icsStream as FileStream, fIds = idsStream as FileStream;
        if (fIcs != null)
        {
          if (fIds != null) return new string[] { fIcs.Name, fIds.Name };
          else return new string[] { fIcs.Name };
        }
        else if (fIds != null) return new string[] { fIds.Name };
        else return new string[0];
      }
    }

    /// <summary>
    /// FileMode.Create truncates existing files of both names; IcsPath is then overwritten with the
    /// path as passed, replacing the FileStream name the chained constructor stored.
    /// </summary>
    public IcsWriter(string path)
      : this(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write),
        new FileStream(FileUtil.ChangeExtension(path, "ids"), FileMode.Create, FileAccess.Write, FileShare.Write),
        true)
    {
      IcsPath = path;
    }

    public IcsWriter(Stream icsStream, Stream idsStream, bool ownsStreams)
    {
      if (icsStream == null) throw new ArgumentNullException("icsStream");
      if (idsStream == null) throw new ArgumentNullException("idsStream");
      if (!icsStream.CanWrite) throw new InvalidOperationException("ICS file stream is not writable.");
      if (!idsStream.CanWrite) throw new InvalidOperationException("IDS file stream is not writable.");

      this.icsStream = icsStream;
      this.idsStream = idsStream;
      this.ownsStreams = ownsStreams;

      FileStream fIcs = icsStream as FileStream;
      if (fIcs != null) IcsPath = fIcs.Name;
    }

    // ***************************** Dispose ************************

    protected override void Cleanup()
    {
      // The fields are nulled whether or not the streams were closed, so any later write throws
      // InvalidOperationException rather than touching a stream the caller owns.
      if (ownsStreams && icsStream != null) icsStream.Close();
      icsStream = null;
      if (ownsStreams && idsStream != null) idsStream.Close();
      idsStream = null;
    }

    // ***************************** Ipl header writing methods **********************

    protected static void WriteIcsHeader(StreamWriter writer, string version, string name)
    {
      writer.Write(
          "\t" + "\n" +
          "ics_version" + "\t" + version + "\n" +
          "filename" + "\t" + name + "\n");
    }

    /// <summary>
    /// Every header line is category, subcategory and arguments joined by tabs and ended by a
    /// newline; with no arguments the line ends in a tab, e.g. "layout\tparameters\t6\n".
    /// </summary>
    protected static void WriteIcsLine(StreamWriter writer, string category, string subcategory, params string[] args)
    {
      StringBuilder builder = new StringBuilder();
      builder.Append(category).Append('\t').Append(subcategory).Append('\t');
      if (args.Length > 0)
      {

        builder.Append(args[0]);
        for (int i = 1; i < args.Length; i++) builder.Append('\t').Append(args[i]);
      }
      builder.Append('\n');
      writer.Write(builder.ToString());
    }

    protected static void WriteIcsLine(StreamWriter writer, string category, string subcategory, params int[] args)
    {
      StringBuilder builder = new StringBuilder();
      builder.Append(category).Append('\t').Append(subcategory).Append('\t');
      if (args.Length > 0)
      {

        builder.Append(args[0]);
          for (int i = 1; i < args.Length; i++) builder.Append('\t').Append(args[i].ToString());
      }
      builder.Append('\n');
      writer.Write(builder.ToString());
    }

    protected static void WriteIcsLine(StreamWriter writer, string category, string subcategory, params double[] args)
    {
      StringBuilder builder = new StringBuilder();
      builder.Append(category).Append('\t').Append(subcategory).Append('\t');
      if (args.Length > 0)
      {

        // The first value uses the shortest invariant form and the rest six decimals, so an origin
        // of 0, 0, 1.5 becomes "0\t0.000000\t1.500000".
        builder.Append(args[0].ToString(CultureInfo.InvariantCulture));
        for (int i = 1; i < args.Length; i++) builder.Append('\t').Append(args[i].ToString("0.000000", CultureInfo.InvariantCulture));
      }
      builder.Append('\n');
      writer.Write(builder.ToString());
    }

    public void WriteIcsFile(ImageMetaData info)
    {
      WriteIcsFile(info, 0, 0, 0, 0, 1, 1, 1, 1, "um", "um", "um", 1, 20, -1, null, null);
    }

    public void WriteIcsFile(ImageMetaData info
      , double xOffset, double yOffset, double zOffset, double tOffset
      , double xScale, double yScale, double zScale, double tScale
      , string xUnits, string yUnits, string zUnits
      , int shotNumber, int objective, int timeLapseInterval
      , int[][] obSettings, int[][] photoTimes)
    {
      if (icsStream == null || !icsStream.CanWrite) throw new InvalidOperationException("ICS file stream not writable.");

      // One page per z and t, so Depth 5 and Span 10 allow 50 WriteIdsPage calls.
      pagesLeft = info.Depth * info.Span;

      StreamWriter writer = new StreamWriter(icsStream);
      // The writer is never flushed or disposed here, so AutoFlush is what pushes each line into
      // icsStream.
      writer.AutoFlush = true;

      WriteIcsHeader(writer, "1.0", info.Name);
      WriteIcsLine(writer, "layout", "parameters", "6");
      WriteIcsLine(writer, "layout", "order"
          , "bits", "ch", "x", "y", "z", "t");
      WriteIcsLine(writer, "layout", "sizes"
          , info.Precision, info.Channels, info.Width, info.Height, info.Depth, info.Span);
      WriteIcsLine(writer, "layout", "coordinates", "video");
      WriteIcsLine(writer, "representation", "format", "integer");
      WriteIcsLine(writer, "representation", "sign", "unsigned");
      WriteIcsLine(writer, "representation", "compression", "uncompressed");
      if (info.Precision == 16) WriteIcsLine(writer, "representation", "byte_order", "1", "2");
      WriteIcsLine(writer, "parameter", "origin", 0, 0, xOffset, yOffset, zOffset, tOffset);
      WriteIcsLine(writer, "parameter", "scale", 1, 1, xScale, yScale, zScale, tScale);
      WriteIcsLine(writer, "parameter", "units", "relative", "undefined", xUnits, yUnits, zUnits, "relative");
      // A missing name list is filled into the caller's metadata with channel numbers, e.g. 3
      // channels give "0", "1", "2"; later lines index it per channel.
      if (info.LayerNames == null)
      {
        info.LayerNames = new List<string>(info.Channels);

        for (int ch = 0; ch < info.Channels; ch++) info.LayerNames.Add(ch.ToString());
      }
      WriteIcsLine(writer, "parameter", "ch", info.LayerNames.ToArray());
      WriteIcsLine(writer, "parameter", "labels", "intensity", "ch", "x", "y", "z", "t");
      WriteIcsLine(writer, "history", "common-Settings", shotNumber, objective);
      // The default of -1 omits the time-lapse line.
      if (timeLapseInterval > -1) WriteIcsLine(writer, "history", "time-laps-setting", 1, 1, info.Span, timeLapseInterval);

      if (obSettings != null)
      {
        // Each channel needs exactly three values, written as given with "s" appended to the
        // second, followed by the image size, e.g. 512 by 512 gives "512-512-b".
        if (obSettings.Length != info.Channels)
          throw new ArgumentException("Expected one intensity-exposure-gain triple per channel.", "obSettings");

        for (int ch = 0; ch < info.Channels; ch++)
        {
          if (obSettings[ch].Length != 3)
            throw new ArgumentException("Expected one intensity-exposure-gain triple per channel.", "obSettings");

          WriteIcsLine(writer, "history", "ob-Settings", "1", info.LayerNames[ch],
            obSettings[ch][0].ToString(),
            obSettings[ch][1].ToString() + "s",
            obSettings[ch][2].ToString(),
            string.Format("{0}-{1}-b", info.Width, info.Height));
        }
      }

      if (photoTimes != null)
      {
        if (photoTimes.Length != info.Channels)
          throw new ArgumentException("Expected one list of capture times per channel.", "photoTimes");

        // One buffer is reused per time point: the index, then one capture time per channel, with
        // -1 where that channel's list is shorter, e.g. t=2 with lists of 3 and 2 times gives 2,
        // time, -1.
        int[] line = new int[info.Channels + 1];
        for (int t = 0; t < info.Span; t++)
        {
          line[0] = t;
          for (int ch = 0; ch < info.Channels; ch++) line[ch + 1] = t < photoTimes[ch].Length ? photoTimes[ch][t] : -1;
          WriteIcsLine(writer, "history", "photo-Time", line);
        }
      }

      for (int ch = 0; ch < info.Channels; ch++)
      {
        // With curves present, a channel whose curve is null or has under four entries gets no
        // tone-curve line; otherwise its first two and last two entries are written. Without
        // curves every channel gets 0 0 255 255.
        if (info.DisplayOptions != null && info.DisplayOptions.OutputCurves != null)
        {
          int[] curve = info.DisplayOptions.OutputCurves[ch];
          if (curve != null && curve.Length >= 4)
            WriteIcsLine(writer, "history", "tone-curve",
              info.LayerNames[ch],
              curve[0].ToString(), curve[1].ToString(), curve[curve.Length - 2].ToString(), curve[curve.Length - 1].ToString());
        }
        else
          WriteIcsLine(writer, "history", "tone-curve",
            info.LayerNames[ch], "0", "0", "255", "255");
      }

      // Stored only after the header is written; WriteIdsPage reads the precision and sizes from
      // it.
      this.info = info;
    }

    public void WriteIdsPage(byte[][] chanData)
    {
      if (idsStream == null || !idsStream.CanWrite) throw new InvalidOperationException("IDS file stream not writable.");
      if (pagesLeft < 1) throw new InvalidOperationException(string.Format("IDS expected page count exceeded (Z={0} T={1}).", info.Depth, info.Span));
      // 16-bit images go through Splice16, others through Splice; the cast gives the conditional a
      // delegate type, since method groups alone have none.
      byte[] buffer = (info.Precision == 16 ? ByteUtil.Splice16 : (Func<byte[][], byte[]>)ByteUtil.Splice)(chanData);
      idsStream.Write(buffer, 0, buffer.Length);
      // After the last page an owned stream is closed and nulled, so a further call fails the
      // writable check; an unowned stream stays open and the page count check fails instead.
      if (--pagesLeft == 0 && ownsStreams)
      {
        idsStream.Close();
        idsStream = null;
      }
    }
    
    public static void WriteIcsIds(Stream ics, Stream ids, string filename, ImageReader source)
    {
      // Passing false leaves the caller's streams open when the using block disposes the writer.
      using (IcsWriter write = new IcsWriter(ics, ids, false))
      {
        ImageMetaData info = source.Info.Clone();
        info.Name = FileUtil.GetBaseName(filename);

        write.WriteIcsFile(info);
        // Time is the outer loop and depth the inner, giving exactly the Depth × Span pages the
        // budget allows.
        for (int t = 0; t < info.Span; t++) for (int z = 0; z < info.Depth; z++) write.WriteIdsPage(source.GetChannels(z, t));
      }
    }
  }
}
