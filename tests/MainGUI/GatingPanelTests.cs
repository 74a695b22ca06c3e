/*
 * Drives the 3-D dot plot's gating panel through its private click handlers, with no form shown:
 * one ellipse is added and then removed. The linked plot's ellipse list must then be empty, and
 * the drop-down must show its placeholder item. Click and Get find non-public instance members by
 * name, so a renamed handler or field fails at run time, not at compile time.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Views;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The 3-D dot plot's gating panel and its Add and Remove buttons.</summary>
	public class GatingPanelTests
	{
		private static void Click(MeasurementClassification3DPanel panel, string handler)
		{
			// A handler that is missing or renamed gives null from GetMethod, so the Invoke call
			// throws NullReferenceException.
			typeof(MeasurementClassification3DPanel).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });
		}

		private static T Get<T>(MeasurementClassification3DPanel panel, string field)
		{
			return (T)typeof(MeasurementClassification3DPanel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
		}

		[Fact]
		public void RemovingTheOnlyEllipseShowsThePlaceholder()
		{
			MainWindow.Get();
			using (var plot = new ScatterPlot3D())
			using (var panel = new MeasurementClassification3DPanel { LinkedPlot = plot })
			{
				Click(panel, "addButton_Click");
				Click(panel, "removeButton_Click");
				Assert.Empty(plot.GetReadOnlyEllipseList());
				// Once the last region is gone, the drop-down's selection falls back to the
				// placeholder text instead of being left empty.
				Assert.Equal("<No Regions>", Get<ComboBox>(panel, "ellipsesDropDown").SelectedItem);
			}
		}
	}
}
