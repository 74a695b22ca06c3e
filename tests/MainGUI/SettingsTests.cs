using System.Reflection;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Configuration;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The settings dialog: a page's change accepted is saved and comes back on the next start.</summary>
	public class SettingsTests
	{
		private static T Field<T>(object o, string name)
		{
			return (T)(o == null ? typeof(ConfigurationEditor) : o.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(o);
		}

		[Fact]
		public void AcceptedSettingIsSavedAndReloaded()
		{
			MainWindow.Get();
			// This start's settings file (another test may have put a settings store of its own in place).
			string file = System.IO.Path.Combine(MainWindow.Dir, "config", "settings.xml");
			new DravoNia.Utility.ConfigurationManager(file);
			new Settings.GeneralConfigurator();
			bool before = Settings.ForceNameAsFile;
			using (var editor = new ConfigurationEditor())
			{
				// The application's own page, as the main window registers it.
				var page = (AdvancedSettingsPanel)Field<System.Collections.Hashtable>(null, "panels")["Advanced"];
				editor.Show(); // shown, the pages are refreshed from the stored settings
				Field<CheckBox>(page, "forceNameAsFileCheckBox").Checked = !before;
				Field<Button>(editor, "acceptButton").PerformClick();
			}
			Assert.Equal(!before, Settings.ForceNameAsFile);

			// Next start: the settings file is read again and the configurator takes its values.
			Settings.ForceNameAsFile = before;
			new DravoNia.Utility.ConfigurationManager(file);
			new Settings.GeneralConfigurator();
			Assert.Equal(!before, Settings.ForceNameAsFile);
		}
	}
}
