/*
 * Exposes the protected callbacks of UIEventMonitor as public events, so other code can subscribe
 * to input on a control without subclassing the monitor. Each override raises the event of the
 * same name, passing senderControl as the sender and the base class's argument object unchanged.
 * Nothing here decides when or in what order a callback fires; that comes from UIEventMonitor, and
 * this class only relays.
 */
using System;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    
    public class UIEventProxy : UIEventMonitor
    {
        public UIEventProxy() { }

        /// <summary>
        /// Hands the control to the base constructor; the proxy keeps no state of its own besides
        /// its event delegates.
        /// </summary>
        public UIEventProxy(Control control) : base(control) { }

        #region Events

        /// <summary>
        /// Each event matches one override below by name. An event with no subscribers is skipped
        /// by the null-conditional invoke, so raising it then does nothing and throws no
        /// NullReferenceException.
        /// </summary>
        public event EventHandler HostControlDisposed;
        public event EventHandler GotFocus;
        public event EventHandler<PointerEventArgs> MouseClick;
        public event EventHandler<PointerEventArgs> MouseSingleClick;
        public event EventHandler<PointerEventArgs> MouseDoubleClick;
        public event EventHandler<PointerEventArgs> MouseDrop;
        public event EventHandler<PointerEventArgs> MouseEnter;
        public event EventHandler<PointerEventArgs> MouseDown;
        public event EventHandler<PointerEventArgs> MouseMove;
        public event EventHandler<PointerEventArgs> MouseDrag;
        public event EventHandler<PointerEventArgs> MouseUp;
        public event EventHandler<PointerEventArgs> MouseLeave;
        public event EventHandler<PointerEventArgs> MouseWheel;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyRepeat;
        public event EventHandler<KeyPressEventArgs> KeyPress;
        public event EventHandler<KeyEventArgs> KeyUp;
        public event EventHandler<DragEventArgs> DragDrop;
        #endregion Events
        #region OnEvents

        protected override void OnHostControlDisposed(EventArgs e)
        {
            // Handlers receive senderControl as sender rather than the proxy itself, so code that
            // casts sender must expect whatever the base holds in senderControl.
            HostControlDisposed?.Invoke(senderControl, e);
        }
        protected override void OnGotFocus(EventArgs e)
        {
            GotFocus?.Invoke(senderControl, e);
        }

        protected override void OnMouseClick(PointerEventArgs e)
        {
            MouseClick?.Invoke(senderControl, e);
        }

        protected override void OnMouseSingleClick(PointerEventArgs e)
        {
            MouseSingleClick?.Invoke(senderControl, e);
        }

        protected override void OnMouseDoubleClick(PointerEventArgs e)
        {
            MouseDoubleClick?.Invoke(senderControl, e);
        }

        protected override void OnMouseDrop(PointerEventArgs e)
        {
            MouseDrop?.Invoke(senderControl, e);
        }

        protected override void OnMouseEnter(PointerEventArgs e)
        {
            MouseEnter?.Invoke(senderControl, e);
        }

        protected override void OnMouseDown(PointerEventArgs e)
        {
            MouseDown?.Invoke(senderControl, e);
        }

        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            MouseMove?.Invoke(senderControl, e);
        }

        protected override void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            MouseDrag?.Invoke(senderControl, e);
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            MouseUp?.Invoke(senderControl, e);
        }

        protected override void OnMouseLeave(PointerEventArgs e)
        {
            MouseLeave?.Invoke(senderControl, e);
        }

        protected override void OnMouseWheel(PointerEventArgs e)
        {
            MouseWheel?.Invoke(senderControl, e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(senderControl, e);
        }

        protected override void OnKeyRepeat(KeyEventArgs e)
        {
            KeyRepeat?.Invoke(senderControl, e);
        }

        /// <summary>
        /// e is a class instance and is passed on as is, so a handler that sets e.Handled changes
        /// the same object the base class passed in.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            KeyPress?.Invoke(senderControl, e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            KeyUp?.Invoke(senderControl, e);
        }

        /// <summary>
        /// Carries the WinForms DragEventArgs, with the dragged data and effects, unlike MouseDrop,
        /// whose handlers get a PointerEventArgs.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            DragDrop?.Invoke(senderControl, e);
        }

        #endregion OnEvents
    }
}
