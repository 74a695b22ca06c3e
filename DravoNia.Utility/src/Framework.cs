using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MessageBox = System.Windows.MessageBox;


namespace DravoNia.Utility
{
	/// <summary>
	/// Base class for all svAutomation view models, built on the bindable
	/// INotifyPropertyChanged implementation from the base PropertyChangedBase class.
	/// </summary>
	public abstract class ViewModelBase : PropertyChangedBase
	{
		/// <summary>
		/// Conditioned refresh of notified properties.  Called when
		/// a control is initialized and each time it is shown.
		/// </summary>
		public virtual void RefreshProperties()
		{
		}

	}

	/// <summary>
	/// Utility functions related to Windows Shell links and File info
	/// </summary>
	public static class ShellUtil
	{
		/// <summary>
		/// Follow the target of a Windows Shell Link (.lnk) file to its final destination.
		/// Returns null if the path is not a link or the final target cannot be found.
		/// </summary>
		public static string FollowShortcut(string path)
		{
			// Returns the target of this one link; a target that is itself a link is not followed
			// further. Any failure, including a non-link, gives null.
			try
			{
				var shell = new Shell32.Shell();
				Shell32.Folder dir = shell.NameSpace(Path.GetDirectoryName(path));
				Shell32.FolderItem item = dir.Items().Item(Path.GetFileName(path));
				Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)item.GetLink;
				return link.Path;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Retrieves the file type associated with the file at a given path.
		/// </summary>
		public static string GetTypeLabel(string path)
		{
			// Only the extension is passed and UseFileAttrs is set, so the file need not exist:
			// "C:\a\report.txt" is looked up as ".txt".
			Win32.FileInfo info = new Win32.FileInfo();
			if (Win32.SHGetFileInfo(
			  Path.GetExtension(path), Win32.FileAttrs.Normal,
			  out info, Marshal.SizeOf(info),
			  Win32.SHGFI.UseFileAttrs | Win32.SHGFI.TypeName) == IntPtr.Zero)
			{
				throw new Win32Exception();
			}
			return info.szTypeName;
		}

		/// <summary>
		/// Retrieves an Icon object representing the registered icon for a file.
		/// </summary>
		/// <param name="path">Path to the file.</param>
		/// <param name="small">Use the small icon instead of the large icon.</param>
		public static Icon GetFileIcon(string path, bool small)
		{
			// LargeIcon is zero, so large is the default whenever SmallIcon is absent.
			Win32.SHGFI flags = Win32.SHGFI.Icon | Win32.SHGFI.UseFileAttrs | (small ? Win32.SHGFI.SmallIcon : Win32.SHGFI.LargeIcon);
			Win32.FileInfo info = new Win32.FileInfo();
			var f = new FileInfo(path);
			// An existing file is queried by full path so its own icon is returned; otherwise the
			// extension's registered icon is used.
			if (Win32.SHGetFileInfo(f.Exists ? f.FullName : f.Extension, Win32.FileAttrs.Normal,
			  out info, Marshal.SizeOf(info), flags) == IntPtr.Zero)
			{
				throw new Win32Exception();
			}
			// The Icon does not own hIcon; disposing it leaves the native handle open.
			return Icon.FromHandle(info.hIcon);
		}

		public static void RefreshFileAttribs(string path)
		{
			try
			{
				// Null or shorter than three characters, such as "C:", returns without notifying.
				// Any exception below is swallowed.
				if (path == null || path.Length < 3)
					return;
				// A UTF-16 copy matches the SHCNF_PATHW flag. The same pointer serves as both
				// items and is freed after the call.
				IntPtr mem = Marshal.StringToHGlobalUni(path);
				Win32.SHChangeNotify(Win32.HChangeNotifyEventID.SHCNE_ATTRIBUTES, Win32.HChangeNotifyFlags.SHCNF_FLUSHNOWAIT | Win32.HChangeNotifyFlags.SHCNF_PATHW, mem, mem);
				Marshal.FreeHGlobal(mem);
			}
			catch { }
		}

		#region Native Win32 methods

		public class Win32
		{
			[DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
			public static extern IntPtr SHGetFileInfo(string pszPath, FileAttrs dwFileAttributes, out FileInfo psfi, int cbFileInfo, SHGFI uFlags);

			[DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
			public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

			public enum SHGFI : uint
			{
				/// <summary>get icon</summary>
				Icon = 0x000000100,

				/// <summary>get display name</summary>
				DisplayName = 0x000000200,

				/// <summary>get type name</summary>
				TypeName = 0x000000400,

				/// <summary>get attributes</summary>
				Attributes = 0x000000800,

				ExeType = 0x000002000,

				/// <summary>get icon index</summary>
				SysIconIndex = 0x000004000,

				/// <summary>apply overlay to small/large icon</summary>
				LinkOverlay = 0x000008000,

				/// <summary>get specified attributes only (never touches the disk, slightly faster)</summary>
				AttrSpecified = 0x000020000,

				LargeIcon = 0x000000000,                // get large icon
				SmallIcon = 0x000000001,                // get small icon
				OpenIcon = 0x000000002,                 // get open icon
				ShellIconSize = 0x000000004,    // get shell size icon
				UseFileAttrs = 0x000000010              // use attrs to get icon
			}

			/// <summary>
			/// Layout and the 260 and 80 character sizes must match the native structure, since
			/// Marshal.SizeOf of it is passed as the buffer size.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			public struct FileInfo
			{
				private const int MAX_PATH = 260;

				public IntPtr hIcon;
				public int iIcon;
				public int dwAttributes;
				// the file's display name
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
				public string szDisplayName;
				// friendly name that the shell type as 
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
				public string szTypeName;
			}

			public enum FileAttrs : uint
			{
				ReadOnly = 0x00000001,
				Hidden = 0x00000002,
				System = 0x00000004,
				Directory = 0x00000010,
				Archive = 0x00000020,
				Normal = 0x00000080,
				Temporary = 0x00000100,
				Compressed = 0x00000800,
			}

			#region ChangeNotify

			/// <summary>
			/// Values up to 6 are a type code, not bits: SHCNF_PATHW is 5 and overlaps
			/// SHCNF_PATHA's 1, so combine one type with the flush flags only.
			/// </summary>
			[Flags]
			public enum HChangeNotifyFlags
			{
				SHCNF_DWORD = 3,
				SHCNF_IDLIST = 0x0000,
				SHCNF_PATHA = 0x0001,
				SHCNF_PATHW = 0x0005,
				SHCNF_PRINTERA = 0x0002,
				SHCNF_PRINTERW = 0x0006,
				SHCNF_FLUSH = 0x1000,
				SHCNF_FLUSHNOWAIT = 0x2000
			}

			[Flags]
			public enum HChangeNotifyEventID
			{
				SHCNE_ALLEVENTS = 0x7FFFFFFF,
				SHCNE_ASSOCCHANGED = 0x08000000,
				SHCNE_ATTRIBUTES = 0x00000800,
				SHCNE_CREATE = 0x00000002,
				SHCNE_DELETE = 0x00000004,
				SHCNE_DRIVEADD = 0x00000100,
				SHCNE_DRIVEADDGUI = 0x00010000,
				SHCNE_DRIVEREMOVED = 0x00000080,
				SHCNE_EXTENDED_EVENT = 0x04000000,
				SHCNE_FREESPACE = 0x00040000,
				SHCNE_MEDIAINSERTED = 0x00000020,
				SHCNE_MEDIAREMOVED = 0x00000040,
				SHCNE_MKDIR = 0x00000008,
				SHCNE_NETSHARE = 0x00000200,
				SHCNE_NETUNSHARE = 0x00000400,
				SHCNE_RENAMEFOLDER = 0x00020000,
				SHCNE_RENAMEITEM = 0x00000001,
				SHCNE_RMDIR = 0x00000010,
				SHCNE_SERVERDISCONNECT = 0x00004000,
				SHCNE_UPDATEDIR = 0x00001000,
				SHCNE_UPDATEIMAGE = 0x00008000
			}

			#endregion

		}

		#endregion
	}

	/// <summary>
	/// Taps into Windows messages for a control,
	/// and optionally prints out messages passing by.
	/// </summary>
	public class MessageListener : NativeWindow
	{
		/// <summary>
		/// Only HandleCreated attaches, so a parent whose handle already exists is not tapped until
		/// its handle is recreated.
		/// </summary>
		Control parent;
		public Native.WM[] Ignore;
		public bool PrintMessages = true;

		public MessageListener(Control parent)
		{
			this.parent = parent;
			this.parent.HandleCreated += HandleParentCreated;
			this.parent.HandleDestroyed += HandleParentDestroyed;
		}

		public MessageListener(Control parent, bool print) : this(parent)
		{
			PrintMessages = print;
		}

		public MessageListener(Control parent, Native.WM[] ignore)  : this (parent)
		{
			Ignore = ignore;
		}

		protected void HandleParentCreated(object sender, EventArgs e)
		{
			AssignHandle(((Control)sender).Handle);
		}

		protected void HandleParentDestroyed(object sender, EventArgs e)
		{
			ReleaseHandle();
		}

		protected override void WndProc(ref Message m)
		{
			if (PrintMessages)
			{
				// A null or empty Ignore prints every message. Ignored messages are still
				// dispatched.
				if (ArrayUtil.IsNullOrEmpty(Ignore) || (Array.IndexOf(Ignore, (Native.WM)m.Msg)) == -1)
					Console.WriteLine(PrettyPrinter.FormatWm(m));
			}
			// Passes the message on to the control's original window procedure; skipping it would
			// stop the control from handling messages.
			base.WndProc(ref m);
		}
	}
}
