/*
 * Runs a macro file through an external executable. The executable is found from a registry value
 * under this application's HKLM key, with a fixed install path as fallback. Returns false if the
 * macro or executable is missing or the launch throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ValbeVio.MainGUI;
using DravoNia.Utility;
using ValbeVio.SVRecipeExecutor;


namespace ValbeVio.SVRecipeExecutor
{
	public class NISInterface
	{
		internal static LogMessenger Msg = new LogMessenger("NISInterface");

		/// <summary>
		/// Runs the given macro in NIS-Elements, then resets it with an empty macro.
		/// </summary>
		/// <param name="macroPath"></param>
		/// <returns></returns>
		public static bool RunNISMacro(string macroPath)
		{
			if (!File.Exists(macroPath))
			{
				return false;
			}

			string nisExePath = null;
			try
			{
				// The key has the form Software\<company>\<app> <major>.<minor>. A registry error
				// is swallowed, which leaves the path null so the default path is tried.
				string subKeyPath = String.Format("Software\\{0}\\{1} {2}.{3}",
					GlobalInfo.ProductCompany, GlobalInfo.AppName, GlobalInfo.AppVersion.Major, GlobalInfo.AppVersion.Minor);

				using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(subKeyPath, false))
				{
					if (subKey != null)
					{
						string nisExePathRegistry = subKey.GetValue("NisLocation") as string;
						if (nisExePathRegistry != null && File.Exists(nisExePathRegistry))
							nisExePath = nisExePathRegistry;
					}
				}
			}
			catch (Exception)
			{
			}

			if (nisExePath == null)
			{
				// default path
				nisExePath = @"C:\Program Files\NIS-Elements\nis_ar.exe";

				if (!File.Exists(nisExePath))
				{
					MessageBox.Show("Unable to locate NIS-Elements.");
					return false;
				}
			}

			try
			{
				// WaitForExit waits at most 6000 ms for the macro run. The bundled empty macro is
				// then started without waiting for it.
				using (Process process = Process.Start(nisExePath, "-m \"" + macroPath + "\""))
					process.WaitForExit(6000);

				Process.Start(nisExePath, "-m \"" + Path.Combine(GlobalInfo.AppPath, @"NIS\empty.mac") + "\"");
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}     
	}
}
