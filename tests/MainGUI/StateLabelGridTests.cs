/*
 * Sends a right click at (5, 5), which is on the column header of the tracking-state label grid,
 * straight to the editor's private click handler. The test passes only if that handler returns
 * normally.
 */
using System.Reflection;
using System.Windows.Forms;
using ValbeVio.MainGUI.Views.Imaging;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The tracking-state label editor's grid.</summary>
	public class StateLabelGridTests
	{
		[Fact]
		public void RightClickOnTheColumnHeaderIsIgnored()
		{
			MainWindow.Get();
			using (var mgr = new TrackingStateLabelMgr())
			{
				mgr.CreateControl();
				DataGridView grid = mgr.LabelDataGridView;
				Assert.Equal(-1, grid.HitTest(5, 5).RowIndex); // the header row
				// If the handler throws, the exception reaches the test wrapped in
				// TargetInvocationException.
				typeof(TrackingStateLabelMgr).GetMethod("labelDataGridView_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(mgr, new object[] { grid, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
			}
		}
	}
}
