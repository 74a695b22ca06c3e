using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Dundas.Charting.WinControl;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DravoNia.Utility
{
	public static class FormsUtil
	{
		/// <summary>
		/// Returns true while running at design time.
		/// </summary>
		public static bool InDesignMode
		{
			get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}

		#region Windows Native Support

		#region Control States

		public static bool IsAppActive
		{
			// GetActiveWindow only sees windows of the calling thread's message queue, so this is
			// false when the foreground window belongs to another application.
			get { return Native.GetActiveWindow() != System.IntPtr.Zero; }
		}

		/// <summary>
		/// Retrieves the control within the application having the keyboard focus.
		/// </summary>
		public static Control GetFocusedControl()
		{
			// Control.FromHandle can fail for handles that are not managed controls, and any
			// failure is reported as no focused control.
			try
			{
				System.IntPtr handle = Native.GetFocus();

				if (handle != System.IntPtr.Zero)
				{
					// Returns null when the focused window is not a control of this application.
					return Control.FromHandle(handle);
				}
			}
			catch
			{
			}

			return null;
		}

		public static void Deactivate(Form f)
		{
			if (f == null) return;

			// A wParam of 0 tells the form to paint its caption as inactive without changing which
			// window is actually active.
			Native.SendMessage(f, Native.WM.NCACTIVATE, 0, 0);
			Refresh(f);
		}

		#endregion
		#region Paint Management

		public static void AllowPaint(Control c, bool enabled)
		{
			if (c == null) return;
			// Calls must be paired: after a call with false, the control stays unpainted until a
			// call with true follows.
			Native.SendMessage(c, Native.WM.SETREDRAW, enabled ? 1 : 0, 0);
		}

		#endregion
		#region Window Management

		public static void ShowConsole(Native.WindowShowStyle style)
		{
			var handle = Native.GetConsoleWindow();
			if (handle != System.IntPtr.Zero)
			{
				Native.ShowWindow(handle, style);
			}
		}

		public static void ForceToFront(Form f)
		{
			ForceToFront(f.Handle);
		}

		public static void ForceToFront(IntPtr handle)
		{
			// Raising the window to topmost and then dropping it back to not-topmost brings it in
			// front of other windows while leaving it non-topmost. The order of the two calls
			// matters.
			Native.SetWindowPos(handle, Native.HWND_TOPMOST, 0, 0, 0, 0,
				Native.SetWindowPosFlags.IgnoreMove | Native.SetWindowPosFlags.IgnoreResize);

			Native.SetWindowPos(handle, Native.HWND_NOTOPMOST, 0, 0, 0, 0,
				Native.SetWindowPosFlags.IgnoreMove | Native.SetWindowPosFlags.IgnoreResize
				| Native.SetWindowPosFlags.ShowWindow);
		}

		#endregion
		#region Painting

		/// <summary>
		/// Invalidates the specified control and repaints (discards) its client area.
		/// </summary>
		public static void Invalidate(Control c)
		{
			if (c == null) return;
			var cr = c as ICustomRefresher;
			// Both overloads are called, so the children and then the control itself are
			// invalidated.
			if (cr != null) cr.Invalidate(); else { c.Invalidate(true); c.Invalidate(false); }
		}

		/// <summary>
		/// Invalidates the specified control and forces it to redraw invalidated regions.
		/// The redraw is forced by calling <see cref="Control.Update()"/> immediately,
		/// which fires the WM_PAINT message.
		/// </summary>
		public static void Refresh(Control c)
		{
			if (c == null || c.IsDisposed) return;

			// Calls from another thread are marshalled to the UI thread, where this method runs
			// again.
			if (c.InvokeRequired && !c.IsDisposed)
			{
				c.Invoke(new Proc<Control>(Refresh), c);
			}
			else
			{
				var cr = c as ICustomRefresher;
				if (cr != null) cr.Refresh(); else { c.Invalidate(true); c.Invalidate(false); c.Update(); }
			}
		}

		public static void Update(Control c)
		{
			if (c == null) return;
			var cr = c as ICustomRefresher;
			if (cr != null) cr.Update(); else c.Update();
		}

		public static void Invalidate(Chart c)
		{
			if (c == null) return;
			c.Invalidate();
		}

		public static void Refresh(Chart c)
		{
			if (c == null) return;
			c.Invalidate();
			c.Update();
		}

		public static void setLocationCenter(Form parent, Form target)
		{
			// the child form
			target.StartPosition = FormStartPosition.Manual;
			Point location = Point.Empty;

			// set the location to the center of Owner Form
			Point ownerLocation = parent.Location;
			// Centres the target on the parent's bounds. For example, a parent at X 100 with width
			// 800 and a target of width 200 gives X = 100 + 400 - 100 = 400.
			location.X = ownerLocation.X + parent.Width / 2 - target.Width / 2;
			location.Y = parent.Location.Y + parent.Height / 2 - target.Height / 2;
			target.Location = location;
		}

		/// <summary>
		/// Takes a screenshot of a specific control.
		/// </summary>
		/// <param name="control">The control from which to take a screenshot.</param>
		/// <returns>The screenshot of the control, as a <see cref="Bitmap"/> object instance.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "bmp is disposed by the caller")]
		public static Bitmap PrintControl(Control control)
		{
			if (control == null) throw new ArgumentNullException("control");

			IntPtr controlDC = IntPtr.Zero, bmpMem = IntPtr.Zero, bmpDC = IntPtr.Zero;

			try
			{
				// Get the window DC for the Control passed
				controlDC = Native.GetWindowDC(control.Handle);
				// Create a memory device-context
				bmpDC = Native.CreateCompatibleDC(controlDC);
				// Create a compatible bitmap, using from the main device-context
				bmpMem = Native.CreateCompatibleBitmap(controlDC,
					control.Width, control.Height);

				// Select The Captured Bitmap Into The Compatible Memory DC
				Native.SelectObject(bmpDC, bmpMem);
				// Print the window's client area on to the bitmap
				Native.SendMessage(control, Native.WM.PRINT, bmpDC, 63);

				// Return the bitmap
				return Image.FromHbitmap(bmpMem);
			}
			finally
			{
				// Release the resources we've grabbed, to prevent memory leaks!
				// Release the Window DC
				Native.ReleaseDC(control.Handle, controlDC);
				// Release the Device Context
				DeleteDC(bmpDC);
				// Release the created Bitmap
				Native.DeleteObject(bmpMem);
			}

		}

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteDC(IntPtr hdc);

		#endregion

		#region Control extensions

		public static bool GetState(Control control, ControlStateFlags state)
		{
			// Reaches a non-public member of Control through reflection. This throws if the member
			// is not present at runtime.
			return (bool)typeof(Control)
				.InvokeMember("GetState",
					BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
					null, control, new object[] { (int)state });
		}

		public static void SetState(Control control, ControlStateFlags state, bool val)
		{
			typeof(Control)
				.InvokeMember("SetState",
					BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
					null, control, new object[] { (int)state, val });
		}

		/// <summary>
		/// Returns true if the specified control has an associated handle already and is currently visible.
		/// </summary>
		public static bool VisibleForReal(this Control control)
		{
			return control != null && control.IsHandleCreated && control.Visible;
		}

		public static ToolStripMenuItem Find(this ToolStrip menu, string name)
		{
			ToolStripMenuItem item;
			if (!Find(menu.Items, name, out item))
				return null;

			return item;
		}

		/// <summary>
		/// Depth-first search through nested drop-down items that returns the first item whose Name
		/// matches. Items that are not ToolStripMenuItem, such as separators, are skipped along
		/// with their children.
		/// </summary>
		public static bool Find(ToolStripItemCollection items, string name, out ToolStripMenuItem result)
		{
			foreach (var mi in items)
			{
				result = mi as ToolStripMenuItem;
				if (result != null)
				{
					if (result.Name == name)
						return true;

					if (Find(result.DropDownItems, name, out result))
						return true;
				}
			}

			result = null;
			return false;
		}
		#endregion

		#endregion
	}
}
