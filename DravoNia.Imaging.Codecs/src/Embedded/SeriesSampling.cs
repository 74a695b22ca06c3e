using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded
{
  /// <summary>
  /// The sampling form of <see cref="DataManager.GetSeries(string, int, out ZTRange)"/> that Numbers reads: the Z and T
  /// ranges of the stored series, or null when it has none.
  /// </summary>
  internal static class SeriesSampling
  {
    public static double[] GetSeries(this DataManager dm, string name, int id, out Range[] sampling)
    {
      ZTRange range;
      double[] data = dm.GetSeries(name, id, out range);
      sampling = range == null || range.IsEmpty ? null : new Range[] { range.Z, range.T };
      return data;
    }
  }
}
