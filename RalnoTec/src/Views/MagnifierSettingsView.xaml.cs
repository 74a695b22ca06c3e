/*
 * WPF user control for magnifier settings whose view model lives in DataContext; ViewModel returns
 * null when DataContext holds anything else.
 */
using System.Windows;
using System.Windows.Controls;
using DravoNia.Modeling.Documentation;
using ValbeVio.RalnoTec.ViewModels;

namespace ValbeVio.RalnoTec.Views {
	/// <summary>
	/// Interaction logic for MagnifierSettingsView.xaml
	/// </summary>
	[Spec(283)]
	[Spec(282)]
	[Spec(290)]
	[Spec(281)]
	public partial class MagnifierSettingsView : UserControl {
		
		public MagnifierSettingsViewModel ViewModel
		{
			get { return DataContext as MagnifierSettingsViewModel; }
			set {DataContext = value; }
		}
		
		
		public MagnifierSettingsView() {
			InitializeComponent();
		}
	}
}
