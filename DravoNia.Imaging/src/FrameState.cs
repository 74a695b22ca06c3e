using System;
using System.Linq;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// One version of a frame set: its dimensions and the bindings of its frames, stored
    /// time-major (entry (z, t) at t * Depth + z). States form an undo/redo chain through
    /// Prev/Next. Activated is positive once the state is recorded as a save (the manager version
    /// of that moment), negative while it is not; Saved is the version of its first save.
    /// </summary>
    internal class FrameState : ISaveToken
    {
        internal FrameSet Info;
        internal Size4D Dims;
        internal FrameBinding[] Map;
        internal FrameState Next, Prev;
        internal long Activated;
        internal long Saved;

        long ISaveToken.Saved => Saved;
        long ISaveToken.Activated => Activated;

        internal FrameState(FrameSet info, Size4D dims)
        {
            Info = info;
            Dims = dims;
            Map = new FrameBinding[Math.Max(0, dims.Planes)];
            Activated = -info.Manager.Version;
        }

        /// <summary>A state sharing the frames of src (aliases, no pixels copied).</summary>
        internal FrameState(FrameSet info, FrameState src)
        {
            Info = info;
            Dims = src.Dims;
            Map = new FrameBinding[src.Map.Length];
            Activated = -info.Manager.Version;
            for (int i = 0; i < Map.Length; i++)
                if (src.Map[i] != null) Map[i] = src.Map[i].CreateAliasFor(this);
        }

        internal bool IsEmpty => Map.All(b => b == null);

        private int Index(int z, int t)
        {
            if (z < 0 || t < 0 || z >= Dims.Depth || t >= Dims.Span) return -1;
            int i = t * Dims.Depth + z;
            return i < Map.Length ? i : -1;
        }

        internal FrameBinding Lookup(int z, int t)
        {
            int i = Index(z, t);
            return i < 0 ? null : Map[i];
        }

        /// <summary>
        /// The state to change: this one, or, when this one is a recorded save of a versioned set,
        /// a new current state after it (the redo chain is dropped) under a new manager version, so
        /// a save of the changed state is told from the one before.
        /// </summary>
        internal FrameState Touch()
        {
            Info.Modified = DateTime.UtcNow;
            if (!Info.Versioned || Activated <= 0 || Info.Current != this) return this;
            Info.ClearRedo(false);
            Info.Manager.Version++;
            var next = new FrameState(Info, this) { Prev = this };
            Next = next;
            Info.Current = next;
            return next;
        }

        /// <summary>Drops the frame at (z, t); returns its map index, or -1 when outside.</summary>
        internal int Delete(int z, int t)
        {
            FrameState s = Touch();
            int i = s.Index(z, t);
            if (i < 0) return -1;
            if (s.Map[i] != null) { s.Map[i].RemoveRef(); s.Map[i] = null; }
            return i;
        }

        /// <summary>
        /// A binding at (z, t) that can be written without touching other states or sets. With
        /// keepOld a shared frame is copied first (for writing part of it); otherwise it is
        /// replaced by a fresh frame.
        /// </summary>
        internal FrameBinding Replace(int z, int t, bool keepOld)
        {
            FrameState s = Touch();
            int i = s.Index(z, t);
            if (i < 0) throw new ArgumentOutOfRangeException(string.Format("Frame ({0},{1}) is outside {2}.", z, t, s.Dims));
            FrameBinding b = s.Map[i];
            if (b == null) return s.Map[i] = Info.AllocateFrame();
            if (b.Refs > 1)
            {
                FrameBinding n = Info.AllocateFrame();
                if (keepOld) Info.Manager.Buffer.Copy(b, n, s.Dims, false);
                b.Refs--;
                return s.Map[i] = n;
            }
            if (!b.IsIndependent)
            {
                if (keepOld) b.Isolate();
                else { b.RemoveRef(); b = s.Map[i] = Info.AllocateFrame(); }
            }
            return b;
        }

        /// <summary>One line of a version listing: position in the history, version, dimensions and frames.</summary>
        internal string ToString(int index, int count, int level)
        {
            string text = string.Format("{0}/{1} {2}", index, count, this);
            if (level > 0) text += " [" + string.Join(",", Map.Select(b => b == null ? "-" : b.AddressString)) + "]";
            return text;
        }

        public override string ToString()
        {
            return string.Format("#{0} v{1} {2} ({3} of {4} frames)", Info == null ? "?" : Info.IDLabel,
                Math.Abs(Activated), Dims, Map.Count(b => b != null), Map.Length);
        }
    }
}
