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
			bool saved = true;
			Assert.True(MainWindow.CancelDialogsDuring(() => saved = CommonFileDialog.SaveFile("Save", "TIFF", new[] { "tif" }, "fov")));
			Assert.False(saved);
		}
	}
}
