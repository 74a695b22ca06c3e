/*
 * Writes arrays of features or measurement records to a stream as a set of blocks through
 * DraremexTiff.WriteSuperBlockSet, splitting each array into groups sized by a shared constant of
 * 1000. Features are written uncompressed, with their tags swapped for an encoding-ready form only
 * while the write runs. Measurement records are written with LZ4 compression, and their group
 * boundaries count only non-empty records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DravoNia.Modeling;
using DravoNia.Utility;
using Feature = DravoNia.Imaging.Feature;

namespace DravoNia.Imaging.Codecs.Embedded
{
  public static class GenericFeatures
  {
    private static readonly int FEATURE_SERIALIZE_GROUP_SIZE = 1000;

    public static void Serialize (Feature [] objs, Stream stream,
      Tuple<long, long> entryPos, MemoryStream buf)
    {
      if (ArrayUtil.IsNullOrEmpty (objs))
        return;

      var counter = 0;

      Feature[] objsSubArray;
      // The group count is ceiling(n / 1000): for 2500 features, (2499 / 1000) + 1 = 3 groups of
      // 1000, 1000 and 500.
      var objectArrays = new Feature [(objs.Length - 1) / FEATURE_SERIALIZE_GROUP_SIZE + 1][];
      var remapTags = new Dictionary<Feature, System.Collections.Hashtable>();

      for (int j = 0; j < objs.Length; j++)
      {
        // Each feature's original tags are saved under that feature so they can be put back once
        // the write finishes.
        remapTags [objs [j]] = objs[j].Tags as System.Collections.Hashtable;
        objs [j].ReplaceTags (ImagingUtility.PrepTagsForEncoding (objs[j], false));
      }

      for (int i = 0; i < objectArrays.Length; i++)
      {

        if (objs.Length - counter >= FEATURE_SERIALIZE_GROUP_SIZE)
          objsSubArray = new Feature[FEATURE_SERIALIZE_GROUP_SIZE];
        else
          objsSubArray = new Feature[objs.Length - counter];

        int j = 0;
        while (j < objsSubArray.Length)
        {
          objsSubArray[j] = objs [counter];
          j++;
          counter++;
        }
        objectArrays [i] = objsSubArray;
      }

      DraremexTiff.WriteSuperBlockSet (stream, entryPos, objectArrays, 
        CompressionType.None, buf);

      for (int j = 0; j < objs.Length; j++)
        objs [j].ReplaceTags (remapTags [objs[j]]);
    }

    public static void SerializeMeasurements (DataDump2 [] data, Stream stream,
      Tuple<long, long> entryPos, MemoryStream buf)
    {
      if (ArrayUtil.IsNullOrEmpty (data))
        return;

      var start = new List<int> ();
      var end = new List<int> ();
      int empty = 0;

      // The counter named empty counts non-empty records. A group closes at the index of each
      // 1000th one, so empty records travel in whichever group they fall inside.
      int index = 0;
      for (; index < data.Length; index++)
      {
        if (!data [index].IsEmpty)
        {
          empty++;
          if (empty == FEATURE_SERIALIZE_GROUP_SIZE)
          {
            end.Add (index);
            empty = 0;
          }
        }
      }

      if (end.Count == 0)
      {
        start.Add (0);
        end.Add (data.Length - 1);
      }
      else
      {
        // The tail after the last boundary becomes a final group unless that boundary already ends
        // the array. Starts follow each end by one: ends 999, 1999 and 2499 give starts 0, 1000
        // and 2000.
        if (end [end.Count-1] != data.Length-1)
          end.Add (data.Length-1);

        start.Add (0);
        for (int i = 0; i < end.Count-1; i++)
          start.Add (end [i] + 1);
      }

      var dataArrays = new object [start.Count];
      for (int i=0; i<start.Count; i++)
      {
        DataDump2[] array = new DataDump2 [end [i] - start [i] + 1];
        int j = 0;
        for (int k=start[i]; k <= end[i]; k++)
          array [j++] = data [k];
        dataArrays [i] = array;
      }

      DraremexTiff.WriteSuperBlockSet (stream, entryPos, dataArrays,
        CompressionType.Lz4, buf);
    }
  }
}
