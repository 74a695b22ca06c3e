/*
 * Keeps measurements in memory, keyed by sample IDs handed out per owner object; a trajectory's
 * points map to the track head, so a track shares one ID. A measure name holds either one value
 * per ID (stats) or a value array over a Z/T range per ID (series), and per-name Measure info
 * records which kinds it has and whether it belongs to fields. Beside these it keeps time stamps
 * per ID, tracks by field and label, contact labels per mask and field, shared object labels and
 * per-field label managers, and cached pixel statistics per image. Almost every instance member
 * takes the one sync lock around its table access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// The measurement store. Every measured thing (field, object, track head) gets a sample ID;
    /// a measure is either a stat (one value per sample) or a series (values over a Z/T range per
    /// sample). Also keeps the time stamps of fields, the track lookup by label, object labels and
    /// label managers, contact ids per mask, and pixel statistics per image.
    /// </summary>
    public class DataManager : IDisposable
    {
        /// <summary>
        /// A function applied to every value of a series on read, when registered for that measure
        /// name.
        /// </summary>
        public delegate double SeriesValueLookup(double value);

        /// <summary>
        /// One sample's series: Values are laid out in the order of Range's offsets, as used by
        /// GetValueAt.
        /// </summary>
        private class Series
        {
            public ZTRange Range;
            public double[] Values;
        }

        /// <summary>
        /// Owners are compared by identity, so two distinct owners that compare equal still get
        /// separate IDs.
        /// </summary>
        private sealed class RefComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object a, object b) => ReferenceEquals(a, b);
            int IEqualityComparer<object>.GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static DataManager instance;
        /// <summary>
        /// Degree hints per measure name, static and locked on the dictionary itself, so all
        /// instances share them.
        /// </summary>
        private static readonly Dictionary<string, DegreeCombo> degreeHints = new Dictionary<string, DegreeCombo>();
        /// <summary>
        /// One-shot flag set by PreventLookupNextAccess and cleared by ConsumeLookupFlag.
        /// </summary>
        private static bool preventNext;

        /// <summary>Returned by the array lookups when no value is stored.</summary>
        public static readonly double[] MissingArrayValue = null;

        /// <summary>While set, label lookups of series values are skipped.</summary>
        public static bool PreventLookups;

        /// <summary>
        /// The shared store, made on first access.
        /// </summary>
        public static DataManager Instance => instance ?? (instance = new DataManager());

        /// <summary>
        /// Guards every instance table below. Monitor locks are reentrant, so methods holding it
        /// can call others that take it again.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Starts at 1, so assigned IDs are positive and -1 can mean "none". AcquireNewID and
        /// AcquireSampleID share this counter.
        /// </summary>
        private int nextID = 1;
        /// <summary>
        /// Owner key to ID, by reference; owners below is the reverse map, so both always hold the
        /// same key.
        /// </summary>
        private Dictionary<object, int> ids = new Dictionary<object, int>(new RefComparer());
        private Dictionary<int, object> owners = new Dictionary<int, object>();
        /// <summary>
        /// Per-name Measure metadata, created by Info.
        /// </summary>
        private Dictionary<string, Measure> infos = new Dictionary<string, Measure>();
        /// <summary>
        /// Stat values: measure name, then sample ID, to value.
        /// </summary>
        private Dictionary<string, Dictionary<int, double>> stats = new Dictionary<string, Dictionary<int, double>>();
        /// <summary>
        /// Series: measure name, then sample ID, to range and values.
        /// </summary>
        private Dictionary<string, Dictionary<int, Series>> series = new Dictionary<string, Dictionary<int, Series>>();
        /// <summary>
        /// Read-time value lookups per measure name, set by SetSeriesLookup.
        /// </summary>
        private Dictionary<string, SeriesValueLookup> lookups = new Dictionary<string, SeriesValueLookup>();
        /// <summary>
        /// Time stamps per sample ID, stored as copies.
        /// </summary>
        private Dictionary<int, double[]> timeStamps = new Dictionary<int, double[]>();
        /// <summary>
        /// Track heads per field ID, keyed by their label.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, Feature>> tracks = new Dictionary<Guid, Dictionary<int, Feature>>();
        /// <summary>
        /// Contact labels per (mask ID, field ID), without duplicates, in insertion order.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, List<int>> contactsByMask = new Dictionary<Tuple<Guid, Guid>, List<int>>();
        /// <summary>
        /// Shared ObjectLabels by name.
        /// </summary>
        private Dictionary<string, ObjectLabel> labels = new Dictionary<string, ObjectLabel>();
        private Dictionary<Guid, ObjectLabelManager> labelManagers = new Dictionary<Guid, ObjectLabelManager>();
        /// <summary>
        /// Decision label managers per field; ManagerOf prefers these to the ordinary ones.
        /// </summary>
        private Dictionary<Guid, ObjectLabelManager> decisionManagers = new Dictionary<Guid, ObjectLabelManager>();
        /// <summary>
        /// Cached pixel statistics per image, rebuilt when out of date.
        /// </summary>
        private Dictionary<Image, PixelStats> pixelStats = new Dictionary<Image, PixelStats>();
        /// <summary>
        /// Measure names in the order first stored while UpdateMostRecentMeasures is on.
        /// </summary>
        private List<string> mostRecent = new List<string>();

        public IModelManager ModelManager { get; set; }

        /// <summary>Whether newly stored measures are remembered in MostRecentMeasures.</summary>
        public bool UpdateMostRecentMeasures { get; set; } = true;

        /// <summary>
        /// The getter returns the list itself, so callers' changes show through. Setting null
        /// stores an empty list.
        /// </summary>
        public List<string> MostRecentMeasures
        {
            get { return mostRecent; }
            set { mostRecent = value ?? new List<string>(); }
        }

        /// <summary>Turns UpdateMostRecentMeasures off for its lifetime.</summary>
        public class IgnoreMostRecentMeasuresSection : IDisposable
        {
            /// <summary>
            /// The previous flag value, restored on Dispose, so nested sections restore correctly.
            /// The section always works on Instance.
            /// </summary>
            private readonly bool old;
            public IgnoreMostRecentMeasuresSection() { old = Instance.UpdateMostRecentMeasures; Instance.UpdateMostRecentMeasures = false; }
            public void Dispose() { Instance.UpdateMostRecentMeasures = old; }
        }

        #region Sample IDs
        /// <summary>
        /// A trajectory feature with a head maps to that head, so all of a track's points share the
        /// head's ID and measures.
        /// </summary>
        private static object Key(object owner)
        {
            var f = owner as Feature;
            return f != null && f.IsTrajectory && f.TrajectoryHead != null ? f.TrajectoryHead : owner;
        }

        /// <summary>
        /// A fresh number from the shared counter, bound to no owner.
        /// </summary>
        public int AcquireNewID()
        {
            lock (sync) return nextID++;
        }

        /// <summary>The sample ID of the owner, assigning a new one on first use (a track shares its head's).</summary>
        public int AcquireSampleID(object owner)
        {
            // A null owner gets -1 and nothing is recorded.
            if (owner == null) return -1;
            object key = Key(owner);
            lock (sync)
            {
                int id;
                // The lookup and the insert happen under one lock, so two threads asking for the
                // same owner get the same ID.
                if (ids.TryGetValue(key, out id)) return id;
                id = nextID++;
                ids[key] = id;
                // The reverse map stores the key, so GetOwner of a track's ID returns the head.
                owners[id] = key;
                return id;
            }
        }

        /// <summary>
        /// One ID per owner in order, assigning where needed; null owners give -1.
        /// </summary>
        public int[] AcquireSampleIDs<T>(IEnumerable<T> owners) => owners.Select(o => AcquireSampleID(o)).ToArray();

        /// <summary>The sample ID of the owner, or -1 when it has none.</summary>
        public int GetSampleID(object owner)
        {
            // Only reads; an owner never seen gets -1 and no ID.
            if (owner == null) return -1;
            lock (sync)
            {
                int id;
                return ids.TryGetValue(Key(owner), out id) ? id : -1;
            }
        }

        public int[] GetSampleIDs<T>(IEnumerable<T> owners) => owners.Select(o => GetSampleID(o)).ToArray();

        /// <summary>
        /// Null when the ID is unknown or its owner is not a T.
        /// </summary>
        public T GetOwner<T>(int id) where T : class
        {
            lock (sync)
            {
                object o;
                return owners.TryGetValue(id, out o) ? o as T : null;
            }
        }

        public Feature GetObject(int id) => GetOwner<Feature>(id);

        public T GetObject<T>(int id) where T : class => GetOwner<T>(id);

        public Feature GetFeatureObject(int id) => GetOwner<Feature>(id);

        /// <summary>
        /// Unknown IDs and non-feature owners are dropped, so the result can be shorter than ids;
        /// the order is kept.
        /// </summary>
        public Feature[] GetObjects(IEnumerable<int> ids) => ids.Select(GetObject).Where(f => f != null).ToArray();
        #endregion

        #region Storing measures
        /// <summary>
        /// Called with sync held. It creates the Measure on first use and only ever sets flags, so
        /// a name stored as both stat and series keeps both.
        /// </summary>
        private Measure Info(string name, bool isStat, bool isSeries)
        {
            Measure m;
            if (!infos.TryGetValue(name, out m)) infos[name] = m = new Measure(name);
            m.IsStat |= isStat;
            m.IsSeries |= isSeries;
            // The name joins the recent list once, at its first store while tracking is on.
            if (UpdateMostRecentMeasures && !mostRecent.Contains(name)) mostRecent.Add(name);
            return m;
        }

        /// <summary>
        /// A measure stored for a Field's ID becomes a field measure. The flag is never cleared
        /// here.
        /// </summary>
        private void MarkFov(Measure m, int id)
        {
            if (GetOwner<Field>(id) != null) m.ForFovs = true;
        }

        /// <summary>
        /// Overwrites any earlier value of that measure for that ID.
        /// </summary>
        public Measure AddStat(string name, int id, double value)
        {
            lock (sync)
            {
                Dictionary<int, double> d;
                if (!stats.TryGetValue(name, out d)) stats[name] = d = new Dictionary<int, double>();
                d[id] = value;
                Measure m = Info(name, true, false);
                MarkFov(m, id);
                return m;
            }
        }

        /// <summary>
        /// values must have at least as many entries as names; names[i] gets values[i].
        /// </summary>
        public Measure[] AddStats(string[] names, int id, double[] values)
        {
            var result = new Measure[names.Length];
            for (int i = 0; i < names.Length; i++) result[i] = AddStat(names[i], id, values[i]);
            return result;
        }

        /// <summary>
        /// ids and values are parallel. With no ids the measure is still registered, and the last
        /// stored Measure is returned.
        /// </summary>
        public Measure AddStats(string name, int[] ids, double[] values)
        {
            Measure m = null;
            for (int i = 0; i < ids.Length; i++) m = AddStat(name, ids[i], values[i]);
            return m ?? Info(name, true, false);
        }

        /// <summary>
        /// Stores values over a Z/T range. With replace the stored series is replaced; otherwise the
        /// new values are merged into it over the union of both ranges.
        /// </summary>
        public Measure AddSeries(string name, int id, ZTRange range, double[] values, bool replace = true)
        {
            // Without a range the values cover frames 0 to Length-1, e.g. 4 values cover frames
            // 0..3.
            if (range == null) range = GetFrameRange(0, values.Length);
            lock (sync)
            {
                Dictionary<int, Series> d;
                if (!series.TryGetValue(name, out d)) series[name] = d = new Dictionary<int, Series>();
                Series old;
                // The merge happens only when not replacing and a non-empty series exists.
                // Otherwise the new values simply take the slot.
                if (!replace && d.TryGetValue(id, out old) && !old.Range.IsEmpty)
                {
                    // Example: old frames 0..2 and new frames 2..4 give a union of 0..4. The old
                    // values are resampled onto it with NaN where they had none, then the new
                    // values are merged in over their range.
                    ZTRange union = old.Range.GetUnion(range);
                    double[] merged = ZTRange.Resample(old.Values, old.Range, union, double.NaN);
                    merged = ZTRange.Merge(values, range, merged, union, double.NaN);
                    d[id] = new Series { Range = union, Values = merged };
                }
                else d[id] = new Series { Range = range, Values = (double[])values.Clone() };
                Measure m = Info(name, false, true);
                MarkFov(m, id);
                return m;
            }
        }

        /// <summary>
        /// Stores first, then sets the degree on the measure shared by all samples of that name.
        /// </summary>
        public Measure AddSeries(string name, int id, ZTRange range, double[] values, bool replace, DegreeCombo degree)
        {
            Measure m = AddSeries(name, id, range, values, replace);
            m.Degree = degree;
            return m;
        }

        /// <summary>
        /// Assigns the owner an ID when it has none.
        /// </summary>
        public Measure AddSeries(string name, object owner, ZTRange range, double[] values, bool replace = true)
            => AddSeries(name, AcquireSampleID(owner), range, values, replace);

        /// <summary>One value at time frame t.</summary>
        public Measure AddSeries(string name, int id, int t, double value, bool replace = true)
        {
            // Stores a one-value series on the single frame t at Z 0.
            return AddSeries(name, id, GetSingleFrameRange(t), new[] { value }, replace);
        }

        /// <summary>
        /// values[sample + 1, frame, measure]: the series of each measure for each sample, over
        /// ranges[sample] (or the last range given for the rest); row 0 is left unused, as the
        /// callers fill rows 1..n for ids[0..n-1].
        /// </summary>
        public void AddSeries(string[] names, int[] ids, ZTRange[] ranges, double[,,] values, bool replace)
        {
            // Row s+1 holds ids[s]. The loop ends at the last id or the last row. Example: 3 ids
            // with 3 rows store ids[0] and ids[1] from rows 1 and 2.
            for (int s = 0; s < ids.Length && s + 1 < values.GetLength(0); s++)
            {
                // Samples past the end of ranges reuse the last one, so ranges must hold at least
                // one entry.
                ZTRange range = ranges[Math.Min(s, ranges.Length - 1)];
                // The frame count is capped by the range. Example: 10 frames in values with a
                // range of Count 6 store 6 values; a null range keeps all 10.
                int frames = Math.Min(values.GetLength(1), range == null ? values.GetLength(1) : range.Count);
                for (int n = 0; n < names.Length; n++)
                {
                    var series = new double[frames];
                    for (int f = 0; f < frames; f++) series[f] = values[s + 1, f, n];
                    AddSeries(names[n], ids[s], range, series, replace);
                }
            }
        }

        /// <summary>values[frame, measure]: the series of each measure for one sample over the range.</summary>
        public void AddSeries(IList<string> names, int id, ZTRange range, double[,] values, bool replace = true)
        {
            // Column n of values becomes the series of names[n]; values must have at least
            // names.Count columns.
            for (int n = 0; n < names.Count; n++)
            {
                var series = new double[values.GetLength(0)];
                for (int f = 0; f < series.Length; f++) series[f] = values[f, n];
                AddSeries(names[n], id, range, series, replace);
            }
        }

        /// <summary>Joins the columns of two sample-by-measure tables (and their names).</summary>
        public static void CombineSeries(string[] names1, string[] names2, double[,] values1, double[,] values2,
                                         ref string[] names, ref double[,] values)
        {
            // Without a second table the first names and values are passed through as they are,
            // not copied.
            if (names2 == null || values2 == null) { names = names1; values = values1; return; }
            // The result has as many rows as the longer table, and the shorter is padded with NaN.
            // Example: 3×2 and 5×1 give 5×3, with rows 3 and 4 NaN in columns 0 and 1.
            int rows = Math.Max(values1.GetLength(0), values2.GetLength(0));
            int c1 = values1.GetLength(1), c2 = values2.GetLength(1);
            var result = new double[rows, c1 + c2];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < c1 + c2; c++)
                    result[r, c] = c < c1 ? (r < values1.GetLength(0) ? values1[r, c] : double.NaN)
                                          : (r < values2.GetLength(0) ? values2[r, c - c1] : double.NaN);
            names = names1.Concat(names2).ToArray();
            values = result;
        }

        /// <summary>
        /// A null lookup removes the registered one, so values read back as stored.
        /// </summary>
        public void SetSeriesLookup(string name, SeriesValueLookup lookup)
        {
            lock (sync)
            {
                if (lookup == null) lookups.Remove(name); else lookups[name] = lookup;
            }
        }

        /// <summary>
        /// Creates Measure info for unknown names. Like any Info call, this can add them to the
        /// recent list.
        /// </summary>
        public void MarkAsFieldMeasures(IEnumerable<string> names)
        {
            lock (sync) foreach (string n in names) Info(n, false, false).ForFovs = true;
        }
        #endregion

        #region Reading measures
        /// <summary>
        /// PreventLookups is tested first, so while it is set the one-shot flag stays pending.
        /// Otherwise the flag is consumed by this read, whether or not a lookup exists for the
        /// name.
        /// </summary>
        private double Lookup(string name, double v)
        {
            SeriesValueLookup lookup;
            if (!PreventLookups && !ConsumeLookupFlag() && lookups.TryGetValue(name, out lookup)) return lookup(v);
            return v;
        }

        /// <summary>
        /// Null when the name or the ID has no series; called with sync held.
        /// </summary>
        private Series FindSeries(string name, int id)
        {
            Dictionary<int, Series> d;
            Series s;
            return series.TryGetValue(name, out d) && d.TryGetValue(id, out s) ? s : null;
        }

        /// <summary>
        /// The same read without the range.
        /// </summary>
        public double[] GetSeries(string name, int id)
        {
            ZTRange range;
            return GetSeries(name, id, out range);
        }

        /// <summary>The stored series and its range; MissingArrayValue (and an empty range) when there is none.</summary>
        public double[] GetSeries(string name, int id, out ZTRange range)
        {
            lock (sync)
            {
                // A null name finds neither a series nor a stat.
                Series s = name == null ? null : FindSeries(name, id);
                Dictionary<int, double> d; double v;
                // A statistic reads as one value without a range (callers take [0] when the range is null).
                if (s == null && name != null && stats.TryGetValue(name, out d) && d.TryGetValue(id, out v)) { range = null; return new[] { v }; }
                // Nothing stored gives ZTRange.Empty and MissingArrayValue. A stat instead gives a
                // null range, so the two cases can be told apart.
                if (s == null) { range = ZTRange.Empty; return MissingArrayValue; }
                range = s.Range;
                // A new array with each value passed through Lookup, so callers never hold the
                // stored values.
                return s.Values.Select(v => Lookup(name, v)).ToArray();
            }
        }

        /// <summary>As GetSeries, returning missing (the same array) when there is no such series.</summary>
        public double[] GetSeries(string name, int id, out ZTRange range, double[] missing)
        {
            // The missing array itself is returned, not a copy.
            return GetSeries(name, id, out range) ?? missing;
        }

        public double[] GetSeries(string name, object owner) => GetSeries(name, GetSampleID(owner));

        public double[] GetSeries(string name, object owner, out ZTRange range) => GetSeries(name, GetSampleID(owner), out range);

        /// <summary>The feature's series; range is replaced by the series' range.</summary>
        public double[] GetSeries(string name, Feature owner, ref ZTRange range) => GetSeries(name, GetSampleID(owner), out range);

        /// <summary>
        /// Reads stats only; a series of that name is not consulted.
        /// </summary>
        public double GetValue(string name, int id, double missing)
        {
            lock (sync)
            {
                Dictionary<int, double> d;
                double v;
                if (name != null && stats.TryGetValue(name, out d) && d.TryGetValue(id, out v)) return v;
                return missing;
            }
        }

        /// <summary>
        /// NaN when the owner has no such stat.
        /// </summary>
        public double GetValue(string name, object owner) => GetValue(name, GetSampleID(owner), double.NaN);

        /// <summary>The series value at (z, t); for a stat the stat itself; else missing.</summary>
        public double GetValueAt(string name, int id, double missing, int z, int t)
        {
            // A series takes precedence over a stat of the same name for this ID.
            lock (sync)
            {
                Series s = name == null ? null : FindSeries(name, id);
                if (s != null)
                {
                    // A frame outside the series' range reads as missing rather than falling back
                    // to a stat.
                    if (!s.Range.Overlaps(z, t)) return missing;
                    int i = s.Range.GetOffset(z, t);
                    // The offset is bounds-checked, so a range longer than its values gives
                    // missing rather than throwing.
                    return i >= 0 && i < s.Values.Length ? Lookup(name, s.Values[i]) : missing;
                }
            }
            // Without a series the stat is read, after the lock has been left.
            return GetValue(name, id, missing);
        }

        public double GetValueAt(string name, int id, int z, int t) => GetValueAt(name, id, double.NaN, z, t);

        /// <summary>
        /// One value per name, in the order of names.
        /// </summary>
        public double[] GetValuesAt(IList<string> names, int id, double missing, int z, int t)
            => names.Select(n => GetValueAt(n, id, missing, z, t)).ToArray();

        public double[] GetValuesAt(IList<string> names, int id, int z, int t) => GetValuesAt(names, id, double.NaN, z, t);

        public double[] GetValues(string name, int[] ids) => GetValues(name, ids, double.NaN);

        /// <summary>
        /// One value per ID, in the order of ids.
        /// </summary>
        public double[] GetValues(string name, int[] ids, double missing) => ids.Select(i => GetValue(name, i, missing)).ToArray();

        /// <summary>The stats of one sample in the order of names; -1 for a measure it does not have.</summary>
        public double[] GetValues(IEnumerable<string> names, int id) => names.Select(n => GetValue(n, id, -1)).ToArray();

        public double[] GetValues(IEnumerable<string> names, object owner) => GetValues(names, GetSampleID(owner));

        /// <summary>
        /// Names that have a value for at least one of the IDs. Unsorted, they come in dictionary
        /// order; sorted, they are case-insensitive under the current culture.
        /// </summary>
        private string[] Measures<TV>(Dictionary<string, Dictionary<int, TV>> table, IEnumerable<int> ids, bool sorted)
        {
            var set = new HashSet<int>(ids);
            lock (sync)
            {
                var names = table.Where(kv => kv.Value.Keys.Any(set.Contains)).Select(kv => kv.Key);
                return (sorted ? names.OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase) : names).ToArray();
            }
        }

        public string[] GetSeriesMeasures(int id, bool sorted = false) => Measures(series, new[] { id }, sorted);

        public string[] GetSeriesMeasures(int[] ids, bool sorted = false) => Measures(series, ids, sorted);

        public string[] GetSeriesMeasures(object owner, bool sorted = false) => GetSeriesMeasures(GetSampleID(owner), sorted);

        public string[] GetStatMeasures(int id, bool sorted = false) => Measures(stats, new[] { id }, sorted);

        public string[] GetStatMeasures(int[] ids, bool sorted = false) => Measures(stats, ids, sorted);

        public string[] GetStatMeasures(object owner, bool sorted = false) => GetStatMeasures(GetSampleID(owner), sorted);

        public string[] GetAllMeasures(int[] ids, bool sorted = false)
        {
            // Union drops a name that is both a stat and a series, so it appears once.
            var all = GetStatMeasures(ids).Union(GetSeriesMeasures(ids));
            return (sorted ? all.OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase) : all).ToArray();
        }

        public string[] GetAllMeasures(int id, bool sorted = false) => GetAllMeasures(new[] { id }, sorted);

        public string[] GetAllMeasures(object owner, bool sorted = false) => GetAllMeasures(GetSampleID(owner), sorted);

        public string[] GetAllMeasures<T>(T[] owners, bool sorted) where T : class => GetAllMeasures(GetSampleIDs(owners), sorted);

        public Measure[] GetMeasuresFromIDs(int[] ids)
        {
            // Names lacking info get a Measure built from the tables, which can also add them to
            // the recent list.
            lock (sync) return GetAllMeasures(ids).Select(n => infos.ContainsKey(n) ? infos[n] : Info(n, stats.ContainsKey(n), series.ContainsKey(n))).ToArray();
        }

        /// <summary>Known measures that are (or are not) field measures.</summary>
        public IEnumerable<string> FindMeasures(bool forFovs)
        {
            // The list is built under the lock, so callers get a snapshot.
            lock (sync) return infos.Values.Where(m => m.ForFovs == forFovs).Select(m => m.Name).ToList();
        }

        public Measure GetInfo(string name)
        {
            lock (sync)
            {
                Measure m;
                return name != null && infos.TryGetValue(name, out m) ? m : null;
            }
        }

        /// <summary>
        /// False for unknown names.
        /// </summary>
        public bool IsSeries(string name) { var m = GetInfo(name); return m != null && m.IsSeries; }

        public bool IsFieldMeasure(string name) { var m = GetInfo(name); return m != null && m.ForFovs; }

        public bool IsClassificationMeasure(string name) { var m = GetInfo(name); return m != null && m.ForClassifying; }
        #endregion

        #region Removing
        /// <summary>
        /// Drops the series of every sample and its lookup. The info goes too unless a stat of that
        /// name exists; then only IsSeries is cleared.
        /// </summary>
        public void RemoveSeries(string name)
        {
            lock (sync)
            {
                series.Remove(name);
                lookups.Remove(name);
                if (!stats.ContainsKey(name)) infos.Remove(name);
                else infos[name].IsSeries = false;
            }
        }

        /// <summary>Removes one measure of one sample.</summary>
        public void Remove(int id, string name)
        {
            // The measure info stays even when no sample has the measure any more.
            lock (sync)
            {
                Dictionary<int, double> s;
                Dictionary<int, Series> d;
                if (stats.TryGetValue(name, out s)) s.Remove(id);
                if (series.TryGetValue(name, out d)) d.Remove(id);
            }
        }

        /// <summary>Removes every measure and the time stamps of a sample.</summary>
        public void Remove(int id)
        {
            // The ID stays assigned to its owner; only its data go.
            lock (sync)
            {
                foreach (var s in stats.Values) s.Remove(id);
                foreach (var d in series.Values) d.Remove(id);
                timeStamps.Remove(id);
            }
        }

        /// <summary>Forgets the owner: its measures, its sample ID, and for a track its lookup entry.</summary>
        public void Remove(object owner)
        {
            // An owner without an ID is ignored.
            int id = GetSampleID(owner);
            if (id < 0) return;
            Remove(id);
            lock (sync)
            {
                // Key is used again, so a track point removes its head's mapping.
                ids.Remove(Key(owner));
                owners.Remove(id);
            }
            var f = Key(owner) as Feature;
            // The track lookup entry is removed only when it still points to this head, so another
            // track now holding that label is kept.
            if (f != null && f.IsTrajectory && f.Field != null && GetTrackByLabel(f.Field.ID, f.Label) == f) RemoveTrackByLabel(f.Field.ID, f.Label);
        }

        /// <summary>
        /// Label stores and managers are kept, and nextID is not reset, so IDs issued later never
        /// repeat earlier ones.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                stats.Clear(); series.Clear(); infos.Clear(); lookups.Clear(); timeStamps.Clear();
                tracks.Clear(); contactsByMask.Clear(); pixelStats.Clear(); mostRecent.Clear();
                ids.Clear(); owners.Clear();
            }
        }

        /// <summary>
        /// Also clears the labels and label managers. The instance stays usable, and Instance keeps
        /// returning it.
        /// </summary>
        public void Dispose()
        {
            Clear();
            lock (sync) { labelManagers.Clear(); decisionManagers.Clear(); labels.Clear(); }
        }
        #endregion

        #region Degrees and ranges
        /// <summary>
        /// A null name is ignored, and a null degree is stored as Empty.
        /// </summary>
        public static void SetDegreeHint(string name, DegreeCombo degree)
        {
            if (name == null) return;
            lock (degreeHints) degreeHints[name] = degree ?? DegreeCombo.Empty;
        }

        public static DegreeCombo GetDegreeHint(string name)
        {
            if (name == null) return DegreeCombo.Empty;
            lock (degreeHints)
            {
                DegreeCombo d;
                return degreeHints.TryGetValue(name, out d) ? d : DegreeCombo.Empty;
            }
        }

        /// <summary>
        /// A registered measure's own degree wins over any hint of the same name.
        /// </summary>
        public DegreeCombo GetDegree(string name)
        {
            var m = GetInfo(name);
            return m != null ? m.Degree : GetDegreeHint(name);
        }

        /// <summary>Degree of op(x): squaring doubles the exponents; exponential and logarithm are dimensionless.</summary>
        public static DegreeCombo ResolveLogOpDegree(Degree op, DegreeCombo degree)
        {
            if (degree == null) return DegreeCombo.Empty;
            switch (op)
            {
                case Degree.Square:
                    return DegreeCombo.FromExponent(degree.Distance.Exponent * 2, degree.Time.Exponent * 2);
                case Degree.Cube:
                    return DegreeCombo.FromExponent(degree.Distance.Exponent * 3, degree.Time.Exponent * 3);
                case Degree.PowE:
                case Degree.LogE:
                    return DegreeCombo.Empty;
                default:
                    return degree;
            }
        }

        /// <summary>The T range of count frames starting at start (the Z range with tAxis false).</summary>
        public static ZTRange GetFrameRange(int start, int count, bool tAxis = true)
        {
            return tAxis ? new ZTRange(0, start, 0, start + count - 1, 1, 1) : new ZTRange(start, 0, start + count - 1, 0, 1, 1);
        }

        public static ZTRange GetSingleFrameRange(int z, int t) => new ZTRange(z, t, z, t, 1, 1);

        public static ZTRange GetSingleFrameRange(int t) => GetSingleFrameRange(0, t);

        /// <summary>
        /// Static, so the next lookup read of any instance is affected.
        /// </summary>
        public static void PreventLookupNextAccess() { preventNext = true; }

        /// <summary>Reads and clears the one-shot flag set by PreventLookupNextAccess.</summary>
        public static bool ConsumeLookupFlag()
        {
            bool v = preventNext;
            preventNext = false;
            return v;
        }
        #endregion

        #region Time stamps
        /// <summary>
        /// Replaces earlier stamps of the ID with a copy; null stamps throw.
        /// </summary>
        public void AddTimeStamps(int id, double[] stamps)
        {
            lock (sync) timeStamps[id] = (double[])stamps.Clone();
        }

        public void AddTimeStamps(object owner, double[] stamps) => AddTimeStamps(AcquireSampleID(owner), stamps);

        /// <summary>Clock times become seconds after the first one.</summary>
        public void AddTimeStamps(int id, DateTime[] stamps)
        {
            // Example: 10:00:00, 10:00:30, 10:01:30 give 0, 30, 90. An empty array gives an empty
            // result, because stamps[0] is never read.
            AddTimeStamps(id, stamps.Select(s => (s - stamps[0]).TotalSeconds).ToArray());
        }

        public void AddTimeStamps(object owner, DateTime[] stamps) => AddTimeStamps(AcquireSampleID(owner), stamps);

        /// <summary>
        /// Returns the stored array itself, or null.
        /// </summary>
        public double[] GetTimeStamps(int id)
        {
            lock (sync)
            {
                double[] s;
                return timeStamps.TryGetValue(id, out s) ? s : null;
            }
        }

        /// <summary>The stamps of the field; without stored stamps, the default ones when given.</summary>
        public double[] GetTimeStamps(Field fov, double[] defaultStamps)
        {
            // A field without an ID or stamps gives defaultStamps, which may be null.
            int id = GetSampleID(fov);
            return (id >= 0 ? GetTimeStamps(id) : null) ?? defaultStamps;
        }

        public void RemoveTimeStamps(int id)
        {
            lock (sync) timeStamps.Remove(id);
        }

        /// <summary>Time step suggested by the stamps: the median of the differences (0 for fewer than two stamps).</summary>
        public static double SuggestTimeStep(double[] stamps)
        {
            if (stamps == null || stamps.Length < 2) return 0;
            var d = new double[stamps.Length - 1];
            for (int i = 1; i < stamps.Length; i++) d[i - 1] = stamps[i] - stamps[i - 1];
            Array.Sort(d);
            return d.Length % 2 == 1 ? d[d.Length / 2] : (d[d.Length / 2 - 1] + d[d.Length / 2]) / 2;
        }

        /// <summary>Time step for two sets of stamps joined together.</summary>
        public static double SuggestTimeStep(double[] stamps, double[] otherStamps)
        {
            // Zero counts as "no estimate". Example: 2 and 4 give 3; 0 and 4 give 4.
            double a = SuggestTimeStep(stamps), b = SuggestTimeStep(otherStamps);
            return a == 0 ? b : b == 0 ? a : (a + b) / 2;
        }

        /// <summary>Sets the field's T resolution from its stamps.</summary>
        public void ApplyTimeStampsToFovCalibration(Field fov)
        {
            // Nothing changes without a positive step. A default time unit becomes seconds, as the
            // DateTime stamps are seconds; any other unit is kept.
            double step = SuggestTimeStep(GetTimeStamps(fov, null));
            if (step > 0) fov.SetBaseRes(fov.BaseRes.TUnit == TimeUnit.Default ? TimeUnit.Seconds : fov.BaseRes.TUnit, step);
        }

        /// <summary>"t = value unit" of frame t, from its stamp or else from the T resolution.</summary>
        public string GetTMetadataString(Field fov, int t)
        {
            // A null field gives an empty string.
            if (fov == null) return string.Empty;
            double[] stamps = GetTimeStamps(fov, null);
            // Stamps count from the first one. Example: stamps 5, 7, 9 at t = 2 give 4. Without a
            // stamp for t, the value is t times the T resolution.
            double value = stamps != null && t >= 0 && t < stamps.Length ? stamps[t] - stamps[0] : t * fov.BaseRes.TRes;
            return CalcuateTimeStringForTitle(fov.BaseRes.TUnit, value);
        }

        /// <summary>
        /// At most three decimals, e.g. 1.5 prints as "1.5" and 2 as "2". The unit is omitted when
        /// its abbreviation is empty.
        /// </summary>
        public string CalcuateTimeStringForTitle(TimeUnit unit, double value)
        {
            string abbrev = FourRes.Abbreviate(unit);
            return abbrev.Length == 0 ? "t = " + value.ToString("0.###") : "t = " + value.ToString("0.###") + " " + abbrev;
        }
        #endregion

        #region Tracks and contacts
        /// <summary>Makes the track findable by its field and label; generateLabel gives it a new label unique in the field.</summary>
        public void AddTrackToLookup(Feature head, bool generateLabel)
        {
            // A head without a field is ignored.
            if (head == null || head.Field == null) return;
            lock (sync)
            {
                Dictionary<int, Feature> d;
                if (!tracks.TryGetValue(head.Field.ID, out d)) tracks[head.Field.ID] = d = new Dictionary<int, Feature>();
                // A label is generated on request or when the head has none (≤ 0). It is one more
                // than the largest label in the field, e.g. labels 2 and 7 give 8, and 1 for the
                // first.
                if (generateLabel || head.Label <= 0)
                    head.Label = d.Count == 0 ? 1 : Math.Max(d.Keys.Max(), 0) + 1;
                // Overwrites any other head already registered under this label in the field.
                d[head.Label] = head;
            }
        }

        public IModel GetTrackByLabel(Guid fovID, int label)
        {
            lock (sync)
            {
                Dictionary<int, Feature> d;
                Feature f;
                // Null when the field or the label is unknown.
                return tracks.TryGetValue(fovID, out d) && d.TryGetValue(label, out f) ? f : null;
            }
        }

        public bool RemoveTrackByLabel(Guid fovID, int label)
        {
            lock (sync)
            {
                Dictionary<int, Feature> d;
                return tracks.TryGetValue(fovID, out d) && d.Remove(label);
            }
        }

        /// <summary>
        /// A contact label is added once per (mask, field) pair.
        /// </summary>
        public void AddContactIDToMask(Guid maskID, int contactLabel, Guid fovID)
        {
            lock (sync)
            {
                var key = Tuple.Create(maskID, fovID);
                List<int> list;
                if (!contactsByMask.TryGetValue(key, out list)) contactsByMask[key] = list = new List<int>();
                if (!list.Contains(contactLabel)) list.Add(contactLabel);
            }
        }

        public int[] GetContactIDsByMask(Guid maskID, Guid fovID)
        {
            lock (sync)
            {
                List<int> list;
                // A copy, or an empty array when the pair has none.
                return contactsByMask.TryGetValue(Tuple.Create(maskID, fovID), out list) ? list.ToArray() : new int[0];
            }
        }
        #endregion

        #region Labels
        /// <summary>
        /// Fourteen colours, reused in cycles by GetLabelColor.
        /// </summary>
        private static readonly Color[] labelColors =
        {
            Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan, Color.Orange,
            Color.Purple, Color.Brown, Color.Pink, Color.Olive, Color.Teal, Color.Navy, Color.Maroon
        };

        /// <summary>The i-th colour of the label palette (cycling), counted from the end when reversed.</summary>
        public static Color GetLabelColor(int i, bool reverse = false)
        {
            // Any integer maps into the palette, negatives too. Example: i = 15 gives index 1
            // (Lime) and i = -1 gives index 13 (Maroon). Reversed, i = 15 gives index 12 (Navy).
            int n = labelColors.Length;
            int k = ((i % n) + n) % n;
            return labelColors[reverse ? n - 1 - k : k];
        }

        /// <summary>The shared label of that name, made on first use with the next palette colour.</summary>
        public ObjectLabel AcquireLabel(string name)
        {
            lock (sync)
            {
                ObjectLabel l;
                // The colour index is the number of labels so far, so the 15th new label reuses
                // Red.
                if (!labels.TryGetValue(name, out l)) labels[name] = l = new ObjectLabel(name, GetLabelColor(labels.Count));
                return l;
            }
        }

        public ObjectLabel AcquireLabel(string name, Color color)
        {
            lock (sync)
            {
                ObjectLabel l;
                // An existing label keeps its colour; the given colour is used only for a new one.
                if (!labels.TryGetValue(name, out l)) labels[name] = l = new ObjectLabel(name, color);
                return l;
            }
        }

        /// <summary>The shared label with the same name; the given one becomes shared when new.</summary>
        public ObjectLabel AcquireLabel(ObjectLabel label)
        {
            lock (sync)
            {
                ObjectLabel l;
                // When a label of that name exists, it is returned and the given object is not
                // stored.
                if (!labels.TryGetValue(label.Name, out l)) labels[label.Name] = l = label;
                return l;
            }
        }

        public string[] GetLabelNames()
        {
            // A snapshot of the names, made under the lock.
            lock (sync) return labels.Keys.ToArray();
        }

        /// <summary>
        /// Null for a missing feature or field. The decision manager wins over the label manager of
        /// the same field.
        /// </summary>
        private ObjectLabelManager ManagerOf(Feature f)
        {
            if (f == null || f.Field == null) return null;
            ObjectLabelManager m;
            lock (sync)
                return decisionManagers.TryGetValue(f.Field.ID, out m) || labelManagers.TryGetValue(f.Field.ID, out m) ? m : null;
        }

        /// <summary>The label given to the sample's object, by the decision labels first, else by the field's labels.</summary>
        public ObjectLabel GetObjectLabel(int id)
        {
            // Null when the ID has no feature or the field has no manager.
            Feature f = GetObject(id);
            var m = ManagerOf(f);
            return m == null ? null : m.GetLabel(f);
        }

        /// <summary>The object's label, and the label template of the manager that gave it (null without one).</summary>
        public ObjectLabel GetObjectLabel(int id, out LabelTemplate template)
        {
            Feature f = GetObject(id);
            var manager = ManagerOf(f);
            // Template and label come from the same manager, the one ManagerOf chose.
            template = manager == null ? null : manager.LabelTmpl;
            return manager == null ? null : manager.GetLabel(f);
        }

        public bool HasLabels(Field fov)
        {
            if (fov == null) return false;
            lock (sync)
            {
                ObjectLabelManager m;
                // True when either manager of the field has at least one entry in its label table.
                return (labelManagers.TryGetValue(fov.ID, out m) && m.LabelTable.Count > 0) ||
                       (decisionManagers.TryGetValue(fov.ID, out m) && m.LabelTable.Count > 0);
            }
        }

        /// <summary>The field's label manager, made on first use.</summary>
        public ObjectLabelManager GetLabelManager(Field fov)
        {
            if (fov == null) return null;
            lock (sync)
            {
                ObjectLabelManager m;
                // Made on first request; GetDecisionLabelManager, by contrast, never makes one.
                if (!labelManagers.TryGetValue(fov.ID, out m)) labelManagers[fov.ID] = m = new ObjectLabelManager();
                return m;
            }
        }

        /// <summary>The field's decision label manager, or null when none was added.</summary>
        public ObjectLabelManager GetDecisionLabelManager(Field fov)
        {
            if (fov == null) return null;
            lock (sync)
            {
                ObjectLabelManager m;
                return decisionManagers.TryGetValue(fov.ID, out m) ? m : null;
            }
        }

        public void AddDecisionLabelManager(Field fov, ObjectLabelManager manager)
        {
            // Replaces any decision manager of the field; fov must not be null.
            lock (sync) decisionManagers[fov.ID] = manager;
        }

        public bool RemoveDecisionLabelManager(Field fov)
        {
            // False for a null field or when none was registered.
            lock (sync) return fov != null && decisionManagers.Remove(fov.ID);
        }

        public bool RemoveLabelManager(Field fov)
        {
            lock (sync) return fov != null && labelManagers.Remove(fov.ID);
        }

        /// <summary>Forgets every label store of the field: its managers, tracks and contact ids.</summary>
        public void RemoveFieldLabelStorage(Guid fovID)
        {
            lock (sync)
            {
                labelManagers.Remove(fovID);
                decisionManagers.Remove(fovID);
                tracks.Remove(fovID);
                // The matching keys are copied to a list first, because removing while enumerating
                // Keys would throw. Measures and sample IDs are left alone.
                foreach (var k in contactsByMask.Keys.Where(k => k.Item2 == fovID).ToList()) contactsByMask.Remove(k);
            }
        }

        /// <summary>Removes the field's subsets (models holding its objects) and its label managers.</summary>
        public void DeleteSubsetsAndLabelManagers(Field fov)
        {
            if (fov == null) return;
            // The subsets are copied to a list before removal from the owner. A subset with any
            // object in this field is removed whole.
            if (fov.Owner != null)
                foreach (Subset s in fov.Owner.GetObjects(typeof(Subset)).OfType<Subset>().ToList())
                    if (s.Objects.Any(o => o.Field == fov)) fov.Owner.Remove(s);
            RemoveLabelManager(fov);
            RemoveDecisionLabelManager(fov);
        }
        #endregion

        #region Pixel statistics
        public PixelStats GetPixelStats(Image image)
        {
            if (image == null) return null;
            lock (sync)
            {
                PixelStats s;
                // Statistics are built on first request, and rebuilt when the cached ones are out
                // of date.
                if (!pixelStats.TryGetValue(image, out s) || s.OutOfDate) pixelStats[image] = s = new PixelStats(image);
                return s;
            }
        }

        public void ImportPixelStats(PixelStats stats)
        {
            if (stats == null || stats.Image == null) return;
            // Replaces any cached statistics of that image.
            lock (sync) pixelStats[stats.Image] = stats;
        }

        /// <summary>
        /// Example: max 200 gives ceil(log2 201) = 8 and so 255; max 255 also gives 255; max 256
        /// gives 511. A max of 0 or less gives 0.
        /// </summary>
        private static int DeviceMaxOf(int max) => max <= 0 ? 0 : (int)Math.Min(uint.MaxValue, (1L << (int)Math.Ceiling(Math.Log(max + 1, 2))) - 1);

        /// <summary>The device range guessed from the brightest pixel: the smallest 2^n - 1 holding it (0 if unknown).</summary>
        public int GuessDeviceMax(Image image)
        {
            var s = GetPixelStats(image);
            return s == null ? 0 : DeviceMaxOf(s.GetMax());
        }

        public int GuessDeviceMax(Image image, int z, int t)
        {
            var s = GetPixelStats(image);
            if (s == null) return 0;
            // The statistics of plane (z, t) are updated before its maximum is read.
            s.Update(z, t);
            return DeviceMaxOf(s.GetMax(z, t));
        }
        #endregion
    }
}
