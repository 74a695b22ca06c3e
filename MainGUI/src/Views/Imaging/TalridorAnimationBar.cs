/*
 * Draws and drives a single-row, 15-pixel-high playback strip for one frame dimension (Z, T or M):
 * a label, a bar of frame boxes, navigation buttons, a frame-rate slider between minus and plus
 * buttons, and mode buttons that depend on the dimension. The layout is computed into pixelMap,
 * one code per horizontal pixel, which Position decodes for hit testing and tooltips, while
 * OnPaint lays out the same widths again as it draws from a sprite sheet into a reused back
 * buffer. Button looks live in a per-element Graphic array that the mouse handlers change in
 * place. When a guide is set, position, play state and speed are sent to it and read back in Sync;
 * without one the control stores them itself. BeginUpdate and EndUpdate nest a counter that holds
 * off layout, button updates and painting until it returns to zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ValbeVio.MainGUI.Modules;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Custom-designed animation bar, similar to ImageFrameScrollBar.
    /// </summary>
    [Spec(36)]
    [Spec(35)]
    [Spec(37)]
    public class TalridorAnimationBar : Control, IBatchUpdater, ICustomRefresher, IFrameSynced
    {
        #region Constants

        private const int HEIGHT = 15; // Default height

        private const int MAX_BOX_WIDTH = 40; // Max size of the frame box of a scroll bar
        private const int MIN_BOX_WIDTH = 4; // Min size of the frame box of a scroll bar

        private const int NAV_BUTTON_SPACING = 18; // Horizontal distance between two adjacent navigation buttons, which are on the left of TIME bar
        private const int FPS_BUTTON_WIDTH = 10; // Horizontal distance between each fps-related button (frame rate adjustment buttons)

        private const int FPS_BAR_WIDTH = 43; // Width of fps drag bar

        private const double FPS_MIN_VALUE = 0.5; // Min value of Fps

        #endregion

        #region Variables

        // Fps levels
        private static readonly double[] FPS_STOPS = new double[] { FPS_MIN_VALUE, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 };

        /// <summary>
        /// Tooltip text indexed by (int)Element and sized to Element.Count; the static constructor
        /// fills only the button entries, so the others stay null.
        /// </summary>
        private readonly static string[] buttonTips = new string[14];

        private double unitsInterval;             // Time interval, in seconds, between frames (0 if unset)
        private double unitsExtent;               // Total duration and, in seconds, of the XLSegment file (0 if unset)

        /// <summary>
        /// Frame index as shown. Reset and Sync write it directly, and so does the FramePosition
        /// setter after clamping when there is no guide.
        /// </summary>
        private int framePos;
        /// <summary>
        /// One code per client pixel, built by UpdatePixelMap. A value of zero or more is a frame
        /// index on the frame bar, a negative value is Position.Code of an element, and values at
        /// or below Position.Code(Element.Count) are slots of the frame-rate bar. Null marks the
        /// layout as stale: OnPaint rebuilds it, and GetMouseFramePos returns NaN until then.
        /// </summary>
        private int[] pixelMap;
        /// <summary>
        /// Rate for each pixel slot of the frame-rate bar, lowest first, filled once by
        /// InitPixelFps; the minus and plus buttons also step along this list.
        /// </summary>
        private double[] pixelFps;

        /// <summary>
        /// True from a Shift+left click on the frame bar until the next mouse up; while it is set,
        /// position changes stretch SelectedRange from the selection anchor.
        /// </summary>
        private bool isSelecting;

        /// <summary>
        /// Set to true only while OnMouseDown applies a left click on the frame bar to the position
        /// and selection, so code reacting to those changes can tell they came from a click.
        /// </summary>
        public bool IsMClicked { get; set; }

        //Used to support dragging
        private int selectionStartFramePosition = -1;

        /// <summary>
        /// Optional external frame cursor; when it is set, position, play and speed changes go to
        /// it instead of being stored here.
        /// </summary>
        private IFrameCursor guide;

        /// <summary>
        /// Shown on a right click over the frame bar, if assigned.
        /// </summary>
        public ContextMenuStrip BarContextMenu;
        /// <summary>
        /// Shown on a right click over the speed controls, if assigned; its items are looked up by
        /// name and their checks refreshed before it opens.
        /// </summary>
        public ContextMenu NavOptionsContextMenu;

        /// <summary>
        /// Nesting depth of BeginUpdate calls; while above zero, layout rebuilds, button updates
        /// and painting are skipped.
        /// </summary>
        private int updating;
        /// <summary>
        /// Off-screen bitmap reused across paints; it only ever grows (see GetBackBuffer).
        /// </summary>
        private Bitmap backbuffer;

        /// <summary>
        /// Render state per Element, indexed by its integer value; Reset fills only the button
        /// entries. Position objects hold references to these same Graphic instances, so a style
        /// changed through moused shows up here.
        /// </summary>
        private Graphic[] states = new Graphic[(int)Element.Count];
        /// <summary>
        /// Element under the pointer; Position.Empty while the pointer is outside the control.
        /// </summary>
        private Position moused = new Position();
        /// <summary>
        /// A single tooltip whose text UpdateMousePos swaps as the pointer moves between elements.
        /// </summary>
        private ToolTip tips = new ToolTip();

        #endregion

        #region Events
        
        /// <summary>
        /// Notifies of user action to update the selected range.
        /// </summary>
        public event EventHandler SelectedRangeChanged;

        /// <summary>
        /// Notifies of user action to update the frame position.
        /// </summary>
        public event EventHandler FramePositionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Designated frame cursor guide (if any).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IFrameCursor Guide { get { return guide; } set { guide = value; } }

        /// <summary>
        /// Dimension controlled by this animation bar.
        /// </summary>
        public FrameDims Dimension
        {
            get { return dim; }
            // Only Z, T and M are accepted. A change calls Reset, which clears the layout (the
            // mode buttons differ per dimension) and sets the position to 0 without raising
            // FramePositionChanged.
            set { if (value == dim) return; if (value != FrameDims.Z && value != FrameDims.T && value != FrameDims.M) throw new ArgumentException("The specified dimension must be either Z, T or M."); dim = value; Reset(); }
        }
        private FrameDims dim = FrameDims.T;

        private string unitsAbbrev = "";
       
        /// <summary>
        /// Size of the frame sequence.
        /// </summary>
        public int FrameCount
        {
            get { return frameCount; }
            // Values below 1 become 1, so frameCount - 1 is never negative elsewhere; a change
            // calls Reset, which clears the layout and moves to frame 0.
            set { value = Math.Max(value, 1); if (value == frameCount) return; frameCount = value; Reset(); }
        }
        private int frameCount = 1;

        /// <summary>
        /// Index of the position that is marked as the fixed frame (-1 for none).
        /// </summary>
        private int fixedFramePos = -1;

        /// <summary>
        /// Current position in the frame sequence. (Non-negative.)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int FramePosition
        {
            get { return framePos; }
            set
            {
                // With a guide the value goes to guide.Set and framePos is left alone; it is only
                // taken from the guide in Sync. FramePositionChanged is raised in both branches,
                // even when clamping leaves the stored value as it was.
                if (value == framePos) return;
                if (guide != null) { guide.Set(dim, value); }
                else { framePos = MathUtil.Clamp(value, frameCount - 1); UpdateButtons(); }
                if (FramePositionChanged != null) FramePositionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Marked range of the frame sequence. (Could be Range.Invalid.)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public DravoNia.Utility.Range SelectedRange
        {
            get { return selectedRange; }
            set
            {
                if (selectedRange == value) return;
                selectedRange = value;
                // Clearing the map makes the next paint rebuild the layout before drawing.
                pixelMap = null;
                if (SelectedRangeChanged != null) SelectedRangeChanged(this, new EventArgs());
                Refresh();
            }
        }
        private DravoNia.Utility.Range selectedRange = new DravoNia.Utility.Range(-1, -1);

        /// <summary>
        /// Indicates whether the animation-playing mode is on.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool IsPlaying
        {
            // Play state is read from the play button icon, which shows Pause while playing. With
            // a guide the setter calls guide.Play or guide.Pause, and Sync sets the icon from the
            // guide.
            get { return this[Element.PlayButton].Pic == Pic.Pause; }
            set
            {
                if (guide != null)
                {
                    // Plays over a range built from frameCount - 1 at the current Fps.
                    if (value) guide.Play(dim, new DravoNia.Utility.Range(frameCount - 1), Fps);
                    else guide.Pause(dim);
                }
                else
                {
                    // Without a guide only the icon changes, and that is what the getter reads
                    // back.
                    this[Element.PlayButton].Pic = value ? Pic.Pause : Pic.Play;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Index of the position that is marked as the fixed frame (-1 for none).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int FixedFramePosition
        {
            get { return fixedFramePos; }
            set
            {
                // Any value is stored; DrawFrames treats a negative one as no fixed frame.
                if (value == fixedFramePos) return;
                fixedFramePos = value;
                Refresh();
            }
        }

        /// <summary>
        /// Animation frequency.
        /// </summary>
        public double Fps
        {
            get { return fps; }
            set { SetFps(value); }
        }
        private double fps = 10;
        private double fpsRestore = 10;

        /// <summary>
        /// Represents the real-time performance of the animation.
        /// </summary>
        public double FpsRealtimeValue
        {
            get { return fpsReal; }
            set
            {
                // Math.Max returns NaN when given NaN, so an unknown real-time rate stays NaN and
                // is not applied. UpdateButtons shows RealOff while real-time mode is on, so a
                // newly reported rate is applied only while the bar is already following it.
                value = Math.Max(value, FPS_MIN_VALUE);
                fpsReal = value;
                if (!double.IsNaN(value) && this[Element.RealtimeButton].Pic == Pic.RealOff)
                    SetFps(value);
            }
        }
        private double fpsReal = double.NaN;

        /// <summary>
        /// Indicates whether the real-time mode is on.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool FpsRealtimeMode
        {
            // Real-time mode has no flag of its own: it is on whenever fps equals the last
            // reported real-time rate.
            get { return fps == fpsReal; }
            // Turning it on copies fpsReal into fps when one is known. Turning it off while it is
            // on returns to fpsRestore, the last rate set by hand; otherwise the current fps is
            // applied again.
            set { if (value && !double.IsNaN(fpsReal)) SetFps(fpsReal); else SetFps(FpsRealtimeMode ? fpsRestore : fps); }
        }

        /// <summary>
        /// Indicates whether the fastest mode is on.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool FpsMaxMode
        {
            // Maximum mode is stored as fps = positive infinity; the FPS_MIN_VALUE clamp in SetFps
            // leaves infinity unchanged.
            get { return double.IsPositiveInfinity(fps); }
            set { if (value) SetFps(double.PositiveInfinity); else SetFps(FpsMaxMode ? fpsRestore : fps); }
        }

        /// <summary>
        /// Indicates whether update is disabled.
        /// </summary>
        [Browsable(false)]
        public int Updating { get { return updating; } }

        /// <summary>
        /// Render state of the given element.
        /// </summary>
        private Graphic this[Element element]
        {
            get { return states[(int)element]; }
            set { states[(int)element] = value; }
        }

        /// <summary>
        /// Width available to the frame bar.
        /// </summary>
        private int FrameAreaWidth
        {
            get
            {
                // The label and all controls other than the frame bar take a fixed 199 pixels, and
                // the bar gets the rest but never less than 67. Example: a 300-pixel-wide control
                // gives 101.
                int otherElementsWidth = 199;
                return Math.Max(67, Width - otherElementsWidth);
            }
        }

        #endregion

        #region Construction/Destruction

        public TalridorAnimationBar()
        {
            // All drawing happens in OnPaint with no background erase, since each paint fills the
            // back buffer and copies all of it.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);

            // Setting Size triggers OnSizeChanged, and Reset calls UpdateButtons; the hold makes
            // both skip their work, and EndUpdate(false) then builds the pixel map and button
            // states once, without painting.
            BeginUpdate();
            Size = new Size(300, HEIGHT);
            Reset();
            EndUpdate(false);

            tips.AutomaticDelay = 200;
            tips.AutoPopDelay = 32000;
        }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs in the finally block, so the control is released even if freeing
            // the menus throws.
            try
            {
                if (disposing)
                {
                    if (backbuffer != null) backbuffer.Dispose();
                    if (tips != null) tips.Dispose();

                    SystemEventsLeakFixer.DisposeAndDetach(BarContextMenu);
                    if (NavOptionsContextMenu != null) SystemEventsLeakFixer.Free(NavOptionsContextMenu, true);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Restores to default settings.
        /// </summary>
        internal void Reset()
        {
            // New Graphic objects drop any hover, press or inactive style, and moused is replaced
            // because it may still reference the old objects. The real-time and max icons start in
            // their off look, and UpdateButtons corrects them from the current fps. framePos is
            // written directly, so no event is raised and the guide is not told.
            this[Element.RewindButton] = new Graphic(Pic.Rewind);
            this[Element.PrevButton] = new Graphic(Pic.Previous);
            this[Element.PlayButton] = new Graphic(Pic.Play);
            this[Element.NextButton] = new Graphic(Pic.Next);
            this[Element.SkipButton] = new Graphic(Pic.Skip);
            this[Element.MinusButton] = new Graphic(Pic.Minus);
            this[Element.PlusButton] = new Graphic(Pic.Plus);
            this[Element.RealtimeButton] = new Graphic(Pic.RealOn);
            this[Element.MaxButton] = new Graphic(Pic.MaxOn);
            this[Element.HomeButton] = new Graphic(Pic.Home);
            pixelMap = null;
            moused = new Position();
            framePos = 0;
            UpdateButtons();
        }

        /// <summary>
        /// Sets units in terms of time or length.
        /// </summary>
        /// <param name="step">The number of units per slice.</param>
        /// <param name="total">The total number of units.</param>
        /// <param name="abbrev">SI abbreviation of units.</param>
        public void SetUnits(double step, double total, string abbrev)
        {
            // Used only by the frame-bar tooltip: the time at frame n is step * n and the duration
            // is total. An empty abbreviation switches the tooltip to index-only text.
            unitsInterval = step;
            unitsExtent = total;
            unitsAbbrev = abbrev ?? "";
        }

        /// <summary>
        /// Resets frame position.
        /// </summary>
        public void ResetFramePosition()
        {
            // T and M return to frame 0. Z goes to the guide's ZHome when it lies within
            // 0..frameCount - 1, and otherwise to FrameCursor.GetMidpoint(frameCount). Playback is
            // paused first, and the move goes through FramePosition so the guide and listeners are
            // told.
            PauseAnimation();
            int pos = 0;
            if (dim == FrameDims.Z)
            {
                if (guide != null && MathUtil.Between(guide.ZHome, 0, frameCount - 1)) pos = guide.ZHome;
                else pos = FrameCursor.GetMidpoint(frameCount);
            }
            FramePosition = pos;
        }

        /// <summary>
        /// Reads state back from the guide: the position, clamped into range, and the scan rate
        /// while the guide scans this dimension. The play icon is set from guide.ScanDim even when
        /// dims does not include this dimension, so Pause shows only while this dimension is the
        /// one being scanned.
        /// </summary>
        void IFrameSynced.Sync(FrameDims dims, SeekContext context)
        {
            if ((dims & dim) != 0) // If this frame cursor guide is concerned (this will stop working if the given dims is both Z and T)
            {
                framePos = MathUtil.Clamp(guide.GetFramePos(dim), frameCount - 1);
                // The scan rate is taken only when it is a number; it is raised to FPS_MIN_VALUE
                // if lower.
                if (guide.ScanDim == dim && !double.IsNaN(guide.ScanFps))
                    fps = Math.Max(guide.ScanFps, FPS_MIN_VALUE);
            }
            this[Element.PlayButton].Pic = guide.ScanDim == dim ? Pic.Pause : Pic.Play;
            UpdateButtons();
        }

        /// <summary>
        /// Rates below FPS_MIN_VALUE are raised to it. When the guide scans this dimension, the
        /// rate goes to guide.ScanFps and fps changes only through Sync; otherwise it is stored
        /// here. fpsRestore keeps the last finite rate that differs from the real-time one, so
        /// leaving real-time or max mode returns to it. Example without a guide: set 20, switch
        /// real-time on, then off, and fps is back to 20.
        /// </summary>
        private void SetFps(double val)
        {
            val = Math.Max(val, FPS_MIN_VALUE);
            if (guide != null && guide.ScanDim == dim) guide.ScanFps = val;
            else
            {
                fps = val;
                UpdateButtons();
            }
            if (fps != fpsReal && !double.IsInfinity(fps)) fpsRestore = fps;
        }

        /// <summary>
        /// Returns the frame position that corresponds to the current mouse position.
        /// </summary>
        /// <returns>Animation-bar frame position (fractional), or NaN if not applicable.</returns>
        public double GetMouseFramePos()
        {
            // Gives a fractional frame by measuring how far x lies into the run of pixels that
            // share its frame code.
            if (pixelMap == null) return double.NaN;
            int x = moused.X;
            if (x < 0) return double.NaN;
            int a, b;
            int frame = moused.Frame;
            if (frame >= 0)
            {
                // Finds the run [a, b] of pixels carrying the same frame. Example: frame 2 on
                // pixels 40..59 with x = 45 gives 2 + 5 / 20 = 2.25.
                for (a = x - 1; a >= 0 && pixelMap[a] == frame; a--) ;
                a++;
                for (b = x + 1; b < pixelMap.Length && pixelMap[b] == frame; b++) ;
                b--;
                return frame + (double)(x - a) / (b - a + 1);
            }
            else
            {
                // Off the frame bar, the walk goes left over pixels coded -1 (Element.None, equal
                // to Position.Empty.X). If it stops on a frame pixel, the result counts one frame
                // per pixel beyond it; e.g. last frame 4 at pixel 116 with x = 120 gives 8.
                for (a = x - 1; a >= 0 && pixelMap[a] == Position.Empty.X; a--) ;
                if (a >= 0)
                {
                    if (pixelMap[a] < 0) return double.NaN;
                    return pixelMap[a] + (x - a);
                }
                // With nothing usable to the left, the walk goes right to the first pixel that is
                // not None; a frame pixel there gives a negative distance, e.g. x = 5 with the bar
                // starting at pixel 18 gives -13.
                for (b = x + 1; b < pixelMap.Length && pixelMap[b] == Position.Empty.X; b++) ;
                if (b < pixelMap.Length)
                {
                    if (pixelMap[b] < 0) return double.NaN;
                    return x - b;
                }
                return double.NaN;
            }
        }

        #region IBatchUpdater Members

        /// <summary>
        /// Requests that visual updates be disabled.
        /// </summary>
        public void BeginUpdate() { updating++; }

        /// <summary>
        /// Releases the hold on visual updates, without redrawing.
        /// </summary>
        public bool EndUpdate() { return EndUpdate(false); }

        /// <summary>
        /// Releases the hold on visual updates and, optionally, performs a redraw.
        /// </summary>
        /// <param name="refresh">Whether to immediately redraw any changes made since the hold.</param>
        public bool EndUpdate(bool refresh)
        {
            // Counts nested holds down without going below zero. Only the release that reaches
            // zero rebuilds pixelMap and the button states, and only it returns true.
            if (updating > 0) updating--;
            if (updating == 0)
            {
                UpdatePixelMap();
                UpdateButtons(refresh);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Draws any redrawing requests that were made while update was disabled.
        /// </summary>
        public new void Update()
        {
            // While updates are held this does nothing, so no paint is forced during a batch.
            if (updating == 0) base.Update();
        }

        /// <summary>
        /// Requests a redraw; unlike base behavior, does not invalidate while update is
        /// disabled, but replaces possible earlier no-op (for performance reasons).
        /// </summary>
        public new void Refresh()
        {
            // While updates are held, only marks the control invalid instead of painting at once.
            if (updating == 0) base.Refresh();
            else Invalidate();
        }

        #endregion

        #region ICustomRefresher Members

        void ICustomRefresher.Invalidate() { Invalidate(); }

        #endregion

        /// <summary>
        /// Starts the animation and plays it forward.
        /// </summary>
        public void PlayAnimation()
        {
            IsPlaying = true;
        }

        /// <summary>
        /// Pauses the animation.
        /// </summary>
        public void PauseAnimation()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Stops the animation and resets the frame position.
        /// </summary>
        public void StopAnimation()
        {
            IsPlaying = false;
            // Goes through the property, so the guide and listeners see the move to frame 0.
            FramePosition = 0;
        }

        #endregion

        #region Animation bar logics

        /// <summary>
        /// Recalculates pixel map.
        /// </summary>
        private void UpdatePixelMap()
        {
            // Layout from left to right: 18 None pixels under the label, the frame area of
            // FrameAreaWidth pixels, five 18-pixel navigation buttons, an 11-pixel minus, the
            // frame-rate slots, an 11-pixel plus, then the mode buttons for the dimension. Each
            // Assign stops at the array end, so a narrow control truncates the map.
            if (updating > 0) return;

            pixelMap = new int[Width];

            int px = 0;

            Assign(Element.None, NAV_BUTTON_SPACING, ref px);
            // The first 3 pixels of the frame area map to frame 0, a margin that still hits the
            // first box.
            Assign(0, 3, ref px);

            int map_segment1_end = px;

            // Each frame gets at most 40 pixels. Example: width 300 (area 101) with 5 frames gives
            // pw = 96, and pixel k maps to FLOOR(k * 5 / 96), so pixels 0..19 are frame 0 and
            // pixel 95 is frame 4.
            int pw = Math.Min(MAX_BOX_WIDTH * frameCount, FrameAreaWidth - 5);
            int pw_end = Math.Min(px + pw, pixelMap.Length);
            int fc = frameCount;
            Func<double, int> roundingFunc = FLOOR;
            // With more frames than pixels, the span shrinks by two and CEIL maps over frameCount
            // - 1, so the first pixel is frame 0 and the last written pixel is the last frame.
            // Example: 200 frames in 96 pixels write 95 pixels, pixel k giving CEIL(k * 199 / 94),
            // so pixel 94 gives 199.
            if (pw < frameCount)
            {
                pw--;
                fc--;
                roundingFunc = CEIL;
                pw--;
                pw_end--;
            }
            double frame = 0;
            while (px < pw_end)
            {
                pixelMap[px++] = roundingFunc(frame / pw);
                frame += fc;
            }

            // Pads the frame area so that, with the 3-pixel margin, it totals FrameAreaWidth
            // pixels wherever the frame pixels stopped.
            Assign(Element.None, FrameAreaWidth - 3 - (px - map_segment1_end), ref px);

            Assign(Element.RewindButton, NAV_BUTTON_SPACING, ref px);
            Assign(Element.PrevButton, NAV_BUTTON_SPACING, ref px);
            Assign(Element.PlayButton, NAV_BUTTON_SPACING, ref px);
            Assign(Element.NextButton, NAV_BUTTON_SPACING, ref px);
            Assign(Element.SkipButton, NAV_BUTTON_SPACING, ref px);

            // pixelFps is built on the first layout only; its length, FPS_BAR_WIDTH - 2, matches
            // the slots written below.
            if (pixelFps == null) InitPixelFps();

            Assign(Element.MinusButton, 11, ref px);
            pw_end = Math.Min(px + FPS_BAR_WIDTH - 2, pixelMap.Length);
            // map_segment1_end is reused as the slot counter: slot i is stored as
            // Position.Convert(i), which is at or below Position.Code(Element.Count) and so
            // decodes as FramerateBar.
            map_segment1_end = 0;
            while (px < pw_end) pixelMap[px++] = Position.Convert(map_segment1_end++);
            Assign(Element.PlusButton, 11, ref px);

            // The mode buttons differ by dimension: T has real-time and max, Z has max and home,
            // and M has only max; DrawFps draws the same sets.
            if (dim == FrameDims.T)
            {
                Assign(Element.RealtimeButton, FPS_BUTTON_WIDTH, ref px);
                Assign(Element.MaxButton, FPS_BUTTON_WIDTH, ref px);
            }
            else if (dim == FrameDims.Z)
            {
                Assign(Element.MaxButton, FPS_BUTTON_WIDTH, ref px);
                Assign(Element.HomeButton, NAV_BUTTON_SPACING, ref px);
            }
            else
            {
                Assign(Element.MaxButton, FPS_BUTTON_WIDTH, ref px);
            }

            Assign(Element.None, int.MaxValue, ref px);
        }

        /// <summary>
        /// Assigns a portion of pixel map.
        /// </summary>
        private void Assign(Element element, int w, ref int x)
        {
            Assign(Position.Code(element), w, ref x);
        }

        /// <summary>
        /// Assigns a portion of pixel map.
        /// </summary>
        private void Assign(int code, int w, ref int x)
        {
            // Writes code into w pixels from x and advances x, clipped to the array end.
            int xe = Math.Min(x + w, pixelMap.Length);
            while (x < xe) pixelMap[x++] = code;
        }

        /// <summary>
        /// Recalculates pixel FPS.
        /// </summary>
        private void InitPixelFps()
        {
            // Fills the slots with FPS_MIN_VALUE, then each stop of FPS_STOPS followed by evenly
            // spaced values up to the next stop. The number of in-between values comes from the
            // free slots divided by the stops left, so the last stop lands in the last slot.
            // FPS_STOPS starts with FPS_MIN_VALUE, so the first two slots hold the same rate.
            int numRectForFpsBar = FPS_BAR_WIDTH - 2;
            int i = 0, j = 0;
            pixelFps = new double[numRectForFpsBar];
            pixelFps[j++] = FPS_MIN_VALUE;
            while (i < FPS_STOPS.Length)
            {
                pixelFps[j++] = FPS_STOPS[i++];
                // Example: after stop 100 in slot 29 there are 11 slots and 3 stops left, and
                // round(11 / 3 - 1) = 3 gives 125, 150, 175; after 200, round(7 / 2 - 1) = 2 gives
                // 300 and 400.
                int subPart = (int)Math.Round((double)(numRectForFpsBar - j) / (FPS_STOPS.Length - i) - 1);
                for (int k = 1; k <= subPart; k++)
                {
                    double temp = FPS_STOPS[i - 1] + (k * (FPS_STOPS[i] - FPS_STOPS[i - 1]) / (subPart + 1d));
                    // Values under FPS_MIN_VALUE keep two decimals, values under 5 keep one, and
                    // the rest are whole numbers.
                    pixelFps[j++] = Math.Round(temp, (temp < FPS_MIN_VALUE ? 2 : (temp < 5d ? 1 : 0)));
                }
            }
        }

        /// <summary>
        /// Updates play, rewind, etc. buttons.
        /// </summary>
        private void UpdateButtons(bool refresh = true)
        {
            // Skipped while updates are held; EndUpdate calls it again when the hold ends.
            if (updating > 0) return;

            // The real-time and max icons mirror the mode flags, which are derived from fps.
            this[Element.RealtimeButton].Pic = FpsRealtimeMode ? Pic.RealOff : Pic.RealOn;
            this[Element.MaxButton].Pic = FpsMaxMode ? Pic.MaxOff : Pic.MaxOn;

            // Rewind and previous grey out at the first frame, and skip and next at the last, but
            // only while paused; with a single frame all four are inactive. Re-enabling only lifts
            // Inactive to Normal, so a hover or press style survives.
            if (framePos == 0 && !IsPlaying)
            {
                this[Element.RewindButton].Style = Style.Inactive;
                this[Element.PrevButton].Style = Style.Inactive;
            }
            else
            {
                if (this[Element.RewindButton].Style == Style.Inactive) this[Element.RewindButton].Style = Style.Normal;
                if (this[Element.PrevButton].Style == Style.Inactive) this[Element.PrevButton].Style = Style.Normal;
            }

            if (framePos == frameCount - 1 && !IsPlaying)
            {
                this[Element.SkipButton].Style = Style.Inactive;
                this[Element.NextButton].Style = Style.Inactive;
            }
            else
            {
                if (this[Element.SkipButton].Style == Style.Inactive) this[Element.SkipButton].Style = Style.Normal;
                if (this[Element.NextButton].Style == Style.Inactive) this[Element.NextButton].Style = Style.Normal;
            }

            if (refresh) Refresh();
        }

        /// <summary>
        /// Stores current render state.
        /// </summary>
        private class Graphic
        {
            /// <summary>
            /// Pic picks the sprite column and Style the row.
            /// </summary>
            public Pic Pic { get; set; }
            public Style Style { get; set; }

            public Graphic(Pic pic, Style style = Style.Normal) { Pic = pic; Style = style; }

            /// <summary>
            /// An empty graphic state.
            /// </summary>
            public static readonly Graphic None = new Graphic(Pic.None, Style.Inactive);
        }

        /// <summary>
        /// Describes an element on the screen.
        /// </summary>
        private class Position
        {
            /// <summary>
            /// Decoded element under the pixel; Element.None for unmapped pixels or with no map.
            /// </summary>
            public Element Element;
            public bool IsEmpty { get { return Element == Element.None; } }
            /// <summary>
            /// A button is any mapped element that is neither a frame nor a frame-rate slot.
            /// </summary>
            public bool IsButton { get { return !IsEmpty && Frame < 0 && double.IsNaN(Fps); } }
            /// <summary>
            /// True while the left button is held over the frame-rate bar; it keeps UpdateMousePos
            /// from skipping updates during a drag.
            /// </summary>
            public bool IsFpsDrag { get { return !double.IsNaN(Fps) && Control.MouseButtons == MouseButtons.Left; } }
            public int X = -1;
            public Graphic Graphic = Graphic.None;

            /// <summary>
            /// Frame index over the frame bar, else -1; Fps is the slot's rate over the frame-rate
            /// bar, else NaN.
            /// </summary>
            public int Frame = -1;
            public double Fps = double.NaN;

            public Position() { }

            /// <summary>
            /// Constructs from xy.
            /// </summary>
            public Position(TalridorAnimationBar context, int x)
            {
                this.X = x;
                // Pixels outside the map, or with no map, read as -1, which decodes to
                // Element.None.
                int code = (context.pixelMap != null && x >= 0 && x < context.pixelMap.Length) ? context.pixelMap[x] : Empty.X;
                Element = Decode(code);
                // Shares the Graphic object from the states array, so a style set through Position
                // changes what is drawn.
                Graphic = context[Element];
                if (Element == Element.FrameBar) Frame = code;
                else if (Element == Element.FramerateBar) Fps = context.pixelFps[Position.Convert(code)];
            }

            public static readonly Position Empty = new Position();

            /// <summary>
            /// Frames are 0 and up; element e becomes -e - 1 (None -1 through Count -15);
            /// frame-rate slot i becomes -i - 15 through Convert, which is its own inverse.
            /// Example: slot 3 is -18, Decode(-18) gives FramerateBar and Convert(-18) gives 3
            /// back.
            /// </summary>
            public static int Code(Element element) { return -(int)element - 1; }
            public static Element Decode(int code) { return code >= 0 ? Element.FrameBar : (code <= Code(Element.Count)) ? Element.FramerateBar : (Element)(-code - 1); }
            public static int Convert(int val) { return -val - (int)Element.Count - 1; }

            public override string ToString() { return string.Format("Pixel {0}: {1} (Frame={2}, Fps={3})", X, Element, Frame, Fps); }
        }

        /// <summary>
        /// Available elements.
        /// </summary>
        private enum Element
        {
            /// <summary>
            /// Order matters: the values index states and buttonTips and drive Position's codes,
            /// and DrawButton treats MinusButton through MaxButton as the narrow group.
            /// </summary>
            None,
            Label,
            FrameBar,
            RewindButton,
            PrevButton,
            PlayButton,
            NextButton,
            SkipButton,
            MinusButton,
            FramerateBar,
            PlusButton,
            RealtimeButton,
            MaxButton,
            HomeButton,

            Count, // Note: must be last, do not move!
        }

        /// <summary>
        /// Available icons.
        /// </summary>
        private enum Pic
        {
            /// <summary>
            /// Each value times 18 plus 1 is the sprite's x offset in the graphics sheet, so the
            /// order follows the sheet.
            /// </summary>
            None,

            LabelZ,
            LabelT,
            LabelM,

            Rewind,
            Previous,
            Play,
            Pause,
            Next,
            Skip,

            Minus,
            Plus,

            RealOn,
            RealOff,

            MaxOn,
            MaxOff,

            Home,
        }

        /// <summary>
        /// Available styles.
        /// </summary>
        private enum Style
        {
            /// <summary>
            /// The value picks the sprite row in DrawGraphic and the bar strip in DrawBar; in
            /// DrawGraphic, Press reuses the Hover row.
            /// </summary>
            Inactive,
            Normal,
            Hover,
            Press,
        }

        #endregion

        #region Drawing methods

        /// <summary>
        /// Used for selection effect on a graphic.
        /// </summary>
        private static readonly ImageAttributes selEffect = new ImageAttributes();

        static TalridorAnimationBar()
        {
            // Colour matrix that exchanges the green and blue channels; DrawBar applies it to tint
            // selected frames.
            ColorMatrix cm = new ColorMatrix(new[]
                {
                    new[] {1.0f, 0.0f, 0.0f, 0.0f, 0.0f},
                    new[] {0.0f, 0.0f, 1.0f, 0.0f, 0.0f},
                    new[] {0.0f, 1.0f, 0.0f, 0.0f, 0.0f},
                    new[] {0.0f, 0.0f, 0.0f, 1.0f, 0.0f},
                    new[] {0.0f, 0.0f, 0.0f, 0.0f, 1.0f},
                });
            selEffect.SetColorMatrix(cm);
            
            // Tooltip texts for the buttons, keyed by element value.
            buttonTips[(int)Element.RewindButton] = "First Frame";
            buttonTips[(int)Element.PrevButton] = "Previous Position (Left)";
            buttonTips[(int)Element.PlayButton] = "Play/Stop";
            buttonTips[(int)Element.NextButton] = "Next Position (Right)";
            buttonTips[(int)Element.SkipButton] = "Last Frame";
            buttonTips[(int)Element.MinusButton] = "Decrease Playing Speed";
            buttonTips[(int)Element.PlusButton] = "Increase Playing Speed";
            buttonTips[(int)Element.RealtimeButton] = "Real-time Playing Speed";
            buttonTips[(int)Element.MaxButton] = "Maximum Playing Speed for Every Frame";
            buttonTips[(int)Element.HomeButton] = "Home Position";
        }

        /// <summary>
        /// Sprite sheet read by DrawGraphic (16x15 icons in 18-pixel columns, one row per style
        /// from y = 1) and DrawBar (7-pixel strips from y = 49, starting at x = 0).
        /// </summary>
        private static readonly Bitmap GraphicsSheet = Properties.Resources.TalridorAnimBarGraphics;

        /// <summary>
        /// Draws frames.
        /// </summary>
        private int DrawFrames(Graphics g, Pen p, SolidBrush b, int x1)
        {
            // x1 moves past the 3-pixel margin. x2 is the inner right edge, and the return value
            // x2 + 3 equals the label width plus FrameAreaWidth, matching the pixel map.
            x1 += 3;

            //Right border
            int x2 = x1 + FrameAreaWidth - 6;

            // Prepare for conversion from frame to pixel

            int fc = frameCount;
            // pc is the pixel span of the boxes and fc the number of boxes drawn. When boxes would
            // be narrower than MIN_BOX_WIDTH, frames are grouped into 4-pixel boxes. Example: 96
            // pixels for 50 frames gives fc = 24 boxes, and frame s falls in box floor(s * 24 /
            // 50).
            int pc = Math.Min(MAX_BOX_WIDTH * fc, FrameAreaWidth - 5);
            bool shortcut = pc < fc * MIN_BOX_WIDTH;
            if (shortcut)
            {
                fc = CEIL((double)pc / MIN_BOX_WIDTH);
                pc = fc * MIN_BOX_WIDTH;
            }

            // Left pixel of box f. Without grouping, CEIL gives the first pixel the pixel map
            // assigns to frame f; e.g. 5 frames over 96 pixels put frame 1 at x1 + 20.
            Func<int, int> calc = f => x1 + CEIL((double)f * pc / fc);
            int px = 0;

            // Begin drawing

            DrawBarLong(g, x1, pc, fixedFramePos < 0 ? Style.Normal : Style.Inactive, false);

            // With a fixed frame, the whole bar is drawn inactive and only the box holding the
            // fixed frame is drawn pressed.
            if (fixedFramePos >= 0)
            {
                int f = (int)Math.Floor(((double)fixedFramePos * fc / frameCount));
                int lx = calc(f);
                DrawBar(g, lx, calc(f + 1) - lx, Style.Press, false);
            }

            // Selected frames use the tinted bar. When the selection's interval is finer than the
            // frames covered by 8 pixels, drawing steps by about the frames covered by 4 pixels
            // instead. Example: 1000 frames over 96 pixels gives 84 and 42, so every 41st frame is
            // drawn.
            DravoNia.Utility.Range selectionSpan = selectedRange.GetIntersection(new DravoNia.Utility.Range(frameCount - 1));
       
            Func<int, int> convertDivideRoundUp = pw => CEIL((double)pw * frameCount / (FrameAreaWidth - 5));
            int interval = selectionSpan.Interval < convertDivideRoundUp(8) ? Math.Max(convertDivideRoundUp(4) - 1, 1) : selectionSpan.Interval;
            selectionSpan = selectedRange.AsContinuous.GetIntersection(new DravoNia.Utility.Range(selectionSpan.Min, frameCount - 1, interval, true));
            for (int s = selectionSpan.Min; s <= selectionSpan.Max; s += selectionSpan.Interval)
            {
                if (s == fixedFramePos) continue; // mark fixed frame styling only
                {
                    int f = (int)Math.Floor((s * fc / (double)frameCount));
                    int lx = calc(f);
                    DrawBar(g, lx, calc(f + 1) - lx, Style.Normal, true);
                }
            }

            // Boxes wider than MIN_BOX_WIDTH + 2 get 2-pixel white separators, and the hover and
            // current-frame outlines shrink by the same slack.
            int slack = pc / fc > MIN_BOX_WIDTH + 2 ? 2 : 1;
            p.Color = Color.White;
            for (int i = 1; i < fc; i++)
            {
                px = calc(i) - 1;
                g.DrawLine(p, px, 4, px, FPS_BUTTON_WIDTH);
                if (slack == 2)
                    g.DrawLine(p, px - 1, 4, px - 1, FPS_BUTTON_WIDTH);
            }

            g.DrawRectangle(p, x1 - 1, 3, x2 - x1 + 1, 8);

            p.Color = Color.FromArgb(240, 240, 240);
            g.DrawLine(p, x2 + 1, 3, x2 + 1, 11);
            g.DrawLine(p, x2 + 3, 2, x2 + 3, 12);
            p.Color = Color.FromArgb(160, 160, 160);
            g.DrawLine(p, x1 - 2, 1, x2 + 1, 1);
            g.DrawLine(p, x1 - 2, 13, x2 + 1, 13);
            g.DrawLine(p, x1 - 3, 2, x1 - 2, 2);
            g.DrawLine(p, x1 - 3, 3, x1 - 3, 11);
            g.DrawLine(p, x1 - 3, 12, x1 - 2, 12);
            g.DrawLine(p, x2 + 1, 2, x2 + 2, 2);
            g.DrawLine(p, x2 + 2, 3, x2 + 2, 11);
            g.DrawLine(p, x2 + 1, 12, x2 + 2, 12);

            // With grouped boxes, the current frame gets a 4-pixel outline at its proportional
            // place and no hover box is drawn.
            if (shortcut)
            {
                px = x1 - 1 + FLOOR((double)framePos * (x2 - x1) / frameCount);
                DrawBar(g, px + 1, 2, Style.Normal, selectedRange.Intersects(framePos));
                p.Color = Color.Black;
                g.DrawRectangle(p, px, 3, MIN_BOX_WIDTH - 1, 8);
            }
            else
            {
                // When the frames at 40 pixels each fill less than the area, the empty rest is
                // painted white.
                if (pc < x2 - x1)
                {
                    using (SolidBrush brush = new SolidBrush(Color.White))
                    {
                        g.FillRectangle(brush, x1 + pc, 3, x2 - x1 - pc + 1, 9);
                    }
                }

                int frame = moused.Frame;
                if (frame >= 0)
                {
                    px = calc(frame);
                    // The hover box takes Press style when it is the fixed frame.
                    DrawBar(g, px, calc(frame + 1) - px - slack, frame == fixedFramePos ? Style.Press : Style.Hover, selectedRange.Intersects(frame));
                }

                p.Color = Color.Black;
                px = calc(framePos);
                g.DrawRectangle(p, px - 1, 3, calc(framePos + 1) - px - slack + 1, 8);
            }

            return x2 + 3;
        }

        /// <summary>
        /// Draws fps buttons, including a frame rate adjust bar.
        /// </summary>
        private void DrawFps(Graphics g, Pen p, SolidBrush b, int x1)
        {
            x1 = DrawButton(g, x1, Element.MinusButton);

            int x2 = x1 + FPS_BAR_WIDTH - 1;
            p.Color = Color.FromArgb(160, 160, 160); // 160, 170, 190
            g.DrawLine(p, x1, 1, x2, 1);
            p.Color = Color.White;
            g.DrawLine(p, x1, 13, x2, 13);
            b.Color = Color.White;
            g.FillRectangle(b, x1 + 1, 3, x2 - x1 + 1 - 2, 9);

            // The fill width is the number of slots whose rate is at most fps, capped at two below
            // the slot count; max mode fills to the cap. Example: at 10 FPS, slots 0..17 qualify,
            // so 18 pixels are filled.
            int i = FpsMaxMode ? pixelFps.Length : 0;
            while (i < pixelFps.Length && fps >= pixelFps[i]) i++;
            DrawBar(g, x1 + 2, Math.Min(i, pixelFps.Length - 2), moused.Element == Element.FramerateBar ? Style.Hover : Style.Normal, false);

            x1 = DrawButton(g, x2 + 1, Element.PlusButton);

            if (dim == FrameDims.T)
            {
                x1 = DrawButton(g, x1, Element.RealtimeButton);
                x1 = DrawButton(g, x1, Element.MaxButton);
            }
            else if (dim == FrameDims.Z)
            {
                x1 = DrawButton(g, x1, Element.MaxButton);
                x1 = DrawButton(g, x1, Element.HomeButton);
            }
            else
            {
                x1 = DrawButton(g, x1, Element.MaxButton);
            }
        }

        private int DrawLabel(Graphics g, int x)
        {
            // The label sprite follows the dimension and looks inactive while the control lacks
            // focus, which is why OnGotFocus and OnLostFocus invalidate.
            DrawGraphic(g, x, dim == FrameDims.Z ? Pic.LabelZ : (dim == FrameDims.T ? Pic.LabelT : Pic.LabelM), Focused ? Style.Normal : Style.Inactive);
            return x + NAV_BUTTON_SPACING;
        }

        private int DrawButton(Graphics g, int x, Element button)
        {
            // MinusButton through MaxButton advance by FPS_BUTTON_WIDTH and other buttons by
            // NAV_BUTTON_SPACING; HomeButton comes after MaxButton, so it takes the wider step.
            DrawGraphic(g, x, this[button].Pic, this[button].Style);
            return x +
                ((int)button >= (int)Element.MinusButton && (int)button <= (int)Element.MaxButton
                    ? FPS_BUTTON_WIDTH
                    : NAV_BUTTON_SPACING);
        }

        private static void DrawGraphic(Graphics g, int x, Pic pic, Style style)
        {
            // Source column is pic * 18 + 1 and row is style * 16 + 1 for Inactive, Normal and
            // Hover. Press draws the Hover sprite one pixel right and down so it looks pushed.
            // Example: Play (6) pressed reads from x = 109, y = 33.
            int dy = 0;
            int xp = (int)pic * 18 + 1;
            int yp = (int)style;
            if (style == Style.Press)
            {
                yp = 2;
                dy = 1;
                x++;
            }
            int y = Math.Min(yp, 2) * 16 + 1;
            g.DrawImage(GraphicsSheet, x, dy, new Rectangle(xp, y, 16, 15), GraphicsUnit.Pixel);
        }

        private void DrawBarLong(Graphics g, int x, int w, Style style, bool sel)
        {
            // The source strip is only as wide as the sheet, so long bars are tiled in sheet-width
            // pieces.
            while (w > 0)
            {
                DrawBar(g, x, Math.Min(w, GraphicsSheet.Width), style, sel);
                x += GraphicsSheet.Width;
                w -= GraphicsSheet.Width;
            }
        }

        private static void DrawBar(Graphics g, int x, int w, Style style, bool sel)
        {
            // Draws w pixels of the style's 7-pixel strip at y = 4, with the channel-swap tint
            // when sel is set; zero or negative widths draw nothing.
            if (w <= 0) return;
            g.DrawImage(GraphicsSheet, new Rectangle(x, 4, w, 7), 0, 49 + (int)style * 7, w, 7, GraphicsUnit.Pixel, sel ? selEffect : null);
        }

        #endregion

        #region Utility methods

        private Bitmap GetBackBuffer(int width)
        {
            // Reallocates only when the control grows wider; a narrower control keeps the larger
            // bitmap, and OnPaint clips the copy.
            if (backbuffer == null)
            {
                backbuffer = new Bitmap(width, HEIGHT, PixelFormat.Format32bppPArgb);
            }
            else if (backbuffer.Width < width)
            {
                backbuffer.Dispose();
                backbuffer = new Bitmap(width, HEIGHT, PixelFormat.Format32bppPArgb);
            }
            return backbuffer;
        }

        // Fixes rounding errors
        private static int FLOOR(double val) { return (int)Math.Floor(Math.Round(val, 3)); }
        /// <summary>
        /// Like FLOOR, rounds to 3 decimals first, so a quotient such as 3.0000001 gives 3 rather
        /// than 4.
        /// </summary>
        private static int CEIL(double val) { return (int)Math.Ceiling(Math.Round(val, 3)); }

        #endregion

        #region Event handlers

        protected override void OnGotFocus(EventArgs e)
        {
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int w = Width;
            int h = Height;
            // Painting is skipped while updates are held. A missing pixel map is rebuilt before
            // drawing, because hit testing reads it.
            if (updating > 0 || w == 0 || h == 0) return;
            if (pixelMap == null) UpdatePixelMap();

            Bitmap backbuffer = GetBackBuffer(w);

            using (Graphics g = Graphics.FromImage(backbuffer))
            using (Pen p = new Pen(Color.Black, 1))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(240, 240, 240)))
            {
                g.FillRectangle(b, 0, 0, w, h);

                // Each Draw call returns the next x, so the sections line up with the widths used
                // in UpdatePixelMap.
                int x = DrawLabel(g, 0);

                x = DrawFrames(g, p, b, x);

                x = DrawButton(g, x, Element.RewindButton);
                x = DrawButton(g, x, Element.PrevButton);
                x = DrawButton(g, x, Element.PlayButton);
                x = DrawButton(g, x, Element.NextButton);
                x = DrawButton(g, x, Element.SkipButton);

                DrawFps(g, p, b, x);

                // When disabled, a half-transparent wash in the background colour greys everything
                // out.
                if (!Enabled)
                {
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(125, 240, 240, 240)))
                    {
                        g.FillRectangle(sb, 0, 0, w, h);
                    }
                }
            }

            // After a shrink the buffer can be wider than the control, so the copy is clipped to
            // the client size.
            if (backbuffer.Width == w && backbuffer.Height == h)
                e.Graphics.DrawImageUnscaled(backbuffer, 0, 0);
            else
                e.Graphics.DrawImageUnscaledAndClipped(backbuffer, Rectangle.FromLTRB(0, 0, w, h));
            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Height is pinned to HEIGHT, and any width change invalidates the layout.
            Height = HEIGHT;
            pixelMap = null;
            Refresh();
            base.OnSizeChanged(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Dragging with the left button scrubs: over the frame bar it moves the position and,
            // during a Shift selection, stretches the selection; over the frame-rate bar it sets
            // that slot's rate.
            base.OnMouseMove(e);
            Position m = UpdateMousePos(e.X, e.Y);
            if ((e.Button & MouseButtons.Left) != 0)
            {
                if (m.Frame >= 0)
                {
                    FramePosition = m.Frame;
                    UpdateSelectionForCurrentFramePosition();
                }
                else if (!double.IsNaN(m.Fps))
                {
                    Fps = m.Fps;
                }
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Re-reads the pointer so the hover state and tooltip follow enter, leave and drag
            // events.
            UpdateMousePos();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateMousePos();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            UpdateMousePos();
            base.OnDragOver(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            UpdateMousePos();
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            UpdateMousePos();
        }

        /// <summary>
        /// Updates the X coordinate of the mouse.
        /// </summary>
        private Position UpdateMousePos()
        {
            Point m = PointToClient(MousePosition);
            return UpdateMousePos(m.X, m.Y);
        }

        private Position UpdateMousePos(int x, int y)
        {
            // Points outside the client size become Position.Empty. Nothing is redrawn while the
            // element and frame stay the same, except during a frame-rate drag, so the rate
            // tooltip keeps up.
            Position prev = moused;
            moused = DrawUtil.Contains(Size, x, y) ? new Position(this, x) : Position.Empty;

            if (moused.Element == prev.Element && moused.Frame == prev.Frame && !moused.IsFpsDrag) return moused;

            // The element being left drops back to Normal unless it is inactive.
            if (prev.IsButton && prev.Graphic.Style != Style.Inactive) prev.Graphic.Style = Style.Normal;

            if (moused.IsEmpty)
            {
                tips.SetToolTip(this, "");
            }
            else
            {
                if (moused.Element == Element.FrameBar)
                {
                    // Without units the tip reads, for example, 'Time (3/10): 2' for frame 2 of
                    // 10; with units it adds the time at the frame (unitsInterval times the index)
                    // and the whole extent.
                    string title = dim == FrameDims.T ? "Time" : dim + " Pos";
                    if (unitsAbbrev != "")
                    {
                        tips.SetToolTip(this, string.Format("{0} ({1}/{2}): {3}\nDuration: {4}\nFrame: {5}",
                            title, moused.Frame + 1, frameCount,
                            DataManager.Instance.CalcuateTimeStringForTitle(FourRes.TimeUnitFromString(unitsAbbrev), unitsInterval * moused.Frame),
                            DataManager.Instance.CalcuateTimeStringForTitle(FourRes.TimeUnitFromString(unitsAbbrev), unitsExtent),
                            moused.Frame));
                    }
                    else
                    {
                        tips.SetToolTip(this, string.Format("{0} ({1}/{2}): {3}", title, moused.Frame + 1, frameCount, moused.Frame));
                    }
                }
                else if (moused.Element == Element.FramerateBar)
                {
                    if (FpsMaxMode) tips.SetToolTip(this, "Playing speed: Maximum");
                    else tips.SetToolTip(this, string.Format("Playing speed: {0} FPS", Fps));
                }
                else if (moused.Graphic.Style == Style.Normal)
                {
                    // Only a button in Normal style is put into Hover and given a tooltip.
                    moused.Graphic.Style = Style.Hover;
                    if (moused.Element == Element.RealtimeButton)
                    {
                        // The real-time rate is clamped into the slider's range for display, with
                        // '<' or '>' marking a clamped value; e.g. a real rate of 2000 shows as
                        // '>1000 FPS'.
                        double rt = MathUtil.Clamp(fpsReal, FPS_MIN_VALUE, FPS_STOPS[FPS_STOPS.Length - 1]);
                        tips.SetToolTip(this, string.Format("Real-time Playing Speed: {0}{1:0.##} FPS", fpsReal < rt ? "<" : (fpsReal > rt ? ">" : ""), rt));
                    }
                    else
                    {
                        tips.SetToolTip(this, buttonTips[(int)moused.Element]);
                    }
                }
            }

            Refresh();

            return moused;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // A right click over any speed control opens NavOptionsContextMenu with its checks set
            // from the guide and the mode flags; over the frame bar it opens BarContextMenu.
            // Buttons other than left and right are ignored.
            if (e.Button == MouseButtons.Right)
            {
                switch (moused.Element)
                {
                    case Element.MinusButton:
                    case Element.FramerateBar:
                    case Element.PlusButton:
                    case Element.RealtimeButton:
                    case Element.MaxButton:

                        if (NavOptionsContextMenu != null)
                        {
                            //Update context menu check status based on settings
                            MenuItem backAndForth = NavOptionsContextMenu.MenuItems["Back and Forth"];
                            MenuItem forward = NavOptionsContextMenu.MenuItems["Forward"];
                            MenuItem backward = NavOptionsContextMenu.MenuItems["Backward"];
                            // Without a guide, every direction and repeat item is unchecked.
                            backAndForth.Checked = guide != null && guide.ScanDirection == FrameAdvanceDirection.BackAndForth;
                            forward.Checked = guide != null && guide.ScanDirection == FrameAdvanceDirection.Forward;
                            backward.Checked = guide != null && guide.ScanDirection == FrameAdvanceDirection.Backward;

                            MenuItem repeat = NavOptionsContextMenu.MenuItems["Repeat"];
                            repeat.Checked = guide != null && guide.ScanRepeat;

                            MenuItem fastestAdvance = NavOptionsContextMenu.MenuItems["Fastest Advance"];
                            MenuItem realTimeAdvance = NavOptionsContextMenu.MenuItems["Real Time"];
                            fastestAdvance.Checked = FpsMaxMode;
                            if (realTimeAdvance != null) realTimeAdvance.Checked = FpsRealtimeMode;

                            NavOptionsContextMenu.Show(this, e.Location);
                        }
                        break;
                    default:
                        if(moused.Frame >= 0 && BarContextMenu != null) BarContextMenu.Show(this, e.Location);
                        break;
                }
                return;
            }
            else if (e.Button != MouseButtons.Left)
                return;

            if (moused.Frame >= 0)
            {
                // With no guide, a plain click moves the anchor to the clicked frame, and a Shift
                // click keeps the earlier anchor and selects from it. Example: click frame 3, then
                // Shift-click frame 8, and SelectedRange becomes 3..8.
                IsMClicked = true;

                UpdateSelectionMode();

                if (isSelecting)
                {
                    FramePosition = moused.Frame;
                    TryStartSelecting();
                    UpdateSelectionForCurrentFramePosition();
                }
                else
                {
                    FramePosition = moused.Frame;
                    TryStartSelecting();
                }

                // Every left click on the frame bar also checks again whether ApplyRecipeToAll can
                // stay on.
                UpdateApplyAllStatus();

                IsMClicked = false;
            }
            else if (moused.Element == Element.FramerateBar)
            {
                Fps = moused.Fps;
            }
            else if (!moused.IsEmpty)
            {
                // These buttons act on press; Play, real-time and max act on release in OnMouseUp.
                if (moused.Graphic.Style == Style.Inactive) return; // Skip if button is disabled

                moused.Graphic.Style = Style.Press;

                int i = 0;
                switch (moused.Element)
                {
                    case Element.RewindButton:
                        FramePosition = 0;
                        break;
                    case Element.PrevButton:
                        if (FramePosition <= 0) break; // Skip if already the start
                        FramePosition -= 1;
                        break;
                    case Element.NextButton:
                        if (FramePosition >= frameCount - 1) break; // Skip if already the end
                        FramePosition += 1;
                        break;
                    case Element.SkipButton:
                        FramePosition = frameCount - 1;
                        break;
                    case Element.MinusButton:
                        // Minus steps to the highest slot below the current rate and plus to the
                        // lowest slot above it; e.g. at 100 FPS plus gives 125. From max mode
                        // minus lands on 1000, and plus never enters max mode.
                        i = pixelFps.Length - 1;
                        while (i >= 0 && fps <= pixelFps[i]) i--;
                        if (i < 0) break; // Skip if already the slowest
                        Fps = pixelFps[i];
                        break;
                    case Element.PlusButton:
                        if (FpsMaxMode) break; // Skip if already the fastest
                        i = 0;
                        while (i < pixelFps.Length && fps >= pixelFps[i]) i++;
                        if (i >= pixelFps.Length) break; // Skip if already the fastest
                        Fps = pixelFps[i];
                        break;
                    case Element.HomeButton:
                        ResetFramePosition();
                        break;
                }
            }

            Refresh();
        }
        
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Any mouse up ends a Shift selection, so later drags without Shift only move the
            // position.
            EndSelection();

            // Only a button still pressed under the pointer gets its action; the three toggles
            // return before the final Refresh.
            if (moused.IsButton && moused.Graphic.Style == Style.Press)
            {
                moused.Graphic.Style = Style.Hover;
                switch (moused.Element)
                {
                    case Element.PlayButton:
                        IsPlaying = !IsPlaying;
                        return;
                    case Element.RealtimeButton:
                        FpsRealtimeMode = !FpsRealtimeMode;
                        return;
                    case Element.MaxButton:
                        FpsMaxMode = !FpsMaxMode;
                        return;
                }
                Refresh();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Takes focus, since ProcessCmdKey acts only while the control is focused.
            Focus();
            base.OnMouseClick(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Right steps forward, wrapping from the last frame to 0, and is left to the base
            // handler while playing. Left pauses when playing, otherwise steps back with wrap;
            // e.g. with 5 frames at 0 it goes to 4. Up and Down pause and jump to the ends, and
            // Home uses ResetFramePosition.
            bool handled = false;

            // ReSharper disable SwitchStatementMissingSomeCases
            if (Enabled && Focused)
                switch (keyData)
                {
                    case Keys.Right:
                    case Keys.NumPad6:
                        if (!IsPlaying)
                        {
                            FramePosition = (FramePosition + 1) % FrameCount;
                            handled = true;
                        }
                        break;
                    case Keys.NumPad4:
                    case Keys.Left:
                        if (IsPlaying) PauseAnimation();
                        else FramePosition = (FramePosition - 1 + FrameCount) % FrameCount;
                        handled = true;
                        break;
                    case Keys.Home:
                        ResetFramePosition();
                        handled = true;
                        break;
                    case Keys.NumPad8:
                    case Keys.Up:
                        PauseAnimation();
                        FramePosition = 0;
                        handled = true;
                        break;
                    case Keys.End:
                    case Keys.NumPad2:
                    case Keys.Down:
                        PauseAnimation();
                        FramePosition = FrameCount - 1;
                        handled = true;
                        break;
                }
            // ReSharper restore SwitchStatementMissingSomeCases

            return handled || base.ProcessCmdKey(ref msg, keyData);
        }

        #region Selection

        private void UpdateSelectionForCurrentFramePosition()
        {
            if (!isSelecting)
                return;

            // The selection always spans the anchor and the current position in ascending order.
            SelectedRange = new DravoNia.Utility.Range(Math.Min(selectionStartFramePosition, FramePosition),
                Math.Max(selectionStartFramePosition, FramePosition));

            //Toggle Fov boundary
            if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && 
                !CoreModule.InWizardMode && dim == FrameDims.M)
            {
                // For the M dimension, the selected indices are also handed to the active
                // recognition frame as its selected fields, stopping at the end of its field list.
                List<Field> selectedFovs = new List<Field>();
                for (int z = SelectedRange.Min; z <= SelectedRange.Max; z++)
                {
                    if (z >= MainForm.Instance.ActiveRecognitionFrame.FList.Fields.Count)
                        break;
                    selectedFovs.Add(MainForm.Instance.ActiveRecognitionFrame.FList.Fields[z]);
                }
                MainForm.Instance.ActiveRecognitionFrame.SelectedFovs = selectedFovs;
            }
        }

        private void UpdateSelectionMode()
        {
            // Shift must be the only modifier held; Ctrl+Shift does not start a selection.
            isSelecting = ModifierKeys == Keys.Shift;
        }

        /// <summary>
        /// Sets the anchor to the current position unless a Shift selection already has one. The
        /// anchor is never set back to -1, so a Shift-click always extends from the previous
        /// click's frame.
        /// </summary>
        private void TryStartSelecting()
        {
            //Avoid repetitive selections
            if ((isSelecting && selectionStartFramePosition == -1) || !isSelecting)
            {
                //Reset selection start position only when shift is clicked
                selectionStartFramePosition = FramePosition;
            }
        }

        private void EndSelection()
        {
            isSelecting = false;
        }

        /// <summary>
        /// Update ApplyAll status
        /// </summary>
        private void UpdateApplyAllStatus()
        {
            // Turns ApplyRecipeToAll off when the recipe apply range is non-zero and shorter than
            // the active field's extent in T (Span) or Z (Depth). A zero extent never turns it
            // off, and this method never turns it back on.
            if (MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.ActiveFov != null)
            {
                FourSpace fovExtent = MainForm.Instance.ActiveRecognitionFrame.ActiveFov.Extent;
                ZTRange applyRange = ApplicationStateModel.RecipeApplyRange;
                if ((applyRange.T.Extent != 0 && applyRange.T.Extent < fovExtent.Span) ||
                    (applyRange.Z.Extent != 0 && applyRange.Z.Extent < fovExtent.Depth))
                {
                    ApplicationStateModel.ApplyRecipeToAll = false;
                }
            }
        }

        #endregion

        #endregion
    }
}
