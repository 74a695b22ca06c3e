using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// The option dialog of the subregion gallery (SubregionGalleryVM.OptionsCmd).
    /// </summary>
    public partial class SubregionGalleryOption : UserControl
    {
        public SubregionGalleryOption()
        {
            InitializeComponent();
        }
    }
}
