/*
 * Keeps the teaching regions for soft matching and tracks whether the set holds at least one Want
 * region and at least one DontWant region, so ReadyToTeach is a flag check rather than a scan. Add
 * sets the flags as regions arrive. Remove and the copy constructor rescan the list through
 * RefreshHasRegionTypes, and ClearRegions resets both flags. Clone builds a new set whose regions
 * are each rebuilt by the region copy constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Modeling;
using System.Runtime.Serialization;

namespace ValbeVio.SVRecognition.DataModels
{
  [Serializable]
  public class SoftMatchingRegionSet : ICloneable
  {
    private const int VERSION_NUMBER = 0;

    private List<SoftMatchingTeachingRegion> regions = new List<SoftMatchingTeachingRegion>();
    private bool hasWantRegion;
    private bool hasDontWantRegion;
    private int serializedVersion;


    /// <summary>
    /// True only when both flags are set; two Want regions and no DontWant region give false.
    /// </summary>
    public bool ReadyToTeach
    {
      get { return hasWantRegion && hasDontWantRegion;}
    }

    public SoftMatchingTeachingRegion[] Regions
    {
      // Each read returns a new array, so changing that array leaves the list untouched; the
      // region objects in it are the same ones the set holds.
      get { return regions.ToArray();}
      set { regions = new List<SoftMatchingTeachingRegion>(value); }
    }



    public SoftMatchingRegionSet()
    {

    }

    public SoftMatchingRegionSet(SoftMatchingRegionSet copy)
    {
      // copySet refreshes the flags while this set's list is still the empty initial one, so the
      // refresh after the assignment is what sets them from the copied regions.
      regions = copySet(copy.regions);
      RefreshHasRegionTypes();
    }


    [OnSerializing]
    void OnSerializing(StreamingContext context)
    {
      serializedVersion = VERSION_NUMBER;
    }


    public void Add(SoftMatchingTeachingRegion region)
    {
      // A region already in the list, as List.Contains judges it, is ignored and leaves the flags
      // as they are.
      if (!regions.Contains(region))
      {
        regions.Add(region);

        if (region.RegionType == SoftMatchingRegionType.Want)
          hasWantRegion = true;

        if (region.RegionType == SoftMatchingRegionType.DontWant)
          hasDontWantRegion = true;
      }
    }

    public void AddRange(IEnumerable<SoftMatchingTeachingRegion> regions)
    {
      foreach (var reg in regions)
        Add(reg);
    }

    public void Remove(SoftMatchingTeachingRegion region)
    {
      regions.Remove(region);

      // The list is rescanned because the removed region may have been the last of its type;
      // removing the only Want region from a set with one Want and two DontWant regions turns
      // ReadyToTeach false.
      RefreshHasRegionTypes();
    }

    public void RefreshHasRegionTypes()
    {
      //check to see if there are any left of each type.
      hasDontWantRegion = false;
      hasWantRegion = false;
      foreach (var r in regions)
      {
        if (r.RegionType == SoftMatchingRegionType.Want) hasWantRegion = true;
        
        if (r.RegionType == SoftMatchingRegionType.DontWant) hasDontWantRegion = true;
      }
    }

    public void ClearRegions()
    {
      regions.Clear();
      hasWantRegion = false;
      hasDontWantRegion = false;
    }


    object ICloneable.Clone()
    {
      return Clone();
    }

    public SoftMatchingRegionSet Clone()
    {
      return new SoftMatchingRegionSet(this);
    }


    private List<SoftMatchingTeachingRegion> copySet(List<SoftMatchingTeachingRegion> regions)
    {
      List<SoftMatchingTeachingRegion> newRegions = new List<SoftMatchingTeachingRegion>();

      foreach (var r in regions)
      {
        SoftMatchingTeachingRegion newSoftROI = new SoftMatchingTeachingRegion(r);
        newRegions.Add(newSoftROI);
      }

      RefreshHasRegionTypes();

      return newRegions;
    }


    #region Invariants
    private void Invariants()
    {
    }

    #endregion
  }

}
