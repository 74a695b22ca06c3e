/*
 * Holds one teaching image together with the soft-matching region sets taught on it. The image is
 * not serialized directly. Just before serialization it is turned into bytes through CoreModule.
 * Those bytes are cleared once writing ends and are turned back into the image after reading. The
 * copy constructor copies each set and clones the image, so the copy shares neither with its
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ValbeVio.MainGUI.Modules;
using DravoNia.Imaging;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.DataModels
{
  [Serializable]
  public class SoftMatchingTeachingSample
  {
    private const int VERSION_NUMBER = 0;
    private int serializedVersion;
    [NonSerialized]
    private Field teachingImage;
    /// <summary>
    /// Holds bytes only while serializing or deserializing; null at every other time.
    /// </summary>
    private byte[] serializedImage;

    private List<SoftMatchingRegionSet> sets;
    public SoftMatchingRegionSet[] Sets
    {
      // Hands out a new array, so changing it does not alter the stored list.
      get { return sets.ToArray(); }
      set
      {
        // Throws before assigning, so rejected input leaves the current sets unchanged.
        if (CollUtil.ContainsDuplicates(value))
          throw new Exception("Duplicate training data is not allowed");
        sets = new List<SoftMatchingRegionSet>(value);
      }
    }
    public Field TeachingImage
    {
      get { return teachingImage; }
      set { teachingImage = value; }
    }
    public SoftMatchingTeachingSample(Field teachingImg)
    {
      TeachingImage = teachingImg;
      sets = new List<SoftMatchingRegionSet>();
    }

    public SoftMatchingTeachingSample(SoftMatchingTeachingSample copy)
    {
      sets = new List<SoftMatchingRegionSet>();
      foreach (var x in copy.sets)
        sets.Add(new SoftMatchingRegionSet(x));
      teachingImage = copy.teachingImage.Clone();
    }

    public void AddSet(SoftMatchingRegionSet set)
    {
      // Skips a set already present, keeping the list free of duplicates as the Sets setter
      // requires.
      if (!sets.Contains(set))
        sets.Add(set);
    }

    public void RemoveSet(SoftMatchingRegionSet set)
    {
      sets.Remove(set);
    }

    #region Serialization

    [OnSerializing]
    void OnSerializing(System.Runtime.Serialization.StreamingContext context)
    {
      serializedVersion = VERSION_NUMBER;
      // A null image leaves serializedImage null, so deserialization then leaves the image null
      // too.
      if (teachingImage != null &&
          !CoreModule.SerializeFov(teachingImage, out serializedImage))
        throw new Exception("Unable to serialize teaching image");
    }
    [OnSerialized]
    void OnSerialized(StreamingContext context)
    {
      // Frees the byte copy once the stream has been written.
      serializedImage = null;
    }

    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      if (serializedImage != null)
      {
        if (!CoreModule.DeserializeFov(serializedImage, out teachingImage))
          throw new Exception("Unable to deserialize teaching image");
        // Cleared once restored, so the bytes are not kept alongside the image.
        serializedImage = null;
      }
    }
    #endregion

    void Invariants()
    {
    }
  }
}
