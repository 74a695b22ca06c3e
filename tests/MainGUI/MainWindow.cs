using System;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The main window built once, as MainApplication.Main builds it behind the licence check.</summary>
	public static class MainWindow
	{
		private static MainForm form;

		/// <summary>Temp folder holding the configuration and test files.</summary>
		public static string Dir;

		public static MainForm Get()
		{
			if (form == null)
			{
				// What MainApplication.Main does before the window: globals (kept in a temp folder) and settings.
				GlobalInfo.Globalize();
				Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vvtest_" + Guid.NewGuid().ToString("N"));
				GlobalInfo.ConfigPath = System.IO.Path.Combine(Dir, "config");
				GlobalInfo.StoragePath = System.IO.Path.Combine(Dir, "storage");
				GlobalInfo.UserPath = System.IO.Path.Combine(Dir, "user");
				System.IO.Directory.CreateDirectory(GlobalInfo.ConfigPath);
				new DravoNia.Utility.ConfigurationManager(System.IO.Path.Combine(GlobalInfo.ConfigPath, "settings.xml"));
				form = new MainForm();
				form.CreateControl();
			}
			return form;
		}

		/// <summary>Runs the message loop until done() or the time is up.</summary>
		public static bool Pump(Func<bool> done, int ms = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			return done();
		}

		/// <summary>Runs the action while every dialog it shows is answered with Cancel, as a user
		/// closing it; true when a dialog was seen.</summary>
		public static bool CancelDialogsDuring(Action action)
		{
			MainForm main = Get();
			bool seen = false;
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				if (CommonFileDialog.VisibleDialog == null)
					return;
				seen = true;
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToArray())
					f.Close();
			};
			timer.Start();
			action();
			timer.Stop();
			return seen;
		}
	}
}
