/*
 * Handle adds a reference to a resource when it is created and releases it on Dispose, so a using
 * block pairs each Addref with one Deref. HWndCounter reports the process's combined GUI object
 * count.
 */
using System;

namespace DravoNia.Utility.RefCounting
{
	public class Handle : IDisposable
	{
		public Handle(IRefCounted resource)
		{
			this.Resource = resource;
			resource.Addref();
		}

		public IRefCounted Resource { get; private set; }

		public void Dispose()
		{
			Resource.Deref();
		}
	}

	public class HWndCounter
	{
		private enum ResourceType
		{ 
			Gdi,
			User,
		}

		/// <summary>
		/// Retrieves the number of resources in use by the current process.
		/// </summary>
		public static int GetWindowHandlesForCurrentProcess(IntPtr hWnd)
		{
			var hProcess = Native.GetCurrentProcess();
			var gdiCount = Native.GetGuiResources(hProcess, (uint)ResourceType.Gdi);
			var userCount = Native.GetGuiResources(hProcess, (uint)ResourceType.User);
			// The two counts come from GetGuiResources with flag 0 for GDI objects and 1 for USER
			// objects.
			return Convert.ToInt32(gdiCount + userCount);
		}
	}
}
