/*
 * Attaches handlers to one or more WinForms controls and turns their raw focus, mouse, key and
 * drag-drop events into virtual callbacks for subclasses. Each raw handler first refreshes shared
 * pointer state through UpdatePointer (pixel location, world position, sender) and then derives
 * higher-level events from it: a drag once a press moves beyond ClickDistance, a drop on release
 * after a drag, a click on release, a double click when two presses fall within DoubleClickTime
 * and ClickDistance, and a single click when the click timer fires with no double click in
 * between. Controls are added through Control, Controls or AddControl, which subscribe the
 * handlers, and are removed through RemoveControl or Stop, which unsubscribe them. InputEnabled
 * switches the input handlers separately from the Disposed handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Utility;

using ValbeVio.MainGUI.Views;

namespace ValbeVio.MainGUI.Utility {
    public abstract class UIEventMonitor: DisposableBase {
        /// <summary>
        /// Set when a monitored control gains focus, or when it is added while its form is the
        /// active MDI child; the Control getter prefers it over the first monitored control.
        /// </summary>
        protected Control focusedControl = null;
        /// <summary>
        /// Overwritten by almost every handler, so it names the control of the most recent event.
        /// </summary>
        protected Control senderControl = null;
        /// <summary>
        /// Latched true once a press moves beyond ClickDistance; it makes the release raise a drop
        /// instead of a click.
        /// </summary>
        private bool mouseDragged = false;
        /// <summary>
        /// Drag, drop and click are only derived when the move or release comes from this same
        /// control.
        /// </summary>
        private Control mouseDownControl = null;

        /// <summary>
        /// Holds the KeyData of the last key down until KeyUp, so the next identical KeyDown counts
        /// as an auto-repeat.
        /// </summary>
        protected Keys lastKeyDown = Keys.None;
        /// <summary>
        /// Created disabled and armed for one shot of DoubleClickTime after each click that isn't
        /// part of a double click.
        /// </summary>
        protected System.Threading.Timer clickTimer;
        /// <summary>
        /// The pending single click, consumed either by the timer tick or cleared by a double
        /// click.
        /// </summary>
        protected PointerEventArgs clickArgs = null;

        /// <summary>
        /// Distances are compared as max(|dx|, |dy|) in pixels; with a drag width of 4 this gives
        /// 2, so a move of (3, 1) from the press point starts a drag.
        /// </summary>
        public int ClickDistance = SystemInformation.DragSize.Width / 2;
        /// <summary>
        /// One hour in milliseconds (3,600,000), so in practice any press that isn't dragged counts
        /// as a click.
        /// </summary>
        public int ClickTime = (int) TimeSpan.FromHours(1).TotalMilliseconds;
        /// <summary>
        /// Used both as the timer delay for single clicks and as the longest interval from the
        /// previous press to the current release for a double click.
        /// </summary>
        public int DoubleClickTime = SystemInformation.DoubleClickTime;

        public virtual string DebugName {
            get {
                var view = this as IView;
                if(view != null && view.Model != null) {
                    return StringUtil.With("{} view", view.Model.ToString());
                }
                return GetType().Name;
            }
        }

        /// <summary>
        /// The getter returns null with no controls, otherwise the focused control or the first one
        /// added. The setter does nothing when the value is already the only monitored control;
        /// otherwise Stop drops all controls and state before the value, if any, is added.
        /// </summary>
        public virtual Control Control {
            get {
                if(monitoredControls.Count == 0) { return null; }
                if(focusedControl == null) { return monitoredControls[0]; }
                return focusedControl;
            }
            set {
                if(monitoredControls.Count == 1 && value == Control) { return; }
                Stop();
                if(value != null) { AddControl(value); }
            }
        }
        /// <summary>
        /// The setter skips the rebuild when the new set has the same contents, or when null is
        /// assigned to an empty list; otherwise it replaces every control.
        /// </summary>
        public virtual Control[] Controls {
            get { return monitoredControls.ToArray(); }
            set {
                if(value == null) {
                    if(monitoredControls.Count == 0) { return; }
                } else if(CollUtil.ContentsAreSame(value, monitoredControls)) { return; }
                Stop();
                if(value != null) { foreach(var control in value) { AddControl(control); } }
            }
        }
        public int ControlCount { get { return monitoredControls.Count; } }
        /// <summary>
        /// Insertion order matters: index 0 is the default for Control.
        /// </summary>
        protected List<Control> monitoredControls = new List<Control>();

        /// <summary>
        /// The equality guard prevents double subscription, since each += adds another delegate.
        /// Disabling keeps the Disposed handler, so removal still happens, and clears any
        /// half-finished press.
        /// </summary>
        public bool InputEnabled {
            get { return inputEnabled; }
            set {
                if(inputEnabled == value) { return; }
                inputEnabled = value;
                if(inputEnabled) {
                    foreach(var control in monitoredControls) {
                        BeginListeningInputs(control);
                    }
                } else {
                    foreach(var control in monitoredControls) {
                        StopListeningInputs(control);
                    }
                    ClearState();
                }
            }
        }
        protected bool inputEnabled = true;

        /// <summary>
        /// mouseLocation is in client pixels; mousePosition is the same point mapped to world
        /// coordinates. The NA values mark "unknown".
        /// </summary>
        protected Point mouseLocation = DrawUtil.NaPoint;
        protected PointF mousePosition = DrawUtil.NaPointF;

        /// <summary>
        /// mouseDownPosition doubles as the pressed flag read by IsMouseDown and is reset on every
        /// release.
        /// </summary>
        protected Point mouseDownLocation = DrawUtil.NaPoint;
        protected PointF mouseDownPosition = DrawUtil.NaPointF;
        protected DateTime mouseDownTime = DateTime.MinValue;

        /// <summary>
        /// The previous press, kept across releases to measure the double-click interval and
        /// distance.
        /// </summary>
        protected DateTime mouseDownTimePrev = DateTime.MinValue;
        protected Point mouseDownLocationPrev = DrawUtil.NaPoint;

        public bool IsMouseDown {
            get { return !DrawUtil.IsNaPoint(mouseDownPosition); }
        }

        /// <summary>
        /// The setter ignores the assigned value: any assignment focuses Control if it isn't
        /// focused already.
        /// </summary>
        public bool Focused {
            get {
                return Array.IndexOf(Controls, FormsUtil.GetFocusedControl()) != -1;
            }
            set {
                var control = Control;
                if(control != null && !control.Focused) {
                    control.Focus();
                }
            }
        }

        public UIEventMonitor() {
            // The timer passes this instance as its state and calls back on a thread-pool thread,
            // which is why HandleClickTick marshals to the UI thread.
            clickTimer = new System.Threading.Timer((obj) => {
                ((UIEventMonitor) obj).HandleClickTick();
            }, this, -1, -1);
        }

        public UIEventMonitor(Control control): this() {
            Control = control;
        }

        /// <summary>
        /// Stop runs before the timer is disposed, so no further mouse event can arm the timer.
        /// </summary>
        protected override void Cleanup() {
            Stop();
            if(clickTimer != null) {
                clickTimer.Dispose();
            }
        }

        /// <summary>
        /// Only the disposed flag is reset; Cleanup's Stop has emptied the control list, so
        /// controls must be added again.
        /// </summary>
        public virtual void Resurrect() {
            isDisposed = false;
        }

        #region Event Handling

        /// <summary>
        /// The subclass callback runs while the control is still monitored; RemoveControl then
        /// unsubscribes it and clears state, because senderControl now names it.
        /// </summary>
        private void HandleDisposed(Object sender, EventArgs e) {
            senderControl = (Control) sender;
            OnHostControlDisposed(e);
            RemoveControl(senderControl);
        }

        private void HandleGotFocus(Object sender, EventArgs e) {
            senderControl = focusedControl = (Control) sender;
            OnGotFocus(e);
        }

        private void HandleMouseEnter(Object sender, EventArgs e) {
            OnMouseEnter(UpdatePointer((Control) sender));
        }

        /// <summary>
        /// UpdatePointer sets senderControl, so the press snapshot records the pressed control. The
        /// drag flag restarts for every press.
        /// </summary>
        private void HandleMouseDown(Object sender, MouseEventArgs e) {
            var pointer = UpdatePointer((Control) sender, e);
            mouseDownTime = DateTime.UtcNow;
            mouseDownLocation = mouseLocation;
            mouseDownPosition = mousePosition;
            mouseDownControl = senderControl;
            mouseDragged = false;
            OnMouseDown(pointer);
        }

        /// <summary>
        /// Offsets are in world units; a move event that leaves the world position unchanged raises
        /// nothing. Example with ClickDistance 2: press at (10,10), move to (13,11) gives max(3,1)
        /// = 3 &gt; 2, so dragging starts, and after that every move with a button held is a drag
        /// regardless of distance.
        /// </summary>
        private void HandleMouseMove(Object sender, MouseEventArgs e) {
            senderControl = (Control) sender;
            var prevPosition = mousePosition;
            var position = UpdatePointer(senderControl, e);
            var xwOffset = mousePosition.X - prevPosition.X;
            var ywOffset = mousePosition.Y - prevPosition.Y;
            if(xwOffset == 0 && ywOffset == 0) { return; }
            OnMouseMove(position, xwOffset, ywOffset);
            if(position.Button != MouseButtons.None && sender == mouseDownControl) {
                if(mouseDragged ||
                        Math.Max(Math.Abs(mouseLocation.X - mouseDownLocation.X),
                                    Math.Abs(mouseLocation.Y - mouseDownLocation.Y)) > ClickDistance) {
                    OnMouseDrag(position, xwOffset, ywOffset);
                    mouseDragged = true;
                }
            }
        }

        /// <summary>
        /// duration runs from this press to now. durationPre runs from the previous press to now,
        /// but only when both presses lie within ClickDistance. Example with DoubleClickTime 500:
        /// press at 0 ms and release at 80 ms gives a click that stores the press and arms the
        /// timer. A second press at 300 ms released at 360 ms gives durationPre 360 ≤ 500, so it
        /// raises a double click and clears clickArgs, so the tick raises nothing.
        /// </summary>
        private void HandleMouseUp(Object sender, MouseEventArgs e) {
            TimeSpan duration = TimeSpan.MaxValue;
            TimeSpan durationPre = TimeSpan.MaxValue;
            if(mouseDownTime != DateTime.MinValue) {
                var time = DateTime.UtcNow;
                duration = time - mouseDownTime;
                if(mouseDownTimePrev == DateTime.MinValue) {
                    mouseDownTimePrev = mouseDownTime;
                    mouseDownLocationPrev = mouseDownLocation;
                } else if(Math.Max(Math.Abs(mouseDownLocation.X - mouseDownLocationPrev.X),
                                Math.Abs(mouseDownLocation.Y - mouseDownLocationPrev.Y)) <= ClickDistance) {
                    durationPre = time - mouseDownTimePrev;
                }
            }
            var pointer = UpdatePointer((Control) sender, e, duration);
            OnMouseUp(pointer);
            if(sender == mouseDownControl) {
                // The early return skips the reset at the end of the method, so the pressed flag
                // is cleared here as well.
                if(mouseDragged) { OnMouseDrop(pointer); mouseDownPosition = DrawUtil.NaPointF; return; }
                if(duration.TotalMilliseconds <= ClickTime) {
                    OnMouseClick(pointer);
                    if(durationPre.TotalMilliseconds <= DoubleClickTime) {
                        clickArgs = null;
                        mouseDownTimePrev = DateTime.MinValue;
                        OnMouseDoubleClick(new PointerEventArgs(pointer, durationPre));
                    } else {
                        mouseDownTimePrev = mouseDownTime;
                        mouseDownLocationPrev = mouseDownLocation;
                        clickArgs = pointer;
                        clickTimer.Change(DoubleClickTime, -1);
                    }
                }
            }
            mouseDownPosition = DrawUtil.NaPointF;
        }

        /// <summary>
        /// Invoke re-enters this method on the UI thread. clickArgs is cleared before the callback
        /// so the single click fires at most once. With no monitored control it runs on the timer's
        /// thread.
        /// </summary>
        private void HandleClickTick() {
            var control = Control;
            if(control != null && control.InvokeRequired) {
                control.Invoke(new Action(HandleClickTick));
            } else {
                if(clickArgs != null) {
                    var args = clickArgs;
                    clickArgs = null;
                    OnMouseSingleClick(args);
                }
            }
        }

        private void HandleMouseLeave(Object sender, EventArgs e) {
            OnMouseLeave(UpdatePointer((Control) sender));
        }

        private void HandleMouseWheel(Object sender, MouseEventArgs e) {
            OnMouseWheel(UpdatePointer((Control) sender, e));
        }

        private void HandleKeyDown(Object sender, KeyEventArgs e) {
            senderControl = (Control) sender;
            // KeyData includes modifiers, so pressing A and then Ctrl+A counts as two key downs,
            // not a repeat.
            if (e.KeyData == lastKeyDown)
            {
                OnKeyRepeat(e);
            }
            else{
                lastKeyDown = e.KeyData;
                OnKeyDown(e);
            }
        }

        private void HandleKeyPress(Object sender, KeyPressEventArgs e) {
            senderControl = (Control) sender;
            OnKeyPress(e);
        }

        private void HandleKeyUp(Object sender, KeyEventArgs e) {
            // Clearing here makes the next press of the same key a fresh KeyDown.
            lastKeyDown = Keys.None;
            senderControl = (Control) sender;
            OnKeyUp(e);
        }

        private void HandleDragDrop(Object sender, DragEventArgs e) {
            senderControl = (Control) sender;
            OnDragDrop(e);
        }

        #endregion

        #region Event Fabrication

        /// <summary>
        /// For events without coordinates, the global cursor position is converted to client
        /// coordinates and reported with no button.
        /// </summary>
        protected PointerEventArgs UpdatePointer(Control sender) {
            var p = sender.PointToClient(Control.MousePosition);
            return UpdatePointer(sender, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0), TimeSpan.Zero);
        }

        protected PointerEventArgs UpdatePointer(Control sender, MouseEventArgs e) {
            return UpdatePointer(sender, e, TimeSpan.Zero);
        }

        /// <summary>
        /// A sender that is an IRenderer supplies Z, T, scale and the world mapping. Any other
        /// control gets world = pixel as floats, Z and T 0 and scale 1. duration is non-zero only
        /// when called from a release.
        /// </summary>
        protected PointerEventArgs UpdatePointer(Control sender, MouseEventArgs e, TimeSpan duration) {
            var z = 0;
            var t = 0;
            var s = 1.0f;
            mouseLocation = new Point(e.X, e.Y);
            senderControl = sender;
            var renderer = sender as IRenderer;
            if(renderer != null) {
                z = renderer.Z;
                t = renderer.T;
                s = renderer.ScaleFactor;
                mousePosition = renderer.MapToWorld(mouseLocation);
            } else {
                mousePosition = DrawUtil.Float(mouseLocation);
            }
            return new PointerEventArgs
                (e.Button, e.Clicks, mouseLocation, mousePosition, z, t, s, e.Delta, duration);
        }

        #endregion

        #region Event callbacks

        protected virtual void OnHostControlDisposed(EventArgs e) { }
        protected virtual void OnGotFocus(EventArgs e) { }

        /// <summary>
        /// OnMouseClick fires immediately on every click, including each half of a double click;
        /// OnMouseSingleClick fires only later, from the timer.
        /// </summary>
        protected virtual void OnMouseClick(PointerEventArgs e) { }
        protected virtual void OnMouseSingleClick(PointerEventArgs e) { }
        protected virtual void OnMouseDoubleClick(PointerEventArgs e) { }
        protected virtual void OnMouseDrop(PointerEventArgs e) { }
        protected virtual void OnMouseEnter(PointerEventArgs e) { }
        protected virtual void OnMouseDown(PointerEventArgs e) { }
        protected virtual void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset) { }
        protected virtual void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset) { }
        protected virtual void OnMouseUp(PointerEventArgs e) { }
        protected virtual void OnMouseLeave(PointerEventArgs e) { }
        protected virtual void OnMouseWheel(PointerEventArgs e) { }

        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyRepeat(KeyEventArgs e) { }
        protected virtual void OnKeyPress(KeyPressEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }

        protected virtual void OnDragDrop(DragEventArgs e) { }

        #endregion

        #region Listening

        /// <summary>
        /// Disposed is always subscribed, so a disposed control leaves the list even while input is
        /// disabled.
        /// </summary>
        protected virtual void BeginListening(Control control) {
            if(control == null) { return; }
            control.Disposed += HandleDisposed;
            if(InputEnabled) { BeginListeningInputs(control); }
        }

        protected virtual void BeginListeningInputs(Control control) {
            if(control == null) { return; }
            control.GotFocus += HandleGotFocus;
            control.MouseEnter += HandleMouseEnter;
            control.MouseDown += HandleMouseDown;
            control.MouseMove += HandleMouseMove;
            control.MouseUp += HandleMouseUp;
            control.MouseLeave += HandleMouseLeave;
            control.MouseWheel += HandleMouseWheel;
            control.KeyDown += HandleKeyDown;
            control.KeyPress += HandleKeyPress;
            control.KeyUp += HandleKeyUp;
            control.DragDrop += HandleDragDrop;
        }

        /// <summary>
        /// Unsubscribing a handler that was never added has no effect, so this is harmless when
        /// input is already disabled.
        /// </summary>
        protected virtual void StopListening(Control control) {
            if(control == null) { return; }
            control.Disposed -= HandleDisposed;
            StopListeningInputs(control);
        }

        protected virtual void StopListeningInputs(Control control) {
            if(control == null) { return; }
            control.GotFocus -= HandleGotFocus;
            control.MouseEnter -= HandleMouseEnter;
            control.MouseDown -= HandleMouseDown;
            control.MouseMove -= HandleMouseMove;
            control.MouseUp -= HandleMouseUp;
            control.MouseLeave -= HandleMouseLeave;
            control.MouseWheel -= HandleMouseWheel;
            control.KeyDown -= HandleKeyDown;
            control.KeyPress -= HandleKeyPress;
            control.KeyUp -= HandleKeyUp;
            control.DragDrop -= HandleDragDrop;
        }

        public virtual bool AddControl(Control control) {
            return AddControl(control, true);
        }

        /// <summary>
        /// Duplicates are rejected with false so handlers are never attached twice.
        /// </summary>
        public virtual bool AddControl(Control control, bool updateContainer) {
            if(control == null) { return false; }
            if(monitoredControls.Contains(control)) { return false; }
            monitoredControls.Add(control);
            if(MainForm.Instance != null && control.FindForm() == MainForm.Instance.ActiveMdiChild) {
                focusedControl = control;
            }
            BeginListening(control);
            return true;
        }

        /// <summary>
        /// Returns true if at least one control was newly added.
        /// </summary>
        public bool AddControls(IList<Control> controls) {
            var contains = false;
            foreach(var control in controls) { contains |= AddControl(control); }
            return contains;
        }

        public virtual void RemoveControl(Control control) {
            if(control == null) { return; }
            StopListening(control);
            monitoredControls.Remove(control);
            if(focusedControl == control || senderControl == control) { ClearState(); }
            // The cursor is reset because subclasses may have changed it while the control was
            // monitored.
            control.Cursor = Cursors.Default;
        }

        public virtual void Stop() {
            foreach(var control in monitoredControls) { StopListening(control); }
            monitoredControls.Clear();
            ClearState();
        }

        /// <summary>
        /// mouseDownTimePrev, lastKeyDown and clickArgs are left untouched, so a pending single
        /// click can still fire after a reset.
        /// </summary>
        protected virtual void ClearState() {
            focusedControl = null;
            senderControl = null;
            mouseLocation = DrawUtil.NaPoint;
            mousePosition = DrawUtil.NaPointF;
            mouseDragged = false;
            mouseDownTime = DateTime.MinValue;
            mouseDownLocation = DrawUtil.NaPoint;
            mouseDownPosition = DrawUtil.NaPointF;
            mouseDownControl = null;
        }

        #endregion

        /// <summary>
        /// Calls to it are kept only in builds that define DEBUG, and its body is empty.
        /// </summary>
        [Conditional("DEBUG")]
        private void Trace(String format, params Object[] args) {
        }

        /// <summary>
        /// Shared by all instances at verbose level.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("UIEventMonitor", Level.VERBOSE);
    }
}
