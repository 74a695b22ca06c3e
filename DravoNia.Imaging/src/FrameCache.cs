/*
 * Keeps decoded image frames in a size-bounded, most-recently-used cache, keyed by each binding's
 * Address, and builds copy, crop and composite operations on top of it. A dictionary gives lookup
 * by address and a linked list keeps use order with the newest at the head. Together they must
 * always hold the same buffers, which is why every removal goes through one private Remove. Read
 * and Write fetch buffers through GetBuffer, and Trim and TrimTo evict from the tail until Total
 * falls to a target. Frames large enough to be "sticky" also stay cached until they have sat
 * unused for StickyTime. FrameCacheStats counts hits, inserts, removals and evictions for the two
 * ToString reports.
 */
namespace DravoNia.Imaging
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;


    using DravoNia.Utility;

    /// <summary>
    /// Event data for a trim: the bytes recovered, and the limit and version that were enforced.
    /// Empty sets all three to -1.
    /// </summary>
    public class SavesTrimmedEventArgs : EventArgs
    {
        public long CostRecovered { get; internal set; }
        public long EnforcedLimit { get; internal set; }
        public long EnforcedVersion { get; internal set; }
        internal SavesTrimmedEventArgs(long costRecovered, long enforcedLimit, long enforcedVersion)
        {
            CostRecovered = costRecovered;
            EnforcedLimit = enforcedLimit;
            EnforcedVersion = enforcedVersion;
        }
        public static readonly SavesTrimmedEventArgs Empty = new SavesTrimmedEventArgs(-1, -1, -1);
    }

    /// <summary>
    /// Caches previously loaded image rows for quick and easy access.
    /// </summary>
    internal class FrameCache
    {
        internal FrameManager Manager;
        internal FrameCacheStats stats = new FrameCacheStats();

        /// <summary>
        /// These settings are read through Manager.Config on every access rather than copied, so a
        /// configuration change applies to the next cache call.
        /// </summary>
        internal bool BufferedRead { get { return Manager.Config.bufferedRead; } }
        internal bool BufferedWrite { get { return Manager.Config.bufferedWrite; } }

        internal bool Enabled { get { return Manager.Config.BufferEnabled; } }
        internal long Limit { get { return Manager.Config.bufLimitBytes; } }
        internal long Target { get { return Manager.Config.bufTargetBytes; } }

        internal float StickyFactor { get { return Manager.Config.BufferStickyFactor; } }
        internal int StickyTime { get { return Manager.Config.BufferStickyTime; } }

        /// <summary>
        /// Total is the summed Cost of the cached buffers. Remove subtracts each buffer's cost, and
        /// TrimTo forces it back to zero when the list is empty.
        /// </summary>
        internal long Total = 0;
        internal int Count { get { return mru.Count; } }

        /// <summary>
        /// Maps a binding address to its node in mru, so one lookup both finds a buffer and lets it
        /// be moved or unlinked in constant time.
        /// </summary>
        private Dictionary<long, LinkedListNode<FrameBuffer>> map
            = new Dictionary<long, LinkedListNode<FrameBuffer>>();
        /// <summary>
        /// Use order: the head is the most recently used buffer and the tail is the first to be
        /// trimmed.
        /// </summary>
        private LinkedList<FrameBuffer> mru
            = new LinkedList<FrameBuffer>();

        public FrameCache(FrameManager manager)
        {
            this.Manager = manager;
        }

        public override string ToString()
        {
            string totals;
            // Past 10,000 bytes inserted or removed, the report adds megabyte sizes. "Deleted"
            // means removals that were not evictions, so it is RemovedFrames - EvictedFrames.
            if (stats.InsertedBytes > 10000 || stats.RemovedBytes > 10000)
                totals = string.Format(", {0} inserted [{1:0.##} MB], {2} deleted [{3:0.##} MB], " +
                    "{4} evicted [{5:0.##} MB], {6:0.00}% frame hits, {7:0.00}% row hits", stats.InsertedFrames, stats.InsertedBytes / 1e6,
                    stats.RemovedFrames - stats.EvictedFrames, (stats.RemovedBytes - stats.EvictedBytes) / 1e6,
                    stats.EvictedFrames, stats.EvictedBytes / 1e6, stats.FrameHitRate * 100.0, stats.RowHitRate * 100.0);
            else
                totals = string.Format(", {0} inserted, {1} deleted, {2} evicted, " +
                    "{3:0.00}% frame hits, {4:0.00}% row hits", stats.InsertedFrames,
                    stats.RemovedFrames - stats.EvictedFrames, stats.EvictedFrames,
                    stats.FrameHitRate * 100.0, stats.RowHitRate * 100.0);
            // The dirty figure is the percentage of cached buffers whose Dirty flag is set.
            return string.Format("{0} buffer{1} ({2:0.##} MB, {3} dirty{4})", Count, Count == 1 ? "" : "s",
                Total / 1e6, FrameManager.FormatPct(mru.Count(fb => fb.Dirty) * 100.0 / Count), totals);
        }

        /// <summary>
        /// A frame counts as sticky when its length is at least StickyFactor times Limit, and only
        /// while both Limit and StickyTime are positive. For example, with a 1 GB limit and a
        /// factor of 0.25, frames of 250 MB or more are sticky.
        /// </summary>
        internal bool IsSticky(long frameLen)
        {
            return frameLen >= Limit * StickyFactor && Limit > 0d && StickyTime > 0;
        }

        /// <summary>
        /// Returns the buffer for a binding, whether or not it ends up cached. On a hit, the buffer
        /// moves to the head, or with remove it is written back and dropped while the caller still
        /// uses it. On a miss, a new buffer is cached only when save is set and, for a sticky
        /// frame, only when it fits in Limit - Total.
        /// </summary>
        internal FrameBuffer GetBuffer(FrameBinding b, bool save = false, bool remove = false, bool @lock = true)
        {
            bool useExpiry = IsSticky(b.File.FrameLen);

            FrameBuffer buf;
            LinkedListNode<FrameBuffer> node;
            // A locked buffer is never dropped here even when remove is asked, so it only has its
            // position refreshed.
            if (map.TryGetValue(b.Address, out node))
            {
                buf = node.Value;
                if (remove && buf.Locked == 0)
                    Remove(node, true, false);
                else if (node.Previous != null)
                {
                    // Moving the node to the head keeps it furthest from the tail, which TrimLoop
                    // evicts first.
                    mru.Remove(node);
                    mru.AddFirst(node);
                }
            }
            else
            {
                buf = new FrameBuffer(this, b);
                // A buffer that is not added here stays uncached and is simply returned; nothing
                // in this method trims the cache after an insert.
                if (save && (!useExpiry || buf.FrameLen <= Limit - Total))
                {
                    map.Add(b.Address, mru.AddFirst(buf));
                    stats.InsertedFrames++;
                }
            }
            // A locking caller takes the lock here and must release it later. Locked buffers
            // survive TrimLoop and the Flush/Remove paths.
            if (@lock)
                buf.BeginLock();
            // Sticky buffers are stamped with the access time that TrimLoop uses to decide expiry;
            // other buffers never get a stamp here.
            if (useExpiry)
                buf.Access = Environment.TickCount;
            return buf;
        }

        internal byte[] Read(FrameBinding b, int row)
        {
            if (b == null)
                return null;
            // When buffered reads are off, this passes save=false and remove=true. A cached copy
            // is then written back and dropped, and a miss builds a throwaway buffer for this one
            // read.
            FrameBuffer buf = GetBuffer(b, BufferedRead, !BufferedRead, false);
            return buf.Read(row);
        }

        internal void Write(FrameBinding b, int row, byte[] data)
        {
            if (b == null)
                return;
            // This mirrors Read: with buffered writes off, the data goes through a buffer that is
            // not kept in the cache.
            FrameBuffer buf = GetBuffer(b, BufferedWrite, !BufferedWrite, false);
            buf.Write(data, row);
        }
        
        internal bool Contains(long addr)
        {
            return map.ContainsKey(addr);
        }

        internal FrameBuffer Lookup(FrameBinding b)
        {
            LinkedListNode<FrameBuffer> node;
            if (b != null && map.TryGetValue(b.Address, out node))
                return node.Value;
            return null;
        }

        /// <summary>
        /// Trimming starts only once Total exceeds Limit, and then goes down to Target rather than
        /// just under Limit, which leaves headroom before the next trim.
        /// </summary>
        internal void Trim()
        {
            if (Total > Limit)
                TrimTo(Target, false);
        }

        internal void TrimTo(long target, bool strict)
        {
            // The target is passed through MathUtil.Clamp with max(Limit - 1, 0) as its bound, so
            // a limit of 0 gives a bound of 0 rather than -1.
            target = MathUtil.Clamp(target, Math.Max(Limit - 1, 0));
            TrimLoop(target, strict);
            // Zero-cost buffers cannot lower Total, so once Total is 0 a strict pass with target
            // -1 clears any unlocked, expired entries that remain.
            if (Total == 0 && Count > 0)
                TrimLoop(-1, true);
            // Resynchronises the running total when the list has emptied but Total has not reached
            // zero.
            if (Total != 0 && Count == 0)
                Total = 0;
        }

        /// <summary>
        /// Walks from the least recently used end toward the head, removing unlocked, expired
        /// buffers while Total is above target. Each removal counts as an eviction.
        /// </summary>
        private void TrimLoop(long target, bool strict)
        {
            int now = Environment.TickCount;
            for (var node = mru.Last; node != null && Total > target; )
            {
                // The previous node is saved first because Remove unlinks the current node from
                // mru.
                var prev = node.Previous;
                if (node.Value.Locked == 0)
                {
                    // An Access of 0 means the buffer was never stamped as sticky, so it can go at
                    // once. A stamped buffer must be more than StickyTime ms old. A non-strict
                    // pass also keeps the last buffer unless Total exceeds Limit or is 0: for
                    // example, a lone 800 MB buffer under a 1 GB limit stays.
                    if (node.Value.Access == 0 || Math.Abs(now - node.Value.Access) > StickyTime)
                        if (strict || Count > 1 || Total > Limit || Total == 0)
                            Remove(node, true, true);
                }
                node = prev;
            }
        }

        /// <summary>
        /// Returns false if the address is not cached. If the buffer is unlocked and andRemove is
        /// set, it returns whether a nonzero cost was freed. Otherwise it writes the buffer back
        /// and returns true.
        /// </summary>
        internal bool Flush(long addr, bool andRemove)
        {
            LinkedListNode<FrameBuffer> node;
            if (map.TryGetValue(addr, out node))
            {
                // A locked buffer is only written back here, even when removal was requested.
                if (andRemove && node.Value.Locked == 0)
                    return Remove(node, true, false) > 0;
                else
                    node.Value.WriteBack();
                return true;
            }
            return false;
        }

        internal void Flush(bool andClear)
        {
            if (andClear)
            {
                // Tail-to-head removal with writeback; locked buffers stay in the cache.
                for (var node = mru.Last; node != null; )
                {
                    var prev = node.Previous;
                    if (node.Value.Locked == 0)
                        Remove(node, true, false);
                    node = prev;
                }
                return;
            }
            foreach (var node in map.Values)
                node.Value.WriteBack();
        }

        /// <summary>
        /// Returns the bytes freed, or 0 when the address is not cached.
        /// </summary>
        internal int Remove(long addr, bool writeBack)
        {
            LinkedListNode<FrameBuffer> node;
            if (map.TryGetValue(addr, out node))
                return Remove(node, writeBack, false);
            return 0;
        }

        /// <summary>
        /// The single place that unlinks a buffer, keeping map, mru, Total and stats consistent. It
        /// returns the buffer's Cost.
        /// </summary>
        private int Remove(LinkedListNode<FrameBuffer> node, bool writeBack, bool eviction)
        {
            // Writeback comes first so that dirty data is saved before the buffer leaves the
            // cache.
            if (writeBack)
                node.Value.WriteBack();
            // Locked buffers are still removed here; the call only leaves a debug record.
            if (node.Value.Locked > 0)
                Manager.Log.Debug("unexpectedly evicting locked (x{0}) frame {1}", node.Value.Locked, node.Value);
            map.Remove(node.Value.Binding.Address);
            mru.Remove(node);
            Total -= node.Value.Cost;

            stats.RemovedFrames++;
            stats.RemovedBytes += node.Value.Cost;
            if (eviction)
            {
                stats.EvictedFrames++;
                stats.EvictedBytes += node.Value.Cost;
            }

            return node.Value.Cost;
        }

        /// <summary>
        /// Drops every buffer, locked ones included, without writing anything back. Unless the
        /// stats are reset, the dropped buffers are added to the removal counts.
        /// </summary>
        internal void Nuke(bool resetStats)
        {
            if (resetStats)
                stats.Clear();
            else
            {
                stats.RemovedFrames += Count;
                stats.RemovedBytes += Total;
            }

            mru.Clear();
            map.Clear();
            Total = 0;
        }

        internal void ClearStats()
        {
            stats.Clear();
        }

        internal void ResolveFilter(FrameBinding b)
        {
            if (b == null || b.Filter == null)
                return;
            
            FrameBuffer buf;
            // With the cache disabled, any cached copy of the buffer is written back and dropped,
            // and the filter is resolved on a buffer that is not kept.
            if (Enabled)
                buf = GetBuffer(b, true, false, false);
            else
                buf = GetBuffer(b, false, true, false);
            buf.ResolveFilter();
        }

        /// <summary>
        /// Copies a source region into the destination at dstOffset, which defaults to (0,0). The
        /// whole source is used when srcRoi is null. The method chooses a whole-frame copy, a crop
        /// or a composite.
        /// </summary>
        internal void Copy(FrameBinding src, FrameBinding dst, Rectangle? srcRoi, Point? dstOffset, bool readMin = false)
        {
            if (src == null || dst == null)
                return;

            var srcRect = DrawUtil.ToRect(src.Site.Dims.SizeXY);
            var dstRect = DrawUtil.ToRect(dst.Site.Dims.SizeXY);

            var clip = (srcRoi.HasValue ? srcRoi.Value : srcRect);
            // The target rectangle takes the clip's size at the destination offset, so the region
            // is copied one-to-one with no scaling.
            var thru = new Rectangle(dstOffset.HasValue ? dstOffset.Value : Point.Empty, clip.Size);

            // Regions that do not fit inside their images are reported through FrameManager.Msg
            // and nothing is copied.
            if (clip.Size != thru.Size || !srcRect.Contains(clip) || !dstRect.Contains(thru))
            {
                FrameManager.Msg.NoteWithData(StringUtil.With("Unable to copy data between mismatched or invalid image regions ({} -> {}).",
                    clip, thru), src.Site.ToString() + "\n" + dst.Site.ToString());
                return;
            }

            // For example, with a 100x100 source, a 50x50 destination, srcRoi (10,10,50,50) and no
            // offset, the target (0,0,50,50) equals the destination rectangle but the clip is not
            // the whole source, so Crop is used.
            if (thru == dstRect)
            {
                if (clip == srcRect)
                    Copy(src, dst, src.Site.Dims, readMin);
                else
                    Crop(src, dst, clip, readMin);
            }
            else
            {
                Composite(src, dst, clip, thru, readMin);
            }
        }

        /// <summary>
        /// With readMin, the source is read through a locked buffer whose using block disposes it
        /// at the end. Otherwise rows go through the cached Read and Write.
        /// </summary>
        internal void Copy(FrameBinding src, FrameBinding dst, Size4D dims, bool readMin)
        {
            if (readMin)
            {
                using (var buf = GetBuffer(src, false, false, true))
                {
                    // Frames over 16,777,216 pixels, for example larger than 4096 x 4096, are
                    // moved one row at a time. Smaller frames go in a single call with row -1,
                    // which pairs with ReadMinFrame as the whole-frame form.
                    if (dims.Area > 16777216L)
                    {
                        int row = 0;
                        foreach (var crow in buf.ReadMinRows(0, dims.Height))
                            Write(dst, row++, crow);
                    }
                    else
                        Write(dst, -1, buf.ReadMinFrame());
                }
            }
            else
            {
                if (dims.Area > 16777216L)
                    for (int r = 0; r < dims.Height; r++)
                        Write(dst, r, Read(src, r));
                else
                    Write(dst, -1, Read(src, -1));
            }
        }

        internal void Crop(FrameBinding src, FrameBinding dst, Rectangle srcClip, bool readMin)
        {
            if (readMin)
            {
                using (var buf = GetBuffer(src, false, false, true))
                {
                    int drow = 0;
                    foreach (var srow in buf.ReadMinRows(srcClip.Y, srcClip.Bottom))
                    {
                        if (srow == null)
                            Write(dst, drow++, null);
                        else
                        {
                            // Rows are sliced as bytes, with srcClip.X used directly as a byte
                            // offset, so each row is treated as one byte per pixel.
                            var drect = new byte[srcClip.Width];
                            Buffer.BlockCopy(srow, srcClip.X, drect, 0, drect.Length);
                            Write(dst, drow++, drect);
                        }
                    }
                }
            }
            else
            {
                // Destination row i takes source row srcClip.Y + i. A missing source row is
                // written as null, not as zeros.
                for (int i = 0; i < srcClip.Height; i++)
                {
                    var srow = Read(src, srcClip.Y + i);
                    if (srow == null)
                        Write(dst, i, null);
                    else
                    {
                        var drow = new byte[srcClip.Width];
                        Buffer.BlockCopy(srow, srcClip.X, drow, 0, drow.Length);
                        Write(dst, i, drow);
                    }
                }
            }
        }

        /// <summary>
        /// Overlays a source region onto the destination by a read-modify-write of each destination
        /// row. For example, srcClip (10,0,20,5) and dstClip (30,40,20,5) copy bytes 10..29 of
        /// source row i into bytes 30..49 of destination row 40 + i.
        /// </summary>
        internal void Composite(FrameBinding src, FrameBinding dst, Rectangle srcClip, Rectangle dstClip, bool readMin)
        {
            if (readMin)
            {
                using (var srow = GetBuffer(src, false, false, true))
                {
                    int drow = dstClip.Y;
                    foreach (var svals in srow.ReadMinRows(srcClip.Y, srcClip.Bottom))
                    {
                        // A missing source row is treated as zeros, so a zero strip is pasted in
                        // its place.
                        var sval = svals ?? new byte[src.Site.Dims.Width];
                        var dval = Read(dst, drow);

                        // An existing destination row is cloned before it is changed, so the array
                        // returned by Read is never altered in place. A missing destination row
                        // starts as zeros.
                        if (dval == null)
                            dval = new byte[dst.Site.Dims.Width];
                        else
                            dval = (byte[])dval.Clone();

                        // Byte offsets equal pixel columns here, which assumes one byte per pixel.
                        Buffer.BlockCopy(sval, srcClip.X, dval, dstClip.X, srcClip.Width);
                        Write(dst, drow++, dval);
                    }
                }
            }
            else
            {
                for (int i = 0; i < srcClip.Height; i++)
                {
                    var sval = Read(src, srcClip.Y + i) ?? new byte[src.Site.Dims.Width];
                    var dval = Read(dst, dstClip.Y + i);

                    if (dval == null)
                        dval = new byte[dst.Site.Dims.Width];
                    else
                        dval = (byte[])dval.Clone();

                    Buffer.BlockCopy(sval, srcClip.X, dval, dstClip.X, srcClip.Width);
                    Write(dst, dstClip.Y + i, dval);
                }
            }
        }
    }

    /// <summary>
    /// A mutable struct: FrameCache holds it as a field, which lets its counters be updated in
    /// place.
    /// </summary>
    public struct FrameCacheStats
    {
        public long FrameHits, FrameMisses;
        public long RowHits, RowMisses;

        public long InsertedFrames;
        private long InsertedBytes_;
        /// <summary>
        /// Setting InsertedBytes while LogNextInsert is true logs these stats and the default
        /// manager's Buffer once, then clears the flag.
        /// </summary>
        public long InsertedBytes {
            get { return InsertedBytes_;}
            set {
                InsertedBytes_ = value;
                if (LogNextInsert)
                {
                    LogMessenger.Default.Debug(this);
                    LogMessenger.Default.Debug(FrameManager.Default.Buffer);
                    LogNextInsert = false;
                }
            }
        }

        public long ImportedFrames, ImportedBytes;
        public long WrittenBytes, WrittenBackBytes;

        public long RemovedFrames, RemovedBytes;
        public long EvictedFrames, EvictedBytes;

        public bool LogNextInsert;

        /// <summary>
        /// Both rates are 0 when there have been no lookups, rather than dividing by zero.
        /// </summary>
        public double FrameHitRate { get { long total = FrameHits + FrameMisses; return total == 0 ? 0 : (double)FrameHits / total; } }
        public double RowHitRate { get { long total = RowHits + RowMisses; return total == 0 ? 0 : (double)RowHits / total; } }

        public void Clear()
        {
            FrameHits = FrameMisses = 0;
            RowHits = RowMisses = 0;
            InsertedFrames = 0;
            // This goes through the property setter, so Clear also triggers the one-time log if
            // LogNextInsert is set.
            InsertedBytes = 0;
            ImportedFrames = 0;
            ImportedBytes = 0;
            WrittenBytes = WrittenBackBytes = 0;
            RemovedFrames = 0;
            RemovedBytes = 0;
            EvictedFrames = 0;
            EvictedBytes = 0;
        }

        public override string ToString()
        {
            var report = new System.Text.StringBuilder("frame cache stats:\n");
            report.AppendFormat("          frame hits = {0}\n", FrameHits);
            report.AppendFormat("        frame misses = {0}\n", FrameMisses);
            report.AppendFormat("            row hits = {0}\n", RowHits);
            report.AppendFormat("          row misses = {0}\n", RowMisses);
            // The bracketed figure is the net count still held: inserted minus removed.
            report.AppendFormat("     inserted frames = {0} (+{1})\n", InsertedFrames, InsertedFrames - RemovedFrames);
            report.AppendFormat("      inserted bytes = {0:N0} (+{1:N0})\n", InsertedBytes, InsertedBytes - RemovedBytes);
            report.AppendFormat("     imported frames = {0}\n", ImportedFrames);
            report.AppendFormat("      imported bytes = {0:N0}\n", ImportedBytes);
            report.AppendFormat("       bytes written = {0:N0}\n", WrittenBytes);
            report.AppendFormat("  bytes written back = {0:N0}\n", WrittenBackBytes);
            report.AppendFormat("      removed frames = {0}\n", RemovedFrames);
            report.AppendFormat("       removed bytes = {0:N0}\n", RemovedBytes);
            report.AppendFormat("      evicted frames = {0}\n", EvictedFrames);
            report.AppendFormat("       evicted bytes = {0:N0}\n", EvictedBytes);
            report.AppendFormat("      frame hit rate = {0:0.0000}\n", FrameHitRate);
            report.AppendFormat("        row hit rate = {0:0.0000}\n", RowHitRate);
            return report.ToString();
        }
    }
}
