/*
 * A wizard view for recipes that has no logic of its own. Its Documentation attribute builds
 * wiki-style help text, appending a screenshot reference to the summary. The view model is read
 * from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;
using ValbeVio.Presentation.Interfaces;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
namespace ValbeVio.SVRecognition.Views
{
	[Documentation("Segmentation Recipe View", Category = "Light Weight Wizard Recipe Views",
		 Summary = "\r\nThis is the view presented for segmentation recipes in the light weight wizard.\r\n\r\n\r\n" + SEG_RECIPE_VIEW_SCREENSHOT,
		 Actions = "\r\n\r\n=== Adjusting Parameters ===\r\n" +
			"Segmentation recipes will float up a simplified threshold control.\r\n" +
			"* The user can adjust the lower or upper bound using either the \"thumbs\" on the bar, or the number selector.\r\n" +
			"* Additionally, the user can drag the entire range by holding down the mouse on the red bar, and moving left or right.  \r\n" +
			"\r\n=== Opening the Segmentation Wizard ===\r\n" +
			"Clicking the \"Open\" button will open the segmentation recipe in the segmentation wizard.\r\n",
		 Misc = "")]
	public partial class RecognitionRecipeView : UserControl
	{
		/// <summary>
		/// Declared const because attribute arguments must be compile-time constants.
		/// </summary>
		private const string SEG_RECIPE_VIEW_SCREENSHOT = "[[File:Segmentation Recipe View.png]]";
		/// <summary>
		/// The as-cast yields null when DataContext is unset or is not an IRecipeViewModel.
		/// </summary>
		IRecipeViewModel ViewModel { get { return this.DataContext as IRecipeViewModel; } }


		public RecognitionRecipeView()
		{
			InitializeComponent();
		}
	}
}
