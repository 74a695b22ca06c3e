/*
 * Code-behind for the crop dialog, which binds to a CropAndProjectionViewModel through DataContext
 * and closes its hosting window after either button.
 */
using System.Windows;
using System.Windows.Controls;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views
{
	/// <summary>
	/// Interaction logic for CropToolView.xaml
	/// </summary>
	[Spec(391)]
	[Spec(393)]
	[Spec(395)]
	[Spec(396)]
	[Spec(398)]
	public partial class CropToolView : UserControl
	{
		/// <summary>
		/// Returns null when the DataContext is not a CropAndProjectionViewModel.
		/// </summary>
		public ValbeVio.MainGUI.ViewModels.CropAndProjectionViewModel ViewModel
		{
			get { return this.DataContext as ValbeVio.MainGUI.ViewModels.CropAndProjectionViewModel; }
			set { this.DataContext = value; }
		}

		public CropToolView()
		{
			InitializeComponent();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.CloseWindow();
		}

		private void CloseWindow()
		{
			Window.GetWindow(this).Close();
		}

		[Spec(392)]
		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			// The crop is applied before the window closes; Cancel closes without touching the
			// view model.
			this.ViewModel.ApplyCrop();
			this.CloseWindow();
		}
	}
}
