using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using DravoNia.Imaging.Readers;
using System.Diagnostics;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Represents an n-dimensional collection of bitmap frames.
	/// </summary>
	public class FrameSet
	{
		// created version
		internal long Created;

		// outer, input, source data
		internal StoreInfo Outer;

		// inner, output, local data
		internal StoreInfo Inner;

		// "current" state (leaf node)
		internal FrameState Current;

		// history enabled
		internal bool Versioned;

		// version view
		internal List<long> VersionMap;

		/// <summary>
		/// Gets the owner of this buffer.
		/// </summary>
		public FrameManager Manager { get; internal set; }

		/// <summary>
		/// Gets the ID of this buffer.
		/// </summary>
		public long ID { get; internal set; }

		/// <summary>
		/// Gets the letters associated with the ID of this buffer.
		/// </summary>
		public string IDLabel { get { return StringUtil.LetterLabelEncodeLower(this.ID - 1); } }

		public DateTime Modified { get; internal set; }

		/// <summary>
		/// Gets whether this buffer is initialized.
		/// </summary>
		public bool IsValid { get { return Current != null; } }

		/// <summary>
		/// Gets the storage dimensions.
		/// </summary>
		public Size4D Dimensions { [DebuggerStepThrough] get { return Current != null ? Current.Dims : Size4D.Empty; } }

		/// <summary>
		/// Gets whether there are no paginated frames in this buffer.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				bool lockTaken = false;
				bool final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lockTaken);
					final = Current == null || Current.IsEmpty;
				}
				finally
				{
					if (lockTaken) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		public ImageReader Reader
		{
			get
			{
				IFrameStore src;

				if (Outer != null && Outer.TryGetStore(out src))
					if (src is ImageReaderFrameStore)
						return ((ImageReaderFrameStore)src).Reader;

				return null;
			}
		}

        /// <summary>
        /// Initializes the buffer with the specified dimensions.
        /// </summary>
        /// <param name="manager">A buffer manager.</param>
        /// <param name="id">An unique identifier (positive integer).</param>
        /// <param name="dims">The storage size.</param>
        internal FrameSet(FrameManager manager, long id, Size4D dims)
		{
			this.Manager = manager;
			this.ID = id;
			this.Created = manager.Version;
			this.Current = new FrameState(this, dims);
			this.Modified = DateTime.UtcNow;
		}

		/// <summary>
		/// Initializes the buffer from the specified source buffer.
		/// </summary>
		/// <param name="id">An unique identifier (positive integer).</param>
		/// <param name="src">The source.</param>
		internal FrameSet(long id, FrameSet src)
		{
			this.Manager = src.Manager;
			this.ID = id;
			this.Created = Manager.Version;
			this.Current = new FrameState(this, src.Current);
			this.Modified = DateTime.UtcNow;
		}

		/// <summary>
		/// Gets the specified bitmap dimenions adjusted for the specified depth
		/// </summary>
		public Size4D GetDimensions(int bytesPerSample)
		{
			Size4D dim = this.Dimensions;
			// Width is stored in bytes, so dividing by bytes per sample gives the pixel width.
			return Size4D.FromXY(dim.Width / bytesPerSample, dim.Height, dim);
		}

        /// <summary>
        /// Gets the presumed byte width of a pixel with the specified aspect ratio.
        /// </summary>
        public int InferBytesPerSample(Size ratio)
        {
            Size4D dim = this.Dimensions;
			// Width over height, scaled by the inverse of the pixel aspect ratio and rounded to 3
			// places before the ceiling. For example, width 300, height 100 and ratio 1:1 give 3
			// bytes.
			return (int)Math.Ceiling(Math.Round((double)dim.Width / dim.Height * (ratio.Height / (double)ratio.Width), 3));
        }

		/// <summary>
		/// Gets whether the specified frame location is defined by this object.
		/// </summary>
		/// <param name="z">One-based plane number.</param>
		/// <param name="t">One-based frame number.</param>
		public bool Contains(int z, int t)
		{
			bool lockTaken = false;
			bool final;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lockTaken);
				final = Current != null && Current.Lookup(z, t) != null;
			}
			finally
			{
				if (lockTaken) System.Threading.Monitor.Exit(Manager);
			}

			return final;
		}

		#region Read
		/// <summary>
		/// Reads the requested frame data.
		/// </summary>
		/// <param name="z">One-based plane number.</param>
		/// <param name="t">One-based frame number.</param>
		public byte[] Read(int z, int t)
		{
			FrameManager m = null;
			bool lt = false;
			byte[] data;

			try
			{
				System.Threading.Monitor.Enter(m = Manager, ref lt);

				if (Current == null)
					return null;

				FrameBinding bind = Current.Lookup(z, t);
				data = Manager.Buffer.Read(bind, -1);

			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(m);
			}

			return data;
		}

		/// <summary>
		/// Reads the requested frame row data.
		/// </summary>
		/// <param name="z">One-based plane number.</param>
		/// <param name="t">One-based frame number.</param>
		/// <param name="row">Zero-based row number.</param>
		public byte[] Read(int z, int t, int row)
		{
			FrameManager m = null;
			bool lt = false;
			byte[] data;

			try
			{
				System.Threading.Monitor.Enter(m = Manager, ref lt);

				if (Current == null)
					return null;

				FrameBinding bind = Current.Lookup(z, t);
				data = Manager.Buffer.Read(bind, row);

			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(m);
			}

			return data;
		}
		#endregion

		/// <summary>
		/// Removes this object from the manager.
		/// </summary>
		public void Delete()
		{
			Manager.Remove(ID);
		}
		internal long Delete(bool reinit)
		{
			// All history is released before Current is rebuilt or cleared, because GetAll walks
			// the chain from Current.
			long i = Delete(this.GetAll());
			VersionMap = null;
			Manager.UpdateSaves();

			if (reinit)
				Current = new FrameState(this, Current.Dims);
			else
			{
				Current = null;
				Manager.TryCleanup(Inner);
			}

			Modified = DateTime.UtcNow;
			return i;
		}
		/// <summary>
		/// Unlinks each state from both neighbours, so the states passed in drop out of the history
		/// chain.
		/// </summary>
		private long Delete(List<FrameState> seq)
		{
			long delta = 0;
			long size;

			foreach (var state in seq)
			{
				size = state.Dims.Area;

				// Storage is counted as freed only when a binding gives up its last reference. The
				// result is the total byte area of the frames released.
				foreach (var map in state.Map)
					if (map != null && map.RemoveRef())
						delta += size;

				if (state.Next != null)
				{
					state.Next.Prev = null;
					state.Next = null;
				}

				if (state.Prev != null)
				{
					state.Prev.Next = null;
					state.Prev = null;
				}

				// Deleted states get a negative activation, which marks them as unsaved through
				// IsUnsaved and leaves the magnitude for display.
				state.Activated = -Math.Abs(state.Activated);
			}

			return delta;
		}

		#region Isolate, Flush, Apply
		/// <summary>
		/// Isolates all of the inputs.
		/// </summary>
		internal long Isolate()
		{
			return Apply(b => b != null && b.Isolate());
		}

		/// <summary>
		/// Flushes all of the outputs and optionally closes the streams.
		/// </summary>
		/// <param name="andEvict">Close the streams.</param>
		public long Flush(bool andEvict)
		{
			bool lt = false;
			long final;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				final = Apply(b => b != null && Manager.Buffer.Flush(b.Address, andEvict));
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}

			return final;
		}

		/// <summary>
		/// Execute the specified function on all bindings.
		/// </summary>
		/// <param name="f">A function.</param>
		internal long Apply(Predicate<FrameBinding> f)
		{
			int count = 0;
			long delta = 0;

			long size;

			foreach (FrameState state in GetAll())
			{
				size = state.Dims.Area;

				foreach (FrameBinding bind in state.Map)
					if (f(bind))
					{
						count++;
						delta += size;
					}
			}

			return delta;
		}
		#endregion

		#region Allocate
		internal StoreInfo GetWritableStore()
		{
			if (Inner == null)
				Inner = new StoreInfo(this, Current.Dims.SizeXY);

			return Inner;
		}

		internal FrameBinding AllocateFrame()
		{
			return new FrameBinding(Current, GetWritableStore(), Manager.GetNextAddress(1));
		}
		internal FrameBinding AllocateSink(IFrameBindingFilter filter)
		{
			FrameBinding frame = AllocateFrame();
			frame.SetFilter(filter);

			return frame;
		}
		#endregion

        public override string ToString()
        {
			StringBuilder sb = new StringBuilder().AppendFormat("#{0}: {1}",
					IDLabel,
					Current == null ? "[uninitialized]" : Current.Dims.ToString());

            if (Versioned) sb.AppendFormat(" Created=v{0} Active=v{1}", Created, Math.Abs(Current.Activated));

            if (Inner != null)
            {
                sb.Append(Outer != null ? ", Internal=" : ", ");
                sb.Append(Inner.ToStringData());

                if (Inner.ReadOnly)
                    sb.Append(" [readonly]");
            }
            else
                sb.Append(", Nothing stored");

            if (this.Outer != null)
            {
                sb.Append(", External=");
                sb.Append(this.Outer.ToStringData());
            }


			HashSet<FrameSet> upstream, downstream;
			if (GetConnected(out upstream, out downstream))
				sb.AppendFormat(", Upstream={{{0}}}, Downstream={{{1}}}",
					string.Join(", ", upstream.Select(i => "#" + i.IDLabel)),
					string.Join(", ", downstream.Select(i => "#" + i.IDLabel)));

            return sb.ToString();
        }

		public bool GetConnected(out HashSet<FrameSet> upstream, out HashSet<FrameSet> downstream)
		{
			bool lt = false;
			bool final;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				upstream = new HashSet<FrameSet>();
				downstream = new HashSet<FrameSet>();

				foreach (FrameState state in GetAll())
				foreach (FrameBinding bind in state.Map)
					if (bind != null)
					{
						// add upstream link
						if (bind.IsAlias)
						{
							// An alias points at data owned by another set, and that set counts as
							// upstream.
							upstream.Add(bind.File.Owner);
						}
						else if (bind.Filter != null)
						{
							StoreInfo info = bind.Filter.DependencyStore;

							if (info != null && info.Owner != this)
								upstream.Add(info.Owner);
						}

						// add downstream links
						FrameBinding[] binds = bind.IsAlias ? new FrameBinding[0] : bind.GetLinks().ToArray();
						FrameBinding[] sinks = bind.Sinks ?? new FrameBinding[0];

						foreach (var cons in binds.Concat(sinks))
							if (cons.Site != null && cons.Site.Info != this)
								downstream.Add(cons.Site.Info);
					}

				final = upstream.Count > 0 || downstream.Count > 0;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}

			return final;
		}

		public FramePop GetStats()
		{
			return new FramePop(this);
		}

		#region Write & Copy

		/// <summary>
		/// Writes frame data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="z">One-based plane number.</param>
		/// <param name="t">One-based frame number.</param>
		public void Write(byte[] data, int z, int t)
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				if (data == null)
				{
					Current.Delete(z, t);
				}
				else
				{
					FrameBinding bind = Current.Replace(z, t, false);
					Manager.Buffer.Write(bind, -1, data);
				}
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Writes frame row data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="z">One-based plane number.</param>
		/// <param name="t">One-based frame number.</param>
		/// <param name="row">Zero-based row number.</param>
		public void Write(byte[] data, int z, int t, int row)
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				if (data == null)
				{
					Current.Delete(z, t);
				}
				else
				{
					FrameBinding bind = Current.Replace(z, t, true);
					Manager.Buffer.Write(bind, row, data);
				}

			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Copies the data from the specified buffer.
		/// </summary>
		/// <param name="source">A source.</param>
		/// <param name="from">A source range, or null for all frames from source.</param>
		/// <param name="to">A destination range, or null for all frames to destination.</param>
		/// <param name="srcRoi">An optional source rectangle.</param>
		/// <param name="dstOffset">An optional destination point.</param>
		public void CopyFrom
		(
			FrameSet source,
			ZTRange from = null,
			ZTRange to = null,
			Rectangle? srcRoi = null,
			Point? dstOffset = null
		)
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

                if (Current == null)
					return;

				if (source == null || !source.IsValid)
					throw new StorageException("Invalid source image");


				// simplify nullable range values
				from = source.Current.Dims.ToRange().GetIntersection(from ?? ZTRange.Infinite);
				to = Current.Dims.ToRange().GetIntersection(to ?? ZTRange.Infinite);

				// Copying a set onto itself is allowed only when the plane and time ranges do not
				// overlap, because an overlapping copy would read frames it has already
				// overwritten.
				if (source == this && from.Intersects(to))
					throw new InvalidOperationException("Source and destination are the same.");


				Rectangle sre = source.Current.Dims.SizeXY.ToRect();
				Rectangle dre = Current.Dims.SizeXY.ToRect();

				Rectangle sroi = srcRoi ?? sre;
				Rectangle droi = new Rectangle(dstOffset ?? Point.Empty, sroi.Size);

				if (!sre.Contains(sroi))
					throw new ArgumentException("Invalid srcRoi or dstOffset");

				if (!dre.Contains(droi))
					throw new ArgumentException("Invalid srcRoi or dstOffset");


				// The frames can be shared instead of copied only when the destination region
				// covers the whole destination frame and both sets have the same manager.
				bool opt = droi == dre;
				opt &= source.Manager == Manager;

				Range
					fromT = from.T,
					fromZ = from.Z,
					toT = to.T,
					toZ = to.Z;

				// Walks source and destination ranges in lockstep and stops as soon as either
				// range runs out, so the copy count is the shorter of the two; for example, a
				// source of 5 planes into a destination of 3 copies 3.
				for (int iT = fromT.Min, oT = toT.Min; iT <= fromT.Max && oT <= toT.Max; iT += fromT.Interval, oT += toT.Interval)
				for (int iZ = fromZ.Min, oZ = toZ.Min; iZ <= fromZ.Max && oZ <= toZ.Max; iZ += fromZ.Interval, oZ += toZ.Interval)
				{
					FrameBinding sbind = source.Current.Lookup(iZ, iT);

					if (sbind == null)
					{
						Current.Delete(oZ, oT);
					}
					else if (opt)
					{
						// If the target already shares its link with the source binding, it is
						// left as is, so copying the same data again does not break the link.
						if (sbind.Link == null || !sbind.IsLinkedWith(Current.Lookup(oZ, oT)))
						{
							int index = Current.Delete(oZ, oT);
							if (index != -1)
								if (sroi == sre)
									Current.Map[index] = sbind.CreateAliasFor(Current);
								else
									Current.Map[index] = AllocateSink(new CropFilter(sbind, sroi));
						}
					}
					else
					{
						// On the copy path, a destination region smaller than the frame asks
						// Replace to keep the old pixels, so the bytes outside the region survive.
						FrameBinding dbind = Current.Replace(oZ, oT, droi != dre);
						Manager.Buffer.Copy(sbind, dbind, srcRoi, dstOffset, false);
					}
				}
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}
		#endregion

        #region Resize, Transpose, Append, Remove
        /// <summary>
        /// Resizes the frame set.
        /// </summary>
        /// <param name="depth">The new depth.</param>
        /// <param name="span">The new span.</param>
        public void Resize(int depth, int span)
		{
			bool lt = false;

			try
			{
                System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				Size4D old = Current.Dims;

                if (old.Depth == depth && old.Span == span)
					return;

				FrameState curr = Current.Touch();
				curr.Dims = Size4D.FromZT(depth, span, old);

				FrameBinding[] inBinds = curr.Map;
				// The map is stored time-major: entry (z, t) sits at t * Depth + z. Because of
				// this, a depth change needs a row-by-row copy and not a single block copy.
				FrameBinding[] outBinds = new FrameBinding[curr.Dims.Planes];

				for (int iT = 0; iT < Math.Min(span, old.Span); iT++)
				{
					System.Array.Copy(inBinds,
						iT * old.Depth,
						outBinds,
						iT * curr.Dims.Depth,
						Math.Min(depth, old.Depth));

					// Planes beyond the new depth in kept time points drop their reference. For
					// example, going from depth 5 to depth 3 releases z = 3 and z = 4 of each time
					// point.
					for (int iZ = depth, offset = iT * old.Depth + depth; iZ < old.Depth; iZ++, offset++)
						if (inBinds[offset] != null)
							inBinds[offset].RemoveRef();
				}

				// Whole time points beyond the new span are released.
				for (int iT = span; iT < old.Span; iT++)
					for (int iZ = 0, offset = iT * old.Depth; iZ < old.Depth; iZ++, offset++)
						if (inBinds[offset] != null)
							inBinds[offset].RemoveRef();

				curr.Map = outBinds;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Inserts Z-planes.
		/// </summary>
		/// <param name="z">Zero-based plane index.</param>
		/// <param name="count">Number of planes to insert.</param>
		public void InsertZs(int z, int count) { Transpose(); InsertTs(z, count); Transpose(); }

		/// <summary>
		/// Inserts T-frames.
		/// </summary>
		/// <param name="t">Zero-based frame index.</param>
		/// <param name="count">Number of frames to insert.</param>
		public void InsertTs(int t, int count)
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null || count < 1)
					return;

				FrameState curr = Current.Touch();
				curr.Dims = Size4D.FromT(curr.Dims.Span + count, curr.Dims);


				FrameBinding[] inBinds = curr.Map;
				FrameBinding[] outBinds = new FrameBinding[curr.Dims.Planes];

				// Plane and time indexes become map offsets here, since each time point holds
				// Depth entries. With depth 4, inserting 2 frames at t = 1 shifts entries from
				// offset 4 onward by 8.
				t *= curr.Dims.Depth;
				count *= curr.Dims.Depth;

				// determine insert position
				t = MathUtil.Clamp(t, inBinds.Length);


				// The gap left between the two copies stays null, so the inserted time points
				// start empty.
				System.Array.Copy(inBinds, 0, outBinds, 0, t);
				System.Array.Copy(inBinds, t, outBinds, t + count, inBinds.Length - t);

				// set unpopulated
				curr.Map = outBinds;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Reverses the order of T-frames.
		/// </summary>
		public void ReverseT()
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				FrameState curr = Current.Touch();
				Size4D dims = Current.Dims;

				FrameBinding[] inBinds = curr.Map;
				FrameBinding[] outBinds = new FrameBinding[inBinds.Length];

				for (int iT = dims.Span - 1, oT = 0; iT >= 0; iT--)
				for (int iZ = 0; iZ < dims.Depth; iZ++, oT++)
					outBinds[oT] = inBinds[iT * dims.Depth + iZ];

				curr.Map = outBinds;
				curr.Dims = dims;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Reverses the order of Z-planes.
		/// </summary>
		public void ReverseZ()
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				FrameState curr = Current.Touch();
				Size4D dims = Current.Dims;

				FrameBinding[] inBinds = curr.Map;
				FrameBinding[] outBinds = new FrameBinding[inBinds.Length];

				for (int iT = 0, oT = 0; iT < dims.Span; iT++)
				for (int iZ = dims.Depth - 1; iZ >= 0; iZ--, oT++)
					outBinds[oT] = inBinds[iT * dims.Depth + iZ];

				curr.Map = outBinds;
				curr.Dims = dims;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		/// <summary>
		/// Removes Z-planes.
		/// </summary>
		/// <param name="z">Zero-based plane index.</param>
		/// <param name="count">Number of planes to remove.</param>
		public void RemoveZs(int z, int count)
		{
			// Removing planes uses the same transpose trick as InsertZs, so Transpose must stay an
			// exact inverse of itself.
			Transpose();
			RemoveTs(z, count);
			Transpose();
		}

		/// <summary>
		/// Removes T-frames.
		/// </summary>
		/// <param name="t">Zero-based frame index.</param>
		/// <param name="count">Number of frames to remove.</param>
		public void RemoveTs(int t, int count)
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null || count < 1 || t >= Current.Dims.Span)
					return;

				// A negative t counts from the end, so -1 means the last time point. Anything
				// before the start is clamped to 0.
				if (t < 0)
				{
					t += Current.Dims.Span;

					if (t < 0)
						t = 0;
				}

				FrameState curr = Current.Touch();

				// determine actual number of frames removed
				count = MathUtil.Clamp(count, curr.Dims.Span - t);

				// update dims
				curr.Dims = Size4D.FromT(curr.Dims.Span - count, curr.Dims);


				FrameBinding[] inBinds = curr.Map;
				FrameBinding[] outBinds = new FrameBinding[curr.Dims.Planes];

				t *= curr.Dims.Depth;
				count *= curr.Dims.Depth;

				// copy frames differently at [pos,end)
				System.Array.Copy(inBinds, 0, outBinds, 0, t);
				// The new map is filled before the removed bindings release their references, so
				// nothing is released while the map still points at it.
				System.Array.Copy(inBinds, t + count, outBinds, t, outBinds.Length - t);

				curr.Map = outBinds;

				// remove unused frame references
				for (int i = t; i < t + count; i++)
					if (inBinds[i] != null)
						inBinds[i].RemoveRef();
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}

		}

		/// <summary>
		/// Reverses the Z and T dimensions.
		/// </summary>
		public void Transpose()
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				if (Current == null)
					return;

				FrameState curr = Current.Touch();
				Size4D dims = Size4D.FromZT(curr.Dims.Span, curr.Dims.Depth, curr.Dims);

				FrameBinding[] inBinds = curr.Map;
				FrameBinding[] outBinds = new FrameBinding[inBinds.Length];

				// Reads the old map as (t, z) with the new dims, so old index iZ * Span + iT
				// becomes new index iT * Depth + iZ. Here Span and Depth are already swapped.
				for (int iT = 0, oZ = 0; iT < dims.Span; iT++)
				for (int iZ = 0; iZ < dims.Depth; iZ++, oZ++)
					outBinds[oZ] = inBinds[iZ * dims.Span + iT];

				curr.Map = outBinds;
				curr.Dims = dims;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}
		#endregion


		#region History
		public bool IsHistoryAllowed => Dimensions.Volume <= Manager.Config.SaveLimit;

		public bool HistoryEnabled
		{
			get
			{
				return Versioned;
			}
			set
			{
				bool lt = false;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					// History can only be turned on while the volume is within the configured save
					// limit. Turning it off throws away both undo and redo.
					Versioned = value && IsHistoryAllowed;
					if (!Versioned) ClearRedo(andUndo: true);
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}
			}
		}

		internal bool IsUnsaved { get { return Current == null || Current.Activated < 0; } }


		/// <summary>
		/// Gets the version of the frame set, or -1.
		/// </summary>
		public long CurrentVersion
		{
			get
			{
				bool lt = false;
				long final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					final = IsUnsaved ? -1 : Current.Activated;
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		/// <summary>
		/// Gets the general last saved version of the frame set, or -1.
		/// </summary>
		public long SavedVersion
		{
			get
			{
				bool lt = false;
				long final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					// Reports the later of the current and previous activation, so an unsaved
					// current state that follows a save still shows that save.
					final = IsUnsaved ? -1 : Math.Max(Current.Activated, Current.Prev != null ? Current.Prev.Activated : -1);
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		/// <summary>
		/// Gets the earliest version, or -1.
		/// </summary>
		public long OldestVersion
		{
			get
			{
				bool lt = false;
				long final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					final = IsUnsaved ? -1 : (Current.Prev == null ? Current.Activated : GetPrevs(Current)[0].Activated);
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		public int UndoCount
		{
			get
			{
				bool lt = false;
				int final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					final = Current == null ? 0 : GetPrevs(Current).Count;
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}
		public int RedoCount
		{
			get
			{
				bool lt = false;
				int final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					final = Current == null ? 0 : GetNexts(Current).Count;
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		/// <summary>
		/// Gets the number of versions with state data.
		/// </summary>
		/// <remarks>Ignores reload state; only geometric storage or physical data count.</remarks>
		public int SaveCount
		{
			get
			{
				bool lt = false;
				int final;

				try
				{
					System.Threading.Monitor.Enter(Manager, ref lt);

					final = Current == null ? 0 : GetPrevs(Current).Count + GetNexts(Current).Count + (Current.Activated < 0 ? 0 : 1);
				}
				finally
				{
					if (lt) System.Threading.Monitor.Exit(Manager);
				}

				return final;
			}
		}

		/// <summary>
		/// These walk the chain recursively, one level per version, so a very long history means a
		/// deep call stack.
		/// </summary>
		private List<FrameState> GetNexts(FrameState state) { return state.Next != null ? GetNexts(state.Next).Extend(state.Next) : new List<FrameState>(); }
		private List<FrameState> GetPrevs(FrameState state) { return state.Prev != null ? GetPrevs(state.Prev).Extend(state.Prev) : new List<FrameState>(); }
		/// <summary>
		/// These variants skip states activated at or after the version given, leaving only older
		/// versions. Trim uses them to choose what to delete.
		/// </summary>
		private List<FrameState> GetNexts(FrameState state, long lt) { return state.Next != null ? (state.Next.Activated >= lt ? GetNexts(state.Next, lt) : GetNexts(state.Next, lt).Extend(state.Next)) : new List<FrameState>(); }
		private List<FrameState> GetPrevs(FrameState state, long lt) { return state.Prev != null ? (state.Prev.Activated >= lt ? GetPrevs(state.Prev, lt) : GetPrevs(state.Prev, lt).Extend(state.Prev)) : new List<FrameState>(); }

		internal List<FrameState> GetAll()
		{
			// The order is redo states, then Current, then undo states. GetAllOrdered gives the
			// order from oldest to newest.
			return GetNexts(Current).Extend(Current).Extend(GetPrevs(Current));
		}
		internal List<FrameState> GetAllOrdered()
		{
			return GetPrevs(Current).Extend(Current).Extend(GetNexts(Current).AsEnumerable().Reverse());
		}

		public ISaveToken Save(bool trim = true)
		{
			bool lt = false;
			ISaveToken token;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				Manager.AddSave(Current, trim);
				token = Current;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}

			return token;
		}
		/// <summary>
		/// Undo and Redo read Current without taking the lock. Restore takes it, and it returns
		/// false unless history is enabled.
		/// </summary>
		public bool Undo()
		{
			FrameState prev = Current.Prev;

			if (prev == null)
				return false;

			return Restore(prev);
		}
		public bool Redo()
		{
			FrameState next = Current.Next;

			if (next == null)
				return false;

			return Restore(next);
		}

		public void ClearHistory()
		{
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(Manager, ref lt);

				ClearRedo(andUndo: true);
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(Manager);
			}
		}

		public bool NearestSaveExists(long version)
		{
			if (VersionMap == null)
				return false;

			// VersionMap holds flat pairs of (version, save id). It is searched from the end to
			// find the latest pair at or before the requested version.
			for (int i = VersionMap.Count - 2; i >= 0; i -= 2)
				if (VersionMap[i] <= version)
					return FindSave(VersionMap[i + 1]) != null;

			return false;
		}
		private FrameState FindSave(long version)
		{
			if (version < 1)
				return null;

			foreach (var i in GetAll())
				if (i.Saved == version)
					return i;

			return null;
		}

		public bool RestoreNearestExisting(long version)
		{
			if (VersionMap == null)
				return false;

			for (int i = VersionMap.Count - 2; i >= 0; i -= 2)
				if (VersionMap[i] <= version)
				{
					FrameState save = FindSave(VersionMap[i + 1]);
					if (save != null) return Restore(save);
				}

			return false;
		}
		public bool Restore(ISaveToken token)
		{
			FrameManager m = null;
			bool lt = false;

			try
			{
				System.Threading.Monitor.Enter(m = Manager, ref lt);

				if (!Versioned || token == null || token.Activated < 1)
					return false;

				// determine target state
				FrameState save = token as FrameState;
				if (save == null && (save = this.FindSave(token.Saved)) == null)
					return false;

				// nothing to do?
				if (save == Current)
				{
					this.RestoreNext(save);
					return true;
				}


				// A save id of 0 on Current, or a higher one than the target, means walking back
				// through undo. Otherwise the walk goes forward.
				if (Current.Saved > save.Saved || Current.Saved == 0)
				{
					for (FrameState prev = Current.Prev; prev != null; prev = prev.Prev)
					{
						// Each step records a save and moves one state, so the version number
						// increases once for every state passed.
						RestoreNext(prev);

						if (prev == save)
							return true;
					}
				}
				else
				{
					for (FrameState next = Current.Next; next != null; next = next.Next)
					{
						RestoreNext(next);

						if (next == save)
							return true;
					}
				}

				// this shouldn't happen
				return false;
			}
			finally
			{
				if (lt) System.Threading.Monitor.Exit(m);
			}
		}
		/// <summary>
		/// Records the state being left before switching, and advances the manager version even
		/// when the state does not change.
		/// </summary>
		private void RestoreNext(FrameState state)
		{
			Manager.AddSave(Current, false);
			Manager.Version++;
			this.Modified = DateTime.UtcNow;

			if (state != Current)
			{
				Current = state;
				Manager.AddSave(Current, true);
			}
		}

		internal long ClearRedo(bool andUndo)
		{
			long used = Delete(GetNexts(Current));

			if (andUndo)
			{
				used += Delete(GetPrevs(Current));
				VersionMap = null;
			}

			// remove placeholder active version if not versioned
			if (!Versioned && Current.Activated > 0)
				Current.Activated = -Current.Activated;

			Manager.UpdateSaves();
			return used;
		}

		/// <summary>
		/// Removes history of the specified lower end of versions.
		/// </summary>
		/// <param name="keep">Keep undos since version with this version number.</param>
		internal long Trim(bool undos, bool redos, long keep)
		{
			long used = 0;

			if (redos)
				used += Delete(GetNexts(Current, keep));

			if (undos)
			{
				used += Delete(GetPrevs(Current, keep));

				// mark removed versions
				if (redos && VersionMap != null)
					for (int i = 0; i < VersionMap.Count && VersionMap[i] < keep; i += 2)
						VersionMap[i] = 0;
			}

			Manager.UpdateSaves();
			return used;
		}

		#endregion
	}
}
