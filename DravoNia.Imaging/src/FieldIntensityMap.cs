/*
 * Keeps one IntensityMap per channel in an array indexed by channel number. SetMapping and
 * SetMappings grow the array as needed, while InsertMapping and RemoveMapping shift later channels
 * up or down by one. ClearMappings drops the array, after which Insert and Remove do nothing until
 * a Set call rebuilds it.
 */
using DravoNia.Utility;

namespace DravoNia.Imaging
{
  public class FieldIntensityMap
  {
    private IntensityMap[] eq;

    public FieldIntensityMap()
    {
      eq = new IntensityMap[0];
    }

    public IntensityMap GetMapping(int chan)
    {
      if(eq == null || chan < 0 || chan >= eq.Length)
        return null;
      else
        return eq[chan];
    }

    public IntensityMap[] GetMappings()
    {
      return eq;
    }

    public void InsertMapping(int chan, IntensityMap map)
    {
      if(eq != null && chan <= eq.Length)
        eq = ArrayUtil.Insert(eq, chan, map);
    }

    public IntensityMap RemoveMapping(int chan)
    {
      if(eq != null && chan < eq.Length)
      {
        IntensityMap map = eq[chan];

        eq = ArrayUtil.Remove(eq, chan, false);
        return map;
      }
      else
        return null;
    }

    public void SetMapping(int chan, IntensityMap map)
    {
      if(chan < 0)
        return;

      if(eq == null || chan >= eq.Length)
        eq = ArrayUtil.Resize(eq, chan + 1);

      eq[chan] = map;
    }

    public void SetMappings(IntensityMap[] maps)
    {
      if(maps == null)
      {
        ClearMappings();
        return;
      }

      // The array only grows here: with five existing maps and three passed in, channels 0 to 2
      // are replaced and channels 3 and 4 keep their old maps.
      if(eq == null || maps.Length > eq.Length)
        eq = ArrayUtil.Resize(eq, maps.Length);

      for(int m = 0; m < maps.Length; m++)
        eq[m] = maps[m];
    }

    public void ClearMappings()
    {
      eq = null;
    }
  }
}
