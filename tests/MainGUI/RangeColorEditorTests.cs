using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Plots;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The range colour editor's commands after its load dialog is cancelled.</summary>
	public class RangeColorEditorTests
	{
		[Fact]
		public void CancelledLoadKeepsTheSelectedTable()
		{
			MainForm main = MainWindow.Get();
			var table = new RangeColorTable(true);
			var editor = new RangeColorEditorViewModel(new RangeColorTableSettings { Table = table });
			bool seen = false;
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				// The open dialog on screen is answered with Cancel, as a user closing it.
				if (CommonFileDialog.VisibleDialog == null)
					return;
				seen = true;
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToArray())
					f.Close();
			};
			timer.Start();
			editor.LoadTableCommand.Execute(null);
			timer.Stop();

			Assert.True(seen);
			Assert.Same(table, editor.Selected.Table);
			editor.AddColorCommand.Execute(null);
			Assert.Single(table.Colors);
		}
	}
}
