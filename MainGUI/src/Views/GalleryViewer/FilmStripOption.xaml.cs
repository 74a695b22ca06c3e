using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// Interaction logic for FilmStripOption.xaml
    /// </summary>
    public partial class FilmStripOption : UserControl
    {
        /// <summary>
        /// Builds the visual tree from the XAML; there is no other setup.
        /// </summary>
        public FilmStripOption()
        {
            InitializeComponent();
        }
    }
}
