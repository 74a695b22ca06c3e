/*
 * Encodes mask images into one binary segment and decodes it back into MaskLayer objects. The
 * segment holds a magic number, a version, a skip length, the layer count, an index of absolute
 * position and size pairs, and the total segment length. Encode writes placeholders for the index
 * and length and patches them after each layer, so the stream must be seekable. Each layer is cut
 * into x by y chunks per z and t plane, optionally LZ4 compressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded
{
  public static class Masks
  {
    public const int Magic = (int)0x777A51C5;
    public const int CurrentMajorVersion = 1;
    public const int CurrentMinorVersion = 0;

    #region Encode

    public static void Encode (Stream stream, Image [] masks,
      MaskCompression encoding, int tileW = -1, int tileH = -1)
    {
      if (stream == null || ! stream.CanWrite)
        throw new Exception ("Invalid stream");
      if (masks == null || Array.IndexOf (masks, null) != -1)
        throw new Exception ("Invalid mask image list");

      var writer = new BinaryWriter (
        new NonClosingStreamWrapper (stream), Encoding.UTF8);

      long segPos = stream.Position;

      writer.Write (Magic);
      BinarySerializationUtil.WriteVersion32 (writer,
        CurrentMajorVersion, CurrentMinorVersion);
      // This is written as a skip length of zero; Decode reads it and jumps that many bytes before
      // reading the layer count.
      writer.Write (0);  
      writer.Write (masks.Length);
      long indexPos = stream.Position;

      // Reserve a placeholder array that stores mask element file positions
      int i;
      for (i = 0; i < masks.Length; i++)
      {
        writer.Write ((long)-1);  // will overwrite actual position later
        writer.Write ((long)-1);  // will overwrite actual size later
      }

      long segIndexSizePos = stream.Position;
      writer.Write ((long)(-1));  // will overwrite actual size later
      writer.Write (0);

      foreach (Image mask in masks)
      {
        long layerPos = stream.Position;
        EncodeLayer (writer, mask, encoding, tileW, tileH);
        long layerEnd = stream.Position;
        // After each layer, its index slot and the running segment length are patched in place,
        // and writing then resumes at the layer end. The length is measured from the magic number,
        // so Decode can land just past the segment.
        stream.Position = indexPos;
        writer.Write (layerPos);
        writer.Write (layerEnd-layerPos);
        indexPos = stream.Position;
        stream.Position = segIndexSizePos;
        writer.Write (layerEnd - segPos);

        stream.Position = layerEnd;
      }
    }

    static void EncodeLayer (BinaryWriter writer, Image mask, 
      MaskCompression encoding, int tileW, int tileH)
    {
      bool compress = encoding == MaskCompression.LZ4HC || 
        encoding == MaskCompression.LZ4;

      if (tileW < 1)
        tileW = mask.Width;
      // The default chunk height splits the mask into pieces of about 2 MB, at most 100 of them. A
      // ByteDims.Area of 10,485,760 gives 10,485,760 / 2,097,152 = 5, so a 1000-row mask uses
      // 200-row chunks. Anything under 2 MB stays a single chunk.
      if (tileH < 1)
        tileH = mask.Height / MathUtil.Clamp (
          (int) (mask.ByteDims.Area / (1<<21)),  // 2MB chunks
          1, 100);

      // Edge chunks are clipped below: a width of 1000 in 300-pixel tiles gives 4 columns, and the
      // last one spans 900 to 1000.
      int xCt = MathUtil.DivUp (mask.Width, tileW);
      int yCt = MathUtil.DivUp (mask.Height, tileH);
      int zCt = mask.ZLen;
      int tCt = mask.TLen;
      MaskLayer layer = new MaskLayer (mask);
      layer.ChunkDims = new Size4D (tileW, tileH, 1, 1);
      layer.ChunkCompression = encoding;
      // Chunks are stored with x varying fastest, then y, z and t, matching the loop nesting
      // below.
      layer.Chunks = new MaskChunk [xCt * yCt * zCt * tCt];
      // The layer header goes first with empty chunk entries to reserve its space. UpdateChunks
      // rewrites it once every chunk's offset and size are known.
      layer.Serialize (writer, true);  // write a placeholder
      writer.Write (0);

      MaskChunk chunk = new MaskChunk () {
        Bits = (ushort)mask.Precision,
        Compression = encoding
      };

      int chunkIdx = 0;
      byte [] compressed = null;

      for (int t=0; t<tCt; t++)
      {
        for (int z=0; z<zCt; z++)
        {
          for (int yc=0; yc<yCt; yc++)
          {
            for (int xc=0; xc<xCt; xc++)
            {
              chunk.Set4D (
                xc*tileW,
                Math.Min (mask.Width, (xc+1)*tileW),
                yc*tileH,
                Math.Min (mask.Height, (yc+1)*tileH),
                z, z+1, t, t+1);

              var bytes = mask.GetPixels (chunk.Bounds, z, t);
              int size = bytes == null ? 0 : bytes.Length;
              chunk.Offset = writer.BaseStream.Position;
              chunk.RawSize = size;

              // A chunk with no pixel data keeps its entry with a size of zero and writes no
              // bytes.
              if (size > 0)
              {
                if (compress)
                {
                  // The scratch buffer grows to LZ4's worst-case output size and is reused across
                  // chunks. RawSize keeps the uncompressed length, while Size becomes the encoded
                  // length.
                  size = LZ4mm.LZ4Codec.MaximumOutputLength (size);
                  if (compressed == null || compressed.Length < size)
                    compressed = new byte [size];
                  if (encoding == MaskCompression.LZ4HC)
                    size = LZ4mm.LZ4Codec.Encode64HC (
                      bytes, 0, bytes.Length, compressed, 0, compressed.Length);
                  else if (encoding == MaskCompression.LZ4)
                    size = LZ4mm.LZ4Codec.Encode64 (
                      bytes, 0, bytes.Length, compressed, 0, compressed.Length);
                  bytes = compressed;
                }

                writer.Write (bytes, 0, size);
              }

              chunk.Size = size;
              layer.Chunks [chunkIdx++] = chunk;
            }
          }
        }
      }

      layer.UpdateChunks (writer);
    }
    #endregion

    #region Decode

    public static MaskLayer[] Decode(Stream stream)
    {
      if (stream == null || !stream.CanRead)
        throw new Exception("Invalid stream");

      var layers = new List<MaskLayer> ();

      var reader = new BinaryReader(
        new NonClosingStreamWrapper(stream), Encoding.UTF8);

      long start = stream.Position;
      int magic = reader.ReadInt32();
      if (magic != Magic)
        return layers.ToArray ();

      int maj, min;
      BinarySerializationUtil.ReadVersion32(reader, out maj, out min);
      if (maj != CurrentMajorVersion)
        return layers.ToArray ();

      int sizeSignedInt = reader.ReadInt32 ();
      stream.Position += sizeSignedInt;
      int bitmapCount = reader.ReadInt32 ();
      if (bitmapCount < 1)
        return layers.ToArray ();
      // Each index entry takes 16 bytes, so a count larger than the rest of the stream could hold
      // is treated as corrupt and nothing is returned.
      if (bitmapCount > (stream.Length - stream.Position) / (2 * sizeof (long)))
        return layers.ToArray ();
      var bitmapPos = new long [bitmapCount];
      var bitmapSize = new long [bitmapCount];

      for (int i=0; i<bitmapCount; i++)
      {
        bitmapPos [i] = reader.ReadInt64 ();
        bitmapSize [i] = reader.ReadInt64 ();
      }
      long targetEnd = reader.ReadInt64 ();

      var failures = 0;
      for (int i=0; i<bitmapCount; i++)
      {
        stream.Position = bitmapPos [i];
        var bmp = new MaskLayer ();
        // Layers that fail to read or validate are skipped and counted, so the result can hold
        // fewer layers than the index lists.
        if (BinarySerializationUtil.TryRead<MaskLayer>(reader, out bmp) &&
          bmp.IsValid)
            layers.Add (bmp);
        else
          failures++;
 
      }
      if (failures > 0) 
        DraremexTiff.Msg.Debug ("Unable to read {0} out of {1} mask layers",
          failures, bitmapCount);
      // Seeking to start plus the stored total length leaves the stream just past the segment,
      // whatever the read failures.
      stream.Position = start + targetEnd;

      return layers.ToArray ();
    }
    #endregion
  }
}
