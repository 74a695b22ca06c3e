/*
 * Declares Win32 entry points and constants for windows, messages, device contexts, GDI objects,
 * the current process and network drives. The two managed SendMessage overloads take a WinForms
 * Control, cast the WM enum to uint and wrap int arguments in IntPtr before calling the user32
 * import. Device-context and GDI calls come in pairs: each handle or object obtained must be
 * released or deleted by its counterpart.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DravoNia.Utility
{
	/// <summary>
	/// Win32 declarations used by the utilities (windows, device contexts, processes, network
	/// drives). They work on Windows only; under Mono callers catch or avoid them.
	/// </summary>
	public static class Native
	{
		/// <summary>
		/// These go in the hWndInsertAfter argument of SetWindowPos: -1 puts the window above all
		/// non-topmost windows and keeps it there, and -2 moves it behind all topmost windows.
		/// </summary>
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

		/// <summary>Window messages.</summary>
		public enum WM : uint
		{
			/// <summary>
			/// Standard Win32 message numbers; USER and APP mark the starts of ranges free for
			/// application-defined messages.
			/// </summary>
			NULL = 0x0000, CREATE = 0x0001, DESTROY = 0x0002, MOVE = 0x0003, SIZE = 0x0005, ACTIVATE = 0x0006,
			SETFOCUS = 0x0007, KILLFOCUS = 0x0008, ENABLE = 0x000A, SETREDRAW = 0x000B, SETTEXT = 0x000C,
			GETTEXT = 0x000D, GETTEXTLENGTH = 0x000E, PAINT = 0x000F, CLOSE = 0x0010, QUIT = 0x0012,
			ERASEBKGND = 0x0014, SHOWWINDOW = 0x0018, ACTIVATEAPP = 0x001C, SETCURSOR = 0x0020,
			MOUSEACTIVATE = 0x0021, GETMINMAXINFO = 0x0024, WINDOWPOSCHANGING = 0x0046, WINDOWPOSCHANGED = 0x0047,
			NOTIFY = 0x004E, CONTEXTMENU = 0x007B, STYLECHANGING = 0x007C, STYLECHANGED = 0x007D,
			GETICON = 0x007F, SETICON = 0x0080, NCCREATE = 0x0081, NCDESTROY = 0x0082, NCCALCSIZE = 0x0083,
			NCHITTEST = 0x0084, NCPAINT = 0x0085, NCACTIVATE = 0x0086, GETDLGCODE = 0x0087,
			NCMOUSEMOVE = 0x00A0, NCLBUTTONDOWN = 0x00A1, NCLBUTTONUP = 0x00A2, NCLBUTTONDBLCLK = 0x00A3,
			KEYDOWN = 0x0100, KEYUP = 0x0101, CHAR = 0x0102, SYSKEYDOWN = 0x0104, SYSKEYUP = 0x0105,
			SYSCHAR = 0x0106, INITDIALOG = 0x0110, COMMAND = 0x0111, SYSCOMMAND = 0x0112, TIMER = 0x0113,
			HSCROLL = 0x0114, VSCROLL = 0x0115, INITMENU = 0x0116, INITMENUPOPUP = 0x0117, MENUSELECT = 0x011F,
			ENTERIDLE = 0x0121, CTLCOLOREDIT = 0x0133, CTLCOLORSTATIC = 0x0138,
			MOUSEMOVE = 0x0200, LBUTTONDOWN = 0x0201, LBUTTONUP = 0x0202, LBUTTONDBLCLK = 0x0203,
			RBUTTONDOWN = 0x0204, RBUTTONUP = 0x0205, RBUTTONDBLCLK = 0x0206, MBUTTONDOWN = 0x0207,
			MBUTTONUP = 0x0208, MBUTTONDBLCLK = 0x0209, MOUSEWHEEL = 0x020A, PARENTNOTIFY = 0x0210,
			ENTERMENULOOP = 0x0211, EXITMENULOOP = 0x0212, SIZING = 0x0214, CAPTURECHANGED = 0x0215,
			MOVING = 0x0216, ENTERSIZEMOVE = 0x0231, EXITSIZEMOVE = 0x0232, DROPFILES = 0x0233,
			MOUSEHOVER = 0x02A1, MOUSELEAVE = 0x02A3, NCMOUSELEAVE = 0x02A2,
			CUT = 0x0300, COPY = 0x0301, PASTE = 0x0302, CLEAR = 0x0303, UNDO = 0x0304,
			PRINT = 0x0317, PRINTCLIENT = 0x0318, USER = 0x0400, REFLECT = 0x2000, APP = 0x8000,
		}

		/// <summary>System commands (WParam of WM.SYSCOMMAND).</summary>
		public enum SC : uint
		{
			/// <summary>
			/// In WParam of WM.SYSCOMMAND, Win32 uses the low four bits internally, so compare
			/// against these values after masking with 0xFFF0.
			/// </summary>
			SIZE = 0xF000, MOVE = 0xF010, MINIMIZE = 0xF020, MAXIMIZE = 0xF030, NEXTWINDOW = 0xF040,
			PREVWINDOW = 0xF050, CLOSE = 0xF060, VSCROLL = 0xF070, HSCROLL = 0xF080, MOUSEMENU = 0xF090,
			KEYMENU = 0xF100, RESTORE = 0xF120, TASKLIST = 0xF130, SCREENSAVE = 0xF140, HOTKEY = 0xF150,
			DEFAULT = 0xF160, MONITORPOWER = 0xF170, CONTEXTHELP = 0xF180,
		}

		/// <summary>
		/// The nCmdShow codes that ShowWindow takes.
		/// </summary>
		public enum WindowShowStyle
		{
			Hide = 0, ShowNormal = 1, ShowMinimized = 2, ShowMaximized = 3, ShowNormalNoActivate = 4,
			Show = 5, Minimize = 6, ShowMinNoActivate = 7, ShowNoActivate = 8, Restore = 9,
			ShowDefault = 10, ForceMinimized = 11,
		}

		/// <summary>
		/// Combine with |: IgnoreResize | IgnoreMove | DoNotActivate (0x0013) changes only the
		/// z-order, without activating the window.
		/// </summary>
		[Flags]
		public enum SetWindowPosFlags : uint
		{
			IgnoreResize = 0x0001,
			IgnoreMove = 0x0002,
			IgnoreZOrder = 0x0004,
			DoNotActivate = 0x0010,
			ShowWindow = 0x0040,
			HideWindow = 0x0080,
		}

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Reading control.Handle creates the window handle if it does not exist yet, so calling
		/// this early forces handle creation.
		/// </summary>
		public static IntPtr SendMessage(Control control, WM msg, int wParam, int lParam)
		{
			return SendMessage(control.Handle, (uint)msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		/// <summary>
		/// For a WParam that must stay pointer-sized, such as a handle.
		/// </summary>
		public static IntPtr SendMessage(Control control, WM msg, IntPtr wParam, int lParam)
		{
			return SendMessage(control.Handle, (uint)msg, wParam, new IntPtr(lParam));
		}

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

		/// <summary>
		/// The context covers the whole window, non-client area included; give each one back with
		/// ReleaseDC on the same hWnd.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>
		/// uiFlags 0 counts GDI objects and 1 counts USER objects; the handle from
		/// GetCurrentProcess is a pseudo handle that needs no closing.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

		/// <summary>
		/// Returns the object that was selected before; select it back before DeleteObject on a
		/// bitmap still selected into a context.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr obj);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetConsoleWindow();

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();

		/// <summary>
		/// Returns 0 on success; length counts characters, and when the buffer is too small the
		/// call fails with ERROR_MORE_DATA and sets length to the size needed.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
	}
}
