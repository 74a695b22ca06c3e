/*
 * Code-behind for a gallery item control that only loads its XAML.
 */
namespace ValbeVio.MainGUI.Views.GalleryViewer
{
	using System.Windows;
	using System.Windows.Controls;
	
	public partial class SubregionGalleryItem : UserControl
	{
		public SubregionGalleryItem()
		{
			this.InitializeComponent();
		}
	}
}
