/*
 * Hosts a WinForms UserControl in a floating tool window tied to an IFloatingEditor. reinit() puts
 * the current control into the form, and Set() swaps in a new editor and control without making a
 * new window. Closing the window only hides it, so it stays alive for reuse. When useTransparency
 * is on, a thread mouse hook tracks whether the pointer is over this form's window and switches
 * between full opacity and 0.6 opacity, unless MouseIsOverChildControl is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Views
{
    public class FloatingWindowWinForm : Form, IFloatingWindow
    {
        private System.ComponentModel.IContainer components = null;

        private IFloatingEditor target;
        private UserControl targetControl;
        private bool useTransparency = false;
        /// <summary>
        /// Value of the Win32 WH_MOUSE hook type, a mouse hook bound to one thread.
        /// </summary>
        public const int WH_MOUSE = 7;
        /// <summary>
        /// Static, so all instances share one hook handle, and the value passed to CallNextHookEx
        /// is the last one installed.
        /// </summary>
        static int hHook = 0;
        public bool MouseIsOverChildControl {get; set; }

        #region Externals
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public class POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class MouseHookStruct
        {
            public POINT pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }

        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable and is not
        /// garbage-collected while the hook is installed.
        /// </summary>
        private HookProc MouseHookProcedure;
        /// <summary>
        /// Runs for each mouse message on the hooked thread and always passes the message on to the
        /// next hook.
        /// </summary>
        public int MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            MouseHookStruct MyMouseHookStruct = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
            // Win32 requires negative codes to go straight to the next hook with no processing.
            if (nCode < 0)
            {
                return CallNextHookEx(hHook, nCode, wParam, lParam);
            }
            else
            {
                // The hwnd in the hook data is the window that gets the mouse message. Only this
                // form's own handle counts, so the pointer over a child window makes it
                // translucent unless MouseIsOverChildControl is set.
                if (this.Handle.ToInt32() == MyMouseHookStruct.hwnd)
                {
                    if (!MouseIsOverChildControl)
                    {
                        SetTransparent(false);
                    }
                }
                else
                {
                    if (!MouseIsOverChildControl)
                    {
                        SetTransparent(true);
                    }
                }
            }
            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FloatingWindowWinForm
            // 

            this.AutoSize = true;
            this.Name = "FloatingWindowWinForm";

            this.ResumeLayout(false);

        }
        #endregion

        public FloatingWindowWinForm(IFloatingEditor editor, UserControl control)
        {
            Init();

            this.ShowInTaskbar = false;
           

            target = editor;
            targetControl = control;
            // The hook is bound to the current thread, so only mouse messages for that thread's
            // windows reach MouseHookProc.
            if (useTransparency)
            {
                MouseHookProcedure = new HookProc(MouseHookProc);
                hHook = SetWindowsHookEx(WH_MOUSE, MouseHookProcedure, (IntPtr)0,
                    AppDomain.GetCurrentThreadId());

                // When hooking fails, the constructor returns before reinit, so the target control
                // is not added to the form.
                if (hHook == 0)
                {
                    return;
                }
            }
            reinit();
        }

        public void Set(IFloatingEditor editor, UserControl control)
        {
            target = editor;
            targetControl = control;
            reinit();
        }

        /// <summary>
        /// Clearing first ensures the form only ever hosts the current target control; the window
        /// title comes from that control's Name.
        /// </summary>
        public void reinit()
        {
            this.Controls.Clear();
            this.Controls.Add(targetControl);
            this.Text = targetControl.Name;
            this.BackColor = Color.FromArgb(255, 255, 255, 255);  
           this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }

        private void Init()
        {
            InitializeComponent();          
        }

        #region IFloatingWindow Members
   
        public new void Show()
        {
            base.Show();
        }

        public new void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Forwards to the hosted control when there is one, so disabling affects the editor
        /// content and leaves the window itself usable.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (Controls.Count > 0)
                    return Controls[0].Enabled;
                return base.Enabled;
            }
            set
            {
                if (Controls.Count > 0)
                    Controls[0].Enabled = value;
                else
                    base.Enabled = value;
            }
        }

        public IFloatingEditor Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the form and its hosted control alive for later
        /// Show or Set calls.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        public new double Opacity { get { return base.Opacity; } set { base.Opacity = value; } }
        public new bool Visible { get { return base.Visible; } set { base.Visible = value; } }
        #endregion
        /// <summary>
        /// Has no effect unless transparency is enabled; true gives 0.6 opacity and false gives
        /// full opacity.
        /// </summary>
        public void SetTransparent(bool trans)
        {
            if (useTransparency)
            {
                Opacity = trans ? .6 : 1;
            }
        }
    }
}
