using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Recipe;

namespace SVCell.TelmeRen.PartitionWizard.PartitionPages
{
	/// <summary>
	/// The result page of a wizard (written from EnhancementWizard, its caller): a viewer showing the
	/// images a recipe was applied to.
	/// </summary>
	internal class ViewImagePage : UserControl
	{
		private readonly FieldViewer viewer = new FieldViewer();

		public FieldViewer ImageViewer
		{
			get { return viewer; }
		}

		public ViewImagePage()
		{
			viewer.Dock = DockStyle.Fill;
			viewer.CurrentViewMode = GlobalInfo.DefaultViewMode;
			Controls.Add(viewer);
		}

		public ViewImagePage(FieldList images, IRecipe recipe) : this()
		{
			viewer.FList = images;
		}
	}
}
