/*
 * Reads the measurement values of features and fields out of DataManager into DataDump2 records,
 * and writes such records back into DataManager. GetDataIter walks the features first and the
 * field last, and yields each record with its position. GetDump stores series either as a single
 * value at the feature's time point or as whole series with optional Z/T sampling, and LoadDump
 * recognises both layouts when it adds them back. The legacy DataDump upgrades itself to
 * DataDump2, and DataDump2 writes and reads itself in a fixed binary field order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.Embedded {
  // Collects and restores the measurement data of fields and features.
  public static class Numbers {
    // - GET / SET DUMPs ------------------------------------------------------------------------
    public static IEnumerator<Tuple<int, DataDump2>> GetDataIter(Field fov, Feature[] objs) {
      bool gotData = false;
      // index advances for every object, including skipped ones, so a yielded index is the
      // object's position in objs and the field's index is objs.Length.
      int index = 0;
      DataDump2 d;
      for (int i = 0; i<objs.Length; ++i) {
        d = GetDump(objs[i], ref gotData);
        if (gotData) yield return new Tuple<int, DataDump2>(index, d);
        ++index;
      } 
      d = GetDump(fov, ref gotData);
      if (gotData) yield return new Tuple<int, DataDump2>(index, d);
    } // GetDataIter

    /// <summary>
    /// A Field does not cast to Feature, so obj is null and the field's series always take the
    /// whole-series branch.
    /// </summary>
    public static DataDump2 GetDump(IModel m, ref bool gotOne) { return GetDump(m as Feature, DataManager.Instance.GetSampleID(m), ref gotOne); } 

    public static DataDump2 GetDump(Feature obj, int id, ref bool gotOne) {
      Range[] sampling=null;
      // Index and T start at -1; a negative sample id returns this empty dump and leaves gotOne
      // unchanged.
      DataDump2 d = new DataDump2() { Index=-1, T=-1 };
      if (id<0) return d;
      d.Index=id;

      DataManager dm = DataManager.Instance;
      string[] names = dm.GetStatMeasures(id);
      if (names.Length>0) {
        d.StatNames=names;
        d.StatVals=dm.GetValues(names, id);
      } // if

      names=dm.GetSeriesMeasures(id);
      if (names.Length>0) {
        d.SeriesNames=names;
        // A single-plane, non-head feature without fixed T, at Z 0 or with fixed Z, keeps only one
        // value per series measure, taken at its own time point.
        if (obj!=null && !obj.IsTrajectoryHead && obj.NumPlanes==1 && !obj.IsFixedT
            && (obj.Location.Z==0 || obj.IsFixedZ)) {
          // Negative times are clamped to 0.
          d.T=System.Math.Max(0, (int)obj.Location.T);
          d.SeriesVals=new double[][] { new double[names.Length] };
          for (int m = 0; m<names.Length; ++m) {
            d.SeriesVals[0][m]=double.NaN;
            double[] data = dm.GetSeries(names[m], id, out sampling);
            if (data==null) continue;
            // Without sampling, a one-element series counts as constant; otherwise it is indexed
            // by T (T=3 and length 5 gives data[3]); an out-of-range T leaves NaN.
            if (sampling==null) {
              if (data.Length==1) d.SeriesVals[0][m]=data[0];
              else if (d.T<data.Length) d.SeriesVals[0][m]=data[d.T];
            } else {
              // Sampling must hold a Z range and a T range, and the value is read through the T
              // range in sampling[1].
              if (sampling.Length!=2) throw new Exception(string.Format("Expected ZT range, not {0}-dimension range.", sampling.Length));
              d.SeriesVals[0][m]=Range.GetValue<double>(data, sampling[1], d.T, double.NaN);
            }// if
          } // for
        } else {
          d.SeriesVals=new double[names.Length][];
          d.SeriesSampling=new Range[names.Length][];
          bool sampled = false;
          for (int i = 0; i<d.SeriesVals.Length; ++i) {
            d.SeriesVals[i]=dm.GetSeries(names[i], id, out sampling);
            if (sampling!=null) { // Enables null-on-no-matrix-case
              sampled=true;
              d.SeriesSampling[i]=sampling;
            } // if
          } // for
          // SeriesSampling is kept only if at least one measure came with sampling.
          if (!sampled) d.SeriesSampling=null;
        } // if
      } // if
      // gotOne is only ever OR-ed here, so a caller's flag stays true once any dump had data.
      gotOne|=!d.IsEmpty;
      return d;
    } // GetDump


    public static void LoadDump(IModel m, DataDump2 dd2) {
      // An empty ID is replaced before the sample id is acquired for the model.
      if (m.ID==Guid.Empty) m.ID=Guid.NewGuid();
      LoadDump(DataManager.Instance.AcquireSampleID(m), dd2, fov: m is Field);
    } // LoadDump


    public static void LoadDump(int id, DataDump2 dd2, bool fov=false) {
      // An empty dump adds nothing and does not check its arrays.
      if (dd2.IsEmpty) return;
      if (dd2.StatNames!=null)
        for (int i = 0; i<dd2.StatNames.Length; ++i) {
          Measure m = Measure.LegacyParse(dd2.StatNames[i]);
          m.ForFovs |= fov; // Mark the measure as a FOV measure when loading into a field
          DataManager.Instance.AddStat(m.Name, id, dd2.StatVals[i]).With(m);
        } // for

      if (dd2.SeriesNames!=null) {
        // This is the single-time-point layout GetDump writes: T set, one row holding one value
        // per series name.
        if (dd2.T>-1 && dd2.SeriesVals.Length==1 && dd2.SeriesVals[0].Length==dd2.SeriesNames.Length) {
          for (int i = 0; i<dd2.SeriesNames.Length; ++i) { // Assume series is only 1 object long. So add one value
            Measure m = Measure.LegacyParse(dd2.SeriesNames[i]);
            m.ForFovs |= fov;
            DataManager.Instance.AddSeries(m.Name, id, dd2.T, dd2.SeriesVals[0][i]).With(m);
          } // for
        } else if (dd2.SeriesSampling!=null) { // ND DATA.
          // Each sampled series gets its own range through AddSeries.
          for (int i = 0; i<dd2.SeriesNames.Length; ++i) AddSeries(dd2.SeriesNames[i], id, dd2.SeriesSampling[i], dd2.SeriesVals[i], fov);
        } else // Assume 1D-times-series vector
          for (int i = 0; i<dd2.SeriesNames.Length; ++i) {
            Measure m = Measure.LegacyParse(dd2.SeriesNames[i]);
            m.ForFovs |= fov;
            DataManager.Instance.AddSeries(m.Name, id, (ZTRange)null, dd2.SeriesVals[i]).With(m);
          } // for
      } // if
    } // LoadDump


    private static void AddSeries(string name, int owner, Range[] sampling, double[] data, bool fov) { 
      ZTRange range = null;
      if (sampling!=null) {
        // A one-frame T range with no Z range or a first-index Z range becomes a single-frame
        // range, e.g. T range 4..4 gives GetSingleFrameRange(4).
        if (sampling[1].Count==1 && (ReferenceEquals(sampling[0], null) || sampling[0].IsFirstIndex))
           range=DataManager.GetSingleFrameRange(sampling[1].Min);
        else range=new ZTRange(sampling[0], sampling[1]);
      } // if
      Measure m = Measure.LegacyParse(name);
      m.ForFovs |= fov;
      DataManager.Instance.AddSeries(m.Name, owner, range, data).With(m);
    } // AddSeries
  } // class Numbers


  [Serializable] // Legacy data dump format, upgraded to DataDump2.
  [Obsolete]
  struct DataDump {
    [OptionalField] public int Index;
    public string[] StatNames;
    public double[] StatVals;
    public string[] SeriesNames;
    public int[] SeriesOffsets;
    public double[][] SeriesVals;

    public bool IsEmpty { get { return StatNames.IsNullOrEmpty() && SeriesNames.IsNullOrEmpty(); } }

    /// <summary>
    /// T is -1, so LoadDump loads an upgraded dump as whole series, never as a single time point.
    /// </summary>
    public DataDump2 Upgrade() {
      DataDump2 d = new DataDump2() { Index=Index, T=-1, StatNames=StatNames, StatVals=StatVals, SeriesNames=SeriesNames, SeriesVals=SeriesVals };
      if (SeriesOffsets!=null) {
        d.SeriesSampling=new Range[SeriesOffsets.Length][];
        for (int i = 0; i<SeriesOffsets.Length; ++i)
          if (SeriesOffsets[i]==0) d.SeriesSampling[i]=null;
          else d.SeriesSampling[i]=new Range[] { null, new Range(SeriesOffsets[i], SeriesOffsets[i]+SeriesVals[i].Length-1) };
      } // if
      return d;
    } // Upgrade
  } // struct DataDump

  [Serializable]
  public struct DataDump2 : IBinarySerializable {
    /// <summary>
    /// Written first, so a reader can reject newer layouts before reading the fields.
    /// </summary>
    static readonly int ClassVersion = 0;

    [OptionalField] public int Index;
    [OptionalField] public int T;
    public string[] StatNames;
    public double[] StatVals;
    public string[] SeriesNames;
    public Range[][] SeriesSampling;
    public double[][] SeriesVals;

    public bool IsEmpty { get { return StatNames.IsNullOrEmpty() && SeriesNames.IsNullOrEmpty(); } }

    public int ValCount {
      get {
        int n = 0;
        if (StatVals!=null) n+=StatVals.Length;
        if (SeriesVals!=null) n+=SeriesVals.GetFlatLength();
        return n;
      } // get
    } // ValCount

    /// <summary>
    /// The write order must match Deserialize exactly.
    /// </summary>
    public void Serialize(System.IO.BinaryWriter writer) {
      writer.Write(ClassVersion);
      writer.Write(Index);
      writer.Write(T);
      writer.Write(StatNames);
      writer.Write(StatVals);
      writer.Write(SeriesNames);
      writer.Write(SeriesSampling, Range.Serialize);
      writer.Write(SeriesVals, (w, vals) => { w.Write(vals); });
    } // Serialize

    public bool Deserialize(System.IO.BinaryReader reader) {
      int vc = reader.ReadInt32();
      // Versions at ClassVersion+100 or above return false with no fields read; lower versions are
      // read in the current layout.
      if (vc>=ClassVersion+100) return false;
      Index=reader.ReadInt32();
      T=reader.ReadInt32();
      StatNames=reader.ReadStringArray();
      StatVals=reader.ReadDoubleArray();
      SeriesNames=reader.ReadStringArray();
      SeriesSampling=reader.ReadArray<Range[]>(Range.Deserialize);
      SeriesVals=reader.ReadArray<double[]>(r => r.ReadDoubleArray());
      return true;
    } // Deserialize
  } // struct DataDump2
} // namespace
