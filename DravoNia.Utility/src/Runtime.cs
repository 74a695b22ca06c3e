using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;

namespace DravoNia.Utility
{
	/// <summary>
	/// Some runtime utilities.
	/// </summary>
	public static class Runtime
	{
		public const string BuildMode =
#if DEBUG
 "Debug";
#else
 "Release";
#endif

		/// <summary>
		/// This method is public, but it is intentionally not completely documented to avoid unsafe code. 
		/// Beware of the native threads and unmanaged resources if you use this method.
		/// </summary>
		public static void GCFullCollect()
		{
			if (!AllowGCFullCollect) return;

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// This method defines the cleanup policy of the app. See <see cref="GCFullCollect"/> for more details.
		/// </summary>
		public static bool AllowGCFullCollect
		{
			get { return allowGCFullCollect; }
			set { allowGCFullCollect = value; }
		}

		/// <summary>
		/// This method is public, but it is intentionally not completely documented to avoid unsafe code. 
		/// Beware of the native threads and unmanaged resources if you use this method.
		/// </summary>
		public static void GCFullCollect(int generation)
		{
			if (!AllowGCFullCollect) return;

			GC.Collect(generation);
			GC.WaitForPendingFinalizers();
			GC.Collect(generation);
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Measures the memory usage of the current process.
		/// </summary>
		/// <returns>
		/// The memory usage of the current process, in bytes.
		/// </returns>
		public static long GetCurrentMemoryUsage()
		{
			return Process.GetCurrentProcess().PrivateMemorySize64;
		}

		/// <summary>
		/// Measures the memory usage of the current process.
		/// </summary>
		/// <returns>
		/// The memory usage of the current process, in megabytes.</returns>
		public static int GetCurrentMemoryUsageMB()
		{
			return (int)Math.Round(GetCurrentMemoryUsage() / (1000.0 * 1000.0));
		}

		/// <summary>
		/// Measures the peak memory usage of the current process.
		/// </summary>
		/// <returns>
		/// The peak memory usage of the current process, in bytes.
		/// </returns>
		public static long GetPeakMemoryUsage()
		{
			return Process.GetCurrentProcess().PeakPagedMemorySize64;
		}

		/// <summary>
		/// Measures the peak memory usage of the current process.
		/// </summary>
		/// <returns>
		/// The peak memory usage of the current process, in megabytes.</returns>
		public static int GetPeakMemoryUsageMB()
		{
			return (int)Math.Round(GetPeakMemoryUsage() / (1000.0 * 1000.0));
		}

		/// <summary>
		/// When called inside exception filters or finally block, it will return whether the current
		/// thread is actually in an exceptional state.
		/// </summary>
		public static bool InException 
		{ 
			get
			{
				return Marshal.GetExceptionPointers() != IntPtr.Zero ||
					Marshal.GetExceptionCode() != 0;
			}
		}

		/// <summary>
		/// Retrieves a description of the any recently thrown interop (i.e. unmanaged) exception.
		/// </summary>
		public static string LastInteropError
		{
			get
			{
				try
				{
					var error = new StringBuilder(1024);

					var length = Win32.FormatMessage(
						Win32.FORMAT_MESSAGE_FROM_SYSTEM, 
						IntPtr.Zero,
						Marshal.GetLastWin32Error(), 
						0, error, error.Capacity, IntPtr.Zero);

					if (length != 0)
					{
						return error.ToString().Trim();
					}
				}
				catch {}

				return "[Unable to retrieve an interop error message.]";
			}
		}

		/// <summary>
		/// Returns a thread-specific context value.
		/// </summary>
		/// <param name="name">Name of the context.</param>
		/// <returns>Returns the value or <c>null</c>.</returns>
		public static string GetThreadProp(string name)
		{
			var slot = Thread.GetNamedDataSlot(name);
			if (slot != null)
			{
				var data = Thread.GetData(slot);
				if (data != null)
					return data.ToString();
			}

			return null;
		}

		/// <summary>
		/// Sets a thread-specific context value. It overrides any values set for this name
		/// on any parent thread context.
		/// </summary>
		/// <param name="name">Name of the context.</param>
		/// <param name="value">The new value. Pass <c>null</c> to remove the entry.</param>
		public static void SetThreadProp(string name, string value)
		{
			var slot = Thread.GetNamedDataSlot(name);
			if (slot == null)
			{
				if (value == null)
					return;

				slot = Thread.AllocateNamedDataSlot(name);
			}

			if (value == null)
			{
				Thread.FreeNamedDataSlot(name);
			}
			else
			{
				Thread.SetData(slot, value);
			}
		}

		private static readonly Lazy<ConcurrentDictionary<string, object>>
			lazyGlobals = new Lazy<ConcurrentDictionary<string, object>>(() => new ConcurrentDictionary<string, object>());

		public static ConcurrentDictionary<string, object> Globals
		{
			[DebuggerStepThrough]
			get { return lazyGlobals.Value; }
		}

		/// <summary>
		/// Returns a value from the application-wide register of values represented by a string.
		/// </summary>
		/// <param name="name">Name of the value.</param>
		/// <returns>Returns the value or <c>null</c>.</returns>
		public static string GetGlobalProp(string name)
		{
			object value;
			if (Globals.TryGetValue(name, out value) && value != null)
				return value.ToString();

			return null;
		}

		/// <summary>
		/// Assigns a value in the application-wide register of values represented by a string.
		/// </summary>
		/// <param name="name">Name of the context.</param>
		/// <param name="value">The new value. Pass <c>null</c> to remove the entry.</param>
		public static void SetGlobalProp(string name, string value)
		{
			object _;
			if (value == null)
			{
				Globals.TryRemove(name, out _);
			}
			else
			{
				Globals.AddOrUpdate(name, value, (key, old) => value);
			}
		}

		/// <summary>
		/// Returns a list of roles the current user may have.
		/// </summary>
		/// <param name="brief">If true, only the last component of the SID is returned.</param>
		public static string[] GetUserRoles(bool brief)
		{
			return GetUserRoles(System.Security.Principal.WindowsIdentity.GetCurrent(), brief);
		}

		/// <summary>
		/// Returns a list of roles the current user may have.
		/// </summary>
		/// <param name="identity">Specifies the user. See <see cref="GetUserRoles(bool)"/> instead.</param>
		/// <param name="brief">If true, only the last component of the SID is returned.</param>
		public static string[] GetUserRoles(System.Security.Principal.WindowsIdentity identity, bool brief)
		{
			if (identity == null) throw new ArgumentNullException("identity");

			var groups = identity.Groups.Translate(typeof(System.Security.Principal.NTAccount));
			var roles = new string[groups.Count];

			for (int i = 0; i < groups.Count; ++i)
			{
				roles[i] = groups[i].Value;
				if (brief)
				{
					int p = roles[i].LastIndexOf('\\');
					if (p != -1)
						roles[i] = roles[i].Substring(p + 1);
				}
			}

			return roles;
		}

		#region Win32
		public class Win32
		{
			public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

			[DllImport("Kernel32.dll")]
			public static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

			[DllImport("winmm.dll")]
			internal static extern uint timeBeginPeriod(uint period);

			[DllImport("winmm.dll")]
			internal static extern uint timeEndPeriod(uint period);
		}
		#endregion

		#region Threading
		private static bool allowGCFullCollect = true;

		/// <summary>
		/// Halts the current thread for a minimum amount of time.
		/// Please use sensibly in busy loops to allow UI events to get in and prevent deadlocks.
		/// </summary>
		/// <param name="threadCategory">The appropriate setting depends on your current thread priority. See the details of <see cref="YieldTo"/>.</param>
		public static void SwitchThread(YieldTo threadCategory)
		{
			switch (threadCategory)
			{
				case YieldTo.Any:
					Thread.Sleep(1); break;
				case YieldTo.AnyOrKeepSlice:
					Win32.timeBeginPeriod(1); Thread.Sleep(1); Win32.timeEndPeriod(1); break;
				case YieldTo.SameOrHigherPriority:
					Thread.Sleep(0); break;
				case YieldTo.SameProcessor:
					Thread.Yield(); break;
				default:
					throw new ArgumentOutOfRangeException("threadCategory");
				case YieldTo.None:
					return;
			}
		}
		#endregion
	}
}
