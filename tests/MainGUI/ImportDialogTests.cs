using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DravoNia.Imaging.Readers;
using ValbeVio.MainGUI.Controls;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The 5D file import dialog: OK pressed again after the dimensions were changed.</summary>
	public class ImportDialogTests
	{
		[Fact]
		public void ChangingOnlyTheTimeDimensionReadsTheFilesAgain()
		{
			MainWindow.Get();
			string dir = Path.Combine(Path.GetTempPath(), "vvimp_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Two files of two pages each: first read as two Z planes, then as two Z by two T.
			string[] files = new string[2];
			for (int i = 0; i < files.Length; i++)
			{
				files[i] = Path.Combine(dir, "stack" + i + ".tif");
				using (var writer = new TiffWriter(files[i]))
				{
					writer.WriteFileHeader();
					for (int page = 0; page < 2; page++)
						writer.WritePage(new byte[4 * 3 * 2], null, 4, 3, 1, 16, null);
				}
			}
			using (var dialog = new ImageFileImportDialog(files))
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				Func<string, NumericUpDown> box = name => (NumericUpDown)typeof(ImageFileImportDialog).GetField(name, flags).GetValue(dialog);
				// Z 2, T 1 first, then the user sets T to 2 and presses OK again.
				box("zNumericUpDown").Value = 2;
				box("tNumericUpDown").Value = 1;
				box("cNumericUpDown").Value = 1;
				dialog.Complete();
				Assert.Equal(1, dialog.Result.FrameCount);
				box("tNumericUpDown").Value = 2;
				dialog.Complete();
				Assert.Equal(2, dialog.Result.BaseDepth);
				Assert.Equal(2, dialog.Result.FrameCount);
			}
		}
	}
}
