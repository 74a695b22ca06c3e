/*
 * Presents one layer of an ImageReader as a read-only frame store. Each (z, t) frame gets the
 * address baseaddr + t × depth + z, with z varying fastest; ReaderDecode inverts that, and
 * Contains, ReadFrame and ReadRows all go through it. The store owns the reader and disposes it
 * when the store is disposed or destroyed. Writing throws, and size and defragmentation queries
 * return 0.
 */
using System;
using System.Collections.Generic;
using DravoNia.Utility;
using DravoNia.Imaging.Readers;

namespace DravoNia.Imaging
{
  public class ImageReaderFrameStore : MTDisposableBase, IFrameStore
  {
    private ImageReader reader;
    private int layer;
    private long baseaddr;

    public ImageReader Reader {get{return reader;}}
    public int ReaderLayer {get{return layer;}}
    public string Name {get{return reader.Info.Location;}}
    public int RowLen {get{return reader.Info.GetWidth(layer);}}
    public long FrameLen {get{return reader.Info.GetSizeXY(layer);}}
    public int FrameCount {get{return reader.Info.GetDepth(layer) * reader.Info.GetSpan(layer);}}    
    public long[] Frames 
    {
      get
      {
        List<long> frames = new List<long>();

        int f = 0;

        // f advances for every (z, t), present or not, so unavailable frames leave gaps in the
        // list instead of renumbering later ones.
        for(int t = 0; t < reader.Info.GetSpan(layer); t++)
          for(int z = 0; z < reader.Info.GetDepth(layer); z++)
          {
            if(reader.IsFrameAvailable(z, t, layer))
              frames.Add(baseaddr + f);

            f++;
          }

        return frames.ToArray(); 
      }
    }

    public bool Compressed {get{return reader.IsRowBundled(layer);}}
    public long Bytes {get{return 0;}}
    public bool CanWrite {get{return false;}}
    public bool CanExtend {get{return false;}}

    public DateTime Modified = DateTime.MinValue;

    public ImageReaderFrameStore(ImageReader reader, int layer, long baseaddr)
    { 
      if(reader == null || reader.IsDisposed)
        throw new ArgumentException("Invalid reader");

      this.reader = reader;
      this.layer = layer;
      this.baseaddr = baseaddr;
    }
 
    protected override void Cleanup()
    { 
      if(reader != null) 
        reader.Dispose();
    }

    public bool ReaderDecode(long addr, out int z, out int t)
    {
      // Example: baseaddr 100, depth 4 and addr 109 give i 9, t 2 and z 1. z and t are set even
      // when the result is false.
      int i = (int) (addr - baseaddr);
      int depth = reader.Info.GetDepth(layer);
      t = i / depth;
      z = i % depth;
      
      return i >= 0 && i < FrameCount;
    }

    public bool Contains(long addr) 
    {
      int z, t;
      return ReaderDecode(addr, out z, out t) && reader.IsFrameAvailable(z, t, layer);
    }

    public long GetBytes(long frame) { return 0; }

    public byte[] ReadFrame(long addr)
    {
      int z, t;

      if(!ReaderDecode(addr, out z, out t)) 
        return null;

      return reader.GetFrame(z, t, layer);
    }

    public IEnumerable<byte[]> ReadRows(long frame, int start, int end)
    {
      int z, t, l = layer;

      ReaderDecode(frame, out z, out t);

      if(reader.IsRowBundled(l))
      {
        // Bundled rows arrive in runs starting at stride. curIndex is the next row owed to the
        // caller, and indexes skipped inside a run are filled with null.
        int stride = start;
        int curIndex = start;

        while(stride < end)
        {
          foreach(RowData data in reader.GetRowBundleIter(stride, z, t, l))
          {
            if(data.Index == curIndex)
            {
              if(curIndex >= end)
                yield break;

              yield return data.Data;
              curIndex += 1;
            }
            else if(CollUtil.CanIndex(data.Index, end))
            {
              if(data.Index > curIndex)
              {
                while(curIndex < data.Index)
                {
                  yield return null;
                  curIndex += 1;
                }

                yield return data.Data;
                curIndex += 1;
              }
            }
            else
              yield break;
          }

          // A pass that yielded no row past stride ends the loop rather than requesting the same
          // bundle again.
          if(curIndex <= stride)
            yield break;

          stride = curIndex;
        }
      }
      else
      {
        // Unbundled layers are read one row at a time, from start up to end - 1.
        for(int i = start; i < end; i++)
          yield return reader.GetRow(i, z, t, l);
      }
    }

    public void Write(long addr, int row, byte[] data) 
    { 
      throw new InvalidOperationException("ImageReaderFrameStore is readonly");
    }

    public long Defrag(bool truncate) { return 0; }
    public void Destroy() { Dispose(); }
  }
}
