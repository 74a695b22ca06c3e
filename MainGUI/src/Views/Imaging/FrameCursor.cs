/*
 * Tracks a current frame position on four axes (z, t, c, m) and pushes each change to registered
 * IFrameSynced listeners, and can animate one axis over a loop range. Every position change ends
 * in the private Sync, whether it comes from the Set overloads, the property setters, Pause, Play
 * or an animation step. Sync notifies the high, normal and low priority lists in that order inside
 * the owner's batch update. Playback state lives in scanDim, where None means stopped, and Pause
 * moves the running axis and loop into resume fields so Resume can restart them. Animation uses a
 * WinForms timer at up to 100 fps and a DoEvents loop above that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// The standard IFrameCursor implementation.
    /// </summary>
    public class FrameCursor : IDisposable, IFrameCursor
    {
        /// <summary>
        /// Listeners at normal priority. Add puts anything that is neither Low nor High here, and
        /// Sync calls this list after syncedHi and before syncedLo.
        /// </summary>
        private List<IFrameSynced> synced = new List<IFrameSynced>();
        private List<IFrameSynced> syncedHi = new List<IFrameSynced>();
        private List<IFrameSynced> syncedLo = new List<IFrameSynced>();

        private object owner;

        /// <inheritdoc />
        public object Owner {
            [DebuggerStepThrough] get {return owner;}
            set {owner = value;}
        }

        /// <inheritdoc />
        public int ZHome {
            [DebuggerStepThrough] get {return zHome;}
            set {zHome = value;}
        }

        /// <summary>
        /// -1 means no home slice; Reset clamps it to 0.
        /// </summary>
        private int zHome = -1;

        private int z;
        private int t;
        private int c;
        private int m;

        /// <summary>
        /// None while stopped, and IsPlaying tests only this field; it holds a single axis flag
        /// because Play narrows its argument.
        /// </summary>
        private FrameDims scanDim;
        private Range scanLoop = Range.Empty;
        private double scanFps;
        private bool reverse;
        private bool repeat = true;
        private FrameAdvanceDirection advanceDir = FrameAdvanceDirection.ForwardSkip;
        private System.Windows.Forms.Timer animTimer;

        /// <summary>
        /// Axis and loop that Resume restarts. Pause and the template copies set them, and every
        /// Play clears them first.
        /// </summary>
        private FrameDims resumeDim;
        private Range resumeLoop = Range.Empty;

        /// <inheritdoc />
        public int Z {
            [DebuggerStepThrough] get {return z;}
            set {if (Z != value) Set(value, t, c, m);}
        }

        /// <inheritdoc />
        public int T {
            [DebuggerStepThrough] get {return t;}
            set {if (T != value) Set(z, value, c, m);}
        }

        /// <inheritdoc />
        public int C {
            [DebuggerStepThrough] get {return c;}
            // Set itself skips syncing when the four values are unchanged.
            set {Set(z, t, value, m);}
        }

        /// <inheritdoc />
        public int M {
            [DebuggerStepThrough] get {return m;}
            set {if (M != value) Set(z, t, c, value);}
        }

        /// <inheritdoc />
        public FrameDims ScanDim {
            get {return scanDim;}
        }

        /// <inheritdoc />
        public Range ScanLoop {
            get {return scanLoop;}
            // While playing it goes through Play, so assigning an invalid loop pauses the scan.
            set {if (IsPlaying) Play(scanDim, value, scanFps); else {scanLoop = value; resumeLoop = value;}}
        }

        /// <inheritdoc />
        public bool ScanReverse {
            get {return reverse;}
            set {reverse = value;}
        }

        /// <inheritdoc />
        public bool ScanRepeat {
            get {return repeat;}
            set {repeat = value;}
        }

        /// <inheritdoc />
        public FrameAdvanceDirection ScanDirection {
            get {return advanceDir;}
            set {
                advanceDir = value;
                // Bounce leaves reverse as it is, so a bounce continues in the current direction.
                if (value == FrameAdvanceDirection.ReverseSkip) reverse = true;
                else if (value == FrameAdvanceDirection.ForwardSkip) reverse = false;
            }
        }

        /// <inheritdoc />
        public double ScanFps {
            get {return scanFps;}
            // While playing, Play re-times the scan, and a value below 0.1 or NaN pauses it.
            set {if (IsPlaying) Play(scanDim, scanLoop, value); else scanFps = value;}
        }

        /// <inheritdoc />
        public bool IsPlaying {
            get {return scanDim != FrameDims.None;}
        }

        /// <summary>Initializes a new instance of the FrameCursor class.</summary>
        /// <param name="owner">The value of Owner.</param>
        public FrameCursor(object owner) {
            Owner = owner;
        }

        /// <summary>Initializes a new instance of the
        /// FrameCursor class.</summary>
        /// <param name="owner">The value of Owner.</param>
        /// <param name="template">The FrameCursor to clone or copy.</param>
        public FrameCursor(object owner, FrameCursor template) {
            Owner = owner;
            ZHome = template.ZHome;
            z = template.z;
            t = template.t;
            c = template.c;
            m = template.m;
            // A running scan on the template is stored as resume state, not started, so the new
            // cursor stays stopped until Resume. Listeners are not copied and no Sync runs.
            resumeDim = template.IsPlaying ? template.scanDim : template.resumeDim;
            resumeLoop = template.IsPlaying ? template.scanLoop : template.resumeLoop;
            scanFps = template.scanFps;
            scanLoop = template.scanLoop;
            reverse = template.reverse;
            repeat = template.repeat;
            advanceDir = template.advanceDir;
        }

        /// <inheritdoc />
        public void Dispose() {
            // Clearing scanDim makes IsPlaying false without the Sync that Pause would send, and
            // it also ends the fast DoEvents loop in Play.
            scanDim = FrameDims.None;
            if (animTimer != null) {
                animTimer.Dispose();
                animTimer = null;
            }
        }

        /// <inheritdoc />
        public void Add(IFrameSynced fs, SyncPriority pri) {
            if (fs == null) return;
            // A listener follows one cursor, so it is detached from any other guide first.
            if (fs.Guide != null && fs.Guide != this) fs.Guide.Remove(fs);
            fs.Guide = this;
            List<IFrameSynced> synced = this.synced;
            if (pri == SyncPriority.Low) synced = syncedLo;
            else if (pri == SyncPriority.High) synced = syncedHi;
            // Duplicates are checked only within the chosen priority list.
            if (synced.IndexOf(fs) == -1) synced.Add(fs);
            // Brings the new listener to the current position at once.
            fs.Sync(FrameDims.Any, 0);
        }

        /// <inheritdoc />
        public void Remove(IFrameSynced fs) {
            if (fs == null) return;
            synced.Remove(fs);
            syncedLo.Remove(fs);
            syncedHi.Remove(fs);
            if (fs.Guide == this) fs.Guide = null;
        }

        private void Sync(FrameDims dims, SeekContext context) {
            // When the owner is an IBatchUpdater, all listener updates of one change are wrapped
            // in a single Begin/EndUpdate pair.
            IBatchUpdater batch = Owner != null ? (Owner as IBatchUpdater) : null;
            if (batch != null) batch.BeginUpdate();
            for (int i = 0; i < syncedHi.Count; i++)
                syncedHi[i].Sync(dims, context);
            for (int i = 0; i < synced.Count; i++)
                synced[i].Sync(dims, context);
            for (int i = 0; i < syncedLo.Count; i++)
                syncedLo[i].Sync(dims, context);
            if (batch != null) batch.EndUpdate();
        }

        /// <inheritdoc />
        public void Reset() {
            // All axes go to 0 except z, which goes to ZHome, or to 0 when ZHome is -1. Listeners
            // hear only the axes that changed.
            Set(Math.Max(ZHome, 0), 0, 0, 0, null, 0);
        }

        /// <inheritdoc />
        public void Set(FrameDims axis, int frame) {
            Set(axis, frame, null, 0);
        }

        /// <inheritdoc />
        public void Set(FrameDims axis, int frame, IFrameSynced sender, SeekContext context) {
            // When several flags are given, only the first of Time, Z, Position, Angle is set and
            // axis is narrowed to it. For example, Time|Z with frame 5 and t=3 sets t to 5 and
            // syncs Time only.
            int oldFrame = -1;
            if ((axis & FrameDims.Time) != 0) {
                axis = FrameDims.Time;
                oldFrame = t;
                t = frame;
            } else if ((axis & FrameDims.Z) != 0) {
                axis = FrameDims.Z;
                oldFrame = z;
                z = frame;
            } else if ((axis & FrameDims.Position) != 0) {
                axis = FrameDims.Position;
                oldFrame = c;
                c = frame;
            } else if ((axis & FrameDims.Angle) != 0) {
                axis = FrameDims.Angle;
                oldFrame = m;
                m = frame;
            }
            // No notification when the frame is already there.
            if (frame != oldFrame) Sync(axis, context);
        }

        /// <inheritdoc />
        public void Set(int z, int t) {
            Set(z, t, c, m, null, 0);
        }

        /// <inheritdoc />
        public void Set(int z, int t, IFrameSynced sender, SeekContext context) {
            Set(z, t, c, m, sender, context);
        }

        /// <inheritdoc />
        public void Set(int z, int t, int c, int m) {
            Set(z, t, c, m, null, 0);
        }

        /// <inheritdoc />
        public void Set(int z, int t, int c, int m, IFrameSynced sender, SeekContext context) {
            // Collects one flag per changed axis, so listeners learn exactly which axes moved; z
            // going from 2 to 3 with the rest equal gives dims = Z. Nothing is assigned or synced
            // when no axis changed.
            FrameDims dims = 0;
            if (this.z != z) dims |= FrameDims.Z;
            if (this.t != t) dims |= FrameDims.Time;
            if (this.c != c) dims |= FrameDims.Position;
            if (this.m != m) dims |= FrameDims.Angle;
            if (dims != 0) {
                this.z = z;
                this.t = t;
                this.c = c;
                this.m = m;
                Sync(dims, context);
            }
        }

        /// <inheritdoc />
        public void SetFrom(FrameCursor template) {
            // Pauses first so the old timer stops before scan settings are overwritten. A playing
            // template's scan, or a paused template's resume state, is kept as resume state rather
            // than started.
            Pause();
            ZHome = template.ZHome;
            resumeDim = template.IsPlaying ? template.scanDim : template.resumeDim;
            resumeLoop = template.IsPlaying ? template.scanLoop : template.resumeLoop;
            scanFps = template.scanFps;
            scanLoop = template.scanLoop;
            reverse = template.reverse;
            repeat = template.repeat;
            advanceDir = template.advanceDir;
            // Only the axes that differ from the template are synced.
            Set(template.z, template.t, template.c, template.m);
        }

        /// <inheritdoc />
        public int GetFramePos(FrameDims axis) {
            // Matches a single flag exactly, so combined flags or None return -1.
            switch (axis) {
                case FrameDims.Z: return z;
                case FrameDims.Time: return t;
                case FrameDims.Position: return c;
                case FrameDims.Angle: return m;
                default: return -1;
            }
        }

        /// <inheritdoc />
        public void Pause() {
            // Passing scanDim pauses whatever is playing and does nothing when stopped.
            Pause(scanDim);
        }

        /// <inheritdoc />
        public void Pause(FrameDims axis) {
            // Returns unless a scan is playing and axis overlaps it, so pausing Z does not stop a
            // Time scan.
            if (scanDim == FrameDims.None || (axis & scanDim) == 0) return;
            if (animTimer != null) animTimer.Stop();
            resumeLoop = scanLoop;
            // The stopped axis is synced after scanDim is cleared, so listeners see IsPlaying as
            // false.
            axis = resumeDim = scanDim;
            scanDim = FrameDims.None;
            Sync(axis, 0);
        }

        /// <inheritdoc />
        public void Resume() {
            // If nothing was paused, resumeDim is None and Play only clears state.
            Play(resumeDim, resumeLoop, scanFps);
        }

        /// <inheritdoc />
        public void Play(FrameDims axis, Range loop, double fps) {
            // Resume state is cleared first; a Pause below may refill it with the scan that was
            // running.
            resumeDim = FrameDims.None;
            resumeLoop = Range.Empty;
            if (axis == FrameDims.None) return;
            // Narrows a combined flag to one axis in the same order as Set.
            if ((axis & FrameDims.Time) != 0) axis = FrameDims.Time;
            else if ((axis & FrameDims.Z) != 0) axis = FrameDims.Z;
            else if ((axis & FrameDims.Position) != 0) axis = FrameDims.Position;
            else if ((axis & FrameDims.Angle) != 0) axis = FrameDims.Angle;
            // An invalid loop or rate stops the current scan instead of starting a new one; a loop
            // with Extent 1 or fps 0.05 pauses.
            if (loop.IsInvalid || loop.IsEmpty || loop.IsInfinite || loop.Extent < 2 || fps < 0.1 || Double.IsNaN(fps)) {
                Pause(scanDim);
                return;
            }
            if (axis == scanDim) {
                // Same axis and same rate: only the loop is swapped, and the timer keeps running.
                if (fps == scanFps) {scanLoop = loop; return;}
                if (animTimer != null) animTimer.Stop();
            } else {
                // Switching axes pauses the old one first, which syncs it and saves it as resume
                // state.
                Pause(scanDim);
            }
            scanDim = axis;
            scanLoop = loop;
            scanFps = fps;
            // Frames per second become milliseconds; 25 fps gives 40 ms. Above 100 fps the
            // interval is -1 and the busy loop runs instead.
            double interval = fps <= 100d ? 1000d / fps : -1d;
            if (interval < 0d) {
                // Runs until a Pause, Dispose or another Play handled through DoEvents changes
                // scanDim or scanFps, so Play does not return before then.
                while (scanDim == axis && scanFps == fps) {
                    Advance();
                    Application.DoEvents();
                }
            } else {
                // Tells listeners that scanning started on this axis.
                Sync(scanDim, 0);
                // A new timer is made unless the current one is still running.
                if (animTimer == null || !animTimer.Enabled) animTimer = new Timer();
                // Clamped to at least 10 ms; 100 fps gives 10 ms and 0.1 fps gives 10000 ms.
                animTimer.Interval = Math.Max(10, (int) Math.Round(interval));
                // Removing before adding keeps exactly one handler on a reused timer.
                animTimer.Tick -= HandleAnimTick;
                animTimer.Tick += HandleAnimTick;
                animTimer.Start();
            }
        }

        private void HandleAnimTick(object sender, EventArgs args) {
            Advance();
        }

        private void Advance() {
            SeekContext context = 0;
            int pos = GetFramePos(scanDim);
            if (!reverse) {
                // Past Max, Bounce flips to reverse and holds the position for this tick, ignoring
                // repeat. Otherwise repeat wraps to Min, or the scan pauses. With Min 0, Max 9 and
                // Interval 2, position 8 wraps to 0.
                if (pos + scanLoop.Interval > scanLoop.Max) {
                    if (advanceDir == FrameAdvanceDirection.Bounce) {reverse = true;}
                    else if (repeat) pos = scanLoop.Min;
                    else Pause(scanDim);
                } else pos += scanLoop.Interval;
                context = SeekContext.Step;
            } else {
                // The mirror of the forward case: past Min it bounces, wraps to Max, or pauses.
                if (pos - scanLoop.Interval < scanLoop.Min) {
                    if (advanceDir == FrameAdvanceDirection.Bounce) {reverse = false;}
                    else if (repeat) pos = scanLoop.Max;
                    else Pause(scanDim);
                } else pos -= scanLoop.Interval;
                context = SeekContext.StepBack;
            }
            // If a pause above cleared scanDim, no field is written.
            switch (scanDim) {
                case FrameDims.Time: t = pos; break;
                case FrameDims.Z: z = pos; break;
                case FrameDims.Position: c = pos; break;
                case FrameDims.Angle: m = pos; break;
            }
            // The context tells listeners whether this was a forward or backward step.
            Sync(scanDim, context);
        }

        /// <summary>Gets the middle frame index of a dimension of the
        /// specified length.</summary>
        /// <param name="length">The number of frames in the dimension.</param>
        /// <returns>The index of the middle frame.</returns>
        public static int GetMidpoint(int length) {
            // Length 5 gives 2, length 4 gives 1, and any length of 0 or less gives 0.
            return length > 0 ? (int) Math.Floor((length - 1) / 2D) : 0;
        }
    }
}
