/*
 * Runs a measurement deletion through the application's shared action controller and checks the
 * DataManager singleton after each step. The Perimeter series for the field's sample ID is gone
 * after DoAction, comes back as the single value 7 after UndoLastAction, and is gone again after
 * RedoNext.
 */
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>Undo/redo of an action through ApplicationStateModel.ActionController.</summary>
	public class UndoRedoTests
	{
		[Fact]
		public void DeletedMeasurementComesBackOnUndoAndGoesOnRedo()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			int id = DataManager.Instance.AcquireSampleID(field);
			DataManager.Instance.AddStat("Perimeter", id, 7.0);
			SVActionController actions = ApplicationStateModel.ActionController;

			actions.DoAction(new DeleteMeasurementAction(field, "Perimeter"));
			Assert.Null(DataManager.Instance.GetSeries("Perimeter", id));

			actions.UndoLastAction();
			Assert.Equal(new[] { 7.0 }, DataManager.Instance.GetSeries("Perimeter", id));

			actions.RedoNext();
			Assert.Null(DataManager.Instance.GetSeries("Perimeter", id));
		}
	}
}
