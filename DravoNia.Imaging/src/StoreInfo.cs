/*
 * StoreInfo wraps the storage behind one FrameSet. Until the first write it is pending and knows
 * only a frame size; after that it is backed by an IFrameStore. Writes go through
 * GetOrCreateStore, which creates a memory or disk store depending on the manager's IsMemOnly
 * flag. Reads from a pending store return null or null rows. Stores that are not writable at
 * construction get a snapshot of their frame addresses, and ContainsFrame and Delete use that
 * snapshot instead of the store. ConvertToMemoryStorage and ConvertToDiskStorage swap the backing
 * store by copying every frame into a new store and then destroying the old one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DravoNia.Utility;
using System.Drawing;

namespace DravoNia.Imaging
{
    internal class StoreInfo
    {
        internal bool IsPending { get { return Store == null; } }
        internal bool IsInner { get { return Owner.Inner == this; } }
        internal bool IsFast { get { return Store == null || !Store.Compressed; } }
        /// <summary>
        /// An outer store is always read-only. An inner store is read-only only when its store
        /// exists and cannot write or extend, so a pending inner store counts as writable.
        /// </summary>
        internal bool ReadOnly { get { return !IsInner || (Store != null && (!Store.CanWrite || !Store.CanExtend)); } }
        /// <summary>
        /// The pending size is multiplied as long, so a large size such as 70000 x 70000 does not
        /// overflow int.
        /// </summary>
        internal long FrameLen { get { return Store == null ? (long)PendingSize.Width * (long)PendingSize.Height : Store.FrameLen; } }
        internal long Bytes { get { return Store == null ? 0 : Store.Bytes; } }
        internal string StoreName { get { return Store == null ? null : Store.Name; } }

        private Size PendingSize = Size.Empty;
        private IFrameStore Store;
        private HashSet<long> Frames;

        internal FrameSet Owner;

        internal StoreInfo(FrameSet owner, IFrameStore store)
        {
            Owner = owner;
            Store = store;
            // The snapshot of frame addresses is taken once, here, for stores that are not
            // writable.
            if (store != null && !store.CanWrite)
            {
                Frames = new HashSet<long>(store.Frames);
            }
        }

        internal StoreInfo(FrameSet owner, Size size)
            : this(owner, null)
        {
            // The size is validated before the store is marked pending, so GetOrCreateStore never
            // creates a store with an invalid size.
            if (!size.IsValid())
            {
                throw new ArgumentException(
                    StringUtil.With("Invalid frame size ({}x{})", size.Width, size.Height));
            }
            PendingSize = size;
        }

        internal string ToStringData()
        {
            // MB here means 1e6 bytes. For example, 10 frames of 2,000,000 bytes print as "20 MB
            // (10 x 2 MB)".
            return IsPending
                ? "[pending]"
                : string.Format("{0:0.##} MB ({1} x {2:0.##} MB) stored in {3:N0} bytes",
                    Store.FrameCount * Store.FrameLen / 1e6,
                    Store.FrameCount, Store.FrameLen / 1e6, Store.Bytes);
        }

        internal string ToStringFlags()
        {
            return (IsInner ? "inner" : "outer") + (ReadOnly ? " [readonly]" : "");
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            s.AppendFormat("#{0}: {1}: ", Owner.IDLabel, ToStringFlags());
            if (IsPending)
            {
                s.Append("Store=[pending]");
            }
            else
            {
                s.AppendFormat("Store={0}, Location={1}",
                    ToStringData(), StoreName ?? "[memory]");
            }
            return s.ToString();
        }

        internal bool ContainsFrame(long addr)
        {
            return !IsPending && (Frames != null ? Frames.Contains(addr) : Store.Contains(addr));
        }

        internal byte[] ReadFrame(long addr)
        {
            return IsPending ? null : Store.ReadFrame(addr);
        }

        internal IEnumerable<byte[]> ReadRows(long addr, int start, int end)
        {
            // A pending store yields an array of end - start null rows, so callers still get one
            // entry per requested row.
            return IsPending ? new byte[end - start][] : Store.ReadRows(addr, start, end);
        }

        internal void WriteOrThrow(long addr, int row, byte[] data)
        {
            try
            {
                // The first write creates the store. Bytes are counted in the buffer stats only
                // after the write succeeds. Any failure is wrapped in a StorageException that
                // names the address, the row and the store ("NULL" when no store exists).
                GetOrCreateStore().Write(addr, row, data);
                if (data != null)
                {
                    Owner.Manager.Buffer.stats.WrittenBackBytes += data.Length;
                }
            }
            catch (Exception ex)
            {
                throw new StorageException(
                    StringUtil.With("Unable to write block ({},{}) to store ({})",
                    addr, row, StoreName ?? "NULL"), ex, StoreName);
            }
        }

        internal void Delete(long addr)
        {
            // The frame is removed from the buffer first. A snapshot set only drops the address;
            // otherwise the store is written with row -1 and null data. Cleanup is attempted when
            // the snapshot empties, or when the store is empty and the manager no longer holds the
            // owner's ID.
            Owner.Manager.Buffer.Remove(addr, false);
            if (Frames != null)
            {
                Frames.Remove(addr);
                if (Frames.Count == 0)
                {
                    Owner.Manager.TryCleanup(this);
                }
            }
            else if (Store != null)
            {
                Store.Write(addr, -1, null);
                if (Store.FrameCount == 0 && !Owner.Manager.Contains(Owner.ID))
                {
                    Owner.Manager.TryCleanup(this);
                }
            }
        }

        internal IFrameStore GetOrCreateStore()
        {
            if (Store == null)
            {
                if (Owner.Manager.IsMemOnly)
                {
                    // The third argument is whether the frame area exceeds 4096 * 4096 =
                    // 16,777,216.
                    Store = new MemoryFrameStore(
                        Owner.Manager.GetNextStore().ToString(), PendingSize,
                        PendingSize.Area() > 4096 * 4096, true);
                }
                else
                {
                    Store = new SimpleFrameStore(Owner.Manager.GetNextPath(), PendingSize);
                }
            }
            return Store;
        }

        internal bool TryGetStore(out IFrameStore store)
        {
            store = Store;
            return store != null;
        }

        internal bool Contains(long frame)
        {
            return ContainsFrame(frame);
        }

        internal long GetBytes(long frame)
        {
            return Store == null ? 0 : Store.GetBytes(frame);
        }

        internal bool ConvertToMemoryStorage()
        {
            if (Store is SimpleFrameStore)
            {
                var src = (SimpleFrameStore)Store;
                // The frame size is rebuilt as RowLen wide and FrameLen / RowLen high. For
                // example, FrameLen 4,000,000 with RowLen 2000 gives 2000 x 2000.
                var dst = new MemoryFrameStore(Owner.Manager.GetNextStore().ToString(),
                    new Size((int)src.RowLen, (int)(src.FrameLen / src.RowLen)),
                    src.FrameLen > 4096 * 4096, true);
                Clone(src, dst, dst.IsRowBased);
                dst.CanWrite = src.CanWrite;
                dst.CanExtend = src.CanExtend;
                Store = dst;
                src.Destroy();
                return true;
            }
            return false;
        }

        internal bool ConvertToDiskStorage()
        {
            if (Store is MemoryFrameStore)
            {
                var src = (MemoryFrameStore)Store;
                SimpleFrameStore dst = null;
                try
                {
                    dst = new SimpleFrameStore(Owner.Manager.GetNextPath(),
                        new Size((int)src.RowLen, (int)(src.FrameLen / src.RowLen)));
                    Clone(src, dst, src.IsRowBased);
                    dst.CanWrite = src.CanWrite;
                    dst.CanExtend = src.CanExtend;
                    Store = dst;
                    // Clearing dst after the swap means the finally block destroys the new store
                    // only if copying failed. The source is destroyed only after success.
                    dst = null;
                }
                finally
                {
                    if (dst != null) dst.Destroy();
                }
                src.Destroy();
                return true;
            }
            return false;
        }

        private static void Clone(IFrameStore src, IFrameStore dst, bool byRow)
        {
            var numRows = (int)(src.FrameLen / src.RowLen);
            foreach (long frame in src.Frames)
            {
                if (byRow)
                {
                    // In row mode, each frame is first written with row -1 and null data, and only
                    // then are its non-null rows copied one by one. Rows past the end of the
                    // enumerator are skipped.
                    dst.Write(frame, -1, null);
                    var rows = src.ReadRows(frame, 0, numRows).GetEnumerator();
                    for (int r = 0; r < numRows; r++)
                    {
                        if (rows.MoveNext())
                        {
                            var row = rows.Current;
                            if (row != null)
                            {
                                dst.Write(frame, r, row);
                            }
                        }
                    }
                }
                else
                {
                    dst.Write(frame, -1, src.ReadFrame(frame));
                }
            }
        }
    }
}
