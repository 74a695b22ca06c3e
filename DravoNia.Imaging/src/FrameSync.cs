/*
 * Declares the shared terms that join a frame position to the views showing it: the axes a cursor
 * moves on, why it moved, how playback advances, and the two contracts between a cursor and its
 * views. A view implementing IFrameSynced keeps its cursor in Guide and is registered with Add at
 * a SyncPriority. Its Sync receives the moved axes as FrameDims flags together with a SeekContext.
 * ViewMode is a separate list of display modes kept alongside.
 */
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>Axes (and groups of them) a frame cursor moves along; Any matches all.</summary>
    [System.Flags]
    public enum FrameDims
    {
        /// <summary>
        /// Several names share one bit (Depth is Z = 1; Time and Span are T = 2), so a switch over
        /// this enum can list only one of each pair. ZT is the combination 3.
        /// </summary>
        None = 0, Z = 1, Depth = Z, T = 2, Time = T, Span = T, ZT = Z | T, Channel = 4, M = 8, Mask = M,
        Position = 16, Field = Position, Angle = 32, Series = 64, Frame = 128, Pixels = 256, Color = 512,
        /// <summary>
        /// Any is -1, which has every bit set, so masking any flag combination with it leaves that
        /// combination unchanged.
        /// </summary>
        Any = -1, All = Any
    }

    /// <summary>Why a frame cursor moved.</summary>
    public enum SeekContext { Normal = 0, None = Normal, User, Step, StepBack, Playback, Selected, Axis, Time, InPage, FULL, ZT }

    /// <summary>Order in which synced views follow a frame cursor (Max first).</summary>
    public enum SyncPriority { Min = 0, Low, Normal, Status, Chart, Gui, UI, UserInitiated, High, BEFORE_MOST, FIRST, Max }

    /// <summary>How playback advances.</summary>
    public enum FrameAdvanceDirection { Forward = 0, Backward, BackAndForth, Bounce = BackAndForth, ForwardSkip, ReverseSkip }

    /// <summary>A view that follows a frame cursor.</summary>
    public interface IFrameSynced
    {
        IFrameCursor Guide { get; set; }
        /// <summary>
        /// dims is a flag set, so one call can report several axes at once, for example ZT when
        /// both Z and T moved.
        /// </summary>
        void Sync(FrameDims dims, SeekContext context);
    }

    /// <summary>The current Z/T/channel/mask position shared by the synced views, with playback.</summary>
    public interface IFrameCursor : System.IDisposable
    {
        object Owner { get; }
        int ZHome { get; set; }
        int Z { get; set; }
        int T { get; set; }
        int C { get; set; }
        int M { get; set; }
        FrameDims ScanDim { get; }
        bool ScanRepeat { get; set; }
        FrameAdvanceDirection ScanDirection { get; set; }
        double ScanFps { get; set; }
        bool IsPlaying { get; }
        void Add(IFrameSynced fs, SyncPriority pri = SyncPriority.Normal);
        void Remove(IFrameSynced fs);
        void Reset();
        void Set(FrameDims axis, int frame);
        void Set(FrameDims axis, int frame, IFrameSynced sender, SeekContext context = SeekContext.Normal);
        void Set(int z, int t);
        void Set(int z, int t, IFrameSynced sender, SeekContext context = SeekContext.Normal);
        void Set(int z, int t, int c, int m);
        void Set(int z, int t, int c, int m, IFrameSynced sender, SeekContext context = SeekContext.Normal);
        int GetFramePos(FrameDims axis);
        void Pause();
        void Pause(FrameDims axis);
        /// <summary>
        /// Takes the axis to advance, a Range of frames to loop over, and a rate in frames per
        /// second, the same unit as ScanFps.
        /// </summary>
        void Play(FrameDims axis, Range loop, double fps);
    }

    /// <summary>Display modes of an imaging view.</summary>
    public enum ViewMode
    {
        /// <summary>
        /// Some entries spell the same mode differently (MIP, MaxIntensityProj,
        /// MaximumIntensityProjection). Unlike the aliases in FrameDims, each gets its own value,
        /// so comparisons treat them as different modes.
        /// </summary>
        Default = 0, Undefined, Auto, Manual, Normal, Standard, Single, Multi, MultiView, MultiPanel, Channel, Field, Display,
        Annotation, Comic, Gallery, GalleryView, GalleryViewer, GV_DATA, GroupView, DataSheet, ObjectSet, PrepObject,
        Trajectories, Stitching, TuningMode, DIFFERENCE, FalseColor, MIP, MaxIntensityProj, MaximumIntensityProjection,
        MaximumProjection, Volume, VR, VolRenderer, DX, DxRenderer, ScaffoldRenderer, Surface, ThreeDimensional,
        MultiChannel3D
    }
}
