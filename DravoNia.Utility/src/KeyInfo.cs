using System;
using System.Windows.Forms;

namespace DravoNia.Utility
{
    /// <summary>
    /// Wraps a Windows Forms Keys value, which packs a key code in the low bits and Shift, Control
    /// and Alt as flag bits, and offers static helpers that poll live keyboard and mouse state.
    /// </summary>
    public class KeyInfo
    {
        Keys k;

        public Keys Value
        {
            get
            {
                return this.k;
            }

            set
            {
                this.k = value;
            }
        }

        public int IntValue
        {
            get
            {
                return (int)k;
            }

            set
            {
                // Values that do not map to a named key are ignored, so the current key stays
                // unchanged.
                if (KeyInfo.IsKey(value))
                {
                    this.k = IntToKey(value);
                }
            }
        }

        public bool Shift
        {
            get
            {
                return (((int)this.k) & (int)Keys.Shift) > 0;
            }

            set
            {
                // Toggles the flag only when its current state differs from the requested one, so
                // setting true twice leaves Shift set rather than clearing it.
                if ((((this.k & Keys.Shift) == 0) && value)
                    || ((((int)this.k) & (int)Keys.Shift) > 0) && !value)
                {
                    this.k ^= Keys.Shift;
                }
            }
        }

        public bool Alt
        {
            get
            {
                return (((int)this.k) & (int)Keys.Alt) > 0;
            }

            set
            {
                // Same toggle rule as Shift: XOR only when the flag state must change.
                if ((((this.k & Keys.Alt) == 0) && value)
                    || ((((int)this.k) & (int)Keys.Alt) > 0) && !value)
                {
                    this.k ^= Keys.Alt;
                }
            }
        }

        public bool Control
        {
            get
            {
                return (((int)this.k) & (int)Keys.Control) > 0;
            }

            set
            {
                // Same toggle rule as Shift: XOR only when the flag state must change.
                if ((((this.k & Keys.Control) == 0) && value)
                    || ((((int)this.k) & (int)Keys.Control) > 0) && !value)
                {
                    this.k ^= Keys.Control;
                }
            }
        }

        public string StringValue
        {
            get
            {
                // Yields the decimal number of the whole value, modifiers included, which is the
                // form StringToKey parses back.
                return ((int)k).ToString();
            }

            set
            {
                if (KeyInfo.IsKey(value))
                {
                    this.k = KeyInfo.StringToKey(value);
                }
            }
        }

        public Keys KeyCode
        {
            get
            {
                return this.k & Keys.KeyCode;
            }

            set
            {
                // XOR with the masked key code leaves only the modifier bits, which are restored
                // after the code is replaced.
                Keys mods = this.k ^ this.KeyCode;
                this.k = value & Keys.KeyCode;
                this.k |= mods;
            }
        }

        public static bool operator ==(KeyInfo x, KeyInfo y)
        {
            // Two null references compare equal, and null never equals a non-null instance.
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            if (ReferenceEquals(y, null))
            {
                return false;
            }

            return x.Value == y.Value;
        }

        public static bool operator !=(KeyInfo x, KeyInfo y)
        {
            return !(x == y);
        }

        public static bool operator ==(Keys x, KeyInfo y)
        {
            // A null KeyInfo never equals any Keys value, not even Keys.None.
            return !ReferenceEquals(y, null) && x == y.Value;
        }

        public static bool operator !=(Keys x, KeyInfo y)
        {
            return ReferenceEquals(y, null) || !(x == y.Value);
        }

        public static bool operator ==(KeyInfo x, Keys y)
        {
            return !ReferenceEquals(x, null) && x.Value == y;
        }

        public static bool operator !=(KeyInfo x, Keys y)
        {
            return ReferenceEquals(x, null) || !(x.Value == y);
        }

        public static implicit operator KeyInfo(Keys k)
        {
            return new KeyInfo(k);
        }

        public static implicit operator Keys(KeyInfo k)
        {
            // Null converts to Keys.None, so a null KeyInfo reads as no key.
            return ReferenceEquals(k, null) ? Keys.None : k.Value;
        }

        public KeyInfo()
        {
            k = Keys.None;
        }

        public KeyInfo(string s)
        {
            k = KeyInfo.StringToKey(s);
        }

        public KeyInfo(Keys k)
        {
            this.k = k;
        }

        public KeyInfo(int i)
        {
            k = IntToKey(i);
        }

        public int ToInt()
        {
            return (int)k;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj is KeyInfo)
            {
                return k.Equals(((KeyInfo)obj).Value);
            }
            // Equality also holds against a boxed Keys value, but Keys.Equals(KeyInfo) is false,
            // so this is not symmetric.
            return (obj is Keys) && k.Equals(obj);
        }

        public override int GetHashCode()
        {
            return k.GetHashCode();
        }

        public override string ToString()
        {
            return k.ToString();
        }

        public static Keys StringToKey(string s)
        {
            // Any parse failure, including null, empty, non-numeric or overflowing text, yields
            // Keys.None.
            try
            {
                return IntToKey(int.Parse(s));
            }
            catch (Exception)
            {
                return Keys.None;
            }
        }

        public static Keys IntToKey(int i)
        {
            // Casting an int to an enum never fails, so the name check below decides whether the
            // value is meaningful.
            var k = (Keys)i;

            try
            {
                // Enum.ToString prints a plain number when no named member or flag combination
                // matches, so text that parses as an int marks an unknown value and yields
                // Keys.None.
                int.Parse(k.ToString());
                return Keys.None;
            }
            catch (Exception)
            {
                return k;
            }
        }

        public static bool IsKey(string s)
        {
            // Because Keys.None is also the failure value, the string "0" counts as not a key.
            return StringToKey(s) != Keys.None;
        }

        public static bool IsKey(int i)
        {
            return IntToKey(i) != Keys.None;
        }

        // this class simply exposes the underlying Win32 methods of interest to us
        public class Win32
        {
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.None, ExactSpelling = false, SetLastError = true)]
            public static extern bool GetKeyboardState(byte[] keys);

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.None, ExactSpelling = false, SetLastError = true)]
            public static extern short GetAsyncKeyState(int key);
        }

        /// <summary>
        /// Gets a complete byte[] array for all keys and states.
        /// Be aware that pressed toggle keys like Num- or CapsLock events
        /// are reset by this operation, so they are never in "pressed" state.
        /// </summary>
        /// <returns></returns>
        public static byte[] GetKeyboardState()
        {
            // One byte per virtual key code 0 to 255; the high bit 0x80 means down and the low bit
            // holds toggle state.
            byte[] keys = new byte[256];
            // this gets the current key-states of the calling thread's queue
            // note that a hardware interrupt by a key press doesn't modify this state
            if (false == Win32.GetKeyboardState(keys))
            {
                // get the error code from the unmanaged API
                // and throw it wrapped into a Win32 exception to notify the user
                throw new System.ComponentModel.Win32Exception();
            }

            return keys;
        }

        /// <summary>
        /// Indicates whether a key is pressed down at the time the
        /// method is called, or the key state.
        /// KeyUp events can lead to KeyUp results, though, when
        /// no KeyDown event has set the state.
        /// If possible, you should always favour OnKeyDown events
        /// over button polling, though.
        /// </summary>
        /// <param name="k">The key to query.</param>
        /// <returns>true if it's down, false otherwise</returns>
        public static bool IsKeyDown(Keys k)
        {
            // the most significant bit of the result is set while the key is down
            return 0 != (Win32.GetAsyncKeyState((int)k) & 0x8000);
        }

        /// <summary>
        /// Returns the first pressed key and 0 if none was pressed
        /// </summary>
        /// <remarks>
        /// Keys.None (Value: 0) is being ignored on purpose, as it might indicate that input devices report
        /// Equals true for both "not pressed" and "pressed" as they can't identify the key.
        /// Also this function seems to return 3 (Keys.Cancel) if Control is pressed, which is undesired and 
        /// will be returned instead if a real key is pressed.
        /// </remarks>
        /// <returns></returns>
        public static int FirstPressedKey()
        {
            // Reads the thread's key state snapshot; the scan order makes the lowest code at 7 or
            // above win, and code 3 is reported only if nothing else is down.
            byte[] keyState = KeyInfo.GetKeyboardState();

            // note, that Keys.None (Value: 0) is being ignored on purpose, as it might indicate that input devices report
            // Equals true for both "not pressed" and "pressed" as they can't identify the key
            // Also, Control seems to return 3 (Keys.Cancel), which is undesired and will be returned instead if a real key is pressed
            for (int i = 7 ; i < 0x100 ; i++)
            {
                if (0 != (keyState[i] & 0x80))
                {
                    return i;
                }
            }
            // Code 3 is used only as a fallback, so any real key found above takes precedence.
            if (0 != (keyState[3] & 0x80))
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// Returns true if any keyboard or mouse button
        /// is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsAnyKeyPressed()
        {
            byte[] keyState = KeyInfo.GetKeyboardState();

            // note, that Keys.None (Value: 0) is being ignored on purpose, as it might indicate that input devices report
            // Equals true for both "not pressed" and "pressed" as they can't identify the key
            // Also, Control seems to return 3 (Keys.Cancel), which is undesired and will be returned instead if a real key is pressed
            for (int i = 7 ; i < 0x100 ; i++)
            {
                if (0 != (keyState[i] & 0x80))
                {
                    return true;
                }
            }
            if (0 != (keyState[3] & 0x80))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if any mouse button is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsAnyMouseButtonDown()
        {
            byte[] keyState = KeyInfo.GetKeyboardState();

            // Codes 1, 2, 4, 5 and 6 are the Keys mouse button values LButton, RButton, MButton,
            // XButton1 and XButton2.
            return 0 != (
                (keyState[1] & 0x80) |
                (keyState[2] & 0x80) |
                (keyState[4] & 0x80) |
                (keyState[5] & 0x80) |
                (keyState[6] & 0x80)
            );
        }

        /// <summary>
        /// Returns the keys and buttons pressed at the time the method was called, ordered by key code.
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<Keys> GetKeysAndButtons()
        {
            var keys = new System.Collections.Generic.List<Keys>(16);
            byte[] keyState = KeyInfo.GetKeyboardState();

            // Unlike the other scans, this starts at 0 and includes mouse buttons and code 3.
            for (int i = 0 ; i < 0x100 ; i++)
            {
                if (0 != (keyState[i] & 0x80))
                {
                    keys.Add((Keys)i);
                }
            }

            return keys;
        }

        /// <summary>
        /// Returns the keys pressed at the time the method was called, ordered by key code.
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<Keys> GetKeys()
        {
            // Uses the async state, which reflects physical state at call time rather than the
            // thread's message queue snapshot.
            var keys = new System.Collections.Generic.List<Keys>();

            // Code 3 is added first, so the list is not strictly ordered by key code when it is
            // down.
            if (KeyInfo.IsKeyDown(Keys.Cancel))
            {
                keys.Add(Keys.Cancel);
            }

            for (int i = 7 ; i < 0x100 ; i++)
            {
                if (KeyInfo.IsKeyDown((Keys)i))
                {
                    keys.Add((Keys)i);
                }
            }

            return keys;
        }
    }

    /// <summary>
    /// Debug control that logs every key processing stage before passing it unchanged to the base
    /// implementation, so behaviour is unaltered.
    /// </summary>
    public class WtfIsGoingOnWithMyKeys : System.Windows.Forms.Control
    {
        protected static LogMessenger Msg = new LogMessenger("WTF?");

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message m, System.Windows.Forms.Keys k)
        {
            Msg.Debug("ProcessCmdKey: {0} {1}", PrettyPrinter.FormatWm(m), k);
            return base.ProcessCmdKey(ref m, k);
        }

        protected override bool ProcessDialogChar(char c)
        {
            Msg.Debug("ProcessDialogChar: {0}", c);
            return base.ProcessDialogChar(c);
        }

        protected override bool ProcessDialogKey(System.Windows.Forms.Keys k)
        {
            Msg.Debug("ProcessDialogKey: {0}", k);
            return base.ProcessDialogKey(k);
        }

        protected override bool ProcessKeyEventArgs(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyEventArgs: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyEventArgs(ref m);
        }

        protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyMessage: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyMessage(ref m);
        }

        protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyPreview: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyPreview(ref m);
        }

        protected override bool ProcessMnemonic(char c)
        {
            Msg.Debug("ProcessMnemonic: {0} ({1})", c, (int)c);
            return base.ProcessMnemonic(c);
        }

        protected override bool IsInputChar(char c)
        {
            Msg.Debug("IsInputChar: {0}", c);
            return base.IsInputChar(c);
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys k)
        {
            Msg.Debug("IsInputKey: {0}", k);
            return base.IsInputKey(k);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            Msg.Debug("OnKeyDown: {0} {1} {2}", e.KeyValue, e.KeyCode, e.Modifiers);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            Msg.Debug("OnKeyUp: {0} {1} {2}", e.KeyValue, e.KeyCode, e.Modifiers);
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            Msg.Debug("OnKeyPress: {0} {1}", e.Handled, e.KeyChar);
            base.OnKeyPress(e);
        }
    }

    /// <summary>
    /// Form variant of the same logging pass-through for key processing stages.
    /// </summary>
    public class WtfIsGoingOnWithMyKeysForm : System.Windows.Forms.Form
    {
        protected static LogMessenger Msg = new LogMessenger("WTF?");

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message m, System.Windows.Forms.Keys k)
        {
            Msg.Debug("ProcessCmdKey: {0} {1}", PrettyPrinter.FormatWm(m), k);
            return base.ProcessCmdKey(ref m, k);
        }

        protected override bool ProcessDialogChar(char c)
        {
            Msg.Debug("ProcessDialogChar: {0}", c);
            return base.ProcessDialogChar(c);
        }

        protected override bool ProcessDialogKey(System.Windows.Forms.Keys k)
        {
            Msg.Debug("ProcessDialogKey: {0}", k);
            return base.ProcessDialogKey(k);
        }

        protected override bool ProcessKeyEventArgs(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyEventArgs: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyEventArgs(ref m);
        }

        protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyMessage: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyMessage(ref m);
        }

        protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
        {
            Msg.Debug("ProcessKeyPreview: " + PrettyPrinter.FormatWm(m));
            return base.ProcessKeyPreview(ref m);
        }

        protected override bool ProcessMnemonic(char c)
        {
            Msg.Debug("ProcessMnemonic: {0} ({1})", c, (int)c);
            return base.ProcessMnemonic(c);
        }

        protected override bool IsInputChar(char c)
        {
            Msg.Debug("IsInputChar: {0}", c);
            return base.IsInputChar(c);
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys k)
        {
            Msg.Debug("IsInputKey: {0}", k);
            return base.IsInputKey(k);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            Msg.Debug("OnKeyDown: {0} {1} {2}", e.KeyValue, e.KeyCode, e.Modifiers);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            Msg.Debug("OnKeyUp: {0} {1} {2}", e.KeyValue, e.KeyCode, e.Modifiers);
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            Msg.Debug("OnKeyPress: {0} {1}", e.Handled, e.KeyChar);
            base.OnKeyPress(e);
        }
    }
}
