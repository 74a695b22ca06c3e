using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The save dialog that saving (CoreModule.AskToSave) rests on, cancelled by the user.</summary>
	public class SaveDialogTests
	{
		[Fact]
		public void CancelledSaveGivesNoFile()
		{
			MainForm main = MainWindow.Get();
			bool seen = false;
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				// The dialog on screen is answered with Cancel, as a user closing it.
				if (CommonFileDialog.VisibleDialog == null)
					return;
				seen = true;
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToArray())
					f.Close();
			};
			timer.Start();
			bool saved = CommonFileDialog.SaveFile("Save", "TIFF", new[] { "tif" }, "fov");
			timer.Stop();

			Assert.True(seen);
			Assert.False(saved);
		}
	}
}
