using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	public class SmokeTests
	{
		[Fact]
		public void Builds()
		{
			MainForm f = MainWindow.Get();
			Assert.NotNull(ToolBarAndMenuManager.Instance);
		}
	}
}
