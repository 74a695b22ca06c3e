/*
 * Starts the application: Main hooks a domain-wide unhandled-exception handler and an assembly
 * resolver, sets Windows Forms to catch UI-thread exceptions, validates the EntryPoint license,
 * then passes args to MainApplication.Main. Unhandled exceptions go to
 * MainApplication.OnUnhandledError.
 */
namespace MainExe {
	using System;
	using System.Windows.Forms;
	using System.Reflection;
	using System.ComponentModel;
	using ValbeVio.MainApplication;

	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	[LicenseProvider(typeof(LicensedComponent.ComponentLicenseProvider))]
	class EntryPoint	{
		private static UnhandledExceptionEventHandler unhandledExceptionHandler;
		[STAThread]
		static void Main(string[] args)  {

			AppDomain currentDomain = AppDomain.CurrentDomain;

			if (unhandledExceptionHandler == null)				unhandledExceptionHandler = new UnhandledExceptionEventHandler(OnUnhandledException);

			currentDomain.UnhandledException += unhandledExceptionHandler;
			
			System.AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
			// This must run before any window is created, or it throws. CatchException sends
			// UI-thread exceptions to Application.ThreadException instead of this handler.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

			LicenseManager.Validate(typeof(EntryPoint));

			var dic = LicenseState.GetEnvVarDict();
			for (int i = 0; i < dic.Count; ++i) {
				string key = dic.GetKey(i).ToString();
				string value = dic.GetByIndex(i).ToString().ToLower();
			}
			
			MainApplication.Main(args);
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			try {
				// This keeps only the simple name. For example, "SVCompiler, Version=…" becomes
				// "SVCompiler", so any name containing that text resolves to the running assembly.
				string name = args.Name.Split(',')[0];
				if(name.Contains("SVCompiler")) {
					return Assembly.GetExecutingAssembly();
                }
			}
			catch(Exception ex) {
				Console.WriteLine(ex.ToString());
            }
			return null;
        }

		public EntryPoint() {
			LicenseManager.Validate(typeof(EntryPoint));
		}

		static void OnUnhandledException(object o, UnhandledExceptionEventArgs e) {
			MainApplication.OnUnhandledError(e.ExceptionObject as Exception, e.IsTerminating);
		}
	}


}
