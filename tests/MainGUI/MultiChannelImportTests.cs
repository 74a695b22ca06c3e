using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The multi-channel FOV import dialog: the files each channel takes from a folder.</summary>
	public class MultiChannelImportTests
	{
		private static object Member(object o, string name, params object[] args)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			return args.Length == 0 ? o.GetType().GetField(name, flags).GetValue(o) : o.GetType().GetMethod(name, flags).Invoke(o, args);
		}

		[Fact]
		public void ReplacingAChannelWithAFolderTakesOnlyItsImages()
		{
			string dir = Path.Combine(Path.GetTempPath(), "vvmc_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string name in new[] { "a.tif", "b.tif", "notes.txt" })
				File.WriteAllText(Path.Combine(dir, name), "");
			using (var dialog = new MultiChannelFOVImportDialog())
			{
				// Add from folders, then Replace with the same folder, as the dialog's buttons do.
				Member(dialog, "AddChannelFromAFolder", dir);
				Member(dialog, "ReplaceChannelFromAFolder", ((ListView)Member(dialog, "channelListView")).Items[0], dir);
				Assert.Equal(2, ((string[])((ArrayList)Member(dialog, "imgLists"))[0]).Length);
			}
		}
	}
}
