/*
 * Caches one frame's bytes in memory, either as a whole frame or as a sparse array of rows, and
 * moves data between that cache, the backing file and an optional filter source. Read and Write
 * charge their byte cost to the shared FrameCache through Update. Update either counts the change
 * against Cache.Total and trims, or writes straight back when buffering is off. When the cache
 * cannot hold a whole frame, FitRows picks a window of rows instead. Dirty marks data that
 * WriteBack must still store. A null row or frame from storage goes through CheckMissing, which
 * drops the buffers, removes the filter and marks the frame missing. The lock counter guards the
 * buffer against eviction while FitRows trims the cache.
 */
using System;
using System.Collections.Generic;
using DravoNia.Utility;
using System.Diagnostics;
using System.Drawing;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Provides access to frame-based image data on disk.  Bound to a specific FrameIO and frame
	/// address.  Supports IDisposable to work as a lock when using an FrameCache.
	/// </summary>
	internal class FrameBuffer : IDisposable
	{
        /// <summary>
        /// Owning cache: its Total is adjusted by this buffer's Cost changes and its stats counters
        /// are updated by reads and writes.
        /// </summary>
        internal FrameCache Cache;
        internal FrameBinding Binding;     // Current immutable binding
        internal byte[] Data;              // Frame data if cached as whole, or null
        internal byte[][] RowData;         // Row data if cached as rows, or null
        internal int RowCount;             // Count of rows cached
        internal bool Missing;             // True if file data is entirely missing
        internal bool Dirty;               // True if needs to be written to disk
        /// <summary>
        /// Nesting counter: BeginLock increments it and EndLock or Dispose decrements it, never
        /// below zero.
        /// </summary>
        internal int Locked;               // Prevents eviction from cache if > 0
        /// <summary>
        /// Set from Environment.TickCount, and only in EndLock when the cache treats this frame
        /// length as sticky.
        /// </summary>
        internal int Access;               // Last access time (>0, for eviction)
        
        internal Size FrameSize { [DebuggerStepThrough] get { return Binding.Site.Dims.SizeXY; } }

        internal long FrameLen { [DebuggerStepThrough] get { return Binding.File.FrameLen; } }

        /// <summary>
        /// Bytes held in memory: the whole array when Data is set, otherwise cached rows times
        /// frame width. For example, 10 rows of a 512-wide frame cost 5120.
        /// </summary>
        internal int Cost
        {
            get
            {
                if (Data != null)
                    return Data.Length;
                else if (RowData != null)
                    return RowCount * FrameSize.Width;
                else
                    return 0;
            }
        }

        #region Constructor

        internal FrameBuffer(FrameCache cache, FrameBinding b)
		{
			Cache = cache;
            Binding = b.GetOwner();
            // Missing starts true only when there is no filter to read from and the file is not
            // readable.
            Missing = (b.Filter == null && ! b.IsFileReadable);
		}

        #endregion

        #region Overrides

        public override string ToString()
        {
            return StringUtil.With("{}{}{}{} buffer ({} bytes) for {}",
                Dirty ? "[DIRTY] " : "",
                Cache.Contains(Binding.Address) ? "" : "[UNCACHED] ",
                Cache.IsSticky(FrameLen) ? "[STICKY] " : "",
                Data != null ? "Frame" : (RowData != null ? "Row" : "Empty"),
                Cost, Binding);
        }

        #endregion

        #region Lock and At-Time Methods

        internal void BeginLock()
        {
            Locked++;
        } 

        /// <summary>
        /// Returns true once no locks remain. With a sticky frame length, each successful unlock
        /// refreshes Access.
        /// </summary>
        internal bool EndLock()
        {
            if (Locked > 0)
            {
                Locked--;
                if (Cache.IsSticky(FrameLen))
                    Access = Environment.TickCount;
            }
            return (Locked == 0);
        }

        /// <summary>
        /// Lets a using block release a lock taken with BeginLock.
        /// </summary>
        void IDisposable.Dispose()
        {
            EndLock();
        }
        #endregion

        #region MinimumPopulation support

        /// <summary>
        /// Returns cached whole-frame data if present. Otherwise it writes back any dirty rows
        /// without discarding them and reads the frame from storage, and the result is not kept in
        /// Data.
        /// </summary>
        internal byte[] ReadMinFrame()
        {
            if (Data != null)
                return Data;

            FlushRows(andClear: false);

            return ReadStoredFrame(isResult: false);
        }

        internal IEnumerable<byte[]> ReadMinRows(int start, int end)
        {
            // Memory satisfies the request only with a whole frame or a fully populated row array;
            // a partial row set falls back to storage.
            if (Data != null || (RowData != null && RowCount == RowData.Length))
                return ReadBuffers(start, end);

            FlushRows(andClear: false);

            return ReadStoredRows(start, end, isResult: false);
        }
        #endregion

        #region Files and Filters I/O

        /// <summary>
        /// Runs lazily as an iterator. Rows taken from Data are fresh copies, while rows from
        /// RowData are the cached arrays themselves.
        /// </summary>
        private IEnumerable<byte[]> ReadBuffers(int start, int end)
        {
            if (Data != null)
            {
                for (int row = start; row < end; row++)
                {
                    byte[] rdata = new byte[FrameSize.Width];
                    Buffer.BlockCopy(Data, row * FrameSize.Width, rdata, 0, FrameSize.Width);
                    yield return rdata;
                }
            }
            else
            {
                for (int row = start; row < end; row++)
                    yield return RowData[row];
            }
        }
        #endregion

        #region Update buffering and cache

        internal byte[] Read(int row)
        {
            // A missing frame returns null before any cache check or stats update.
            if (Missing)
                return null; // Don't cache file-missing results

            bool cached = Cache.Contains(Binding.Address);
            int oldCost = Cost;
            if (row < 0)
            {
                // Full frame
                if (Data != null)
                {
                    Cache.stats.FrameHits++;
                }
                else
                {
                    Cache.stats.FrameMisses++;
                    // Rows are flushed and dropped before a whole-frame read so the buffer never
                    // holds both forms.
                    FlushRows(andClear: true);
                    Data = ReadStoredFrame(isResult: true);
                    Update(cached && Cache.BufferedRead, oldCost);
                }
                return Data;
            }
            else
            {
                // Single row
                if (Data != null)
                {
                    // A row served from a whole frame is copied out, so changing it does not touch
                    // the cache. Rows served from RowData below are shared arrays.
                    int width = FrameSize.Width;
                    byte[] rdata = new byte[width];
                    Cache.stats.RowHits++;
                    Buffer.BlockCopy(Data, row * width, rdata, 0, width);
                    return rdata;
                }
                else if (RowData != null && RowData[row] != null)
                {
                    Cache.stats.RowHits++;
                    return RowData[row];
                }
                else
                {
                    Cache.stats.RowMisses++;
                    FlushRows(andClear: true);
                    // The old cost is removed here and Update is then called with oldCost 0, so
                    // Cache.Total ends up charged with exactly the new row set.
                    if (cached)
                        Cache.Total -= oldCost;
                    int firstRow, limitRow;
                    FitRows(row, 1, cached && Cache.BufferedRead, out firstRow, out limitRow);
                    RowData = new byte[FrameSize.Height][];
                    foreach (byte[] rdata in ReadStoredRows(firstRow, limitRow, isResult: true))
                    {
                        // A null row passes through CheckMissing, which sets RowData to null; that
                        // is why the return below checks RowData.
                        if (rdata == null || RowCount >= limitRow)
                            break;
                        RowData[firstRow + RowCount++] = rdata;
                    }
                    Update(cached && Cache.BufferedRead, 0);
                    return (RowData != null) ? RowData[row] : null;
                }
            }
        }

        /// <summary>
        /// Chooses the row window [start, end) to cache around the requested row. When enabled, it
        /// trims the cache to leave room for one frame and measures the free bytes. With height
        /// 1000, width 2000 and 500,000 bytes free, nRows is 250, and row 900 gives [750, 1000).
        /// </summary>
        private void FitRows(int row, int min, bool enabled,
                            out int start, out int end)
        {
            start = 0;
            end = FrameSize.Height;
            long room = 0;
            if (enabled)
            {
                // Locked during the trim so this buffer is not evicted while making room for
                // itself.
                BeginLock();
                Cache.TrimTo(Cache.Limit - FrameLen, true);
                EndLock();
                room = Cache.Limit - Cache.Total;
            }
            if (FrameLen > room)
            {
                // Row buffering required
                int nRows = MathUtil.Clamp((int)(room / FrameSize.Width), min, end);
                start = (row + nRows > end) ? end - nRows : row;
                end = start + nRows;
            }
        }

        private void FlushRows(bool andClear)
        {
            // Rows read through a filter are not written back here.
            if (RowData != null && Binding.Filter == null)
                WriteBack();
            if (andClear)
            {
                RowData = null;
                RowCount = 0;
            }
        }

		internal void Write(byte[] data, int row)
		{
		    int oldCost = Cost;
			// A null frame or a negative row replaces the whole frame; null data also marks the
			// frame as missing.
			if (row < 0 || data == null)
			{
                RowData = null; RowCount = 0;
				Data = data;
                Missing = (data == null);
                Cache.stats.WrittenBytes += FrameLen;
			}
            else
            {
                if (RowData == null)
                    RowData = new byte[FrameSize.Height][];
                
                // A whole frame is split into rows first so the untouched rows survive when one
                // row is replaced.
                if (Data != null)
                {
                    for (int r = 0; r < RowData.Length; r++)
                    {
                        RowData[r] = new byte[FrameSize.Width];
                        Buffer.BlockCopy(Data, r * FrameSize.Width, RowData[r], 0, FrameSize.Width);
                    }
                    RowCount = RowData.Length;
                }
                else if (RowData[row] == null)
                {
                    RowCount++;
                }
                
                Data = null;
                RowData[row] = data;
                Missing = false;

                Cache.stats.WrittenBytes += FrameSize.Width;
            }
            Dirty = true;
            // Buffered only when the cache buffers writes and already holds this address;
            // otherwise the data goes to the file at once.
            Update(Cache.BufferedWrite && Cache.Contains(Binding.Address), oldCost);
		}

        /// <summary>
        /// Cache.Total changes by the cost difference, for example from 0 to 5120 after rows are
        /// added, and the cache is trimmed.
        /// </summary>
        private void Update(bool enabled, int oldCost)
        {
            if (enabled)
            {
                Cache.Total += Cost - oldCost;
                Cache.stats.InsertedBytes += Cost - oldCost;
                Cache.Trim();
            }
            else
                WriteBack();
        }

		internal void WriteBack()
		{
			if (Dirty && Binding.Filter == null)
			{
                // A missing frame is written as a null whole frame with row -1. Otherwise each
                // non-null row is written, and the scan stops after RowCount rows.
                if (Data != null || Missing)
				    Binding.File.WriteOrThrow(Binding.Address, -1, Data);
                else
                {
                    int nRows = RowCount;
                    for (int r = 0; nRows > 0 && r < RowData.Length; r++)
                    {
                        if (RowData[r] == null)
                            continue;
                        Binding.File.WriteOrThrow(Binding.Address, r, RowData[r]);
                        nRows--;
                    }
                }
				// Cleared only after every write succeeds; if WriteOrThrow throws, the buffer
				// stays dirty.
				Dirty = false;
			}
		}
        #endregion

        #region Filtering

        private byte[] ReadStoredFrame(bool isResult)
        {
            if (Missing)
                return null;
            
            byte[] image = null;
            try
            {
                if (Binding.Filter != null)
                {
                    image = Binding.Filter.ReadFrame();
                    if (this.DecideToResolve(isResult))
                        this.Resolve();
                }
                else
                    image = Binding.File.ReadFrame(Binding.Address);
            }
            finally
            {
                // Runs in finally, so a read that throws leaves image null and the frame is marked
                // missing before the exception propagates.
                CheckMissing(image);
            }

            return image;
        }

        /// <summary>
        /// C# does not allow yield return inside a try block that has a catch, so MoveNext is
        /// driven by hand to mark the frame missing on failure and rethrow.
        /// </summary>
        private IEnumerable<byte[]> ReadStoredRows(int start, int end, bool isResult)
        {
            if (Missing)
            {
                for (int row = start; row < end; row++)
                    yield return null;
                yield break;
            }

            IEnumerable<byte[]> seq;
            if (Binding.Filter != null)
            {
                if (this.DecideToResolve(isResult))
                    seq = this.ReadAndResolveFilter(start, end);
                else
                    seq = Binding.Filter.ReadRows(start, end);
            }
            else
                seq = Binding.File.ReadRows(Binding.Address, start, end);
            IEnumerator<byte[]> iter = seq.GetEnumerator();
            int count = 0;
            while (true)
            {
                try
                {
                    if (! iter.MoveNext())
                        break;
                }
                catch
                {
                    CheckMissing(null);
                    throw;
                }
                if (CheckMissing(iter.Current))
                    break;
                count++;

                yield return iter.Current;
            }
            // A sequence that ended early is padded with nulls if it reported the frame missing.
            // Otherwise the frame is marked missing and a StorageException is thrown.
            if (count < (end - start))
            {
                if (Missing)
                {
                    // File reported partial frame as missing, return nulls
                    for (int row = start + count; row < end; row++)
                        yield return null;
                }
                else
                {
                    CheckMissing(null);
                    throw new StorageException("Missing partial frame data");
                }
            }
        }

		/// <summary>
		/// On null, the frame's charge is removed from the cache, the buffers and filter are
		/// dropped, and the frame is flagged Missing and Dirty so WriteBack stores a null frame.
		/// Returns whether data was null.
		/// </summary>
		private bool CheckMissing(byte[] data)
		{
			if (data == null)
			{
                if (Cache.Contains(Binding.Address))
                    Cache.Total -= Cost;
                Data = null; RowData = null; RowCount = 0;
                Binding.SetFilter(null);
                Missing = true;
                Dirty = true;
                return true;
			}
            return false;
		}
        #endregion
        
        #region Filter Resolution

        private bool DecideToResolve(bool isResult)
        {
            return Cache.Manager.Config.DecideToCopy(Binding.Site.Dims, Binding.IsFast, isResult);
        }

        /// <summary>
        /// Reads every filter row, yields the rows in [start, end) and writes the rest straight to
        /// the file. The filter is resolved only if the caller enumerates to the end.
        /// </summary>
        private IEnumerable<byte[]> ReadAndResolveFilter(int start, int end)
        {
            int r = 0;
            foreach (byte[] rdata in Binding.Filter.ReadRows(0, FrameSize.Height))
            {
                if (r >= start && r < end)
                    yield return rdata;
                else
                    Binding.File.WriteOrThrow(Binding.Address, r, rdata);
                r++;
            }
            Resolve();
        }

        /// <summary>
        /// Once the filter is dropped, reads come from the file. Dirty ensures the buffered rows
        /// are written there too.
        /// </summary>
        private void Resolve()
        {
            Binding.SetFilter(null);
            Dirty = true;
        }

        internal void ResolveFilter()
        {
			bool cached = Cache.Contains(Binding.Address);
            int oldCost = Cost;
            // A missing frame or a whole cached frame needs only the filter dropped.
            if (Missing || oldCost == FrameLen)
                Resolve();
            else if (FrameLen <= 16L * 1024 * 1024)
            {
                RowData = null;  RowCount = 0;
                Data = Binding.Filter.ReadFrame();
                Resolve();
            }
            else
            {
                Data = null;
                if (cached)
                    Cache.Total -= oldCost;
                oldCost = 0;
                int start, limit;
                // With min 0 and no room the window is [0, 0), so every row goes straight to the
                // file and none are buffered.
                FitRows(0, 0, cached, out start, out limit);
                RowData = new byte[FrameSize.Height][];
                foreach (byte[] rdata in ReadAndResolveFilter(start, limit))
                    RowData[start + RowCount++] = rdata;
            }
            // An uncached buffer is written back here, which also stores the resolved data because
            // Resolve set Dirty.
            Update(cached, oldCost);
        }
        #endregion
	}
}
