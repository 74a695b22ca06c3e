using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Allocates, manages and attempts to optimize use of image data.
    /// </summary>
    /// <remarks> 
    /// <para> 
    /// Images are added to the store as frame sets, gray scale images with 
    /// one or more planes that can be sequenced along several axes.
    /// </para><para> 
    /// The manager assigns images IDs that may be used to retrieve and 
    /// manipulate them.
    /// </para><para> 
    /// Once in the store, images may be bound to copy-on-write history links 
    /// in order to support undo/redo saves.
    /// </para><para> 
    /// The manager's cached frame store will overflow to disk when a
    /// session folder is assigned. Its frame allocations use storage
    /// files that are opened and closed as needed.
    /// </para>
    /// </remarks>
    public class FrameManager : MTDisposableBase
    {
        internal readonly LogMessenger Log = new LogMessenger("FrameManager");

        #region Setup/admin

        /// <summary>
        /// Frame manager singleton.
        /// </summary>
        public static FrameManager Default { get { return lazy.Value; } }
        /// <summary>
        /// Lazy creates the singleton once, on first access to Default.
        /// </summary>
        private static readonly Lazy<FrameManager> lazy =
            new Lazy<FrameManager>(() => { return new FrameManager(); });

        internal static LogMessenger Msg = new LogMessenger("FrameManager");

        /// <summary>
        /// Static counters are shared by every FrameManager instance, so IDs, store numbers and
        /// addresses are unique across the process. All three start at 1.
        /// </summary>
        private static long NextID = 1, NextStore = 1, NextAddr = 1;
        internal FrameCache Buffer;

        /// <summary>
        /// Config options for the frame manager.
        /// </summary>
        public FrameManagerConfig Config { get; internal set; }
        private DirectoryInfo Folder;
        private long savesWorstCase = 0L;

        /// <summary> 
        /// Instantiates a new image bank for the application.
        /// </summary>
        public FrameManager()
        {
            Config = new FrameManagerConfig { Manager = this };
            Buffer = new FrameCache(this);
        }

        /// <summary>
        /// Errors are swallowed so disposal always completes.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                Clear();
                Folder.TryDeleteAll();
                Folder = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the image bank of all content, clears the image cache
        /// and deletes all disk storage allocated to frame histories.
        /// </summary>
        /// <remarks>Do not use this method unless certain the manager is no 
        /// longer needed. Outstanding references to frame stores may not 
        /// function as expected after calling this method.</remarks>
        public void ForceCleanup() { Cleanup(); }

        #endregion

        #region Accessors

        /// <summary> 
        /// Provides the next available storage file path.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal String GetNextPath()
        {
            // Disk paths are allowed only when a session folder is configured.
            if (Config.SessionFolder == null)
                throw new StorageException(
                    "Frame manager attempted disk write in memory only mode");

            // The folder is created lazily, on the first disk write.
            if (Folder == null)
            {
                try
                {
                    var dir = new DirectoryInfo(Config.SessionFolder);
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                    Folder = dir;
                }
                catch (Exception e)
                {
                    throw new StorageException(
                        "Unable to create frame manager session folder", 
                        e,
                        Config.SessionFolder);
                }
            }

            long id = GetNextStore();
            return Path.Combine(Folder.FullName, id.ToString());
        }

        /// <summary> 
        /// Provides the next available frame address range.
        /// </summary>
        internal long GetNextAddress(Int32 frames)
        {
            // Reserves a contiguous block and returns its start. For example, with NextAddr at 5,
            // reserving 3 frames returns 5 and leaves NextAddr at 8.
            return Interlocked.Add(ref NextAddr, frames) - frames; 
        }
        
        internal long GetNextStore() { return Interlocked.Increment(ref NextStore) - 1; }

        internal long GetNextID() {  return Interlocked.Increment(ref NextID) - 1; }

        /// <summary>
        /// Provides the count of images currently contained by the manager.
        /// </summary>
        public Int32 ImageCount { get { return images.Count; } }
        private Dictionary<long, FrameSet> images = new Dictionary<long, FrameSet>();
        private LinkedList<FrameState> saves = new LinkedList<FrameState>();

        /// <summary>
        /// Provides the ID of the latest version created.
        /// </summary>
        public long CurrentVersion { get { return Version; } }
        internal long Version = 1L;

        /// <summary>
        /// Provides the number of image data in RAM cache.
        /// </summary>
        public long BufferCount { get { return Buffer.Count; } }

        /// <summary>
        /// Provides the number of bytes of image data in RAM cache.
        /// </summary>
        public long BufferBytes { get { return Buffer.Total; } }

        /// <summary>
        /// Gets a value indicating if the given ID is registered.
        /// </summary>
        public bool Contains(long id)
        {
            return images.ContainsKey(id);
        }

        /// <summary>
        /// Gets the frame set registered to the given ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FrameSet GetFrameSet(long id)
        {
            FrameSet o;
            return images.TryGetValue(id, out o) ? o : null;
        }

        /// <summary>
        /// Gets a value indicating if no disk storage folder is assigned.
        /// </summary>
        public bool IsMemOnly { get { return Config.SessionFolder == null; } }

        #endregion
        #region Mutators

        /// <summary>
        /// Create a new store-ready frame set with the given dimensions.
        /// </summary>
        /// <returns> The frame set assigned to manage the new storage.
        /// </returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FrameSet Add(Size4D dims)
        {
            // Each new set bumps Version so snapshots can detect the change.
            if (Size4D.IsNullOrEmpty(dims))
                throw new ArgumentException("Invalid dimensions");

            Version++;
            long id = GetNextID();
            var frames = new FrameSet(this, id, dims);
            images.Add(id, frames);

            // Update RAM quota based on incoming images (using the largest size only)
            if (Config.BufferEnabled && dims.Area > Config.bufTargetBytes && dims.Area < Config.bufResetTargetToFrameBytes)
            {
                Config.bufTargetBytes = dims.Area;
                Config.bufLimitBytes = dims.Area * 2L;
            }

            return frames;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FrameSet Add(Size4D dims, ImageReader reader, Int32 layer)
        {
            // One address is reserved per plane, and they are consecutive, starting at ids[0].
            var addr = GetNextAddress(dims.Planes);
            var ids = new Int64[dims.Planes];
            for (int i = 0; i < ids.Length; i++)
                ids[i]= addr++;

            return AddExisting(dims, ids, new ImageReaderFrameStore(reader, layer, ids[0]));
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FrameSet Add(Size4D dims, string path, Func<int, int, bool> exists)
        {
            // All planes are reserved, but only the (depth, span) cells that exist get an address.
            // Unused addresses in the block are left unused.
            var addr = GetNextAddress(dims.Planes);
            var ids = new List<long>();
            var planes = new long[dims.Planes];
            var p = 0;
            for (int s = 0; s < dims.Span; s++)
                for (int d = 0; d < dims.Depth; d++, p++)
                    if (exists(d, s))
                    {
                        planes[p] = addr;
                        ids.Add(addr++);
                    }

            return AddExisting(dims, planes, new SimpleFrameStore(path, dims.SizeXY, ids));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private FrameSet AddExisting(Size4D dims, IList<long> frames, IFrameStore store)
        {
            var info = Add(dims);
            info.Outer = new StoreInfo(info, store);

            if (frames != null)
            {
                var map = info.Current.Map;
                // Only positive IDs that the store actually holds are bound. The other map slots
                // are left as they are.
                for (var i = 0; i < frames.Count; i++)
                    if (frames[i] > 0 &&
                        store.Contains(frames[i]))
                        map[i] = info.AllocateSink(new ImportFilter(info.Outer, frames[i]));
            }

            return info;
        }

        /// <summary> 
        /// Removes the image with the given ID from the store and immediately frees its frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Remove(Int64 id)
        {
            FrameSet frames;
            if (!images.TryGetValue(id, out frames)) return;
            Version++;
            images.Remove(id);

            // A set that belongs to another manager is detached without history rather than
            // deleted.
            if (!ReferenceEquals(frames.Manager, this))
            {
                frames.HistoryEnabled = false;
                frames.Isolate();
            }
            else
                frames.Delete(false);
            frames.Current = null;

            // The timestamp is taken in UTC.
            frames.Modified = DateTime.UtcNow;
        }

        /// <summary>
        /// Clears the image bank and buffer of all content including file-backed
        /// store.
        /// </summary>
        /// <remarks>Do not use this method unless certain the manager is no 
        /// longer needed. Outstanding references to frame stores may not 
        /// function as expected after calling this method.</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Clear(bool resetStats = false)
        {
            // Saves and the buffer are cleared before the stores are torn down.
            saves.Clear();

            Buffer.Nuke(resetStats);
            savesWorstCase = 0L;

            foreach (var o in images.Values)
            {
                TryCleanup(o.Inner);
                TryCleanup(o.Outer);
            }
            Version++;
            images.Clear();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearStats()
        {
            Buffer.ClearStats();
        }

        internal void TryCleanup(StoreInfo info)
        {
            IFrameStore store;
            if (info == null || !info.TryGetStore(out store)) return;
            try
            {
                // Inner stores are always destroyed. Outer stores are destroyed only when they
                // hold no frames, otherwise they are just disposed.
                if (info.IsInner)
                {
                    store.Destroy();
                    info.Owner.Inner = null;
                }
                else
                {
                    if (store.FrameCount == 0)
                        store.Destroy();
                    else
                        store.Dispose();

                    info.Owner.Outer = null;
                }
            }
            catch (Exception e)
            {
                // Failures are logged rather than thrown, so Clear keeps going over the remaining
                // images.
                Msg.NoteWithData(
                    "Unable to delete storage file.", 
                    e);
            }
        }

        /// <summary>
        /// Flushes the image cache of all content.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void FlushCache(bool andEvict)
        {
            Buffer.Flush(andEvict);
        }

        /// <summary>
        /// Enables or disables image buffering. When disabling, existing
        /// buffer contents are flushed and evicted. If the buffer can't
        /// be cleared (e.g., if being read) the method throws an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetCacheEnabled(bool enabled)
        {
            if (enabled == Config.BufferEnabled) return;

            if (!enabled)
            {
                // Evicting must leave the buffer empty. Otherwise the buffer stays enabled and an
                // exception is thrown.
                Buffer.Flush(true);

                if (Buffer.Count > 0)
                    throw new StorageException("The frame store cache could not " +
                        "be cleared, possibly due to an ongoing operation");
            }

            Config.BufferEnabled = enabled;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ConvertToDiskStorage(string sessionFolder)
        {
            if (sessionFolder != null && sessionFolder != Config.SessionFolder)
            {
                // Switching folders is refused while the current folder holds data.
                if (FileUtil.GetSizeOrZero(Folder, true, true) != 0) 
                    throw new InvalidOperationException("Existing storage folder is not empty");

                Config.SessionFolder = sessionFolder;
                Folder = null;
            }
            
            if (Config.SessionFolder == null) 
                throw new InvalidOperationException(
                    "No disk storage folder has been assigned");

            foreach (var store in images.Values)
                if (store.Inner != null)
                    store.Inner.ConvertToDiskStorage();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ConvertToMemoryStorage(bool cleanupDisk, bool setMemOnlyMode)
        {
            var ok = true;
            foreach (var store in images.Values)
                if (store.Inner != null)
                    store.Inner.ConvertToMemoryStorage();

            if (cleanupDisk)
            {
                ok = Folder.TryDeleteAll();
                Folder = null;
            }

            // Disk storage is converted back to memory before the session folder is cleared.
            if (setMemOnlyMode)
                Config.SessionFolder = null;

            return ok;
        }

        /// <summary>
        /// Defrags the bank's storage files for reduced disk usage.
        /// </summary>
        /// <returns>The bytes of disk space saved.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public long Defrag(int pctThreshold = 0)
        {
            long save = 0L;
            foreach (var frames in images.Values)
            {
                save += TryDefrag(frames.Outer, pctThreshold);
                save += TryDefrag(frames.Inner, pctThreshold);
            }
            return save;
        }

        private long TryDefrag(StoreInfo info, int thr)
        {
            IFrameStore store = null;
            try
            {
                if (info != null && info.TryGetStore(out store))
                {
                    if (store.Bytes > 0)
                    {
                        // The percentage of store bytes not taken by live frames. For example,
                        // 1000 bytes holding 6 frames of length 100 gives 40.
                        int pct = (int)Math.Floor(100.0 * 
                            (store.Bytes - store.FrameCount *
                                        store.FrameLen) / store.Bytes);

                        // Stores whose waste is below the threshold are skipped. An empty store is
                        // always defragged.
                        if (pct < thr) return 0L;
                    }

                    return store.Defrag(true);
                }
            }
            catch (Exception e)
            {
                Msg.NoteWithData("Unable to defrag storage file.",
                    e, info, PrettyPrinter.FormatState(store));
            }
            return 0L;
        }

        /// <summary>
        /// Releases all images with references that match a given file path glob. 
        /// To release files when deleting them etc.
        /// </summary>
        /// <returns>The bytes released by label.</returns>
        public long Release(string pathGlob)
        {
            const bool andCommit = true;
            return GetReleaseCost(pathGlob, andCommit);
        }

        /// <summary>
        /// Gets the projected volume of bytes released if images with references that
        /// match a given file path glob were to be released.
        /// </summary>
        public long GetReleaseCost(string pathGlob)
        {
            const bool andCommit = false;
            return GetReleaseCost(pathGlob, andCommit);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private long GetReleaseCost(string pathGlob, bool andCommit)
        {
            long save = 0L;
            var match = StringUtil
                .GetWildcardMatcher(FileUtil.NormalizeDirSeps(pathGlob),false,false);
            foreach (var frames in images.Values)
            {
                save += frames.Apply(
                    ((b => 
                    { 
                        // Only bindings whose filter is an ImportFilter carry a file path that can
                        // be matched.
                        var path = (b != null && 
                            b.Filter is ImportFilter ?
                            ((ImportFilter)b.Filter).File.StoreName : 
                            null);
                        if (path != null && match.IsMatch(path))
                        {
                            // Resolve runs only when committing. Otherwise the matches are only
                            // counted, to estimate the cost.
                            if (andCommit) b.Resolve();
                            return true;
                        }
                        return false;
                    }
                )));
            }
            return save;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Int64 BumpVersion()
        {
            return ++Version;
        }

        #endregion
        #region Saved version support

        public enum PrintLevel
        {
            Summary = 1,
            Images,
            History,
            Bindings,
        }

        /// <summary>
        /// The worst-case projected volume of bytes used by all outstanding undo/redo saves (does not include undo/redo overlap).
        /// </summary>
        public Int64 GetSaveCostWorstCase()
        {
            return savesWorstCase;
        }

        /// <summary>
        /// The exact volume of bytes used by all outstanding undo/redo saves (includes undo/redo overlap).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Int64 GetSaveCostExact()
        {
            long keep;
            return GetSavesUpTo(long.MaxValue, out keep);
        } 
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Int64 TrimSavesOverBudget(long budget, out long keptVersion)
        {
            return TrimBytes(budget, out keptVersion);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Int64 TrimSavesLessActive(long version, bool undos, bool redos)
        {
            return TrimVersions(undos, redos, version);
        }

        /// <summary>
        /// Deletes all history contents for each image affected. Session can still
        /// continue with all data intact.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Int64 ClearSaves(bool andDisable)
        {
            long recharge = 0L;
            foreach (FrameSet info in images.Values)
            {
                if (andDisable) info.Versioned = false;
                recharge += info.ClearRedo(true);
            }
            OnSavesTrimmed(recharge, 0L, Version);
            return recharge;
        }

        internal void AddSave(FrameState state, bool trim)
        {
            if (state == null) return;

            // A single save must fit within the limit, or trimming could never make room for it.
            if (Config.SaveLimit < state.Dims.Area)
                throw new StorageException(
                    "The save limit is less than the frame size of the image to save.");

            // If already saved, move to tail
            bool seen = state.Activated > 0;
            state.Activated = Version;

            if (seen)
                saves.Remove(state);
            else
            {
                state.Saved = state.Activated;

                // Trimming happens before this state's volume is added, so it does not count
                // against the limit yet.
                if (trim)
                {
                    long ignore;
                    TrimBytes(Config.SaveLimit, out ignore);
                }

                savesWorstCase += state.Dims.Volume;
            }
            saves.AddFirst(state);

            // Add link to version
            if (state.Info.VersionMap == null) 
                state.Info.VersionMap = new List<long>();
            // Entries are stored in pairs: the current Version followed by the original Saved
            // version.
            state.Info.VersionMap.Add(Version);
            state.Info.VersionMap.Add(state.Saved);

            state.Info.Versioned = true;
        }

        internal long GetSavesUpTo(long limit, out long version)
        {
            if (saves.Count == 0)
            {
                version = 0L;
                return 0L;
            }

            // Addresses of current frames are seeded first, so frames shared with the live state
            // are never charged to saves. For sets without versioning, only linked frames are
            // seeded.
            var addrs = new HashSet<long>();
            foreach (var frames in images.Values)
            {
                if (frames.Versioned)
                    foreach (var f in frames.Current.Map)
                    {
                        if (f != null)
                            addrs.Add(f.Address);
                    }
                else
                    foreach (var f in frames.Current.Map)
                    {
                        if (f != null && f.Link != null)
                            addrs.Add(f.Address);
                    }
            }

            version = Version;
            long count = 0L;
            var current = saves.First;
            while (current != null)
            {
                // Area is charged once for each newly seen address. Addresses shared across saves
                // count only once.
                var dim = current.Value.Dims.Area; // Save count per frame set

                foreach (var f in current.Value.Map)
                    if (f != null && addrs.Add(f.Address))
                        count += dim;

                // Stops before the state that pushes the total over the limit, so version is the
                // oldest activation still within budget.
                if (count > limit) break;

                version = current.Value.Activated;
                current = current.Next;
            }

            return count;
        }

        internal long TrimBytes(long limit, out long kept)
        {
            kept = Version;
            // No trimming when the limit is negative, when even the worst case fits, or when the
            // exact cost is under the limit.
            if (limit < 0 || savesWorstCase < limit || 
                GetSavesUpTo(limit, out kept) < limit)
            {
                return 0L;
            }

            return TrimVersions(true, true, kept, limit);
        }

        private long TrimVersions(
            bool undos, bool redos, long keep, long limitInfo = -1)
        {
            // A keep version below 1 means there is nothing valid to keep.
            if (keep < 1) return 0L;
            long recharge = 0L;
            foreach (var frames in images.Values)
                recharge += frames.Trim(undos, redos, keep);
            
            // The save list is rebuilt after trimming, because Trim can reset Activated on states.
            UpdateSaves();
            OnSavesTrimmed(recharge, limitInfo, keep);
            return recharge;
        }

        internal void UpdateSaves()
        {
            savesWorstCase = 0;
            var current = saves.First;
            while (current != null)
            {
                var after = current.Next;
                // States trimmed to Activated less than 1 are dropped. The worst case is
                // recomputed from the states that remain.
                if (current.Value.Activated < 1)
                    saves.Remove(current);
                else
                    savesWorstCase += current.Value.Dims.Volume;
                current = after;
            }
        }

        #endregion

        #region Reporting

        public event EventHandler<SavesTrimmedEventArgs> SavesTrimmed;

        private void OnSavesTrimmed(long costRecovered, long enforcedLimit, long enforcedVersion)
        {
            // The handler is copied locally so an unsubscribe on another thread cannot null it
            // between the check and the call.
            var h = SavesTrimmed;
            if (h != null)
                h(this, new SavesTrimmedEventArgs(costRecovered, enforcedLimit, enforcedVersion));
        }

        internal static String FormatPct(double val)
        {
            // Zero, negatives and non-numbers show as 0%. Values in (0,1) show as <1%, and others
            // are rounded.
            return (val <= 0 || !MathUtil.IsNumeric(val)) ? "0%" :
                (val < 1 ? "<1%" : string.Format("{0}%", Math.Round(val)));
        }

        /// <summary>
        /// Provides a short informational description of the store.
        /// </summary>
        public override string ToString()
        {
            return ToString(PrintLevel.Summary);
        }

        /// <summary>
        /// Provides an informational description of the requested detail.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string ToString(PrintLevel level)
        {
            var pop = GetAll();
            // At History level and above, counts include every version. Below that, only the
            // active state is counted.
            var activeCount = level >= PrintLevel.History ?
                pop.Frames.Count : pop.Active.Frames.Count;
            var activeBoundCount = level >= PrintLevel.History ?
                pop.Bound.Frames.Count : pop.Active.Bound.Frames.Count;
            var bytes = level >= PrintLevel.History ?
                pop.Simple.Frames.Area.Total :
                pop.Active.Simple.Frames.Area.Total;

            var sb = new StringBuilder();
            // The bound/total form is shown only when some active frames are unbound.
            if (activeBoundCount == activeCount)
                sb.AppendFormat(
                    "{0} image{4} ({1} frame{5}, {2:0.##} MB), {3}",
                    images.Count, activeBoundCount,
                    bytes / 1000000.0, Buffer,
                    images.Count == 1 ? "" : "s",
                    activeBoundCount == 1 ? "" : "s");
            else
                sb.AppendFormat(
                    "{0} image{5} ({1}/{2} frame{6}, {3:0.##} MB), {4}",
                    images.Count, activeBoundCount,
                    activeCount, bytes / 1000000.0,
                    Buffer,
                    images.Count == 1 ? "" : "s",
                    activeCount == 1 ? "" : "s");

            if (level >= PrintLevel.Images)
            {
                sb.AppendLine();
                foreach (var info in images.Values)
                {
                    sb.Append("    ").AppendLine(info.ToString());
                    if (level >= PrintLevel.History)
                    {
                        var history = info.GetAllOrdered();
                        // The list is 1-based, so the current state is marked with ">". If Current
                        // is not in the history, the index is 0 and no row is marked.
                        var currentIndex = history.IndexOf(info.Current) + 1;
                        var i = 1;
                        foreach (var state in history)
                        {
                            var pad = i == currentIndex ? "    >   " : "        ";
                            sb.Append(pad)
                            .AppendLine(state.ToString(i++, history.Count, -1));
                            if (level >= PrintLevel.Bindings)
                            {
                                var j = 1;
                                foreach (var binding in state.Map)
                                    sb.Append(pad).AppendFormat(
                                        "    {0,2}: {1}",
                                        j++, binding == null ? 
                                             "None" : binding.ToString())
                                            .AppendLine();
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies current cache performance stats to a new object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FrameCacheStats GetCacheStats()
        {
            return Buffer.stats; // Copies
        }

        /// <summary>
        /// Copies usage stats to a new object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ImageStats GetImageStats()
        {
            var stats = new ImageStats();
            foreach (var info in images.Values)
                stats.Add(info.Dimensions,
                    info.Inner == null ? 0L : info.Inner.Bytes,
                    Math.Max(info.Created, info.CurrentVersion));
            return stats; // Copies
        }

        /// <summary>
        /// Creates a population object from a snapshot of the state of the manager
        /// and its images.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FramePop GetAll()
        {
            return new FramePop(this, images.Values);
        }

        #endregion
    }
}
