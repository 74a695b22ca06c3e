/*
 * Binds to a ThresholdParamsViewModel through DataContext, and the button asks it to revert.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.SVRecognition.Views
{
	/// <summary>
	/// Interaction logic for ThresholdParamsView.xaml
	/// </summary>
	public partial class ThresholdParamsView : UserControl
	{
		public ThresholdParamsViewModel ViewModel
		{
			get { return this.DataContext as ThresholdParamsViewModel; }
			set { this.DataContext = value; }
		}
		public ThresholdParamsView()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Expects DataContext to hold a ThresholdParamsViewModel.
			this.ViewModel.Revert();
		}
	}
}
