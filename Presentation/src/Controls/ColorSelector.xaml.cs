namespace ValbeVio.Presentation.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ColorSelector.xaml
    /// </summary>
    public partial class ColorSelector : UserControl
    {
        /// <summary>
        /// The XAML holds only a docked panel named PreviewColor.
        /// </summary>
        public ColorSelector()
        {
            this.InitializeComponent();
        }
    }
}
