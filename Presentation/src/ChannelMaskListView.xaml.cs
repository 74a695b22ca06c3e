/*
 * Code-behind for a user control whose constructor only builds its XAML-declared content by
 * calling InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.Presentation
{
	/// <summary>
	/// Interaction logic for ChannelMaskListView.xaml
	/// </summary>
	public partial class ChannelMaskListView : UserControl
	{
		public ChannelMaskListView()
		{
			this.InitializeComponent();
		}
	}
}
