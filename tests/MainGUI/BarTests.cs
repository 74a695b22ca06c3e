using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The main window's bars, read from DesignForm.barManager.xml beside MainGUI.dll.</summary>
	public class BarTests
	{
		[Fact]
		public void MainFormLoadsItsBarsFromTheDefinitionFile()
		{
			MainForm form = MainWindow.Get();

			Bar menu = form.Bars["MenuBar"];
			Assert.NotNull(form.MainMenuBar);
			BaseItem file = menu.Items["FileMenu"];
			BaseItem exit = file.SubItems["Exit#Enable:a#Handle:e{CoreModule}"];
			Assert.Equal("E&xit", exit.Text);
			Assert.NotNull(menu.Items["EditMenu"].SubItems["EditUndo#Enable:i#Handle:e{CoreModule}"]);
			Assert.NotNull(form.LeftStatusPanel);

		}
	}
}
