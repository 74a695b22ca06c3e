/*
 * Drives the range colour editor's view model through its commands, first a load whose dialog is
 * cancelled and then a restore with an empty deleted list, and checks that the selected table
 * stays the same instance.
 */
using ValbeVio.MainGUI.Plots;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The range colour editor's commands after its load dialog is cancelled or with nothing to restore.</summary>
	public class RangeColorEditorTests
	{
		[Fact]
		public void CancelledLoadKeepsTheSelectedTable()
		{
			MainWindow.Get();
			var table = new RangeColorTable(true);
			var editor = new RangeColorEditorViewModel(new RangeColorTableSettings { Table = table });

			// The first check fails unless a dialog was actually seen, so the test cannot pass
			// without the load opening one.
			Assert.True(MainWindow.CancelDialogsDuring(() => editor.LoadTableCommand.Execute(null)));
			Assert.Same(table, editor.Selected.Table);
			editor.AddColorCommand.Execute(null);
			Assert.Single(table.Colors);
		}

		[Fact]
		public void RestoreWithNothingDeletedKeepsTheSelectedTable()
		{
			var table = new RangeColorTable(true);
			var editor = new RangeColorEditorViewModel(new RangeColorTableSettings { Table = table });
			RangeColorTable.Deleted.Clear();

			editor.RestoreTableCommand.Execute(null);
			Assert.Same(table, editor.Selected.Table);
		}
	}
}
