using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
	/// <summary>
	/// Interaction logic for CollageSaving.xaml
	/// </summary>
	public partial class CollageSaving : UserControl
	{
		/// <summary>
		/// Collage preview panel; it holds a ListView only.
		/// </summary>
		public CollageSaving()
		{
			InitializeComponent();
		}
	}
}
