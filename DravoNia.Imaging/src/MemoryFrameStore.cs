/*
 * Keeps frames of pixel bytes in memory, keyed by frame number. Each frame is stored either as one
 * byte array or as an array of row buffers, a choice made once in the constructor. Write enforces
 * the CanWrite and CanExtend switches, removes a frame when given null data, and otherwise routes
 * to WriteFrame or WriteRow. Every stored buffer passes through Encode and every read through
 * Decode, and these apply LZ4 only when compression is on. Reads rebuild full frames or single
 * rows, filling unwritten rows with zeros, and failures inside ReadFrame, ReadRow and Write are
 * rethrown wrapped in StorageException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
  class MemoryFrameStore: IFrameStore, IDisposable
  {
    // byte[]: [frameLen], byte[][]: [rows][rowLen]
    Dictionary<long, byte[]> frames;
    /// <summary>
    /// Only one of the two dictionaries is created, matching IsRowBased, and the other stays null,
    /// which is why GetBytes and Destroy test both for null.
    /// </summary>
    Dictionary<long, byte[][]> rows;

    public string Name { get; private set; }    // name
    public int RowLen { get; private set; }     // byte length of one row
    public long FrameLen { get; private set; }  // byte length of one frame
    public int FrameCount { get { return IsRowBased? rows.Count: frames.Count; } }
    public long[] Frames { get { return IsRowBased? rows.Keys.ToArray(): frames.Keys.ToArray(); } }
    public bool IsRowBased { get; private set; }// data organization
    public bool Compressed { get; private set; }// is LZ4 compression enabled
    public long Bytes      // Actual total length of array data without overhead
    {
      get { 
        // In row mode unwritten rows are null and count as zero bytes; with compression on, the
        // total is the encoded size, not FrameCount times FrameLen.
        return IsRowBased? rows.Values.SelectMany(i => i).Sum(i => i==null? 0: i.Length): frames.Values.Sum(i => i.Length);
      }
    }

    private bool enableWrite=true;
    public bool CanWrite
    {
      get { return enableWrite; }
      set { enableWrite=value; }
    }

    private bool enableExtend=true;
    public bool CanExtend
    {
      get { return enableExtend; }
      set { enableExtend=value; }
    }

    public DateTime Modified = DateTime.MinValue;

    public MemoryFrameStore(string name, Size frameSize, bool rowBased, bool compress)
    {
      // The frame width is used directly as the row length in bytes, not as a pixel count.
      if(!frameSize.IsValid()) throw new ArgumentException("Invalid frame size ({}x{})".With(frameSize.Width, frameSize.Height)); 
      Name=name??"";
      RowLen=frameSize.Width;
      // The cast to long comes before the multiply, so a frame of 50,000 by 50,000 bytes does not
      // overflow int.
      FrameLen=RowLen*(long)frameSize.Height;
      Compressed=compress;
      if(rowBased)
      {
        rows=new Dictionary<long, byte[][]>();
        IsRowBased=true;
      }
      else
        frames=new Dictionary<long, byte[]>();
    }
    public override string ToString()
    {
      return string.Format("{0:0.##} MB ({1} x {2:0.##} MB) of {3}data stored in {4:N0} bytes",
        FrameCount*FrameLen/1e6, FrameCount, FrameLen/1e6, Compressed? "compressed ": "", Bytes);
    }

    public bool Contains(long frame)
    {
      return IsRowBased? rows.ContainsKey(frame): frames.ContainsKey(frame);
    }
    public long GetBytes(long frame)
    {
      if(frames!=null && frames.ContainsKey(frame))
        return frames[frame].Length;
      else if(rows!=null && rows.ContainsKey(frame))
        return rows[frame].Sum(i => i==null? 0: i.Length);
      else
        return 0;
    }

    public byte[] ReadFrame(long frame)
    {
      try
      {
        if(IsRowBased)
        {
          byte[][] rows;
          if(!this.rows.TryGetValue(frame, out rows)) return null;
          // Rows never written stay null, and Decode turns them into zero-filled buffers, so a
          // partly written frame reads back with zeros in its gaps.
          byte[] buf=new byte[FrameLen];
          for(int i=0; i<rows.Length; i++)
          {
            var row=Decode(rows[i], RowLen);
            if(row!=null)
              Buffer.BlockCopy(row, 0, buf, i*RowLen, RowLen);
          }
          return buf;
        }
        else
        {
          byte[] buf;
          // Without compression Decode hands back the stored array itself, so the caller receives
          // the same buffer the store holds.
          return frames.TryGetValue(frame, out buf)? Decode(buf, FrameLen): null;
        }
      }
      catch(Exception ex)
      {
        throw new StorageException("Pixel storage write error", ex, null);
      }
    }
    byte[] ReadRow(long frame, int row)
    {
      try
      {
        byte[][] rows;
        if(IsRowBased)
          return this.rows.TryGetValue(frame, out rows)? Decode(rows[row], RowLen): null;
        else
        {
          byte[] buf;
          if(!frames.TryGetValue(frame, out buf)) return null;
          byte[] rowData=new byte[RowLen];
          // The whole frame is decoded only to copy one row out of it.
          Buffer.BlockCopy(Decode(buf, FrameLen), row*RowLen, rowData, 0, RowLen);
          return rowData;
        }
      }
      catch(Exception ex)
      {
        throw new StorageException("Pixel storage write error", ex, null);
      }
    }

    public IEnumerable<byte[]> ReadRows(long frame, int start, int end)
    {
      // A missing frame yields one null per requested row, with end exclusive; a frame stored
      // whole is decoded once and sliced into fresh row arrays.
      if(!Contains(frame))
      {
        for(int row=start; row<end; row++)
          yield return null;
      }
      else if(IsRowBased)
      {
        for(int row=start; row<end; row++)
          yield return ReadRow(frame, row);
      }
      else
      {
        // We are better off reading the whole frame than many rows
        // The rows are most probably contigious and compressed after it.
        var buf=frames[frame];
        buf=Decode(buf, FrameLen);
        for(int row=start; row<end; row++)
        {
          var rowData=new byte[RowLen];
          Buffer.BlockCopy(buf, row*RowLen, rowData, 0, RowLen);
          yield return rowData;
        }
      }
    }

    public void Write(long frame, int row, byte[] data)
    {
      try
      {
        if(!enableWrite) throw new InvalidOperationException("Write disabled for frame store "+Name);
        // A null payload is allowed only with row -1, and it then deletes the frame; removing an
        // absent frame does nothing.
        if(data==null)
        {
          if(row!=-1) throw new ArgumentException("Attempted to write null row data");
          (IsRowBased? (IDictionary)rows: (IDictionary)frames).Remove(frame);
        }
        else
        {
          // With CanExtend false, existing frames can still be overwritten, but new frame numbers
          // are rejected.
          if(!enableExtend && !Contains(frame)) throw new InvalidOperationException("Append disabled for frame store "+Name);
          if(row==-1)
            WriteFrame(frame, data);
          else
            WriteRow(frame, row, data);
        }
        // Modified is stamped in UTC, and only after a write or removal has succeeded.
        Modified=DateTime.UtcNow;
      }
      catch(Exception ex)
      {
        throw new StorageException("Pixel storage write error", ex, null);
      }
    }

    void WriteFrame(long frame, byte[] data)
    {
      if(IsRowBased)
      {
        byte[][] rows;
        if(!this.rows.TryGetValue(frame, out rows))
          rows=new byte[FrameLen/RowLen][];
        for(int i=0; i<rows.Length; i++)
        {
          // Stored rows may be compressed and differ in length from RowLen, so a fresh uncompressed
          // buffer replaces them before the copy.
          if(rows[i]==null || rows[i].Length!=RowLen)
            rows[i]=new byte[RowLen];
          // data must hold at least FrameLen bytes, and row i is taken from offset i*RowLen.
          Buffer.BlockCopy(data, i*RowLen, rows[i], 0, RowLen);
          rows[i]=Encode(rows[i]);
        }
        this.rows[frame]=rows;
      }
      else
        frames[frame]=Encode(data);
    }
    void WriteRow(long frame, int row, byte[] data)
    {
      if(IsRowBased)
      {
        byte[][] rows;
        if(!this.rows.TryGetValue(frame, out rows))
          rows=new byte[FrameLen/RowLen][];
        // Only this row is replaced; the other slots of a new frame stay null and read back as
        // zeros.
        rows[row]=Encode(data);
        this.rows[frame]=rows;
      }
      else
      {
        byte[] buf;
        // A frame stored whole must be decoded, patched at row*RowLen and re-encoded on every row
        // write, so each row write in this mode costs a full frame.
        if(frames.TryGetValue(frame, out buf))
          buf=Decode(buf, FrameLen);
        else
          buf=new byte[FrameLen];
        Buffer.BlockCopy(data, 0, buf, row*RowLen, RowLen);
        frames[frame]=Encode(buf);
      }
    }

    byte[] Encode(byte[] buf)
    {
      // The length of the Encode64 output depends on the data, which is why stored rows can differ
      // in length from RowLen.
      return Compressed? LZ4mm.LZ4Codec.Encode64(buf, 0, buf.Length): buf;
    }
    byte[] Decode(byte[] buf, long size)
    {
      // A null buffer, meaning an unwritten row or frame, decodes to size bytes of zeros; size is
      // also the decompressed length LZ4 needs.
      if(buf==null) return new byte[size];
      return Compressed? LZ4mm.LZ4Codec.Decode64(buf, 0, buf.Length, (int)size): buf;
    }

    long IFrameStore.Defrag(bool truncate) { return 0; }  // nothing to defragment here

    void IDisposable.Dispose() {}
    /// <summary>
    /// Empties both dictionaries and drops all frames, but keeps the dictionaries so the store can
    /// still be written afterwards.
    /// </summary>
    public void Destroy()
    {
      try
      {
        if(frames!=null) frames.Clear();
        if(rows!=null) rows.Clear();
      }
      catch { } // could be carbage collected later - don't bother
    }
  }
}
